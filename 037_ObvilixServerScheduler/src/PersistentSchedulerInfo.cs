using System;
using System.Collections.Generic;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// What the scheduler saves to its file: the calendars, the misfired actions still to retry
    /// and when it was saved, from which missed occurrences are found after a restart.
    /// </summary>
    [Serializable]
    internal class PersistentSchedulerInfo
    {
        public DateTime SchedulerShutdownTime { get; private set; }
        public List<Calendar> Calendars { get; private set; }
        public TreeSet MisfiredActions { get; private set; }

        public PersistentSchedulerInfo(DateTime schedulerShutdownTime, List<Calendar> calendars, TreeSet misfiredActions)
        {
            SchedulerShutdownTime = schedulerShutdownTime;
            Calendars = calendars;
            MisfiredActions = misfiredActions;
        }
    }
}
