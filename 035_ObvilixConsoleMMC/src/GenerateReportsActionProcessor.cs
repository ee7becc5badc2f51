/*
 * Defines the result types for report actions. GenerateReportActionResult adds a list of
 * ReportData to a PowerSaveActionResult, and SetGenerateReportActionResult is a
 * PowerSaveActionResult built only from a failure code.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;



namespace Obvilix.Console.MMC
{
        [Serializable]
        public class GenerateReportActionResult : PowerSaveActionResult
        {
            private List<ReportData> m_reportDataItems;
            /// <summary>
            /// generate report action has a list of report data items (action result)
            /// </summary>
            public List<ReportData> ReportDataItems
            {
                // The list is created on first read, so callers never see null unless a null list
                // is assigned through the setter.
                get 
                {
                    if (m_reportDataItems == null)
                    {
                        m_reportDataItems = new List<ReportData>();
                    }
                    return m_reportDataItems; 
                }
                set { m_reportDataItems = value; }
            }

            public GenerateReportActionResult(PowerSaveActionFailureCode resultCode) : base(resultCode)
            {
                
            }

            public GenerateReportActionResult(GenerateReportActionResult src) : base(src)
            {
                // Copies the list reference, not its items, so a clone and its source share one
                // list.
                m_reportDataItems = src.m_reportDataItems;
            }
            public override TaskActionResult Clone()
            {
                return new GenerateReportActionResult(this);
            }
        }

    /// <summary>
    ///  created to check the resultcode of SetGenerateReportTask, this class extends the powersave result class
    /// </summary>
        [Serializable]
        public class SetGenerateReportActionResult : PowerSaveActionResult
        {
            public SetGenerateReportActionResult(PowerSaveActionFailureCode resultCode) : base(resultCode)
            {
                
            }

        }
}
