/*
 * Carries the outcome of the system activity report actions on top of PowerSaveActionResult.
 * GenerateSystemActivityReportActionResult holds the workstation's name, IP and MAC address
 * strings plus a list of ProductEvent entries. Clone goes through the copy constructor, so any new
 * field has to be copied there too. SetGenerateSystemActivityReportActionResult adds nothing
 * beyond the failure code it passes to its base.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Permissions;

using Microsoft.ManagementConsole;
using Microsoft.Win32;

using Obvilix.Console.SDK;
using Obvilix.Console;

using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class GenerateSystemActivityReportActionResult : PowerSaveActionResult
    {
        /// <summary>
        /// The workstation strings start empty rather than null, so readers need no null check
        /// until a setter assigns null.
        /// </summary>
        private string m_WorkstationName = "";
        private string m_WorkstationIpAddress = "";
        private string m_WorkstationMacAddress = "";
        private List<ProductEvent> m_listofProductEvent;

        /// <summary>
        /// Starts with an empty event list, so ProductEventList is non-null until a caller assigns
        /// null through the setter.
        /// </summary>
        public GenerateSystemActivityReportActionResult(PowerSaveActionFailureCode resultCode) : base(resultCode)
        {
            m_listofProductEvent = new List<ProductEvent>();
        }

        public GenerateSystemActivityReportActionResult(GenerateSystemActivityReportActionResult src) : base(src)
        {
            // Only the list reference is copied, not its items, so a clone and its source share
            // one list: adding an event to either shows in both.
            m_listofProductEvent = src.m_listofProductEvent;
            WorkstationName = src.WorkstationName;
            WorkstationIpAddress = src.WorkstationIpAddress;
            WorkstationMacAddress = src.WorkstationMacAddress;
        }

        public override TaskActionResult Clone()
        {
            return new GenerateSystemActivityReportActionResult(this);
        }

        public string WorkstationName
        {
            get { return m_WorkstationName; }
            set { m_WorkstationName = value; }
        }

        public string WorkstationIpAddress
        {
            get { return m_WorkstationIpAddress; }
            set { m_WorkstationIpAddress = value; }
        }

        public string WorkstationMacAddress
        {
            get { return m_WorkstationMacAddress; }
            set { m_WorkstationMacAddress = value; }
        }

        public List<ProductEvent> ProductEventList
        {
            get { return m_listofProductEvent; }
            set { m_listofProductEvent = value; }
        }

    }

    [Serializable]
    public class SetGenerateSystemActivityReportActionResult : PowerSaveActionResult
    {
        public SetGenerateSystemActivityReportActionResult(PowerSaveActionFailureCode resultCode) : base(resultCode)
        {
        }
    }
}
