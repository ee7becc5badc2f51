using System;
using System.Collections.Generic;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// One occurrence of an event, lasting EventDuration minutes from its start, with the action
    /// instances it fires.
    /// </summary>
    [Serializable]
    public class EventInstance
    {
        private int m_EventDuration;

        public DateTime EventInstanceStartTime { get; private set; }
        public EventID OwnerEventID { get; private set; }
        public List<ActionInstance> ActionInstances { get; private set; }

        private DateTime EventInstanceEndTime
        {
            get { return EventInstanceStartTime.AddMinutes(m_EventDuration); }
        }

        public EventInstance(DateTime startTime, int eventDuration, List<ActionDefinition> actions)
        {
            EventInstanceStartTime = startTime;
            m_EventDuration = eventDuration;
            ActionInstances = new List<ActionInstance>();
            foreach (var action in actions)
            {
                var from = action.RelativeTimeType == RelativeTimeType.FromEventEnd ? EventInstanceEndTime : startTime;
                ActionInstances.Add(new ActionInstance(action, from + action.RelativeTime));
                if (OwnerEventID == null)
                {
                    OwnerEventID = action.OwnerEvent;
                }
            }
        }

        /// <summary>
        /// Two occurrences conflict when they start together or their spans overlap.
        /// </summary>
        public bool IsEventConflictsWithGivenEvent(EventInstance other)
        {
            if (ReferenceEquals(this, other))
            {
                return false;
            }
            return EventInstanceStartTime == other.EventInstanceStartTime ||
                   (EventInstanceStartTime < other.EventInstanceEndTime && other.EventInstanceStartTime < EventInstanceEndTime);
        }
    }

    /// <summary>
    /// Occurrences that conflict, each keyed to the ones it conflicts with.
    /// </summary>
    [Serializable]
    public class EventsConflictInfo
    {
        public Dictionary<EventInstance, List<EventInstance>> Conflicts { get; private set; }

        public EventsConflictInfo(Dictionary<EventInstance, List<EventInstance>> conflicts)
        {
            Conflicts = conflicts;
        }
    }
}
