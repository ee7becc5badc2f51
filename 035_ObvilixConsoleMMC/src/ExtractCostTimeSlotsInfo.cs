using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    class ExtractCostTimeSlotsInfo
    {
        /// <summary>
        /// This returns the first Weekday which has at least one single cost event defined. 
        /// </summary>
        /// <param name="lstCostEvent"></param>
        /// <returns></returns>
        private static int GetDayOfWeekWithAtleastOneConstEvent(List<EnergyCostEvent> lstCostEvent)
        {
            int defaultDayOfTheWeek = 0;
            for (int index = 0; index < 7; index++)
            {
                foreach (EnergyCostEvent eceItem in lstCostEvent)
                {
                    if ((eceItem.Weekdays & (1 << index)) > 0)
                    {
                        return index;
                    }
                } 
            }
            return defaultDayOfTheWeek;
        }

        public static WeekdaysCostTimeSlots ExtractCostTimeSlotsInfoFromCostEvents(List<EnergyCostEvent> lstCostEvent)
        {
            WeekdaysCostTimeSlots weekdaysCostTimeSlots = new WeekdaysCostTimeSlots();
            if (lstCostEvent.Count == 0)
            {
                return weekdaysCostTimeSlots;
            }
            int startDayOfTheWeek = GetDayOfWeekWithAtleastOneConstEvent(lstCostEvent);            
            int dayOfTheWeek = startDayOfTheWeek;
            int powerCostId = 0;
            float powerCost = 0;
            do
            {
                DaysOfTheWeek daysOfTheWeek = (DaysOfTheWeek)Math.Pow(2, dayOfTheWeek);
                SortedList<int, PowerCostDetails> sortedStartTimePerDay = GetSortedStartTimePerDay(lstCostEvent, daysOfTheWeek);
                DayCostTimeSlots dayCostTime = new DayCostTimeSlots();
                dayCostTime.DaysOfTheWeek = daysOfTheWeek;
                int startTime = 0;
                for (int index = 0; index <= sortedStartTimePerDay.Keys.Count; index++)
                {
                    if ((sortedStartTimePerDay.Keys.Count != index) && sortedStartTimePerDay.Keys[index] == 0)
                    {
                        powerCostId = sortedStartTimePerDay.Values[index].PowerCostId;
                        powerCost = sortedStartTimePerDay.Values[index].PowerCost;
                        continue;
                    }
                    CostTimeSlot costTimeSlot = new CostTimeSlot();
                    costTimeSlot.PowerCostId = powerCostId;
                    costTimeSlot.PowerCost = powerCost;                    
                    costTimeSlot.StartTimeInMinutes = startTime;
                    if (sortedStartTimePerDay.Keys.Count == index)
                    {
                        costTimeSlot.EndTimeInMinutes = SDKConstants.MINUTES_PER_DAY;
                    }
                    else
                    {
                        costTimeSlot.EndTimeInMinutes = sortedStartTimePerDay.Keys[index];
                        startTime = costTimeSlot.EndTimeInMinutes;
                        powerCostId = sortedStartTimePerDay.Values[index].PowerCostId;
                        powerCost = sortedStartTimePerDay.Values[index].PowerCost;
                    }
                    dayCostTime.CostTimeSlots.Add(costTimeSlot);
                }
                weekdaysCostTimeSlots.AddDayCostTimeSlots(dayCostTime);
                dayOfTheWeek++;
                if (dayOfTheWeek == 7)
                {
                    dayOfTheWeek = 0;
                }
            }
            while (dayOfTheWeek != startDayOfTheWeek);            
            // This should be the day which we have processed before the startDayOfTheWeek
            DaysOfTheWeek dayOfWeek = (DaysOfTheWeek)Math.Pow(2, dayOfTheWeek);
            // Update the first event power cost id to the last processed power cost Id (which was at the end of startDayOfTheWeek)
            if (!GetSortedStartTimePerDay(lstCostEvent, dayOfWeek).ContainsKey(0))
            {
                weekdaysCostTimeSlots.UpdateFirstEventPowerCostId(dayOfWeek, powerCostId, powerCost);
            }
            return weekdaysCostTimeSlots;
        }

        private static SortedList<int, PowerCostDetails> GetSortedStartTimePerDay(List<EnergyCostEvent> lstCostEvent, DaysOfTheWeek Day)
        {
            SortedList<int, PowerCostDetails> lstStartTimeAndCost = new SortedList<int, PowerCostDetails>();
            foreach (EnergyCostEvent eceItem in lstCostEvent)
            {
                if ((eceItem.Weekdays & (int)Day) > 0)
                {
                    lstStartTimeAndCost.Add(eceItem.StartTime, new PowerCostDetails() { PowerCostId = eceItem.PowerCostId, PowerCost = eceItem.Cost });
                }
            }
            return lstStartTimeAndCost;
        }
    }

    public class CostTimeSlot
    {
        /// <summary>
        /// Power Cost Id
        /// </summary>
        public int PowerCostId { get; set; }
        /// <summary>
        /// Cost in cents per KWh
        /// </summary>
        public float PowerCost { get; set; }
        /// <summary>
        /// Start Time in number of minutes from 12 midnight
        /// </summary>
        public int StartTimeInMinutes { get; set; }
        /// <summary>
        /// End Time in number of minutes from midnight
        /// </summary>
        public int EndTimeInMinutes { get; set; }

        public CostTimeSlot()
        {
            PowerCostId = 1;
            PowerCost = 0.09F;
            StartTimeInMinutes = 0;
            EndTimeInMinutes = SDKConstants.MINUTES_PER_DAY;
        }
    }

    public class DayCostTimeSlots
    {
        public DaysOfTheWeek DaysOfTheWeek { get; set; }
        // Cost Time Slots of a particular day
        public List<CostTimeSlot> CostTimeSlots { get; set; }

        public DayCostTimeSlots()
        {
            CostTimeSlots = new List<CostTimeSlot>();
        }
    }
    
    /// <summary>
    /// This class will contain the cost time slots for all the 7 week days
    /// Cost time slots are defined in terms of minutes from mid night of the day
    /// The structure of this class will enable fast retrieval of PowerCostId 
    /// based on time during a day
    /// </summary>
    public class WeekdaysCostTimeSlots
    {
        Dictionary<DaysOfTheWeek, DayCostTimeSlots> _Data;
        public Dictionary<DaysOfTheWeek, DayCostTimeSlots> Data
        {
            get { return _Data; }
        }
        public WeekdaysCostTimeSlots()
        {
            _Data = new Dictionary<DaysOfTheWeek, DayCostTimeSlots>();
        }
        public void AddDayCostTimeSlots(DayCostTimeSlots dayCostTimeSlots)
        {
            if (!_Data.ContainsKey(dayCostTimeSlots.DaysOfTheWeek))
            {
                _Data.Add(dayCostTimeSlots.DaysOfTheWeek, dayCostTimeSlots);
            }
        }

        internal void UpdateFirstEventPowerCostId(DaysOfTheWeek dayOfTheWeek, int powerCostId, float powerCost)
        {
            if (_Data.ContainsKey(dayOfTheWeek) && _Data[dayOfTheWeek].CostTimeSlots.Count > 0)
            {
                _Data[dayOfTheWeek].CostTimeSlots[0].PowerCostId = powerCostId;
                _Data[dayOfTheWeek].CostTimeSlots[0].PowerCost = powerCost;
            }
        }
    }

    public class CostTimeSplit
    {
        public DateTime EventTime;
        public int PowerCostId;
        public float PowerCost;
    }

    public class PowerCostDetails
    {
        public int PowerCostId;
        public float PowerCost;
    }

}
