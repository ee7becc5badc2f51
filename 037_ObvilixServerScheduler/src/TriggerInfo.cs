using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// KnownType lists the subclasses that the serializer may meet where a TriggerInfo is declared.
    /// </summary>
    [Serializable]
    [KnownType(typeof(ScheduledTriggerInfo))]
    [KnownType(typeof(FixedTimeTriggerInfo))]
    [KnownType(typeof(DailyTriggerInfo))]
    [KnownType(typeof(WeeklyTriggerInfo))]
    [KnownType(typeof(MonthlyTriggerInfo))]
    [KnownType(typeof(YearlyTriggerInfo))]
	/// <summary>
	/// 	Base class for the Trigger Info. Represents the event schedule
	/// 	information for any given action
	/// </summary>
	public abstract class TriggerInfo
	{
        public DateTime EventStartTime { get; protected set; }
        public DateTime? EventEndTime { get ; protected set ; }
        public int EventDuration { get; protected set ; }

        public DateTime NextRunTime { get; set; }


		/// <summary>
		/// 	Constructs a new Trigger Info object
		/// </summary>
		/// <param name = "eventStartTime">Start date and time of the schedule</param>
		protected TriggerInfo(DateTime? eventStartTime, DateTime? eventEndTime, int eventDuration)
		{          
		    // A missing start means the schedule begins when the trigger is built.
		    if(eventStartTime == null)
		        eventStartTime = DateTime.Now;
            // Rebuilding from the parts drops milliseconds and sub-second ticks, so later equality
            // and ordering checks compare whole seconds only.
            EventStartTime = new DateTime(eventStartTime.Value.Year, eventStartTime.Value.Month, eventStartTime.Value.Day, eventStartTime.Value.Hour, eventStartTime.Value.Minute, eventStartTime.Value.Second);
            if (eventEndTime != null)
                EventEndTime = new DateTime(eventEndTime.Value.Year, eventEndTime.Value.Month, eventEndTime.Value.Day, eventEndTime.Value.Hour, eventEndTime.Value.Minute, eventEndTime.Value.Second);
            else
                EventEndTime = null;
            EventDuration = eventDuration;
		}
	}

    [Serializable]
    public class FixedTimeTriggerInfo : ScheduledTriggerInfo
    {
        public FixedTimeTriggerInfo(DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
        }

        #region ScheduledTriggerInfo members

        /// <summary>
        /// A fixed-time trigger has one occurrence, so the instance cap is turned off and only the
        /// one-year window limits it.
        /// </summary>
        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = -1; // create instances under 1 year
            // Instances are made at most one year ahead, or up to the event end if that comes
            // sooner.
            DateTime endTime = DateTime.Now.AddYears(1); //set endTime as 1 year
            if(EventEndTime != null)
            {
                if(endTime > EventEndTime.Value)
                {
                    endTime = EventEndTime.Value;
                }
            }
            
            return CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);
        }

        /// <summary>
        /// Yields the single occurrence only when the requested start precedes the event start and
        /// the end reaches it; otherwise null.
        /// </summary>
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            // return null if time diff is less than zero
            TimeSpan ts = endTime.Subtract(EventStartTime);
            if (ts.Ticks < 0)
                return null;

            // A start at or after the event start means the one occurrence is past or already
            // covered, so nothing is returned.
            if(startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }
            else
            {
                return null;
            }

            List<EventInstance> instanceList = new List<EventInstance>();
            instanceList.Add(new EventInstance(EventStartTime, EventDuration, actionsList));

            PrintInstanceDetails(instanceList);

            return instanceList;
        }

        #endregion
    }

    /// <summary>
    /// 	Daily schedule trigger information
    /// </summary>
    [Serializable]
    public class DailyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// 	Interval for the action, can be [1, 365] days.
        /// </summary>
        public int DaysInterval { get; private set; }

        public DailyTriggerInfo(int daysInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            // validation of daysInterval done by the caller
            DaysInterval = daysInterval;
        }


        #region ScheduledTriggerInfo members

        /// <summary>
        /// Capped both by Scheduler.MAX_INSTANCES_COUNT and by a one-year window; the cap is
        /// cleared afterwards so later calls are not limited.
        /// </summary>
        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT; // create instances up to this count
            DateTime endTime = DateTime.Now.AddYears(1); //set endTime as 1 year as that is maximum time period for which instances are created
            if (EventEndTime != null)
            {
                if (endTime > EventEndTime.Value)
                {
                    endTime = EventEndTime.Value;
                }
            }
            
            var createdInstances = CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);

            MAX_INSTANCES_COUNT = -1; // reset the count as it is no longer needed

            return createdInstances;
        }

        // either returning list upto the given endTime or return atleast 1 instance
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            // Before the first occurrence the series starts at the event start itself.
            if (startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }
            else if (startTime > EventStartTime) // caluclate the startDate according to interval
            {
                // Keeps the original time so a start later in the day than the event time moves
                // past today's occurrence.
                DateTime modifiedStart = startTime;
                int extraDays = 0;
                startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                // E.g. event on day 0, interval 3, request on day 7: 7 % 3 = 1 so 2 extra days
                // give day 9, the next day in the series.
                TimeSpan ts = startTime.Date.Subtract(EventStartTime.Date);
                if (ts.Days % DaysInterval != 0)
                    extraDays = DaysInterval - ts.Days % DaysInterval;
                // On a series day, if the event time has already passed today's occurrence falls
                // behind the start and the next one is a full interval later.
                if (modifiedStart > startTime && extraDays == 0)
                    extraDays = DaysInterval;

                startTime = startTime.AddDays(extraDays);
            }

            TimeSpan timeSpan = endTime.Subtract(startTime);
            // Return null if the end time is before the start time
            if (timeSpan.Ticks < 0)
                return null;
            
            // Day arithmetic uses the current thread culture's calendar, so results follow the
            // culture of the calling thread.
            var calendar = Thread.CurrentThread.CurrentCulture.Calendar;

            List<EventInstance> instanceList = new List<EventInstance>();

            var currentDay = calendar.GetDayOfWeek(startTime);

            DateTime tm = startTime; // tm points to current day

            // The end is inclusive; an occurrence falling exactly on endTime is kept.
            while (tm <= endTime)
            {
                instanceList.Add(new EventInstance(tm, EventDuration, actionsList));

                // If maxInstancesCount = -1, there is no checking for number of instances in the list, 
                // if the count value of list is larger than some positive number then breaking the loop
                if (maxInstancesCount != -1 && maxInstancesCount == instanceList.Count)
                    break;
                
                // Advance by the day interval
                tm = calendar.AddDays(tm, DaysInterval);
            }
            
            PrintInstanceDetails(instanceList);

            return instanceList;
        }

       #endregion
    }

    /// <summary>
    /// 	Monthly schedule trigger information
    /// </summary>
    [Serializable]
    public class MonthlyTriggerInfo : ScheduledTriggerInfo
    {
        public int DayOfMonth { get; private set; }
        public Obvilix.Console.SDK.WhichWeek WeekOfTheMonth { get; private set; }
        public Obvilix.Console.SDK.DaysOfTheWeek Day { get; private set; }
        public Obvilix.Console.SDK.MonthsOfTheYear Months { get; set; }
        MonthlyTriggerCategory TriggerCategory { get; set; }

        /// <summary>
 		/// 	Constructs a MonthlyTriggerInfo,
        ///     based on the day of the month on which action should be scheduled.
		/// </summary>	
        /// <param name = "dayOfMonth">Day of the month to schedule the action</param>
        /// <param name = "months">Months of the year to schedule the action</param>
		/// <param name = "eventStartTime">Start date and time of the schedule</param>
		public MonthlyTriggerInfo(int dayOfMonth, Obvilix.Console.SDK.MonthsOfTheYear months = Obvilix.Console.SDK.MonthsOfTheYear.January | Obvilix.Console.SDK.MonthsOfTheYear.February | Obvilix.Console.SDK.MonthsOfTheYear.March | Obvilix.Console.SDK.MonthsOfTheYear.April | Obvilix.Console.SDK.MonthsOfTheYear.May | Obvilix.Console.SDK.MonthsOfTheYear.June | Obvilix.Console.SDK.MonthsOfTheYear.July | Obvilix.Console.SDK.MonthsOfTheYear.August | Obvilix.Console.SDK.MonthsOfTheYear.September | Obvilix.Console.SDK.MonthsOfTheYear.October | Obvilix.Console.SDK.MonthsOfTheYear.November | Obvilix.Console.SDK.MonthsOfTheYear.December, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base (eventStartTime, eventEndTime, eventDuration)
       {
           // Day-of-month schedules also set every week and day flag.
           TriggerCategory = MonthlyTriggerCategory.OnDayOfTheMonth;
           DayOfMonth = dayOfMonth;
           Months = months;
           
           // all days and weeks for this category
           Day = Obvilix.Console.SDK.DaysOfTheWeek.Wednesday | Obvilix.Console.SDK.DaysOfTheWeek.Friday | Obvilix.Console.SDK.DaysOfTheWeek.Tuesday | Obvilix.Console.SDK.DaysOfTheWeek.Monday | Obvilix.Console.SDK.DaysOfTheWeek.Thursday | Obvilix.Console.SDK.DaysOfTheWeek.Sunday | Obvilix.Console.SDK.DaysOfTheWeek.Saturday;
           WeekOfTheMonth = Obvilix.Console.SDK.WhichWeek.First | Obvilix.Console.SDK.WhichWeek.Fifth | Obvilix.Console.SDK.WhichWeek.Last | Obvilix.Console.SDK.WhichWeek.Second | Obvilix.Console.SDK.WhichWeek.Fourth | Obvilix.Console.SDK.WhichWeek.Third;
       }

       /// <summary>
       /// 	Constructs a MonthlyTriggerInfo , 
       ///     based on which day of which week of the month
       ///     on which action should be scheduled.
       /// </summary>
       /// <param name = "week">Week of the month</param>
       /// <param name = "day">Day of the week</param>
       /// <param name = "months">Months of the year to schedule the action</param>
       /// <param name = "eventStartTime">Start date and time of the schedule</param>
       public MonthlyTriggerInfo(Obvilix.Console.SDK.WhichWeek week, Obvilix.Console.SDK.DaysOfTheWeek day,
                                 Obvilix.Console.SDK.MonthsOfTheYear months = Obvilix.Console.SDK.MonthsOfTheYear.January | Obvilix.Console.SDK.MonthsOfTheYear.February | Obvilix.Console.SDK.MonthsOfTheYear.March | Obvilix.Console.SDK.MonthsOfTheYear.April | Obvilix.Console.SDK.MonthsOfTheYear.May | Obvilix.Console.SDK.MonthsOfTheYear.June | Obvilix.Console.SDK.MonthsOfTheYear.July | Obvilix.Console.SDK.MonthsOfTheYear.August | Obvilix.Console.SDK.MonthsOfTheYear.September | Obvilix.Console.SDK.MonthsOfTheYear.October | Obvilix.Console.SDK.MonthsOfTheYear.November | Obvilix.Console.SDK.MonthsOfTheYear.December, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
           : base(eventStartTime, eventEndTime, eventDuration)
       {
           TriggerCategory = MonthlyTriggerCategory.OnDayOfTheWeek;
           WeekOfTheMonth = week;
           Day = day;
           Months = months;
       }

        #region ScheduledTriggerInfo members

        // this creates instances for 3 years
        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT; // create instances up to this count
            DateTime endTime = DateTime.Now.AddYears(3); //set endTime as 3 years as that is maximum time period for which instances are created
            if (EventEndTime != null)
            {
                if (endTime > EventEndTime.Value)
                {
                    endTime = EventEndTime.Value;
                }
            }

            var createdInstances = CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);

            MAX_INSTANCES_COUNT = -1; // reset the count as it is no longer needed

            return createdInstances;
        }

        // this creates and returns the list of instances according to startTime and endTime.
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            if(startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }
            TimeSpan ts = endTime.Subtract(startTime);
            if (ts.Ticks < 0)
                return null;
            
            var calendar = Thread.CurrentThread.CurrentCulture.Calendar;
            List<EventInstance> instanceList = new List<EventInstance>();

            DateTime tm = startTime;
            DateTime specifiedStartTime = startTime;
            while (tm <= endTime)
            {
                var m = calendar.GetMonth(tm);
                var month = GetCorrespondingMonth(m);
                if (IsScheduledMonth(month))
                {
                    var scheduledTimeForTheMonth = GetActionFireTimeIfPossible(tm, specifiedStartTime, endTime);
                    if (scheduledTimeForTheMonth != null && scheduledTimeForTheMonth.Count > 0)
                    {
                        foreach (var scheduledTime in scheduledTimeForTheMonth)
                        {
                            instanceList.Add(new EventInstance(scheduledTime, EventDuration, actionsList));
                            // If maxInstancesCount = -1, there is no checking for number of instances in the list, 
                            // if the count value of list is larger than some positive number then breaking the loop
                            if (maxInstancesCount != -1 && maxInstancesCount == instanceList.Count)
                                break;
                        }

                        // Repeats the cap test so reaching it inside the inner loop also ends the
                        // month loop.
                        if (maxInstancesCount != -1 && maxInstancesCount == instanceList.Count)
                            break;
                    }
                }
                // Set Time back to event start time so that the seconds, mins etc are not carried over from proposed time,
                // and there is a generic start time for all tasks across months.
                tm = new DateTime(tm.Year, tm.Month, 1, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                // Move to the next month
                tm = tm.AddMonths(1);
            }

            PrintInstanceDetails(instanceList);

            return instanceList;
        }
        #endregion

        #region Scheduling Logic methods
        /// <summary>
        /// Returns null when the day of month is past this month's length or already behind the
        /// scan position, e.g. DayOfMonth 31 gives nothing in April.
        /// </summary>
        private List<DateTime> GetActionFireTimeIfPossible(DateTime currentDateTime, DateTime specifiedStartTime, DateTime endTime)
        {
            var returnDateList = new List<DateTime>();

            var calendar = Thread.CurrentThread.CurrentCulture.Calendar;
            if (TriggerCategory == MonthlyTriggerCategory.OnDayOfTheMonth)
            {
                int _daysInMonth = calendar.GetDaysInMonth(currentDateTime.Year, currentDateTime.Month);
                int _firstDayOfMonth = currentDateTime.Day;
                // A month lacking the requested day is skipped, not moved to its last day.
                if (DayOfMonth > _daysInMonth || _firstDayOfMonth > DayOfMonth)
                    return null;

                // format time with event start time, so the seconds, minutes, hours are not carried over to schedules,
                // and validate that fire time, not the scanned day, against the start and end
                var fireTime = new DateTime(currentDateTime.Year, currentDateTime.Month, DayOfMonth, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                if (specifiedStartTime <= fireTime && fireTime <= endTime)
                {
                    returnDateList.Add(fireTime);
                }
            }
            // if category is days of the week
            else if (TriggerCategory == MonthlyTriggerCategory.OnDayOfTheWeek)
            {
                int _month = currentDateTime.Month;
                // Scans day by day to the end of the month; weeks start on Sunday, matching
                // GetWeekOfTheMonth.
                while (currentDateTime.Month == _month)
                {
                    // Get which week of the month
                    var week = GetWeekOfTheMonth(currentDateTime);
                    // Get total number of weeks in a month
                    var numberOfWeeksInMonth = Weeks(currentDateTime.Year, currentDateTime.Month);

                    if (IsScheduledWeek(week, numberOfWeeksInMonth))
                    {
                        DaysOfTheWeek day = GetCorrespondingDay(currentDateTime.DayOfWeek);
                        bool bDone = false;
                        while (!bDone)
                        {
                            day = GetCorrespondingDay(currentDateTime.DayOfWeek);
                            if (IsScheduledDay(day))
                            {
                                // Get new current tm and validate
                                if (IsValidFireTime(ref currentDateTime, specifiedStartTime, endTime))
                                {
                                    returnDateList.Add(currentDateTime);
                                }
                            }
                            currentDateTime = currentDateTime.AddDays(1);
                            // Sunday begins a new week, so the day loop stops there and the week
                            // test runs again.
                            if ((currentDateTime.DayOfWeek == DayOfWeek.Sunday) || currentDateTime.Month != _month)
                            {
                                // If passed Saturday, i.e must be starting new week
                                bDone = true;
                            }
                        }
                    }
                    else
                    {
                        // Week is not scheduled, so move to the start of the next week:
                        // up to the next Sunday, or one whole week if already on Sunday
                        if (currentDateTime.DayOfWeek != DayOfWeek.Sunday)
                        {
                            while (currentDateTime.DayOfWeek != DayOfWeek.Sunday)
                            {
                                currentDateTime = currentDateTime.AddDays(1);
                            }
                        }
                        else
                        {
                            currentDateTime = calendar.AddWeeks(currentDateTime, 1);
                        }
                    }
                }
            }
            return returnDateList;
        }

        /// <summary>
        /// May move currentDateTime to the event time on its date; rejects dates before the
        /// requested start or after the end.
        /// </summary>
        private bool IsValidFireTime(ref DateTime currentDateTime, DateTime specifiedStartTime, DateTime endTime)
        {
            // Whenever currentDateTime is not event's start time on particular day, assume currentDay to be invalid day so as to force recalculation with EventStartTime
            // This makes sure that correct time with respect to event start time is fetched when all the days in recurring weeks are scanned

            if (currentDateTime > EventStartTime)  // equality should never reach here as the time is always formatted with event start time while returning
            {
                // Set currentDateTime to contain the date with the event start time
                currentDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                if (specifiedStartTime > currentDateTime || currentDateTime > endTime)
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsScheduledMonth(MonthsOfTheYear month)
        {
            // True only when this month's flag is among the set Months flags.
            var result = (month == (month & Months));

            return result;
        }

        // numberOfWeeksInMonth : number of weeks in a given month
        private bool IsScheduledWeek(WhichWeek week, int numberOfWeeksInMonth)
        {
            var result = false;
            if (WeekOfTheMonth == WhichWeek.Last)
            {
                // In a month of five weeks the last week is the fifth one, otherwise it is the sixth one
                WhichWeek lastWeekToCheckWith = (numberOfWeeksInMonth == 5 ? WhichWeek.Fifth : WhichWeek.Last);
                result = (week == lastWeekToCheckWith);
            }
            else if (WeekOfTheMonth == WhichWeek.AllWeeks)
            {
                result = true;
            }
            else
            {
                result = (week == (WeekOfTheMonth & week));
            }
            return result;
        }

        private bool IsScheduledDay(DaysOfTheWeek day)
        {
            bool result = false;
            if (Day == DaysOfTheWeek.AllDays)
            {
                result = true;
            }
            else
            {
                result = (day == (Day & day));
            }
            return result;
        }

        // Returns WhichWeek type
        private WhichWeek GetWeekOfTheMonth(DateTime currentDateTime)
        {
            var current = Thread.CurrentThread.CurrentCulture.Calendar;

            var firstDayOfTheMonth = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
            var firstWeekOfTheMonth = current.GetWeekOfYear(firstDayOfTheMonth, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            
            // Sunday-first week numbers relative to the month, e.g. with the 1st on Saturday the
            // 2nd is in week 2.
            var weekOfTheMonth = current.GetWeekOfYear(currentDateTime, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday) - firstWeekOfTheMonth + 1;

            return GetCorrespondingWeekOfTheMonth(weekOfTheMonth);
        }

        /// <summary>
        /// Counts calendar weeks touched by the month, partial ones included; e.g. 31 days starting
        /// Saturday: 1 day in the first week, 30/7 = 4.29 + 1, rounded up to 6.
        /// </summary>
        public static int Weeks(int year, int month)
        {
            int DaysInFirstWeek = 0;
            DateTime d = new DateTime(year, month, 1);
            int num = (int)d.DayOfWeek;

            // Days left in the first Sunday-based week; 0 when the month starts on Sunday, i.e. a
            // full first week.
            DaysInFirstWeek = (DaysInFirstWeek + 7 - num) % 7;

            double days = DateTime.DaysInMonth(year, month) - DaysInFirstWeek;
            double weeks = days / 7.0;
            if (DaysInFirstWeek != 0)
            {
                weeks += 1;
            }

            return (int)System.Math.Ceiling(weeks);
        }
        #endregion
    }

    /// <summary>
    /// 	Base class for Scheduled Trigger
    /// </summary>
    [Serializable]
	public abstract class ScheduledTrigger : Trigger
	{
        public abstract void GetActivityDuringTimeSpan();
        public abstract EventInstance GetNextEvent( TimeSpan tSpan );
	}

    [Serializable]
    /// <summary>
    /// 	Base class for Fixed Time Schedule event. 
    /// </summary>
    internal class FixedTimeScheduleEvent : ScheduledTrigger
    {
        public override void GetActivityDuringTimeSpan()
        {
            throw new NotImplementedException("GetActivityDuringTimeSpan not implemented");
        }

        public override EventInstance GetNextEvent(TimeSpan tSpan)
        {
            throw new NotImplementedException("GetNextEvent not implemented");

        }

        public override DateTime? GetNextFireTime()
        {
            return DateTime.Now;
        }

     }

    /// <summary>
    /// 	Base class that can represent different types of triggers
    /// </summary>
    [Serializable]
	public abstract class Trigger
	{
		/// <summary>
		/// 	Abstract method used to get the next fire time for the trigger
		/// </summary>
		/// <returns>Returns the next event fire time</returns>
		public abstract DateTime? GetNextFireTime();

        /// <summary>
        /// 	Represents the current state of the trigger. 
        /// </summary>
        public InternalTriggerState State { get; set; }

        /// <summary>
        /// 	Constructs a trigger, by setting the state the Pending
        /// </summary>
        internal Trigger()
        {
            // Every trigger starts pending until the scheduler changes its state.
            State = InternalTriggerState.Pending;
        }

	}
}
