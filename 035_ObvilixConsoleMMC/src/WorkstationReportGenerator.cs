/*
 * Builds per-workstation report totals from daily savings and consumption records, keyed by
 * workstation id code. Callers must assign ReportGenerationArguments first. When the report is
 * limited to a time window, they must also call SetPowerCostInfo and SetWorkstationInfo, because
 * both record processors read those fields. In windowed mode a record is dropped unless its
 * weekday is selected, and its values are scaled by the share of its minutes inside the report
 * window, with the cost taken from the power cost table. Otherwise the record's own cost per kWh
 * is used and nothing is scaled. Scaling changes the record objects themselves.
 */
namespace Obvilix.Console.MMC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Updates the _workstationTotals for each savingrecord
    /// </summary>
    public class WorkstationReportGenerator
    {
        public Dictionary<int, WorkstationPowerValues> WorkstationTotals
        {
            get
            {
                return _workstationTotals;
            }
        }

        /// <summary>
        /// Counts workstations that received at least one savings or consumption record.
        /// </summary>
        public int NumWorkstationsProcessed
        {
            get { return _workstationTotals.Keys.Count; }
        }

        public EPowerSaveMode PowerSaveReportMode
        {
            get { return _PowerSaveReportMode; }
            set { _PowerSaveReportMode = value; }
        }

        private Dictionary<int, WorkstationPowerValues> _workstationTotals = new Dictionary<int, WorkstationPowerValues>();

        /// <summary>
        /// Updates the given savings record in the consumption information 
        /// Also updates the workstation numbers
        /// </summary>
        /// <param name="savingsRecord"></param>
        
        public void ProcessSavingsRecord(PowerSavingsSummary savingsRecord)
        {
            WorkstationPowerValues wksPowerValues;
            double costForRecord = 0;
            if (_reportGenerationArgs.m_bReportOnEventsBetween)
            {
                // DayOfWeek as an integer runs from 0 for Sunday to 6 for Saturday, and that digit
                // is looked up in the selected weekdays.
                if (!_reportGenerationArgs.m_csReportWeekDays.Contains(((int)savingsRecord.SummaryDate.DayOfWeek).ToString()))
                    return;
                // A factor of 0 means no overlap with the report window, or a zero-length record,
                // and the record is ignored; a factor of 1 means the record lies fully inside the
                // window and needs no rescaling.
                double scalingFactor = GetScalingFactor(savingsRecord);
                if (scalingFactor.Equals(0))
                    return;
                if (!scalingFactor.Equals(1))
                {
                    int seconds;
                    // Each duration is scaled and rounded to whole seconds, and the record is
                    // modified in place, so processing the same object twice scales it twice. For
                    // example, a factor of 0.5 turns 600 seconds of monitor standby into 300.
                    seconds = Convert.ToInt32(savingsRecord.MonitorStandby.TotalSeconds * scalingFactor);
                    savingsRecord.MonitorStandby = new TimeSpan(0, 0, seconds);
                    seconds = Convert.ToInt32(savingsRecord.ComputerStandby.TotalSeconds * scalingFactor);
                    savingsRecord.ComputerStandby = new TimeSpan(0, 0, seconds);
                    seconds = Convert.ToInt32(savingsRecord.ComputerOff.TotalSeconds * scalingFactor);
                    savingsRecord.ComputerOff = new TimeSpan(0, 0, seconds);
                    savingsRecord.PowerSaved = savingsRecord.PowerSaved * scalingFactor;

                    seconds = Convert.ToInt32(savingsRecord.WinMonitorStandby.TotalSeconds * scalingFactor);
                    savingsRecord.WinMonitorStandby = new TimeSpan(0, 0, seconds);
                    seconds = Convert.ToInt32(savingsRecord.WinComputerStandby.TotalSeconds * scalingFactor);
                    savingsRecord.WinComputerStandby = new TimeSpan(0, 0, seconds);
                    seconds = Convert.ToInt32(savingsRecord.WinComputerOff.TotalSeconds * scalingFactor);
                    savingsRecord.WinComputerOff = new TimeSpan(0, 0, seconds);
                    savingsRecord.WindowsPowerSaved = savingsRecord.WindowsPowerSaved * scalingFactor;
                }
                // In windowed mode the cost is looked up by the record's PowerCostId; an id
                // missing from the table throws KeyNotFoundException.
                costForRecord = _powerCosts[savingsRecord.PowerCostId];
            }
            else
            {
                costForRecord = savingsRecord.CostPerKwHValue;
            }
            // The first record for a workstation creates its totals entry.
            if (!_workstationTotals.ContainsKey(savingsRecord.WorkstationIdCode))
            {
                wksPowerValues = new WorkstationPowerValues();
                _workstationTotals[savingsRecord.WorkstationIdCode] = wksPowerValues;
            }
            else
                wksPowerValues = _workstationTotals[savingsRecord.WorkstationIdCode];

            // Windows time totals are added unconditionally; only the Windows power and cost
            // depend on the include flag below.
            wksPowerValues.MonitorStandbyTime += savingsRecord.MonitorStandby;
            wksPowerValues.ComputerStandbyTime += savingsRecord.ComputerStandby;
            wksPowerValues.ComputerOff += savingsRecord.ComputerOff;
            wksPowerValues.WindowsMonitorStandBy += savingsRecord.WinMonitorStandby;
            wksPowerValues.WindowsComputerStandby += savingsRecord.WinComputerStandby;
            wksPowerValues.WindowsComputerOff += savingsRecord.WinComputerOff;

            wksPowerValues.AccumulatedPowerSaved += savingsRecord.PowerSaved;
            // Cost of savings is power saved times cost per kWh, so 2.5 saved at 0.2 per kWh adds
            // 0.5.
            wksPowerValues.AccumulatedSavings += savingsRecord.PowerSaved * costForRecord;

            bool includeWinPowerPlan = _reportGenerationArgs.m_bIncludeWinPowerPlan;
            if (includeWinPowerPlan)
            {
                wksPowerValues.AccumulatedPowerSaved += savingsRecord.WindowsPowerSaved;
                wksPowerValues.AccumulatedSavings += savingsRecord.WindowsPowerSaved * costForRecord;
            }
        }

        /// <summary>
        /// Mirrors ProcessSavingsRecord for consumption, with the same weekday filter and window
        /// scaling, but only PowerConsumed is scaled and accumulated.
        /// </summary>
        public void ProcessConsumptionRecord(PowerConsumptionSummary consumptionRecord)
        {
            WorkstationPowerValues wksPowerValues;
            double costForPeriod = 0;
            if (_reportGenerationArgs.m_bReportOnEventsBetween)
            {
                if (!_reportGenerationArgs.m_csReportWeekDays.Contains(((int)consumptionRecord.SummaryDate.DayOfWeek).ToString()))
                    return;
                 double scalingFactor = GetScalingFactor(consumptionRecord);
            if (scalingFactor.Equals(0))
                return;
            if (!scalingFactor.Equals(1))
            {
                consumptionRecord.PowerConsumed *= scalingFactor;
            }
            costForPeriod = _powerCosts[consumptionRecord.PowerCostId];
            }
            else
            {
                costForPeriod = consumptionRecord.CostPerKwHValue;
            }
            if (!_workstationTotals.ContainsKey(consumptionRecord.WorkstationIdCode))
            {
                wksPowerValues = new WorkstationPowerValues();
                _workstationTotals[consumptionRecord.WorkstationIdCode] = wksPowerValues;
            }
            else
                wksPowerValues = _workstationTotals[consumptionRecord.WorkstationIdCode];

            wksPowerValues.AccumulatedPowerConsumed += consumptionRecord.PowerConsumed;
            wksPowerValues.AccumulatedConsumptions += consumptionRecord.PowerConsumed * costForPeriod;
        }

        /// <summary>
        /// Cost per kWh keyed by power cost id; read only in windowed mode.
        /// </summary>
        internal void SetPowerCostInfo(Dictionary<int, float> powerCosts)
        {
            _powerCosts = powerCosts;
        }


        /// <summary>
        /// Workstation info keyed by id code; it supplies the last event time for records whose end
        /// minute is zero.
        /// </summary>
        internal void SetWorkstationInfo(Dictionary<int, PowerSaveWorkstationInfo> workstationInfo)
        {
            _workstationInfo = workstationInfo;
        }


        public ReportGenerationArgs ReportGenerationArguments
        {
            set{_reportGenerationArgs = value;}
        }
        private Dictionary<int, float> _powerCosts;
        private ReportGenerationArgs _reportGenerationArgs;
        private Dictionary<int, PowerSaveWorkstationInfo> _workstationInfo;
        private EPowerSaveMode _PowerSaveReportMode;

        /// <summary>
        /// Returns the share of a record's minute span that lies inside the report window.
        /// </summary>
        private double GetScalingFactor(WorkstationPowerRecord workstationPowerRecord)
        {
            // Start and end are minutes after midnight turned into times of day; any fractional
            // minutes are truncated by the int cast.
            TimeSpan savingsStartTime = new TimeSpan(0,(int)workstationPowerRecord.StartMinutes, 0);
            TimeSpan savingsEndTime = new TimeSpan(0,(int)workstationPowerRecord.EndMinutes, 0);
            // An end of zero is replaced by the time of day of the workstation's last event when
            // that workstation is known.
            if (savingsEndTime == TimeSpan.Zero && _workstationInfo.ContainsKey(workstationPowerRecord.WorkstationIdCode))
            {
                savingsEndTime = _workstationInfo[workstationPowerRecord.WorkstationIdCode].LastEventTime.TimeOfDay;
            }
            TimeSpan savingsSpan = savingsEndTime - savingsStartTime;
            TimeSpan applicableSpan = TimeSpan.Zero;
            // A zero-length span returns 0, which makes callers drop the record and avoids
            // dividing by zero.
            if (savingsSpan == TimeSpan.Zero)
                return 0;

            
            // A window whose start is later than its end wraps past midnight and is split into two
            // parts. For example, a record from 21:00 to 23:00 (120 minutes) against a 22:00 to
            // 06:00 window overlaps 22:00 to 24:00 for 60 minutes and 00:00 to 06:00 not at all,
            // giving 60 / 120 = 0.5.
            if (_reportGenerationArgs.m_startTime > _reportGenerationArgs.m_endTime)
            {
                // Reporting timeframe will be 12-24/day of week
                // and 00-reportsEndTime/day of week + 1
                TimeSpan startTime = new TimeSpan(24,0, 0);
                TimeSpan endTime = new TimeSpan(0, 0, 0);
                applicableSpan = GetApplicableTimeSpan(savingsStartTime, savingsEndTime, _reportGenerationArgs.m_startTime, startTime);
                applicableSpan = applicableSpan + GetApplicableTimeSpan(savingsStartTime, savingsEndTime, endTime, _reportGenerationArgs.m_endTime);
            }
            else
            {
                applicableSpan = GetApplicableTimeSpan(savingsStartTime, savingsEndTime, _reportGenerationArgs.m_startTime, _reportGenerationArgs.m_endTime);
            }
            return applicableSpan.TotalMinutes / savingsSpan.TotalMinutes;
        }

        /// <summary>
        /// Returns the overlap of the record interval with the report interval, or zero when they
        /// do not meet; intervals that only touch at an end count as not meeting. For example, a
        /// record from 08:00 to 12:00 and a window from 09:00 to 17:00 take the first branch and
        /// give 3 hours.
        /// </summary>
        private TimeSpan GetApplicableTimeSpan(TimeSpan savingsStartTime, TimeSpan savingsEndTime, TimeSpan reportsStartTime, TimeSpan reportsEndTime)
        {
            TimeSpan applicableSpan = TimeSpan.Zero;

            if (savingsEndTime <= reportsStartTime || savingsStartTime >= reportsEndTime)
            {
                return applicableSpan;
            }            

            // The four branches cover a record that starts before the window, ends after it, lies
            // inside it or covers it; equal bounds fall into the first two branches.
            if (savingsStartTime <= reportsStartTime && savingsEndTime <= reportsEndTime)
            {
                applicableSpan = savingsEndTime - reportsStartTime;
            }
            else if (savingsStartTime >= reportsStartTime && savingsEndTime >= reportsEndTime)
            {
                applicableSpan = reportsEndTime - savingsStartTime;
            }
            else if (savingsStartTime > reportsStartTime && savingsEndTime < reportsEndTime)
            {
                applicableSpan = savingsEndTime - savingsStartTime;
            }
            else if (savingsStartTime < reportsStartTime && savingsEndTime > reportsEndTime)
            {
                applicableSpan = reportsEndTime - reportsStartTime;
            }
            
            
            return applicableSpan;
        }
    }
}
