/*
 * Defines two small data holders: a combo-box entry that pairs a group name with its console group
 * entries and shows as that name, and a fixed pair of start and end times.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using ObvilixConsole = Obvilix.Console.SDK;
using MessageBoxService = Obvilix.Console.MMC.CoreConsoleMessageBoxService;

namespace Obvilix.Console.MMC
{
    public class CustomGroupComboBoxItem
    {
        public string GroupName { get; set; }
        public List<ConsoleGroupInfo> ConsoleGroupsInfo { get; set; }

        /// <summary>
        /// A Windows Forms combo box shows each item's ToString(), so the list shows GroupName; a
        /// null name shows as an empty entry.
        /// </summary>
        public override string ToString()
        {
            return GroupName;
        }
    }



    /// <summary>
    /// Start and end are set once in the constructor and only read afterwards; the constructor does
    /// not check that start comes before end.
    /// </summary>
    public class PowerSaveInstalledPeriod
    {
        private DateTime startTime;
        private DateTime endTime;

        public PowerSaveInstalledPeriod(DateTime startTime, DateTime endTime)
        {
            this.startTime = startTime;
            this.endTime = endTime;
        }

        public DateTime StartTime { get { return startTime;  } }
        public DateTime EndTime { get { return endTime; } }

    }
}
