/*
 * Keeps a lock-guarded list of task event subscriptions and delivers each event to the
 * subscriptions that match it. AddSubscription and RemoveSubscription change the list under
 * m_listSyncObj. NotifySubscribers copies the list under the same lock and then calls each
 * matching subscriber outside the lock. A subscription with a null task id matches every task. Its
 * event mask is intersected with the event's flags, so a subscriber only receives the bits it
 * asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// The TaskEventObserver notifies subscribers of task events. Events are task start, task complete,
    /// task failure etc.
    /// Subscribers call two types of calls:
    ///     AddSubscription() Call when someone wants to subscribe for task events
    ///     RemoveSubscription() When they unsubscribe
    ///     
    /// Subscribers can request events by task-id, or for "all tasks".
    /// NotifySubscribers() is called when there is a task event, to notify the right subscribers.
    /// </summary>
    internal class TaskEventObserver
    {
        protected Tracing m_tracer;

        /// <summary>
        /// One subscription: the subscriber, the task it follows (null for all tasks) and the bit
        /// mask of event types it wants.
        /// </summary>
        protected class SubscriberInfo
        {
            public ITaskEventSubscriber subscriber;
            public TaskId taskId;
            public ETaskEventType eventMask;
            public SubscriberInfo(ITaskEventSubscriber s, TaskId t, ETaskEventType e)
            {
                subscriber = s;
                taskId = t;
                eventMask = e;
            }
        }
        /// <summary>
        /// Guarded by m_listSyncObj; the same subscriber may appear several times with different
        /// task ids or masks.
        /// </summary>
        private List<SubscriberInfo> m_subscriptions = new List<SubscriberInfo>();

        private object m_listSyncObj = new object();

        public TaskEventObserver(Tracing ownersTracer)
        {
            m_tracer = ownersTracer;
        }

        public int CurrentSubscriptionCount
        {
            get { return m_subscriptions.Count; }
        }

        public virtual void AddSubscription(TaskId tid, ETaskEventType eventMask, ITaskEventSubscriber subscriber)
        {
            m_tracer.Trace(string.Format("In AddSubscription() >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with mask: {3}",
                m_tracer.ModuleTag, subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", eventMask.ToString()));

            lock (m_listSyncObj)
            {
                // An entry is skipped as a duplicate only when task id, subscriber and mask all
                // match; subscribing again with a different mask adds a second entry, and each
                // entry then delivers its own intersection.
                if (false == IsAlreadySubscribed(subscriber, tid, eventMask))
                {
                    m_subscriptions.Add(new SubscriberInfo(subscriber, tid, eventMask));
                }
            }
        }

        public virtual void RemoveSubscription(TaskId tid, ITaskEventSubscriber subscriber)
        {

            m_tracer.Trace(string.Format("In RemoveSubscription() >>> Module:{0}, subscriber:{1} subscribed to taskId:{2}",
                m_tracer.ModuleTag, subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>"));

            Stack<int> idxOfSubscriptionsToRemove = new Stack<int>();

            lock (m_listSyncObj)
            {
                // Add to list of subscriptions subject to removal
                for (int i = 0; i < m_subscriptions.Count; ++i)
                {
                    if (subscriber.Equals(m_subscriptions[i].subscriber))
                    {
                        // A null tid removes every subscription of this subscriber, including its
                        // all-tasks entries; otherwise only entries for that task id are removed.
                        if (null == tid || (tid == m_subscriptions[i].taskId))
                        {
                            idxOfSubscriptionsToRemove.Push(i);
                        }
                    }
                }
                
                // Indices were pushed in ascending order, so popping removes the highest first and
                // the lower indices stay valid; for example, matches at 1 and 3 remove 3, then 1.
                while(idxOfSubscriptionsToRemove.Count > 0)
                {
                    int idx = idxOfSubscriptionsToRemove.Pop();
                    m_subscriptions.RemoveAt(idx);
                }
            }
        }


        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags)
        {
            NotifySubscribers(tid, eventFlags, null, null);
        }

        public virtual void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus, Task task)
        {
            ETaskEventType eventsToSend;
            SubscriberInfo[] subsArr;
            
            // Only send this out to registered subscribers for this task
            lock (m_listSyncObj)
            {
                // A Clone is made to ensure that if a subscriber chooses to remove their subscription when 
                // notified, it does not invalidate the list.
                subsArr = m_subscriptions.ToArray(); 
            }
            
            // Because the snapshot is iterated, a subscriber that removes itself during this loop
            // can still receive the current event.
            foreach (SubscriberInfo info in subsArr)
            {
                // Example: a mask of Success|Failure with flags Failure|TaskDone sends Failure
                // alone; an empty intersection skips the subscriber.
                eventsToSend = info.eventMask & eventFlags;
                if (eventsToSend != ETaskEventType.None)
                {
                    // identify proper subscribers
                    if (info.taskId == null || tid.Equals(info.taskId))
                    {
                        m_tracer.Trace(string.Format("In NotifySubscribers(ITaskEventSubscriber) >>> Module:{0}, subscriber:{1} subscribed to taskId:{2} with event: {3}",
                            m_tracer.ModuleTag, info.subscriber.GetHashCode(), null != tid ? tid.ToString() : "<null>", eventsToSend.ToString()));

                        info.subscriber.OnTaskEvent(tid, task, eventsToSend);
                    }
                }
            }
        }

        /// <summary>
        /// Called from AddSubscription while m_listSyncObj is held. Task ids match when both are
        /// null, or when both are non-null and Equal; a null id and a non-null id never match.
        /// </summary>
        private bool IsAlreadySubscribed(ITaskEventSubscriber subscriber, TaskId tid, ETaskEventType eventMask)
        {
            bool bIsSubscribed = false;

            m_tracer.Assert(subscriber != null, "subscriber is null");
            m_tracer.Assert(eventMask != 0x0, "event mask is invalid");

            foreach (SubscriberInfo info in m_subscriptions)
            {
                bool bTidMatch = false;
                if (info.taskId == null)
                {
                    bTidMatch = (null == tid);
                }
                else if (tid != null)
                {
                    bTidMatch = info.taskId.Equals(tid);
                }

                if (bTidMatch && info.subscriber.Equals(subscriber) && info.eventMask.Equals(eventMask))
                {
                    bIsSubscribed = true;
                    break;
                }
            }

            return bIsSubscribed;
        }

    }
}
