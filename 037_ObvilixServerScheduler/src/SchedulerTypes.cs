using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Codes start at 0x1001, so zero is never a valid result and must not be read as success.
    /// </summary>
    [Serializable]
    public enum SchedulerErrorCodes
    {
        Succeeded = 0x1001,
        Failed = 0x1002,
        CalendarAlreadyExists = 0x1003,
        CalendarDoesNotExist = 0x1004,
        EventAlreadyExists = 0x1005,
        EventDoesNotExist = 0x1006,
        ActionAlreadyExists = 0x1007,
        ActionDoesNotExist = 0x1008,
    }

    internal interface IThreadRunnable
    {
        void Run();
    }

    [Serializable]
    public enum RelativeTimeType
    {
        FromEventStart,
        FromEventEnd,
    }


    /// <summary>
    /// Holds constant information about the status of trigger.
    /// </summary>
    [Serializable]
    public enum InternalTriggerState
    {
        /// <summary>
        /// Explicit values keep serialized and stored states stable; do not renumber.
        /// </summary>
        Pending = 0,
        Acquired = 1,
        Executing = 2,
        Complete = 3,
        Paused = 4,
        Blocked = 5,
        PausedAndBlocked = 6,
        Error = 7,
    }

    /// <summary>
    /// The category type of monthly trigger object.
    /// Monthly intervals can be based on a day of the month, or on a day
    /// of a week within the month.
    /// </summary>
    internal enum MonthlyTriggerCategory
    {
        OnDayOfTheMonth,
        OnDayOfTheWeek
    }




}
