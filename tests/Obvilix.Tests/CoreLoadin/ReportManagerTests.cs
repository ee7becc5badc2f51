/*
 * Drives a report through the ReportManager lifecycle against the product's data folder, which
 * DataFolder restores in Dispose after each test. In the first test a report is created to get a
 * temp folder, filled with files and checked in to a zip, then extracted, moved and deleted. The
 * second test adds file contents by name to a checked-in report and extracts that one file. Each
 * test sets up the resource manager first if it is not yet initialised.
 */
using System;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Console;
using Xunit;

namespace Obvilix.Tests.CoreLoadin
{
    public class ReportManagerTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        [Fact]
        public void ReportIsCreatedCheckedInExtractedMovedAndDeleted()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            var manager = new ReportManager();
            // ReportInfo is passed by ref to CreateReport and CheckinReport, and the test reads
            // fields they fill in, such as TempDir and ReportId.
            var info = new ReportInfo(ObvilixCoreConstants.CoreLoadinProductId, new VersionNumber(4, 5, 0, 0, 0), true, "Savings report", "", RepositoryLocation.ConsoleMachine);
            info.BaseHtmlFilename = "Report.htm";
            manager.CreateReport(ref info);
            File.WriteAllText(Path.Combine(info.TempDir, "Report.htm"), "<html>savings</html>");
            File.WriteAllText(Path.Combine(info.TempDir, "raw data.xml"), "<data/>");

            // Check-in packs the temp folder into the zip and removes the folder, as the next
            // asserts show; the second ReportManager shows the report was stored and not only held
            // in this instance.
            manager.CheckinReport(ref info, true);
            string zipPath = manager.GetReportPathForAttachment(info.ReportId);
            Assert.True(File.Exists(zipPath));
            Assert.False(Directory.Exists(info.TempDir));
            Assert.Contains(info.ReportId, new ReportManager().Reports.Keys);

            // Extraction unpacks to a new temp folder, which the test deletes itself at the end.
            ReportInfo extracted = manager.ExtractReport(info.ReportId);
            Assert.Equal("Savings report", extracted.DisplayName);
            Assert.Equal(EReportState.ReportStateCheckIn, extracted.ReportState);
            Assert.Equal("<html>savings</html>", File.ReadAllText(Path.Combine(extracted.TempDir, "Report.htm")));
            Assert.Equal("<data/>", File.ReadAllText(Path.Combine(extracted.TempDir, "raw data.xml")));

            // Moving the report to the location it already has leaves the zip where it was.
            manager.MoveReportWithinRepository(info.ReportId, RepositoryLocation.ConsoleMachine);
            Assert.True(File.Exists(zipPath));

            manager.DeleteReport(info.ReportId);
            Assert.False(File.Exists(zipPath));
            Assert.DoesNotContain(info.ReportId, new ReportManager().Reports.Keys);
            Directory.Delete(extracted.TempDir, true);
        }

        [Fact]
        public void FileContentsAddedUnderAPlainNameCanBeExtracted()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            var manager = new ReportManager();
            var info = new ReportInfo(ObvilixCoreConstants.CoreLoadinProductId, new VersionNumber(4, 5, 0, 0, 0), true, "Savings report", "", RepositoryLocation.ConsoleMachine);
            info.BaseHtmlFilename = "Report.htm";
            manager.CreateReport(ref info);
            File.WriteAllText(Path.Combine(info.TempDir, "Report.htm"), "<html>savings</html>");
            manager.CheckinReport(ref info, true);

            // Writes a string as a named file into a report that is already checked in.
            manager.AddFileContents(info.ReportId, "<sender/>", "SenderInfo.xml");
            Assert.Contains("SenderInfo.xml", manager.GetReportFiles(info.ReportId));
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The extracted file has to appear under its own name inside the target folder.
            manager.ExtractFile(info.ReportId, "SenderInfo.xml", target);
            Assert.Equal("<sender/>", File.ReadAllText(Path.Combine(target, "SenderInfo.xml")));

            manager.DeleteReport(info.ReportId);
            Directory.Delete(target, true);
        }
    }
}
