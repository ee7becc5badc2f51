/*
 * Keeps a list of callback subscriptions, each tied to an alert model id and a set of event-type
 * flags, guarded by one reader-writer lock. Subscribing and unsubscribing take the write lock and
 * change entries in place, and queries take the read lock and return newly built lists. Each id
 * and callback pair has at most one entry: a repeated subscribe ORs in the new flags, and
 * unsubscribe clears flags and drops the entry when none remain. An entry with a null id acts as a
 * wildcard when GetSubscribers matches an event.
 */
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    /// <summary>
    /// Manages subscriptions associated with a callback
    /// </summary>
    /// <typeparam name="T">delegate for a callback</typeparam>
    public class AlertModelSubscriptionManager<T>
    {
        /// <summary>
        /// One entry per id and callback pair; EventType holds every event flag subscribed for that
        /// pair.
        /// </summary>
        protected class SubscriptionInfo
        {
            public AlertModelId Id { get; set; }
            public AlertModelEvent.EAlertModelEventType EventType { get; set; }
            public T Callback { get; set; }

            public SubscriptionInfo(AlertModelId id, AlertModelEvent.EAlertModelEventType t, T c)
            {
                Id = id;
                EventType = t;
                Callback = c;
            }
        }

        /// <summary>
        /// A static field in a generic class, so there is one tracer for each constructed type T.
        /// </summary>
        private static Tracing g_tracer = new Tracing ("CoreCommon", "AlertsManager");
        private ReaderWriterLockSlim m_rwLock;

        private List<SubscriptionInfo> m_subscriptions;

        public AlertModelSubscriptionManager()
        {
            // SupportsRecursion lets a thread that already holds the lock enter it again instead
            // of throwing.
            m_rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            m_subscriptions = new List<SubscriptionInfo>();
        }

        /// <summary>
        /// Add a subscription to alert ids stored
        /// </summary>
        /// <param name="id">id to subscribe for</param>
        /// <param name="eventType">event type (AlertAdded, StatusChanged, etc.)</param>
        /// <param name="callback">Callback to execute on notification</param>
        public void SubscribeToEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, T callback)
        {
            // Rejecting null here keeps every stored Callback non-null, which the Equals calls on
            // stored callbacks rely on.
            if (callback == null)
            {
                g_tracer.Trace("Subscribed to alert events with null callback.  Ignoring.");
                return;
            }

            m_rwLock.EnterWriteLock();
            try
            {
                var found = false;
                foreach (var sub in m_subscriptions)
                {
                    if (sub.Id == id)
                    {
                        // Only a callback that Equals the stored one merges; a different callback
                        // for the same id gets its own entry.
                        if (sub.Callback.Equals(callback))
                        {
                            g_tracer.Trace("Adding new event types for existing alert subscription.");
                            // For example, an entry with flag A subscribed again for B ends with
                            // A|B, still as one entry.
                            sub.EventType = sub.EventType | eventType;
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    g_tracer.Trace("Adding new alert subscription.");
                    var s = new SubscriptionInfo(id, eventType, callback);
                    m_subscriptions.Add(s);
                }
            }
            finally
            {
                m_rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Remove a subscription from subscribed alerts
        /// </summary>
        /// <param name="id">id to remove</param>
        /// <param name="eventType">event type</param>
        /// <param name="callback">callback to remove</param>
        public void UnsubscribeFromEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, T callback)
        {
            m_rwLock.EnterWriteLock();
            try
            {
                SubscriptionInfo toRemove = null;
                foreach (var sub in m_subscriptions)
                {
                    if (sub.Id == id)
                    {
                        if (sub.Callback.Equals(callback))
                        {
                            // Checks which flags would remain: removing B from A|B leaves A and
                            // keeps the entry, while removing A|B or a superset leaves none and
                            // drops it.
                            if ((sub.EventType & ~eventType) == AlertModelEvent.EAlertModelEventType.none)
                            {
                                toRemove = sub;
                                break;
                            }
                            else
                            {
                                g_tracer.Trace("Removing event types for existing alert subscription.");
                                sub.EventType = sub.EventType & ~eventType;
                                break;
                            }
                        }
                    }
                }

                // Removal happens after the loop has finished; if no entry matched, nothing
                // changes and no error is raised.
                if (toRemove != null)
                {
                    g_tracer.Trace("Removing an existing alert subscription.");
                    m_subscriptions.Remove(toRemove);
                }
            }
            finally
            {
                m_rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Get all subscribers to an event
        /// </summary>
        /// <param name="eventArgs">Event arguments</param>
        /// <returns>List of alert callbacks</returns>
        public List<T> GetSubscribers(AlertModelEvent eventArgs)
        {
            // Builds a fresh list, so registry changes after the lock is released do not alter
            // what the caller holds.
            var results = new List<T>();
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    // A null Id matches every model id; otherwise the ids must be equal by ==.
                    if (sub.Id == null || sub.Id == eventArgs.AlertModelId)
                    {
                        // AlertModelEvent.IncludesEventType decides whether this entry's flags
                        // cover the event's type.
                        if (AlertModelEvent.IncludesEventType(sub.EventType, eventArgs.EventType))
                        {
                            results.Add(sub.Callback);
                        }
                    }
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }
            return results;
        }

        /// <summary>
        /// Determine if an alert type/event is subscribed for
        /// </summary>
        /// <param name="id">alert type id</param>
        /// <param name="eventType">event type subscribed to</param>
        /// <returns>True if subscribed to, false otherwise</returns>
        public bool IsSubscribed(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType)
        {
            // Unlike GetSubscribers there is no wildcard branch here, so only an entry whose Id
            // equals the given id can match; it returns true on the first such entry for any
            // callback.
            bool result = false;
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    if (sub.Id == id && AlertModelEvent.IncludesEventType(sub.EventType, eventType))
                    {
                        result = true;
                        break;
                    }
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return result;            
        }

        /// <summary>
        /// Get all subscribed alert ids
        /// </summary>
        public List<Pair<AlertModelId, AlertModelEvent.EAlertModelEventType>> GetAllSubscribed()
        {
            // Gives one pair per entry, so an id held by two callbacks appears twice, and a
            // null-id wildcard appears with a null Value1.
            var results = new List<Pair<AlertModelId, AlertModelEvent.EAlertModelEventType>>();
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    results.Add(new Pair<AlertModelId, AlertModelEvent.EAlertModelEventType>(sub.Id, sub.EventType));
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return results;
        }

        /// <summary>
        /// Nested in a generic class, so each manager type has its own Pair type, distinct from the
        /// one in AlertSubscriptionManager.
        /// </summary>
        public class Pair<T1, T2>
        {
            public T1 Value1 { get; set; }
            public T2 Value2 { get; set; }

            public Pair(T1 v1, T2 v2)
            {
                Value1 = v1;
                Value2 = v2;
            }
        }
    }
}
