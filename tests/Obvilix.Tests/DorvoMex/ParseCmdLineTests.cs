/*
 * Runs the export and import command line against real folders under the common application data
 * directory. The constructor seeds a 2.x console folder with a groups file and one report and sets
 * the static product flags. Each test then exports to a temporary zip and imports it into the 3.x
 * Upgrade folder, or imports a tampered archive and expects a refusal with nothing written. The
 * constructor calls Dispose first, so files left by an earlier run can't change the results.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DorvoMex;
using Ionic.Zip;
using Xunit;

namespace Obvilix.Tests.DorvoMex
{
    public class ParseCmdLineTests : IDisposable
    {
        private static readonly string ProductRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obvilix");
        // A 2.x console install keeps its custom groups and reports here; a 3.x server imports into Upgrade.
        private static readonly string Console2x = Path.Combine(ProductRoot, "Obvilix Core", "Console");
        private static readonly string Upgrade3 = Path.Combine(ProductRoot, "Obvilix Core 3", "Server", "Upgrade");
        private readonly string m_zip = Path.Combine(Path.GetTempPath(), "DorvoMexTests.zip");

        public ParseCmdLineTests()
        {
            Dispose();
            Directory.CreateDirectory(Path.Combine(Console2x, "Reports"));
            File.WriteAllText(Path.Combine(Console2x, "UserDefinedGroups.bin2"), "groups");
            File.WriteAllText(Path.Combine(Console2x, "Reports", "{5B0C3E1A-0000-4000-8000-000000000001}.zip"), "report");
            // What Program.Main's product detection would find: a 2.x console and a 3.x server.
            Program.IsFCC2xInstalled = true;
            Program.IsCoreServer3Installed = true;
            Program.IsCoreConsole3Installed = false;
        }

        public void Dispose()
        {
            // Only the whole 2.x folder and the 3.x Upgrade subfolder are removed; anything else
            // in the 3.x folder is left in place.
            foreach (string folder in new[] { Path.Combine(ProductRoot, "Obvilix Core"), Upgrade3 })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            File.Delete(m_zip);
        }

        private string Run(params string[] args)
        {
            // Only the message left in m_sError is returned. Building the parser runs the whole
            // command, because the tests check the files right after this call.
            return new ParseCmdLine(args).m_sError;
        }

        [Fact]
        public void ExportsA2xInstallAndImportsItIntoTheUpgradeFolder()
        {
            Assert.Equal("Successfully exported to zip file.", Run("/e", m_zip));
            using (ZipFile zip = ZipFile.Read(m_zip))
            {
                // The archive holds ExportInfo.bin and each console file under its bare name, so
                // the report from the Reports subfolder sits at the top level. Ordinal sorting
                // makes the check independent of the order of entries in the zip.
                Assert.Equal(new[] { "ExportInfo.bin", "UserDefinedGroups.bin2", "{5B0C3E1A-0000-4000-8000-000000000001}.zip" },
                    zip.EntryFileNames.OrderBy(name => name, StringComparer.Ordinal));
            }

            // -u gives the owner that the import writes to TasksOwner.txt. ExportInfo.bin is used
            // to check the archive and is not extracted.
            Assert.Equal("Successfully imported from zip file.", Run("-i", m_zip, "-u", "admin"));

            Assert.Equal("groups", File.ReadAllText(Path.Combine(Upgrade3, "UserDefinedGroups.bin2")));
            Assert.Equal("report", File.ReadAllText(Path.Combine(Upgrade3, "{5B0C3E1A-0000-4000-8000-000000000001}.zip")));
            Assert.Equal("admin", File.ReadAllText(Path.Combine(Upgrade3, "TasksOwner.txt")).Trim());
            Assert.False(File.Exists(Path.Combine(Upgrade3, "ExportInfo.bin")));
        }

        [Fact]
        public void ImportRefusesAnArchiveWhoseFilesDoNotMatchItsExportInfo()
        {
            Assert.Equal("Successfully exported to zip file.", Run("/e", m_zip));
            using (ZipFile zip = ZipFile.Read(m_zip))
            {
                // An entry that is not in the ExportInfo file list makes the import refuse the
                // whole archive, so the Upgrade folder is never created.
                zip.AddEntry("extra.txt", "not listed");
                zip.Save();
            }

            Assert.Contains("Current zip file doesn't have all files listed in Export Info.", Run("/i", m_zip));
            Assert.False(Directory.Exists(Upgrade3));
        }

        [Fact]
        public void ImportRefusesAnArchiveWithAnEntryOutsideTheUpgradeFolder()
        {
            string[] entries = { "ExportInfo.bin", "../outside.txt" };
            // The archive is built by hand, with an ExportInfo3 serialized by BinaryFormatter
            // whose list names the escaping entry. The file-list check therefore passes, and only
            // the path check can stop the import.
            var exportInfo = new ExportInfo3 { Version = "3.0.0.0", FilesList = new ReadOnlyCollection<string>(entries) };
            using (var stream = new MemoryStream())
            using (ZipFile zip = new ZipFile())
            {
                new BinaryFormatter().Serialize(stream, exportInfo);
                zip.AddEntry(entries[0], stream.ToArray());
                zip.AddEntry(entries[1], "outside");
                zip.Save(m_zip);
            }

            Assert.Contains("Zip file contains an entry that points outside the upgrade folder: ../outside.txt", Run("/i", m_zip));
            Assert.False(Directory.Exists(Upgrade3));
            // The target one level above the Upgrade folder must not exist either, so the escaping
            // entry was refused and not written.
            Assert.False(File.Exists(Path.Combine(Upgrade3, "..", "outside.txt")));
        }
    }
}
