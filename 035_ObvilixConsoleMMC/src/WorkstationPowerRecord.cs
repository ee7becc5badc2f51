/*
 * Carries one workstation's power summary as plain get/set properties over private fields, with no
 * checks on any value. It holds a date, a start and end minute pair, four state durations, a cost
 * id with a per-kWh cost, and a second group of Win-prefixed durations with its own id.
 * PowerConsumptionSummary derives from this class and adds a consumed-power value.
 */
using System;

namespace Obvilix.Console.MMC
{
    public class WorkstationPowerRecord
    {
        private int _ItemId;
        private int _WorkstationIdCode;
        private DateTime _SummaryDate;
        /// <summary>
        /// Both minute fields are short, so values from -32768 to 32767 fit; a full day of 1440
        /// minutes is well inside that range.
        /// </summary>
        private short _StartMinutes;
        private short _EndMinutes;
        /// <summary>
        /// TimeSpan fields start at TimeSpan.Zero until they are set.
        /// </summary>
        private TimeSpan _MonitorStandby;
        private TimeSpan _ComputerOff;
        private TimeSpan _ComputerOn;
        private TimeSpan _ComputerStandby;
        private int _PowerCostId;
        /// <summary>
        /// A double, so a float cost such as CostTimeSlot.PowerCost widens into it with no cast.
        /// </summary>
        private double _CostPerKwHValue;
        /// <summary>
        /// Exposed under the name WinSavingId, which does not match this field's name.
        /// </summary>
        private int _windowsSavingId;
        private TimeSpan _winMonitorStandby;
        private TimeSpan _winComputerStandby;
        private TimeSpan _winComputerOff;

        public int ItemId
        {
            get { return _ItemId; }
            set { _ItemId = value; }
        }
        public int WorkstationIdCode
        {
            get { return _WorkstationIdCode; }
            set { _WorkstationIdCode = value; }
        }
        public DateTime SummaryDate
        {
            get { return _SummaryDate; }
            set { _SummaryDate = value; }
        }
        public short StartMinutes
        {
            get { return _StartMinutes; }
            set { _StartMinutes = value; }
        }
        public short EndMinutes
        {
            get { return _EndMinutes; }
            set { _EndMinutes = value; }
        }
        public TimeSpan MonitorStandby
        {
            get { return _MonitorStandby; }
            set { _MonitorStandby = value; }
        }
        public TimeSpan ComputerOn
        {
            get { return _ComputerOn; }
            set { _ComputerOn = value; }
        }
        public TimeSpan ComputerOff
        {
            get { return _ComputerOff; }
            set { _ComputerOff = value; }
        }
        public TimeSpan ComputerStandby
        {
            get { return _ComputerStandby; }
            set { _ComputerStandby = value; }
        }
        public int PowerCostId
        {
            get { return _PowerCostId; }
            set { _PowerCostId = value; }
        }
        public double CostPerKwHValue
        {
            get { return _CostPerKwHValue; }
            set { _CostPerKwHValue = value; }
        }
        public int WinSavingId
        {
            get { return _windowsSavingId; }
            set { _windowsSavingId = value; }
        }
        public TimeSpan WinMonitorStandby
        {
            get { return _winMonitorStandby; }
            set { _winMonitorStandby = value; }
        }
        public TimeSpan WinComputerStandby
        {
            get { return _winComputerStandby; }
            set { _winComputerStandby = value; }
        }
        public TimeSpan WinComputerOff
        {
            get { return _winComputerOff; }
            set { _winComputerOff = value; }
        }
    }
}
