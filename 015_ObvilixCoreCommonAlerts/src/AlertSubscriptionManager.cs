/*
 * Keeps callback subscriptions tied to individual alert ids and sets of event-type flags, with a
 * reader-writer lock around the shared list. Writers merge or trim flags for an existing alert id
 * and callback pair, adding or removing entries only when needed. Readers collect matching
 * callbacks into new lists under the read lock. An event can carry several alert ids, and a
 * subscription matches when its id is among them or when its id is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    /// <summary>
    /// Manages subscriptions associated with a callback
    /// </summary>
    /// <typeparam name="T">delegate for a callback</typeparam>
    public class AlertSubscriptionManager<T>
    {
        /// <summary>
        /// A single record per alert id and callback; EventType accumulates the subscribed flags.
        /// </summary>
        protected class SubscriptionInfo
        {
            public AlertId AlertId { get; set; }
            public AlertEvent.EAlertEventType EventType { get; set; }
            public T Callback { get; set; }

            public SubscriptionInfo(AlertId s, AlertEvent.EAlertEventType t, T c)
            {
                AlertId = s;
                EventType = t;
                Callback = c;
            }
        }

        /// <summary>
        /// Static per constructed generic type, so all managers with the same T write to one
        /// tracer.
        /// </summary>
        private static Tracing g_tracer = new Tracing ("CoreCommon", "AlertsManager");
        private ReaderWriterLockSlim m_rwLock;

        private List<SubscriptionInfo> m_subscriptions;

        public AlertSubscriptionManager()
        {
            // Recursive entry is allowed, so a thread holding the lock can acquire it again.
            m_rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            m_subscriptions = new List<SubscriptionInfo>();
        }
 
        /// <summary>
        /// Add a subscription to alert ids stored
        /// </summary>
        /// <param name="alertId">alert id to subscribe for</param>
        /// <param name="eventType">event type (AlertAdded, StatusChanged, etc.)</param>
        /// <param name="callback">Callback to execute on notification</param>
        public void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, T callback)
        {
            // A null callback is dropped before locking; stored callbacks therefore are never null
            // when Equals is called on them.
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
                    if (sub.AlertId == alertId)
                    {
                        // The same alert id with a callback that is not Equal creates a separate
                        // entry instead of merging.
                        if (sub.Callback.Equals(callback))
                        {
                            g_tracer.Trace("Adding new event types for existing alert subscription.");
                            // Merging by OR means subscribing to A and then to A|B leaves one
                            // entry with A|B, not two.
                            sub.EventType = sub.EventType | eventType;
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    g_tracer.Trace("Adding new alert subscription.");
                    var s = new SubscriptionInfo(alertId, eventType, callback);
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
        /// <param name="alertId">alert id to remove</param>
        /// <param name="eventType">event type</param>
        /// <param name="callback">callback to remove</param>
        public void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, T callback)
        {
            // No null check is needed: a null callback matches no stored entry, so the call
            // changes nothing.
            m_rwLock.EnterWriteLock();
            try
            {
                SubscriptionInfo toRemove = null;
                foreach (var sub in m_subscriptions)
                {
                    if (sub.AlertId == alertId)
                    {
                        if (sub.Callback.Equals(callback))
                        {
                            // If the subscribed flags minus the removed ones are none the entry
                            // goes; otherwise only those flags are cleared, so removing B from A|B
                            // leaves A.
                            if ((sub.EventType & ~eventType) == AlertEvent.EAlertEventType.none)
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

                // The entry is removed only after the loop ends; an unknown alert id or callback
                // leaves the list as it was.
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
        public List<T> GetSubscribers(AlertEvent eventArgs)
        {
            // A new list per call, built under the read lock, so later registry changes do not
            // reach the returned callbacks.
            var results = new List<T>();
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    // Matches when the subscription has no alert id (a wildcard) or its id is one
                    // of the event's AlertIds, so one event can reach subscribers of several
                    // alerts.
                    if (sub.AlertId == null || eventArgs.AlertIds.Contains(sub.AlertId))
                    {
                        // AlertEvent.IncludesEventType decides whether this entry's flags cover
                        // the event type being raised.
                        if (AlertEvent.IncludesEventType(sub.EventType, eventArgs.EventType))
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
        /// Determine if an alert/event is subscribed for
        /// </summary>
        /// <param name="alertId">alert id</param>
        /// <param name="eventType">event type subscribed to</param>
        /// <returns>True if subscribed to, false otherwise</returns>
        public bool IsSubscribed(AlertId alertId, AlertEvent.EAlertEventType eventType)
        {
            bool result = false;
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    // Checks only one alert id, with no wildcard or multi-id handling, and stops
                    // at the first covering entry whatever its callback.
                    if (sub.AlertId == alertId && AlertEvent.IncludesEventType(sub.EventType, eventType))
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
        public List<Pair<AlertId, AlertEvent.EAlertEventType>> GetAllSubscribed()
        {
            // Lists each entry's id and flags; duplicate ids from different callbacks and null
            // wildcard ids are kept as they are.
            var results = new List<Pair<AlertId, AlertEvent.EAlertEventType>>();
            m_rwLock.EnterReadLock();
            try
            {
                foreach (var sub in m_subscriptions)
                {
                    results.Add(new Pair<AlertId, AlertEvent.EAlertEventType>(sub.AlertId, sub.EventType));
                }
            }
            finally
            {
                m_rwLock.ExitReadLock();
            }

            return results;
        }

        /// <summary>
        /// Being nested in the generic manager, this Pair is a different type for each T.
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
