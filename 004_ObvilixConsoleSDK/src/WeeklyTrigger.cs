using System;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class WeeklyTrigger : TimeTrigger
    {
        /// <summary>
        /// Stored as a ushort; the flags are cast back to DaysOfTheWeek on every read.
        /// </summary>
        private ushort m_WeekDays;

        /// <summary>
        /// Get/Set the days on which the task will run each week.
        /// </summary>
        public DaysOfTheWeek WeekDays
        {
            get { return (DaysOfTheWeek)m_WeekDays; }
            set { m_WeekDays = (ushort)value; }
        }

        /// <summary>
        /// Gets or sets a number that is used with WeekDays property to indicate the interval between recurring instances of the task.
        /// For example, specify 1 to have the task run every week, specify 2 to have the task run every other week, etc.
        /// </summary>
        public ushort WeeklyInterval
        {
            get;
            set;
        }

        protected internal WeeklyTrigger(DateTime fireTime, DaysOfTheWeek weekDays)
            : base(fireTime)
        {
            WeekDays = weekDays;
            // The default interval of 1 means the trigger runs every week.
            WeeklyInterval = 1;
        }

        public override TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                // 8 is larger than any gap between selected days, so it stays 8 only when no bit
                // is set.
                int minDelta = 8;

                int prevDay = -1;

                // The week bits are copied seven places higher so the loop also sees the gap that
                // wraps from the end of one week into the next.
                int tWeek = (ushort)WeekDays | (((ushort)WeekDays) << 7);

                // Only the low seven bits of WeekDays are assumed to be days, so 14 positions
                // cover two weeks.
                for (int i = 0; i < 14; i++)
                {
                    if ((tWeek & (1 << i)) > 0)
                    {
                        if (prevDay > -1 && i - prevDay < minDelta)
                        {
                            minDelta = i - prevDay;
                        }

                        prevDay = i;
                    }
                }
                // With several days selected, the shortest gap is in days and WeeklyInterval is
                // ignored. With one day the gap is 7, giving 7 * WeeklyInterval, for example 14
                // days when the interval is 2. With no days the result is 8 * WeeklyInterval days.
                return minDelta < 7 ? new TimeSpan(minDelta, 0, 0, 0) : new TimeSpan(minDelta * WeeklyInterval, 0, 0, 0);
            }
        }

        public override bool GetNextRunTime(out DateTime dateTime)
        {
            // This trigger never reports a next run time, so TaskSchedule.GetNextRunTime always
            // skips it.
            dateTime = DateTime.MaxValue;
            return false;
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is WeeklyTrigger trigger))
            {
                return false;
            }
            // base.Equals also compares FireTime, so equal weekly triggers need the same time,
            // interval and days.
            return base.Equals(obj) &&
                   (trigger.WeeklyInterval == WeeklyInterval) &&
                   (trigger.WeekDays == WeekDays);
        }

        public override int GetHashCode()
        {
            return WeeklyInterval |
            ((short)WeekDays << 15) |
                    FireTime.GetHashCode() |
                    base.GetHashCode();
        }
    }
}
