/*
 * Starts the real server service under mono-service with a generated ServerConfig.xml and checks
 * it from outside. Its status is read over a net.tcp channel, and its trace output is captured
 * from stdout. The nested Server class prepares the config and data folders and starts the
 * process. It polls the status endpoint until the server answers and, on dispose, sends SIGTERM
 * and restores the folders it moved aside. One test runs the server with no data store. The other
 * points it at a database nobody listens on and waits for the retry message in the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.ObvilixServer
{
    public class CaldeTixTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            // Puts the data folder back once the test, and the server it started, has finished.
            m_DataFolder.Dispose();
        }

        /// <summary>
        /// The test output directory, which holds the server executables and the template
        /// ServerConfig.xml.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The files the server copies into its web sites on start come with the installer, not
        /// with the source: blank ones stand in for them.
        /// </summary>
        static void InstalledWebSiteFiles()
        {
            // Per locale: a console resource DLL, an Ajax toolkit resource DLL and a page resource
            // file; the locale-neutral web site files are added after these.
            string[] locales = { "de", "es", "fr", "ja", "zh-chs" };
            var files = locales.SelectMany(l => new[] { l + "/ConsoleCommon.resources.dll", "WebSites/WebWol/Ajax/" + l + "/AjaxControlToolkit.resources.dll", "WebSites/WebWol/App_LocalResources/Default.aspx." + l + ".resx" })
                .Concat(new[] { "WebSites/WebWol/Ajax/AjaxControlToolkit.dll", "WebSites/WebWol/Default.aspx", "WebSites/WebWol/Global.asax", "WebSites/WebWol/web.config",
                    "WebSites/WebWol/App_LocalResources/Default.aspx.resx", "WebSites/WakeupApi/WakeupApiService.svc", "WebSites/WakeupApi/web.config" });
            // Only files that are missing are created, so real installed files are never
            // overwritten.
            foreach (string file in files.Select(f => Path.Combine(Bin, f)).Where(f => !File.Exists(f)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, string.Empty);
            }
        }

        [Fact]
        public void UnconfiguredServerAnswersItsStatusAndStopsCleanly()
        {
            // An empty auto-install folder is removed so that the server has to create it again
            // and the wait below means something; a folder that holds entries is kept, and the
            // wait is met at once.
            string autoInstall = ServerConfig.Instance.AutoInstall.AutoInstallDirectoryPath;
            if (Directory.Exists(autoInstall) && !Directory.EnumerateFileSystemEntries(autoInstall).Any())
                Directory.Delete(autoInstall);
            // An empty data store leaves the template config unchanged, so the server has no
            // database configured.
            using (var server = new Server(string.Empty))
            {
                CoreStatus status = server.Status();
                // The start's worker thread makes the installer folders just before it launches UpdateManager.exe.
                Assert.True(SpinWait.SpinUntil(() => Directory.Exists(autoInstall), 30000), "the start did not reach UpdateManager");
                Assert.False(status.IsServerConfigured);
                Assert.False(status.IsOnline);
                Assert.False(status.IsDatabaseConnectionConfigured);
                // The version string reported over the wire must match the version constant
                // compiled into the server.
                Assert.Equal(ServerConstants.AssemblyVersionNumber.ToString(), status.Version.ToString());
            }
            // After dispose the endpoint no longer answers, so Retrieve catches the failure and
            // returns null.
            Assert.Null(Server.Retrieve());
        }

        [Fact]
        public void UnreachableDatabaseIsRetriedAfterFiveSeconds()
        {
            // No SQL Server listens on port 1.
            using (var server = new Server("<DataStore><SqlConfig><HostName value=\"127.0.0.1,1\" /><UseSqlAuthentication value=\"True\" /><UserId value=\"sa\" /></SqlConfig></DataStore>"))
            {
                // The data store XML alone counts as a configured connection, even though nothing
                // can be reached.
                Assert.True(server.Status().IsDatabaseConnectionConfigured);
                // The log is passed as the failure message, so a timeout shows what the service
                // did print.
                Assert.True(SpinWait.SpinUntil(() => server.Log.Contains("not reachable.  The initialization will be retried in 5000ms."), 30000), server.Log);
            }
        }

        /// <summary>
        /// CaldeTix started as the service control manager would, with tracing on and its output kept.
        /// </summary>
        class Server : IDisposable
        {
            /// <summary>
            /// Built from the same ServerConfig instance the service reads, so the test and the
            /// service agree on host and port.
            /// </summary>
            static readonly string Address = "net.tcp://" + ServerConfig.Instance.HostName + ":" + ServerConfig.Instance.ServicePortNumber + "/ObvilixService/v3.0/CoreStatus.svc";
            readonly Process m_process;
            readonly StringBuilder m_log = new StringBuilder();
            /// <summary>
            /// The server's saved-tasks folder, which is moved aside on start and put back on
            /// dispose.
            /// </summary>
            readonly string m_tasks = ServerConstants.ServerConfigPath + "Tasks";

            public Server(string dataStore)
            {
                InstalledWebSiteFiles();
                // Inserts the data store XML just before the closing ServerConfig tag of the
                // template copy and writes the result into the server's config folder.
                DataFolder.WhenFree(() => File.WriteAllText(ServerConstants.ServerConfigPath + "ServerConfig.xml", File.ReadAllText(Path.Combine(Bin, "ServerConfig.xml")).Replace("</ServerConfig>", dataStore + "</ServerConfig>")));
                // Left by an upgrade of an older server; the first start reads its task owner from the database.
                string upgrade = ServerConstants.ServerConfigPath + "Upgrade";
                // Only an empty upgrade folder is deleted; one with contents is left alone.
                if (Directory.Exists(upgrade) && !Directory.EnumerateFileSystemEntries(upgrade).Any())
                    Directory.Delete(upgrade);
                // A first start has no saved tasks; tasks other tests saved name loadins this server lacks.
                if (Directory.Exists(m_tasks))
                    Directory.Move(m_tasks, m_tasks + ".test");

                // A HOME of its own keeps Mono's registry for this process under the temp folder.
                string home = Path.Combine(Path.GetTempPath(), "CaldeTixTest");
                string tracing = Path.Combine(home, ".mono/registry/CurrentUser/software/obvilix/core console/tracing");
                Directory.CreateDirectory(tracing);
                // Turns on EnableTracing and TracingDefault in the Mono registry file that the
                // service reads under this HOME.
                File.WriteAllText(Path.Combine(tracing, "values.xml"), "<values><value name=\"EnableTracing\" type=\"string\">true</value><value name=\"TracingDefault\" type=\"string\">true</value></values>");
                // --no-daemon keeps the service in the foreground, so its stdout can be
                // redirected; -l names the lock file.
                var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(home, "lock") + " ServerServiceStart.exe") { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["HOME"] = home;
                // Sends trace output to the console, which is the redirected stdout that the log
                // collects.
                start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
                // A lock left from an earlier run is removed before the start.
                File.Delete(Path.Combine(home, "lock"));
                m_process = Process.Start(start);
                // Output lines arrive on another thread, so appending and reading the log both
                // lock the builder.
                m_process.OutputDataReceived += (sender, args) => { lock (m_log) m_log.AppendLine(args.Data); };
                m_process.BeginOutputReadLine();
            }

            public string Log
            {
                get { lock (m_log) return m_log.ToString(); }
            }

            public CoreStatus Status()
            {
                CoreStatus status = null;
                // Polls for up to 60 seconds; each failed attempt inside Retrieve already waits
                // half a second.
                Assert.True(SpinWait.SpinUntil(() => (status = Retrieve()) != null, 60000), "no status from " + Address);
                return status;
            }

            public static CoreStatus Retrieve()
            {
                // No security, matching how the test reaches the status endpoint.
                var factory = new ChannelFactory<ICoreStatusContract>(new NetTcpBinding(SecurityMode.None), Address);
                try
                {
                    // Any other exception passes through and fails the test.
                    return factory.CreateChannel().Retrieve();
                }
                catch (Exception e) when (e is CommunicationException || e is System.Net.Sockets.SocketException)
                {
                    Thread.Sleep(500);
                    // Null means the server is not listening yet or has already stopped.
                    return null;
                }
            }

            public void Dispose()
            {
                if (!m_process.HasExited)
                    Process.Start("kill", "-TERM " + m_process.Id).WaitForExit();
                bool stopped = m_process.WaitForExit(60000);
                // Whatever tasks this run saved are deleted, and the tasks moved aside in the
                // constructor are restored.
                if (Directory.Exists(m_tasks + ".test"))
                {
                    if (Directory.Exists(m_tasks))
                        Directory.Delete(m_tasks, true);
                    Directory.Move(m_tasks + ".test", m_tasks);
                }
                // The assert comes after the restore, so the folders are put back even when the
                // service did not stop.
                Assert.True(stopped, "the service did not stop");
            }
        }
    }
}
