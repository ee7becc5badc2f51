/*
 * Defines four schedule triggers on top of TimeTrigger: daily with a day interval, monthly by
 * weekday and week of month, monthly by day numbers, and one-time. The monthly triggers store
 * their selections as bit flags packed into unsigned integers and convert them to enum or array
 * types in their properties. Equality requires the same concrete type, base.Equals and equal own
 * fields, and the hash codes OR the same fields together so equal triggers hash alike. Both
 * monthly triggers derive MinimumRecurrenceInterval from the closest pair of selected months, and
 * TaskFactory calls their constructors.
 */
using System;
using System.Xml.Serialization;
using system = System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class DailyTrigger : TimeTrigger
    {
        public UInt16 DaysInterval { get; set; }
        protected internal DailyTrigger(DateTime fireTime)
            : base(fireTime)
        {
            // A new daily trigger repeats every day until DaysInterval is changed, as
            // TaskFactory's interval overload does.
            DaysInterval = 1;
        }
        public override TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                // Exactly DaysInterval whole days, e.g. 3 gives three days and 0 gives a zero
                // span.
                return new TimeSpan(DaysInterval, 0, 0, 0);
            }
        }
        public override Boolean GetNextRunTime(out DateTime dateTime)
        {
            // Reports no next run, with DateTime.MaxValue as the time.
            dateTime = DateTime.MaxValue;
            return false;
        }
        public override Boolean Equals(object obj)
        {
            // The as-cast makes null and other types unequal before base.Equals runs.
            DailyTrigger trigger = obj as DailyTrigger;
            if (trigger == null)
                return false;

            return base.Equals(obj) &&
                   trigger.DaysInterval == this.DaysInterval;
        }
        public override int GetHashCode()
        {
            // ORing loses information but keeps equal triggers at equal hashes.
            return this.DaysInterval |
                FireTime.GetHashCode() |
                base.GetHashCode();
        }
    }

    [Serializable]
    public class MonthlyDayOfTheWeekTrigger : TimeTrigger
    {
        /// <summary>
        /// Raw flag storage behind WeekDays, Months and WhichWeeks; the setters cast to UInt16, so
        /// only the low 16 bits of each enum value are kept.
        /// </summary>
        UInt16 m_Months;
        UInt16 m_WeekDays;
        UInt16 m_Weeks;
        public DaysOfTheWeek WeekDays
        {
            get
            {
                return (DaysOfTheWeek)m_WeekDays;
            }
            set
            {
                m_WeekDays = (UInt16)value;
            }
        }
        public MonthsOfTheYear Months
        {
            get
            {
                return (MonthsOfTheYear)m_Months;
            }
            set
            {
                m_Months = (UInt16)value;
            }

        }
        public WhichWeek WhichWeeks
        {
            get
            {
                return (WhichWeek)m_Weeks;
            }
            set
            {
                m_Weeks = (UInt16)value;
            }
        }
        protected internal MonthlyDayOfTheWeekTrigger(DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks, MonthsOfTheYear months)
            : base(fireTime)
        {
            WeekDays = daysOfTheWeek;
            WhichWeeks = whichWeeks;
            Months = months;
        }
        public override TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                // Calculate minimum gap in month bitwise, and handle leap year
                Int32[] maximumDays = 
                {
                    31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
                };
                // 13 is larger than any possible gap, since a single selected month repeats after
                // 12.
                Int32 minimumGapInMonth = maximumDays.Length + 1;
                Int32 lastBit = -1;
                Int32 monthIndex = 0;
                // Copies the 12 month bits into bits 12 to 23, so the gap from the last selected
                // month of one year to the first of the next is also seen; bit 0 is January, since
                // index 1 is treated as February below.
                Int32 lastMonthBit = ((UInt16)this.Months) | (((UInt16)this.Months) << maximumDays.Length);

                for (int i = 0; i < maximumDays.Length * 2; i++)
                {
                    Int32 monthBit = 1 << i;
                    if ((lastMonthBit & monthBit) > 0)
                    {
                        // Keeps the first smallest gap and the month it starts from, e.g. January
                        // and April (bits 0, 3, 12, 15) give a gap of 3 starting at January.
                        if ((lastBit > -1) && (i - lastBit < minimumGapInMonth))
                        {
                            minimumGapInMonth = i - lastBit;
                            monthIndex = lastBit % maximumDays.Length;
                        }
                        lastBit = i;
                    }
                }

                Int32 minimumDays = 0;
                // Adds the lengths of the gap's months from monthIndex onward, wrapping after
                // December: January and April sum January to March, 31+28+31 = 90 days; March
                // alone spans twelve months, 365 days. With no month selected the gap stays 13 and
                // the sum is 396 days.
                for (Int32 i = 0, index = monthIndex;
                    i < minimumGapInMonth;
                    i++, index = (i + monthIndex) % maximumDays.Length)
                {
                    if (index == 1)     // February. Handle leap year
                    {
                        // Gregorian rule, since && binds tighter than ||: divisible by 4 and not
                        // by 100, or divisible by 400; the year is always taken from FireTime.
                        if ((FireTime.Year % 4 == 0) && (FireTime.Year % 100 != 0) || (FireTime.Year % 400 == 0))
                        {
                            minimumDays++;
                        }
                    }
                    minimumDays += maximumDays[index];
                }

                return new TimeSpan(minimumDays, 0, 0, 0);
            }
        }
        public override Boolean GetNextRunTime(out DateTime dateTime)
        {
            // Returns FireTime but false, so no next run is claimed.
            dateTime = FireTime;
            return false;
        }
        public override Boolean Equals(object obj)
        {
            MonthlyDayOfTheWeekTrigger trigger = obj as MonthlyDayOfTheWeekTrigger;
            if (trigger == null)
                return false;

            return base.Equals(obj) &&
                   trigger.Months == this.Months &&
                   trigger.WeekDays == this.WeekDays &&
                   trigger.WhichWeeks == this.WhichWeeks;
        }
        public override int GetHashCode()
        {
            // Shifts spread the three flag sets over separate bit ranges before combining them
            // with the fire time and base hashes.
            return this.m_Months |
                (this.m_WeekDays << 8) |
                (this.m_Weeks << 16) |
                FireTime.GetHashCode() |
                base.GetHashCode();
        }
    }

    [Serializable]
    public class MonthlyTrigger : TimeTrigger
    {
        /// <summary>
        /// Bit d-1 marks day d of the month, e.g. days 1 and 15 give 1 | 1&lt;&lt;14 = 16385.
        /// </summary>
        UInt32 m_Days;
        UInt16 m_Months;
        public Int32[] Days
        {
            get
            {
                // Builds a new array on every read, so editing the returned array does not change
                // the trigger.
                return MaskToIndices((Int32)m_Days);
            }
            set
            {
                m_Days = (UInt32)IndicesToMask(value);
            }
        }
        public MonthsOfTheYear Months
        {
            get
            {
                return (MonthsOfTheYear)m_Months;
            }
            set
            {
                m_Months = (UInt16)value;
            }
        }
        protected internal MonthlyTrigger(DateTime fireTime, MonthsOfTheYear months, Int32[] daysOfMonth)
            : base(fireTime)
        {
            Months = months;
            // A null daysOfMonth throws in IndicesToMask's foreach.
            Days = daysOfMonth;
        }
        public override Boolean GetNextRunTime(out DateTime dateTime)
        {
            dateTime = DateTime.MaxValue;
            return false;
        }
        public override TimeSpan MinimumRecurrenceInterval
        {
            get
            {
                // Calculate minimum gap in month bitwise, and handle leap year
                Int32[] maximumDays = new Int32[]
                {
                    31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
                };
                // Same month-gap computation as MonthlyDayOfTheWeekTrigger; the selected days play
                // no part.
                Int32 minimumGapInMonth = maximumDays.Length + 1;
                Int32 lastBit = -1;
                Int32 monthIndex = 0;
                Int32 lastMonthBit = ((UInt16)this.Months) | (((UInt16)this.Months) << maximumDays.Length);

                for (int i = 0; i < maximumDays.Length * 2; i++)
                {
                    Int32 monthBit = 1 << i;
                    if ((lastMonthBit & monthBit) > 0)
                    {
                        if ((lastBit > -1) && (i - lastBit < minimumGapInMonth))
                        {
                            minimumGapInMonth = i - lastBit;
                            monthIndex = lastBit % maximumDays.Length;
                        }
                        lastBit = i;
                    }
                }

                Int32 minimumDays = 0;
                for (Int32 i = 0, index = monthIndex;
                    i < minimumGapInMonth;
                    i++, index = (i + monthIndex) % maximumDays.Length)
                {
                    if (index == 1)     // February. Handle leap year
                    {
                        if ((FireTime.Year % 4 == 0) && (FireTime.Year % 100 != 0) || (FireTime.Year % 400 == 0))
                        {
                            minimumDays++;
                        }
                    }
                    minimumDays += maximumDays[index];
                }

                return new TimeSpan(minimumDays, 0, 0, 0);
            }
        }
        private static Int32[] MaskToIndices(Int32 mask)
        {
            Int32 count = 0;
            // Counts the set bits first to size the array, then fills it in ascending day order;
            // each loop stops once no higher bit remains, so 16385 gives {1, 15} and 0 gives an
            // empty array.
            for (Int32 i = 0; (mask >> i) > 0; i++)
            {
                count += ((mask >> i) & 1);
            }

            Int32[] indices = new Int32[count];
            count = 0;
            for (Int32 i = 0; (mask >> i) > 0; i++)
            {
                if (((mask >> i) & 1) == 1)
                {
                    indices[count++] = i + 1;
                }
            }

            return indices;
        }
        private static Int32 IndicesToMask(Int32[] indices)
        {
            Int32 mask = 0;
            foreach (Int32 index in indices)
            {
                // Duplicate days collapse into one bit, so {5, 5} reads back as {5}.
                mask |= 1 << (index - 1);
            }

            return mask;
        }
        public override Boolean Equals(object obj)
        {
            MonthlyTrigger trigger = obj as MonthlyTrigger;
            if (trigger == null)
                return false;

            return base.Equals(obj) &&
                   trigger.m_Days == this.m_Days &&
                   trigger.Months == this.Months;
        }
        public override int GetHashCode()
        {
            // Months are shifted left by 15 before ORing with the day mask.
            return (Int32)this.m_Days |
                (this.m_Months << 15) |
                FireTime.GetHashCode() |
                base.GetHashCode();
        }
    }

    [Serializable]
    public class OneTimeTrigger : TimeTrigger
    {
        public override Boolean Recurrent
        {
            get
            {
                // Never recurs, overriding the base value.
                return false;
            }
        }
        protected internal OneTimeTrigger(DateTime fireTime)
            : base(fireTime)
        {
        }
        public override Boolean GetNextRunTime(out DateTime dateTime)
        {
            dateTime = FireTime;
            // True only while FireTime is still later than the local current time.
            return dateTime > DateTime.Now;
        }
    }
}
