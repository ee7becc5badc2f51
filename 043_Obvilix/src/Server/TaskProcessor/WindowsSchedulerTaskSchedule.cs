/*
 * Holds a single serializable next run time, where DateTime.MinValue means there is no next run.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Runtime.Serialization;

namespace Obvilix.Server.TaskProcessor
{
    [Serializable]
    [DataContract]
    public class WindowsSchedulerTaskSchedule : TaskSchedule
    {
        [DataMember]
        public DateTime NextRunTime
        {
            get; set;
        }


        internal WindowsSchedulerTaskSchedule(DateTime nextRunTime)
        {
            NextRunTime = nextRunTime;
        }

        public override bool GetNextRunTime(out DateTime dateTime)
        {
            dateTime = this.NextRunTime;

            // The out value has already been set, so a caller gets MinValue back even when false
            // is returned.
            if (NextRunTime == DateTime.MinValue)
            {
                return false;
            }

            return true;
        }
    }
}
