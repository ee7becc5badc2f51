/*
 * Gives IEnumerator access to a list built beforehand for one time window, and the two subclasses
 * only fix the item type to event or action instances. MoveNext advances before the first read,
 * and Reset goes back to the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Obvilix.Server.Scheduler
{
    /// <summary>
    /// Walks a list of instances made for a time window.
    /// </summary>
    [Serializable]
    public abstract class SchedulerIterator<T> : IEnumerator<T>
    {
        private readonly List<T> m_Items;
        /// <summary>
        /// At -1, and again past the end, Current throws from the List indexer.
        /// </summary>
        private int m_Position = -1;

        protected SchedulerIterator(List<T> items)
        {
            // The caller's list is kept by reference, so later changes to it show through.
            m_Items = items;
        }

        public T Current
        {
            get { return m_Items[m_Position]; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            // Increments even past the end, so for three items the fourth and each later call
            // return false.
            return ++m_Position < m_Items.Count;
        }

        public void Reset()
        {
            m_Position = -1;
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class EventIterator : SchedulerIterator<EventInstance>
    {
        public EventIterator(List<EventInstance> eventInstances) : base(eventInstances)
        {
        }
    }

    [Serializable]
    public class ActionIterator : SchedulerIterator<ActionInstance>
    {
        public ActionIterator(List<ActionInstance> actionInstances) : base(actionInstances)
        {
        }
    }
}
