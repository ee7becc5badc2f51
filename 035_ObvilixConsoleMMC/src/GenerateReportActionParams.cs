/*
 * Holds the arguments for a report-generation action: the report generation arguments, the
 * selected workstations and a server id. The class is Serializable so it can be passed between
 * components. Clone goes through the copy constructor.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console;
using Obvilix.Console.Common;
using Obvilix.Console.Data.Concrete;

namespace Obvilix.Console.MMC
{
    [Serializable]
    class GenerateReportActionParams : TaskActionParams
    {
        protected ReportGenerationArgs m_reportGenArgs = null;

        protected List<WorkstationId> m_selectedWorkstations;
        protected string m_serverId = null;
        public ReportGenerationArgs ReportGenerationArgumets
        {
            get { return m_reportGenArgs; }
            set { m_reportGenArgs = value; }
        }
        public List<WorkstationId> SelectedWorkstations
        {
            get { return m_selectedWorkstations; }
            set { m_selectedWorkstations = value; }
        }
        public string ServerId
        {
            get { return m_serverId; }
            set { m_serverId = value; }
        }

        /// <summary>
        /// With no action id given, the full power-save report action is used.
        /// </summary>
        public GenerateReportActionParams()
            : base(PowerSaveConstants.powerSaveFullReport)
        {
        }

        public GenerateReportActionParams(ActionId actionId)
            : base(actionId)
        {
        }

        public GenerateReportActionParams(GenerateReportActionParams src)
            : base(src)
        {
            this.m_reportGenArgs = src.m_reportGenArgs;
            // Only the reference is copied, so a clone and its source share one workstation list,
            // and a change made through either is visible in both.
            this.m_selectedWorkstations = src.m_selectedWorkstations;
            this.m_serverId = src.m_serverId;
        }

        public override TaskActionParams Clone()
        {
            return new GenerateReportActionParams(this);
        }
    }
}
