using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The console's report repository: a report is created, filled with files and checked in.
    /// </summary>
    public interface IReportManager
    {
        void CreateReport(ref ReportInfo initialReportInfo);

        void CheckinReport(ref ReportInfo reportInfo, bool deleteTempDir);

        void UpdateReportInfo(ReportInfo reportInfo);

        void AddFileContents(ReportId reportId, string fileContents, string destFilepathInReport);

        void AddFile(ReportId reportId, string sourceFilePath, string destPathInReport);
    }
}
