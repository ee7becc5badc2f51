using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Used when retrieving a report.
    /// </summary>
    public enum EReportState
    {
        /// <summary>
        /// Retrieve a report in check-out state.
        /// </summary>
        CheckedOut,

        /// <summary>
        /// Retrieve a report in check-in state.
        /// </summary>
        CheckedIn,

        ReportStateCheckOut = CheckedOut,
        ReportStateCheckIn = CheckedIn
    }
}
