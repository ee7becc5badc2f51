/*
 * Keeps a named list of event definitions behind an abstract calendar type. CalendarImpl gives
 * each new calendar a fresh id, rejects an added event whose EventId is already present, and
 * deletes the first event with a matching EventId. Both changes lock the list's SyncRoot, but
 * Events returns the live list itself, so code that changes it directly bypasses both the
 * duplicate check and the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// A named set of event definitions. The scheduler keeps a default calendar and may import
    /// or merge others.
    /// </summary>
    [Serializable]
    [KnownType(typeof(CalendarImpl))]
    public abstract class Calendar
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract List<EventDefinition> Events { get; }

        public abstract SchedulerErrorCodes AddEvent(EventDefinition eventToAdd);
        public abstract SchedulerErrorCodes DeleteEvent(EventDefinition eventToDelete);
    }

    /// <summary>
    /// Events are matched by EventId, so a copy of a definition finds the stored one.
    /// </summary>
    [Serializable]
    public class CalendarImpl : Calendar
    {
        private string m_ID;
        private string m_Name;
        private List<EventDefinition> m_Events;

        public CalendarImpl(string calendarName)
        {
            // The id is a new braced guid string, so two calendars with the same name still have
            // different ids.
            m_ID = Guid.NewGuid().ToString("B");
            m_Name = calendarName;
            m_Events = new List<EventDefinition>();
        }

        public override string ID
        {
            get { return m_ID; }
        }

        public override string Name
        {
            get { return m_Name; }
        }

        public override List<EventDefinition> Events
        {
            get { return m_Events; }
        }

        /// <summary>
        /// Returns EventAlreadyExists and leaves the list unchanged when an event with the same
        /// EventId is already stored.
        /// </summary>
        public override SchedulerErrorCodes AddEvent(EventDefinition eventToAdd)
        {
            lock (((ICollection)m_Events).SyncRoot)
            {
                if (m_Events.Exists(ev => ev.EventId.Equals(eventToAdd.EventId)))
                {
                    return SchedulerErrorCodes.EventAlreadyExists;
                }
                m_Events.Add(eventToAdd);
            }
            return SchedulerErrorCodes.Succeeded;
        }

        public override SchedulerErrorCodes DeleteEvent(EventDefinition eventToDelete)
        {
            lock (((ICollection)m_Events).SyncRoot)
            {
                // Only the first match is removed, which is the only one, because AddEvent keeps
                // EventIds unique.
                var index = m_Events.FindIndex(ev => ev.EventId.Equals(eventToDelete.EventId));
                if (index < 0)
                {
                    return SchedulerErrorCodes.EventDoesNotExist;
                }
                m_Events.RemoveAt(index);
            }
            return SchedulerErrorCodes.Succeeded;
        }
    }
}
