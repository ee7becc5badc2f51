/*
 * Turns recurring trigger definitions into time-ordered lists of EventInstance objects, each
 * carrying the trigger's duration and action list. The abstract base holds the shared window logic
 * and the conversions between the SDK's week, day and month enums and .NET or integer values,
 * while WeeklyTriggerInfo and YearlyTriggerInfo each implement both expansion entry points.
 * Callers either pass an explicit window with an optional count cap to CreateEventInstances, or
 * call CreateDeafultNumberOfInstances. That method starts at the current time and copies
 * Scheduler.MAX_INSTANCES_COUNT into a protected field only for the length of the call.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    [Serializable]
    public abstract class ScheduledTriggerInfo : TriggerInfo
    {
        /// <summary>
        /// Implementations return occurrences from the adjusted start up to endTime inclusive and
        /// stop once maxInstancesCount exist, where -1 means no limit. Both subclasses return null
        /// when endTime comes before the adjusted start.
        /// </summary>
        internal abstract List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1);

        /// <summary>
        /// Implementations build occurrences from now onward, limited by the scheduler-wide
        /// instance count.
        /// </summary>
        internal abstract List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList);

        /// <summary>
        /// A value of -1 means uncapped. Subclasses overwrite the field with
        /// Scheduler.MAX_INSTANCES_COUNT only while CreateDeafultNumberOfInstances runs, and set it
        /// back to -1 afterwards.
        /// </summary>
        protected int MAX_INSTANCES_COUNT = -1;

        protected ScheduledTriggerInfo(DateTime? eventStartTime, DateTime? eventEndTime, int eventDuration)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
        }

        /// <summary>
        /// The window starts at EventStartTime and ends at the earlier of one year from now and
        /// EventEndTime, with no count cap. Example: if EventEndTime is three months away the
        /// window closes there; if there is no EventEndTime it closes a year from now.
        /// </summary>
        internal List<EventInstance> CreateEventInstances(List<ActionDefinition> actionsList)
        {
            var endDateTime = DateTime.Now.AddYears(1);

            if (EventEndTime != null)
            {
                if (endDateTime > EventEndTime)
                {
                    endDateTime = EventEndTime.Value;
                }
            }

            return CreateEventInstances(EventStartTime, endDateTime, actionsList);
        }

        /// <summary>
        /// Creates a Tracing source for each call and writes one line per instance, giving its
        /// owner event ID and start time.
        /// </summary>
        protected void PrintInstanceDetails(List<EventInstance> instances)
        {
            Tracing t = new Tracing("CoreServer", "Scheduler");
            foreach (EventInstance eventInstance in instances)
            {
                var s = string.Format("\r\n EventName: {0}, FireTime: {1}", eventInstance.OwnerEventID, eventInstance.EventInstanceStartTime);
                t.Trace(s);
            }
        }

        /// <summary>
        /// Maps WhichWeek to a 1-based index in which Last becomes 6, after Fifth. First and any
        /// value not listed fall through to 1.
        /// </summary>
        protected int GetCorrespondingWeekOfTheMonth(WhichWeek currentWeek) 
        {
            var weekIndex = 1;
            switch (currentWeek)
            {
                case WhichWeek.Second:
                    weekIndex = 2;
                    break;
                case WhichWeek.Third:
                    weekIndex = 3;
                    break;
                case WhichWeek.Fourth:
                    weekIndex = 4;
                    break;
                case WhichWeek.Fifth:
                    weekIndex = 5;
                    break;
                case WhichWeek.Last:
                    weekIndex = 6;
                    break;
            }
            return weekIndex;
        }

        /// <summary>
        /// Converts a .NET DayOfWeek to the single matching DaysOfTheWeek flag. Sunday and any
        /// value not listed give Sunday.
        /// </summary>
        protected DaysOfTheWeek GetCorrespondingDay(DayOfWeek dayOfWeek)
        {
            var day = DaysOfTheWeek.Sunday;
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    day = DaysOfTheWeek.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    day = DaysOfTheWeek.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    day = DaysOfTheWeek.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    day = DaysOfTheWeek.Thursday;
                    break;
                case DayOfWeek.Friday:
                    day = DaysOfTheWeek.Friday;
                    break;
                case DayOfWeek.Saturday:
                    day = DaysOfTheWeek.Saturday;
                    break;
            }
            return day;
        }

        /// <summary>
        /// Reverses the mapping above: 2 to 5 map back and 6 gives Last, while any other integer,
        /// such as 0 or 7, gives First.
        /// </summary>
        protected WhichWeek GetCorrespondingWeekOfTheMonth(int currentWeek)
        {
            var week = WhichWeek.First;
            switch (currentWeek)
            {
                case 2:
                    week = WhichWeek.Second;
                    break;
                case 3:
                    week = WhichWeek.Third;
                    break;
                case 4:
                    week = WhichWeek.Fourth;
                    break;
                case 5:
                    week = WhichWeek.Fifth;
                    break;
                case 6:
                    week = WhichWeek.Last;
                    break;
            }
            return week;
        }

        /// <summary>
        /// Only single flags match a case, so a combined mask such as Monday|Tuesday falls to
        /// Sunday, just as Sunday itself does.
        /// </summary>
        protected DayOfWeek GetCorrespondingDay(DaysOfTheWeek dayOfWeek)
        {
            var day = DayOfWeek.Sunday;
            switch (dayOfWeek)
            {
                case DaysOfTheWeek.Monday:
                    day = DayOfWeek.Monday;
                    break;
                case DaysOfTheWeek.Tuesday:
                    day = DayOfWeek.Tuesday;
                    break;
                case DaysOfTheWeek.Wednesday:
                    day = DayOfWeek.Wednesday;
                    break;
                case DaysOfTheWeek.Thursday:
                    day = DayOfWeek.Thursday;
                    break;
                case DaysOfTheWeek.Friday:
                    day = DayOfWeek.Friday;
                    break;
                case DaysOfTheWeek.Saturday:
                    day = DayOfWeek.Saturday;
                    break;
            }
            return day;
        }

        /// <summary>
        /// Month numbers 2 to 12 map to their enum values. 1 and anything outside 1 to 12, such as
        /// 0 or 13, give January.
        /// </summary>
        protected MonthsOfTheYear GetCorrespondingMonth(int month)
        {
            var monthInYear = MonthsOfTheYear.January;
            switch (month)
            {
                case 2:
                    monthInYear = MonthsOfTheYear.February;
                    break;
                case 3:
                    monthInYear = MonthsOfTheYear.March;
                    break;
                case 4:
                    monthInYear = MonthsOfTheYear.April;
                    break;
                case 5:
                    monthInYear = MonthsOfTheYear.May;
                    break;
                case 6:
                    monthInYear = MonthsOfTheYear.June;
                    break;
                case 7:
                    monthInYear = MonthsOfTheYear.July;
                    break;
                case 8:
                    monthInYear = MonthsOfTheYear.August;
                    break;
                case 9:
                    monthInYear = MonthsOfTheYear.September;
                    break;
                case 10:
                    monthInYear = MonthsOfTheYear.October;
                    break;
                case 11:
                    monthInYear = MonthsOfTheYear.November;
                    break;
                case 12:
                    monthInYear = MonthsOfTheYear.December;
                    break;
            }
            return monthInYear;
        }

        /// <summary>
        /// Returns the 1-based month number. January and any value not listed give 1.
        /// </summary>
        protected int GetCorrespondingMonth(MonthsOfTheYear month)
        {
            var monthInYear = 1;
            switch (month)
            {
                case MonthsOfTheYear.February:
                    monthInYear = 2;
                    break;
                case MonthsOfTheYear.March:
                    monthInYear = 3;
                    break;
                case MonthsOfTheYear.April:
                    monthInYear = 4;
                    break;
                case MonthsOfTheYear.May:
                    monthInYear = 5;
                    break;
                case MonthsOfTheYear.June:
                    monthInYear = 6;
                    break;
                case MonthsOfTheYear.July:
                    monthInYear = 7;
                    break;
                case MonthsOfTheYear.August:
                    monthInYear = 8;
                    break;
                case MonthsOfTheYear.September:
                    monthInYear = 9;
                    break;
                case MonthsOfTheYear.October:
                    monthInYear = 10;
                    break;
                case MonthsOfTheYear.November:
                    monthInYear = 11;
                    break;
                case MonthsOfTheYear.December:
                    monthInYear = 12;
                    break;
            }
            return monthInYear;
        }
    }

    /// <summary>
    /// Recurs on the days set in the Days mask, once every WeeksInterval weeks. Weeks run Sunday to
    /// Saturday and are counted from the week that contains EventStartTime, and each instance uses
    /// EventStartTime's time of day.
    /// </summary>
    [Serializable]
    public class WeeklyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// Must be at least 1, because it is used as a modulus and WeeksInterval - 1 weeks are
        /// skipped after each emitted week.
        /// </summary>
        public int WeeksInterval { get; private set; }

        /// <summary>
        /// Bit mask of DaysOfTheWeek flags.
        /// </summary>
        public DaysOfTheWeek Days { get; private set; }

        /// <summary>
        /// By default every day of the week is set and every week counts. The times and duration
        /// are passed to TriggerInfo unchanged.
        /// </summary>
        public WeeklyTriggerInfo(DaysOfTheWeek days = DaysOfTheWeek.Monday | DaysOfTheWeek.Tuesday | DaysOfTheWeek.Wednesday | DaysOfTheWeek.Thursday | DaysOfTheWeek.Friday | DaysOfTheWeek.Saturday | DaysOfTheWeek.Sunday, int weeksInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            Days = days;
            WeeksInterval = weeksInterval;
        }

        /// <summary>
        /// The window runs from now to the earlier of one year ahead and EventEndTime, capped at
        /// the scheduler's instance count. The field goes back to -1 once the list is built.
        /// </summary>
        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            var endDateTime = DateTime.Now.AddYears(1);

            if (EventEndTime != null)
            {
                if (endDateTime > EventEndTime)
                {
                    endDateTime = EventEndTime.Value;
                }
            }

            var instances = CreateEventInstances(DateTime.Now, endDateTime, actionsList, MAX_INSTANCES_COUNT);
            MAX_INSTANCES_COUNT = -1;
            return instances;
        }

        /// <summary>
        /// A flag test that is true when every bit of currentDay is set in Days. Example: with Days
        /// = Monday|Wednesday it is true for Wednesday and false for Tuesday.
        /// </summary>
        private bool IsScheduledDay(DaysOfTheWeek currentDay)
        {
            return currentDay == (Days & currentDay);
        }

        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            // Weekdays and week arithmetic come from the calendar of the current thread's culture.
            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            var eventInstances = new List<EventInstance>();
            var currentCalendar = cultureInfo.Calendar;

            // Number of weeks to jump so that the first scanned week lies a whole number of
            // WeeksInterval weeks from the event's first week. A value of 0 means the current week
            // qualifies.
            var weekShift = 0;

            #region Adjust Start Time

            //Set start time
            if (startTime < EventStartTime)
            {
                // A request that begins before the event starts from EventStartTime itself, time
                // of day included.
                startTime = EventStartTime;
            }
            else if (startTime > EventStartTime)
            {
                //Fix start time considering EventStartTime
                var timeIncementFlag = startTime;
                // Keeps the requested date but takes the event's time of day, so every occurrence
                // fires at the same clock time.
                startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);

                //Calculate the number of weeks between the events first week and the week of the current event start time
                var firstEventWeekStart = EventStartTime.Date.AddDays(-(int)currentCalendar.GetDayOfWeek(EventStartTime));
                // Whole weeks between the Sunday-start week of EventStartTime and that of startTime,
                // counted across year boundaries.
                var startTimeWeek = (startTime.Date.AddDays(-(int)currentCalendar.GetDayOfWeek(startTime)) - firstEventWeekStart).Days / 7;

                // A count of 0 means the request falls in the event's first week, which always
                // lies on the interval.
                if (startTimeWeek > 0) //accounts for when the start time's week is the same as the event's start time or ahead (doesn't require shift)
                {
                    //Add correct amount of weeks to shift to the correct interval
                    if (startTimeWeek % WeeksInterval != 0)
                    {
                        // Example: with WeeksInterval 3 and startTimeWeek 4 the remainder is 1, so
                        // weekShift is 2 and expansion resumes in week 6. With startTimeWeek 6 no
                        // shift is needed.
                        weekShift = WeeksInterval - (startTimeWeek % WeeksInterval);
                    }
                }

                //If the week is already in then do not add shift
                if (timeIncementFlag > startTime && weekShift == 0)
                {
                    // The requested time is later than the event's time of day on that date, so
                    // that day's occurrence has passed and scanning starts the next day. Example:
                    // for an event at 09:00 and a request at 14:00 on Tuesday, the start becomes
                    // 09:00 on Wednesday.
                    startTime = startTime.AddDays(1);
                }
            }
            #endregion
            
            var timeInterval = endTime.Subtract(startTime);

            if (timeInterval.Ticks < 0)
            {
                // An end before the adjusted start gives null rather than an empty list, so
                // callers must test for null.
                return null;
            }

            var currentDay = currentCalendar.GetDayOfWeek(startTime);

            //Shift to the start of the correct week
            if (weekShift > 0)
            {
                // AddWeeks keeps the weekday, so currentDay, read before the jump, still matches.
                // Stepping back one day at a time reaches the Sunday that opens the target week,
                // and the loop below then scans every day of that week.
                startTime = currentCalendar.AddWeeks(startTime, weekShift);
                while (currentDay != DayOfWeek.Sunday)
                {
                    //Reset the time with the offset
                    startTime = startTime.Subtract(new TimeSpan(1, 0, 0, 0));
                    currentDay = currentCalendar.GetDayOfWeek(startTime);
                }
            }
            else
            {
                // Scans the rest of the partial first week, up to Saturday. It adds scheduled days
                // that are not past endTime and returns as soon as the cap is reached.
                while (currentDay != DayOfWeek.Sunday)
                {
                    var day = GetCorrespondingDay(currentDay);
                    if (IsScheduledDay(day))
                    {
                        if (startTime <= endTime)
                        {
                            eventInstances.Add(new EventInstance(startTime, EventDuration, actionsList));
                        }
                        if (maxInstancesCount != -1 && maxInstancesCount == eventInstances.Count)
                        {
                            // This early return skips the trace output.
                            return eventInstances;
                        }
                    }
                    startTime = startTime.AddDays(1);
                    currentDay = currentCalendar.GetDayOfWeek(startTime);
                }
                //WeeksInterval - 1 because for loop below will automatically add a week as we need to go from sunday to monday 
                startTime = currentCalendar.AddWeeks(startTime, WeeksInterval - 1);
            }

            // Restores the event's time of day before the full-week loop. Example: for an event on
            // a Wednesday at 10:00 with Days Monday|Wednesday and WeeksInterval 2, the partial
            // scan emits that Wednesday and stops at the next Sunday. It then jumps one more week,
            // and this loop emits the Monday and Wednesday of that week.
            var current = new DateTime(startTime.Year, startTime.Month, startTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
            // Returns without tracing when the first full week begins at or after endTime.
            if (current >= endTime)
            {
                return eventInstances;
            }
            // Each pass covers one Sunday-to-Saturday week. The inner loop stops at the next
            // Sunday or once past endTime, so no instance is added after endTime.
            while (current <= endTime)
            {
                //For each new week
                var isLastDay = false;
                while (isLastDay == false)
                {
                    currentDay = currentCalendar.GetDayOfWeek(current);
                    var day = GetCorrespondingDay(currentDay);
                    if (IsScheduledDay(day))
                    {
                        eventInstances.Add(new EventInstance(current, EventDuration, actionsList));

                        if (maxInstancesCount != -1 && maxInstancesCount == eventInstances.Count)
                        {
                            // This leaves only the inner loop; the check that follows it ends the
                            // outer loop as well.
                            break;
                        }
                    }
                    current = current.AddDays(1);
                    currentDay = currentCalendar.GetDayOfWeek(current);
                    if (currentDay == DayOfWeek.Sunday || current > endTime)
                    {
                        isLastDay = true;
                    }
                }
                if (current > endTime || (maxInstancesCount != -1 && maxInstancesCount == eventInstances.Count))
                {
                    break;
                }

                // After adding all days of current week, shift the week to an interval
                current = currentCalendar.AddWeeks(current, WeeksInterval - 1);
            }
            PrintInstanceDetails(eventInstances);
            return eventInstances;
        }
    }

    /// <summary>
    /// Recurs once every YearsInterval years on EventStartTime's month, day and time of day,
    /// counted from EventStartTime's year.
    /// </summary>
    [Serializable]
    public class YearlyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// Used both as a modulus and as the step between occurrences, so it must be at least 1.
        /// </summary>
        public int YearsInterval { get; private set; }

        public YearlyTriggerInfo(int yearsInterval = 1, DateTime? eventStartTime = null, DateTime? eventEndTime = null,  int eventDuration = 0) 
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            YearsInterval = yearsInterval;
        }

        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            // Unlike the weekly trigger, the window reaches DateTime.MaxValue unless EventEndTime
            // comes first, so the count cap copied from Scheduler is what limits the list.
            var endDateTime = DateTime.MaxValue;

            if (EventEndTime != null)
            {
                if (endDateTime > EventEndTime)
                {
                    endDateTime = EventEndTime.Value;
                }
            }

            var instances = CreateEventInstances(DateTime.Now, endDateTime, actionsList, MAX_INSTANCES_COUNT);
            MAX_INSTANCES_COUNT = -1;
            return instances;
        }

        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            var yearShift = 0;

            #region Adjust Start Time
            //Set start time
            if (startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }
            else if (startTime > EventStartTime)
            {
                //Fix start time considering EventStartTime
                var timeIncementFlag = startTime;
                // A February 29 EventStartTime falls back to February 28 when startTime is in a non-leap year.
                startTime = new DateTime(startTime.Year, EventStartTime.Month,
                    Math.Min(EventStartTime.Day, DateTime.DaysInMonth(startTime.Year, EventStartTime.Month)), EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                // Alignment depends on the number of years since the event's first year. Example:
                // for an event in year Y with YearsInterval 3 and a request in Y+4, the difference
                // is 4 and the remainder 1, so the shift is 2 and the next occurrence falls in
                // Y+6.
                var yearsDifference = startTime.Date.Year - EventStartTime.Date.Year;
                if (yearsDifference % YearsInterval != 0)
                    yearShift = YearsInterval - (yearsDifference % YearsInterval);

                //If the Year is already in then do not add shift
                if (timeIncementFlag > startTime && yearShift == 0)
                {
                    // This year's anniversary lies on the interval but is earlier than the
                    // requested time, so the start moves a whole interval ahead. Example: with
                    // YearsInterval 2, an anniversary on June 1 and a request on July 1, the first
                    // instance is June 1 two years later.
                    yearShift = YearsInterval;
                }
            }
            #endregion
            
            var timeInterval = endTime.Subtract(startTime);

            if (timeInterval.Ticks < 0)
            {
                // This is checked before the year shift is applied, so a shift that lands past
                // endTime gives an empty list, not null.
                return null;
            }

            var currentCalendar = System.Threading.Thread.CurrentThread.CurrentCulture.Calendar;
            var eventInstances = new List<EventInstance>();

            // DateTime.AddYears turns February 29 into February 28 when the target year is not a
            // leap year.
            startTime = startTime.AddYears(yearShift);

            var current = startTime;

            while (current <= endTime)
            {
                eventInstances.Add(new EventInstance(current, EventDuration, actionsList));
                // -1 never equals the count, so it means no cap.
                if (maxInstancesCount != -1 && maxInstancesCount == eventInstances.Count)
                {
                    break;
                }
                // The step uses the culture calendar. Under the Gregorian calendar a February 29
                // start lands on February 28 in non-leap years, and later steps then stay on the
                // 28th.
                current = currentCalendar.AddYears(current, YearsInterval);
            }
            PrintInstanceDetails(eventInstances);
            return eventInstances;
        }

    }
}
