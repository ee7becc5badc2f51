using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Pass through task events to its subscriber immediately unless a subset of events specified in a constructor is passed.
    /// In this case delayed notifications occurs in a separate thread that is started with first event and repeated every specified timeout.
    /// In addition a last status and a last task is passed with event notifications.
    /// </summary>
    class DelayedTaskEventObserver : TaskEventObserver
    {
        object sync;
        /// <summary>
        /// Timeout.Infinite as the period makes the timer fire only once.
        /// </summary>
        static readonly TimeSpan noRepeat = new TimeSpan(0, 0, 0, 0, Timeout.Infinite);
        TimeSpan timeout;
        DateTime lastNotifyTime = DateTime.MinValue;

        // state of the timer.
        // It is created on the first event that is not a part of 'immediate notification' set passed into constructor ( SkipDelayEventMask) 
        // After the timer fires it is disposed, so that a next call will start a new timer. 
        // It is done intentionaly in a hope to optimize CPU/memory usage  context switching and waking up threads.

        Timer timer;

        // This class aggregates notifications that come before the next timeout.
        // Notifications are aggregated per task , so that even if several events arrive for a task, 
        // it will generate only one notification. 
        class NotifyObject
        {
            public TaskId Id { get; set; }
            public Obvilix.Console.SDK.TaskStatus Status { get; set; }
            public ETaskEventType EventType { get; set; }
            public Task Task { get; set; }
            public NotifyObject()
            {
                EventType = 0;
                Status = null;
                Task = null;
            }
        }
        Dictionary<TaskId, NotifyObject> _notifications;

        // these types of events will be dispatched down immediately
        private ETaskEventType SkipDelayEventMask { get; set; }
       public  DelayedTaskEventObserver(TimeSpan delay, Tracing tracer, ETaskEventType skipMask) : base(tracer) 
        {
            sync = new object();
            timeout = delay;
            _notifications = new Dictionary<TaskId, NotifyObject>();
            SkipDelayEventMask = skipMask;
        }
        /// <summary>
        /// It can pass the notification immediately or aggregate and issue a delayed notification ( see class comments)
        /// </summary>
        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags) 
        {
            Notify(tid, eventFlags, null, null);
        }
        /// <summary>
        /// It can pass the notification immediately or aggregate and issue a delayed notification ( see class comments)
        /// </summary>
        public override void NotifySubscribers(TaskId tid, ETaskEventType eventFlags, TaskStatus includedTaskStatus, Task task)
        {
            Notify(tid, eventFlags, includedTaskStatus, task);
        }
 
        private void Notify(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            // Any bit shared with the mask sends the whole event at once, bypassing the queue.
            // Events already queued for the same task stay queued, so order across the two paths
            // is not kept.
            if ((type & SkipDelayEventMask) != 0)
            {
                ProcessEventsForTask(taskId, type, lastStatus, task);
                return;
            }
            IEnumerable<NotifyObject> notifications = null;
            lock (sync)
            {
                AddNotification(taskId, type, lastStatus, task);
                // With no timer pending and more than the delay since the last flush, the queue
                // (this event included) is sent at once, so the first event after a quiet period
                // is not held back. lastNotifyTime starts at MinValue, so the very first event
                // always goes straight out.
                if (timer == null && DateTime.Now.Subtract(lastNotifyTime) > timeout)
                {
                    notifications = GetPendingNotifications();
                }
                // when a first event arrives create timer
                else if (timer == null)
                    timer = new Timer(OnTimer, null, timeout, noRepeat);
            }
            // Subscribers are called outside the lock so slow or re-entrant handlers do not block
            // other callers of Notify.
            if (notifications != null)
            {
                ProcessEvents(notifications);
            }
        }

        // on timer event send all notifications totgether
        private void OnTimer(object none)
        {
            IEnumerable<NotifyObject> notifications;
            lock (sync)
            {
                // close this timer.
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                notifications = GetPendingNotifications();
            }
            ProcessEvents(notifications);
         }

        private void ProcessEvents(IEnumerable<NotifyObject> notifications)
        {
            foreach (var n in notifications)
            {
                ProcessEventsForTask(n.Id, n.EventType, n.Status, n. Task);
            }
        }

        private void ProcessEventsForTask(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            try
            {
                // Exceptions are logged rather than rethrown so one failing subscriber does not
                // stop the rest of a batch or escape on the timer thread.
                base.NotifySubscribers(taskId, type, lastStatus, task);
            }
            catch (Exception e)
            {
                m_tracer.Error("Unhandled exception while processing delayed task events", e);
            }
        }
 
        private NotifyObject AddNotification(TaskId taskId, ETaskEventType type, TaskStatus lastStatus, Task task)
        {
            // Monitor locks are re-entrant, so this also works when called from Notify while sync
            // is already held.
            lock (sync)
            {
                NotifyObject n;
                if (!_notifications.TryGetValue(taskId, out n))
                {
                n = new Obvilix.Server.TaskProcessor.DelayedTaskEventObserver.NotifyObject();
                    _notifications.Add(taskId, n);
                } 
                // Flags accumulate per task while status and task are overwritten, so the latest
                // values win, null included.
                n.Id = taskId;
                n.EventType |= type;
                n.Status = lastStatus;
                n.Task = task; 
                return n;
            }
            }
        // Dispatch notifications of each task. There is no need to keep per task notifications queue as it is meaningless.

        private IEnumerable<NotifyObject> GetPendingNotifications()
        {
            IEnumerable<NotifyObject> notifications;
            lock (sync)
            {
                lastNotifyTime = DateTime.Now;
                // Snapshot taken before Clear, so the returned list is unaffected by later
                // additions.
                notifications = _notifications.Values.ToList();
                _notifications.Clear();
            }
            return notifications;
            }
        }
}
