/*
 * Cancelled-report event data; callers set the public report id.
 */
using System;

namespace Obvilix.Console.SDK
{
    public class ReportCancelledEventArgs : EventArgs
    {
        public ReportId m_ReportId;
        public ReportCancelledEventArgs()
        {
        }
    }
}
