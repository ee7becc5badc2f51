/*
 * Tests the update manager two ways: as a separate mono process handed an installer folder and an
 * error folder, and as an UpdateManagerServer object built in this process over the same folders.
 * Each test instance gets its own pair of temporary folders, named with a fresh GUID, created in
 * the constructor and deleted with all their contents in Dispose, so one test's installers are not
 * seen by another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Server.UpdateManager;
using Xunit;

namespace Obvilix.Tests.UpdateManager
{
    public class UpdateManagerTests : IDisposable
    {
        readonly string m_source = Path.Combine(Path.GetTempPath(), "AutoInstall-" + Guid.NewGuid());
        readonly string m_error = Path.Combine(Path.GetTempPath(), "AutoInstallError-" + Guid.NewGuid());

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(m_source);
            Directory.CreateDirectory(m_error);
        }

        public void Dispose()
        {
            // Recursive delete, since installers may be left in either folder, such as one moved
            // to the error folder.
            Directory.Delete(m_source, true);
            Directory.Delete(m_error, true);
        }

        Process Start()
        {
            // Runs the built UpdateManager.exe from the test output folder; both folder paths are
            // quoted because the temporary path may hold spaces.
            return Process.Start(new ProcessStartInfo("mono", string.Format("UpdateManager.exe \"{0}\" \"{1}\"", m_source, m_error)) { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false });
        }

        [Fact]
        public void ProgramEndsAtOnceWithNoInstallersAndWaitsWhileAnInstallerIsLeft()
        {
            Process empty = Start();
            // With an empty source folder the program is expected to end by itself within 30
            // seconds, with exit code 0.
            Assert.True(empty.WaitForExit(30000));
            Assert.Equal(0, empty.ExitCode);

            string installer = Path.Combine(m_source, "Product.msi");
            File.WriteAllText(installer, string.Empty);
            Process waiting = Start();
            try
            {
                // It hosts UpdateManager.svc until the console has had every installer run.
                Assert.False(waiting.WaitForExit(5000));
                // Deleting the installer stands for its having been run; only then is the waiting
                // process expected to end, again with code 0.
                File.Delete(installer);
                Assert.True(waiting.WaitForExit(30000));
                Assert.Equal(0, waiting.ExitCode);
            }
            finally
            {
                // Reached with a live process only when an assertion above failed, so no mono
                // process outlives the test.
                if (!waiting.HasExited)
                    waiting.Kill();
            }
        }

        [Fact]
        public void FailedInstallIsReportedAndItsInstallerMovedToTheErrorFolder()
        {
            string installer = Path.Combine(m_source, "Product.msi");
            File.WriteAllText(installer, string.Empty);
            // The server is given the installer paths and the error folder directly, with no
            // process or service host in between.
            var server = new UpdateManagerServer(Directory.GetFiles(m_source), m_error);

            UpdateManagerProduct product = server.GetProducts().Single();
            Assert.Equal(installer, product.Filepath);
            // Before any install is tried, the product's status is Ready.
            Assert.Equal(InstallationStatus.Ready, server.GetInstallStatus(product));

            // An .msi file is no program here: starting it fails.
            server.InstallProduct(product);
            // After the failed start the status is Error, the installer has moved to the error
            // folder, and with its only product done the server reports InstallComplete.
            Assert.Equal(InstallationStatus.Error, server.GetInstallStatus(product));
            Assert.True(File.Exists(Path.Combine(m_error, "Product.msi")));
            Assert.True(server.InstallComplete);
            // A product the server was not built with gets no status; the call throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => server.GetInstallStatus(new UpdateManagerProduct { Filepath = "other.msi" }));
        }

        [Fact]
        public void FailedInstallerReplacesOneOfTheSameNameInTheErrorFolder()
        {
            string installer = Path.Combine(m_source, "Product.msi");
            File.WriteAllText(installer, "new");
            // An older file of the same name already sits in the error folder; reading back "new"
            // below shows the failed installer overwrote it.
            File.WriteAllText(Path.Combine(m_error, "Product.msi"), "old");
            var server = new UpdateManagerServer(Directory.GetFiles(m_source), m_error);
            UpdateManagerProduct product = server.GetProducts().Single();

            server.InstallProduct(product);
            Assert.Equal(InstallationStatus.Error, server.GetInstallStatus(product));
            Assert.Equal("new", File.ReadAllText(Path.Combine(m_error, "Product.msi")));
            Assert.True(server.InstallComplete);
        }
    }
}
