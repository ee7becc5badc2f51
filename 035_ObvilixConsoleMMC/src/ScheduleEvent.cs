/*
 * Holds one scheduled event, made of start time text, weekday text, a policy name and a wake-up
 * flag, and orders events through IComparable. Ordering compares start times first, turning
 * 12-hour "AM"/"PM" text into 24-hour form so TimeSpan.Parse can read it, then breaks ties on the
 * weekday string.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    [Serializable]
    public class ScheduleEvent :Obvilix.Console.Common.XmlSerializerComparable,IComparable
    {
        bool m_bWakeup;
        string m_strStartTime;
        string m_strWeekDays;
        string m_strPolicyName;

        public bool Wakeup
        {
            get { return this.m_bWakeup; }
            set { this.m_bWakeup = value; }
        }
        public string StartTime
        {
            get { return this.m_strStartTime; }
            set { this.m_strStartTime = value; }
        }

        public string WeekDays
        {
            get { return this.m_strWeekDays; }
            set { this.m_strWeekDays = value; }
        }

        public string PolicyName
        {
            get { return this.m_strPolicyName; }
            set { this.m_strPolicyName = value; }
        }

        public ScheduleEvent()
        {
        }

        /// <summary>
        /// Copies all four fields, so CPowerPlan can hand out events that share no state with the
        /// ones it stores.
        /// </summary>
        public ScheduleEvent(ScheduleEvent schEvent)
        {
            this.m_strStartTime = schEvent.StartTime;
            this.m_strWeekDays = schEvent.WeekDays;
            this.m_strPolicyName = schEvent.PolicyName;
            this.m_bWakeup = schEvent.Wakeup;
        }

        #region IComparable Implementation
        /// <summary>
        /// Casts without a type check, so an argument that is not a ScheduleEvent throws
        /// InvalidCastException. When the start times tie, both WeekDays strings must be non-null.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            ScheduleEvent temp = (ScheduleEvent)obj;

            int iCompareResult = CompairTime(this.StartTime, temp.StartTime);
            if (iCompareResult == 0)
            {
                iCompareResult = this.WeekDays.CompareTo(temp.WeekDays);
                
                //To avoid string comparison result where 7 > 0 as per string comparison
                if (this.WeekDays.Contains("0")||temp.WeekDays.Contains("0"))
                {
                    // When either weekday string holds "0", the tie-break is reversed: "0" against
                    // "6" compares as negative, then becomes positive, which places "0" after.
                    iCompareResult = iCompareResult * -1;
                }
            }
            return iCompareResult;


        }
        #endregion
        /// <summary>
        /// Returns 0 when either time is null or empty, treating them as equal, so such events are
        /// then ordered by WeekDays alone.
        /// </summary>
        private int CompairTime(string i_strFirstPrt, string i_strSecondPrt)
        {
            //Remove AM and PM to compare Time
            if (!string.IsNullOrEmpty(i_strFirstPrt) && !string.IsNullOrEmpty(i_strSecondPrt))
            {
                if(GetTimeFormat(ref i_strFirstPrt))
                    if(GetTimeFormat(ref i_strSecondPrt))
                    {
                        TimeSpan time1 = TimeSpan.Parse(i_strFirstPrt);
                        TimeSpan time2 = TimeSpan.Parse(i_strSecondPrt);
                        return time1.CompareTo(time2);
                    }
            }

            return 0;
        }

        /// <summary>
        /// Rewrites 12-hour text in place to "H:mm": "12:05 AM" becomes "0:05" and "12:45 PM" stays
        /// "12:45". Text without AM or PM is left as it is, and the method returns false only for
        /// null or empty input.
        /// </summary>
        private bool GetTimeFormat(ref string i_strTimeConv)
        {
            if (string.IsNullOrEmpty(i_strTimeConv))
                return false;

            if (i_strTimeConv.Contains("PM") || i_strTimeConv.Contains("AM"))
            {
                string bTimeVal = i_strTimeConv;
                int indx = bTimeVal.IndexOf(':');
                string Temp = bTimeVal.Remove(indx);
                // The text before the first colon must be an integer hour, or Convert.ToInt32
                // throws. If there is no colon, IndexOf gives -1 and Remove throws.
                int time = Convert.ToInt32(Temp);
                if (bTimeVal.Contains("PM"))
                {
                    if (time != 12)
                        time += 12;
                }
                else if (time == 12)
                    time -= 12;

                // Substring(indx, 3) keeps ":mm" after the hour, whether the hour has one or two
                // digits, so "1:30 PM" becomes "13" + ":30".
                bTimeVal = time.ToString() + bTimeVal.Substring(indx, 3);
                i_strTimeConv = bTimeVal;
            }
            return true;

        }
    }
}
