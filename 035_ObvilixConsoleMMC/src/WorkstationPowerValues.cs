/*
 * Accumulates per-workstation report totals: energy and cost sums as doubles, and time spent in
 * each power state as TimeSpans, for both power-save actions and Windows power-plan actions.
 * WorkstationReportGenerator creates one for each workstation and adds each record's values into
 * it.
 */
using System;

namespace Obvilix.Console.MMC
{
    public class WorkstationPowerValues
    {       
        /// <summary>
        /// Sum of power saved; the report generator also adds the Windows power saved here when the
        /// Windows power plan is included.
        /// </summary>
        public double AccumulatedPowerSaved
        {
            get { return _AccumulatedPowerSaved; }
            set { _AccumulatedPowerSaved = value; }
        }

        /// <summary>
        /// Raw sum of power consumed, before any cost is applied.
        /// </summary>
        public double AccumulatedPowerConsumed
        {
            get { return _AccumulatedPowerConsumed; }
            set { _AccumulatedPowerConsumed = value; }
        }

        /// <summary>
        /// Sum of consumed power multiplied by each record's cost per kWh.
        /// </summary>
        public double AccumulatedConsumptions
        {
            get { return _AccumulatedConsumptions; }
            set { _AccumulatedConsumptions = value; }
        }

        /// <summary>
        /// Sum of saved power multiplied by each record's cost, covering the same amounts that were
        /// added to AccumulatedPowerSaved.
        /// </summary>
        public double AccumulatedSavings
        {
            get { return _AccumulatedSavings; }
            set { _AccumulatedSavings = value; }
        }

        public TimeSpan MonitorStandbyTime
        {
            get { return _MonitorStandbyTime; }
            set { _MonitorStandbyTime = value; }
        }

        public TimeSpan ComputerStandbyTime
        {
            get { return _ComputerStandbyTime; }
            set { _ComputerStandbyTime = value; }
        }

        public TimeSpan ComputerOff
        {
            get { return _ComputerOff; }
            set { _ComputerOff = value; }
        }

        /// <summary>
        /// The Windows time totals are accumulated whether or not the Windows power plan is
        /// included in the power and cost sums.
        /// </summary>
        public TimeSpan WindowsMonitorStandBy
        {
            get { return _windowsMonitorStandBy; }
            set { _windowsMonitorStandBy = value; }
        }
        public TimeSpan WindowsComputerStandby
        {
            get { return _windowsComputerStandby; }
            set { _windowsComputerStandby = value; }
        }
        public TimeSpan WindowsComputerOff
        {
            get { return _windowsComputerOff; }
            set { _windowsComputerOff = value; }
        }

        private double _AccumulatedPowerSaved;
        private double _AccumulatedPowerConsumed;
        private double _AccumulatedConsumptions;
        private double _AccumulatedSavings;
        private TimeSpan _MonitorStandbyTime;
        private TimeSpan _ComputerStandbyTime;
        private TimeSpan _ComputerOff;
        private TimeSpan _windowsMonitorStandBy;
        private TimeSpan _windowsComputerStandby;
        private TimeSpan _windowsComputerOff;
    }
}
