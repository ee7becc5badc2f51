/*
 * Throttles the base class's status insert/update and log-insert events so that each burst of
 * database notifications reaches subscribers as a single delayed callback. Each event keeps its
 * own subscriber delegate and NotificationDelayer. The first subscriber creates the delayer and
 * hooks a local handler onto the base event, and that handler only calls Notify. Removing the last
 * subscriber unhooks the handler and disposes the delayer, and every add or remove passes the
 * current combined delegate to the delayer. The delay comes from configuration unless
 * SubscribeToLksNotifications sets another value before the delayers are created.
 */
using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    public class ConsoleDataStoreAccessEx_Delay : ConsoleDataStoreAccess_Transactions
    {
        #region constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        protected internal ConsoleDataStoreAccessEx_Delay(bool bNotify)
            : base(bNotify)
        {
            // Resources and configuration are initialized here if nothing has done so yet, because
            // the delay read at the end of the constructor comes from ConsoleConfig.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", System.Reflection.Assembly.GetExecutingAssembly());
            }

            if (!ConsoleConfig.InitializeDone)
            {
                ConsoleConfig.Initialize();
            }

            // The base event's sender and arguments are dropped here; the delayer later calls
            // subscribers with a null sender and its own DBCONTEXT arguments.
            m_LocalStatusInsertUpdateHandler = (object sender, ChangeEventArgs arg) =>
            {
                if (m_StatusInsertUpdateNotificationDelayer != null)
                    m_StatusInsertUpdateNotificationDelayer.Notify();
            };
            m_LocalLogEventsInsertHandler = (object sender, ChangeEventArgs arg) =>
            {
                if (m_LogEventsInsertNotificationDelayer != null)
                    m_LogEventsInsertNotificationDelayer.Notify();
            };
            m_StatusInsertUpdateNotificationDelayer = null;

            m_Delay = ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS;
        }

        #endregion

        #region override subscribe events

        /// <summary>
        /// Override StatusInsertUpdate.
        /// </summary>
        public override event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers += value;
                    if (m_StatusInsertUpdateSubscribers.GetInvocationList().Length == 1)
                    {
                        // The delay is captured when the delayer is built, so a later change to
                        // m_Delay only affects delayers created afterwards.
                        m_StatusInsertUpdateNotificationDelayer = new NotificationDelayer(this, m_Delay, m_StatusInsertUpdateSubscribers, EnterpiseNotification.DBCONTEXT);

                        base.StatusInsertUpdate += m_LocalStatusInsertUpdateHandler;
                    }
                    // Runs on every add, so subscribers who join after the first are included in
                    // the delegate the timer invokes.
                    m_StatusInsertUpdateNotificationDelayer.UpdateCallback(m_StatusInsertUpdateSubscribers);
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers -= value;
                    if (m_StatusInsertUpdateSubscribers == null)
                    {
                        base.StatusInsertUpdate -= m_LocalStatusInsertUpdateHandler;
                        if (m_StatusInsertUpdateNotificationDelayer != null)
                            m_StatusInsertUpdateNotificationDelayer.Dispose();
                        m_StatusInsertUpdateNotificationDelayer = null;
                    }
                    // While subscribers remain, the delayer gets the reduced delegate so removed
                    // subscribers stop receiving callbacks.
                    if (m_StatusInsertUpdateNotificationDelayer != null)
                        m_StatusInsertUpdateNotificationDelayer.UpdateCallback(m_StatusInsertUpdateSubscribers);
                }
            }
        }

        /// <summary>
        /// Override LogEventsInsert.
        /// </summary>
        public override event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add
            {
                lock (g_eventsLock)
                {
                    m_LogEventsInsertSubscribers += value;
                    if (m_LogEventsInsertSubscribers.GetInvocationList().Length == 1)
                    {
                        m_LogEventsInsertNotificationDelayer = new NotificationDelayer(this, m_Delay, m_LogEventsInsertSubscribers, EnterpiseNotification.DBCONTEXT);

                        base.LogEventsInsert += m_LocalLogEventsInsertHandler;
                    }
                    m_LogEventsInsertNotificationDelayer.UpdateCallback(m_LogEventsInsertSubscribers);
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    m_LogEventsInsertSubscribers -= value;
                    if (m_LogEventsInsertSubscribers == null)
                    {
                        base.LogEventsInsert -= m_LocalLogEventsInsertHandler;
                        if (m_LogEventsInsertNotificationDelayer != null)
                            m_LogEventsInsertNotificationDelayer.Dispose();
                        m_LogEventsInsertNotificationDelayer = null;
                    }
                    if (m_LogEventsInsertNotificationDelayer != null)
                        m_LogEventsInsertNotificationDelayer.UpdateCallback(m_LogEventsInsertSubscribers);
                }
            }
        }

        /// <summary>
        /// Override SubscribeToLksNotifications.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateLKSChanged, EnterpiseNotification notifType, int notifyDelayMs)
        {
            // Stored before the base subscription so that delayers created from then on use
            // notifyDelayMs; a delayer that already exists keeps its old delay.
            this.m_Delay = notifyDelayMs;
            base.SubscribeToLksNotifications(delegateLKSChanged, notifType);
        }

        #endregion

        #region class NotificationDelayer


        /// <summary>
        /// Collapses repeated Notify calls into one callback. The first call starts a one-shot
        /// timer of the given delay, and calls made while that timer is pending do nothing. With a
        /// 1000 ms delay and Notify at 0, 200 and 700 ms, the callback runs once at about 1000 ms.
        /// A Notify at 1200 ms then starts a new timer.
        /// </summary>
        internal class NotificationDelayer : IDisposable
        {
            private static readonly TimeSpan noRepeat = new TimeSpan(0, 0, 0, 0, -1);     // Period of -1 ms disables periodic signaling
            private object sync;
            private TimeSpan timeout;
            private DateTime lastNotifyTime;
            private DataStoreAccessHelper.DBChanged _callback;
            System.Threading.Timer timer;
            ChangeEventArgs notifyType;

            private ConsoleDataStoreAccessEx_Delay DataStore { get; set; }

            public NotificationDelayer(ConsoleDataStoreAccessEx_Delay dataStore, int delay, DataStoreAccessHelper.DBChanged onEvent, EnterpiseNotification type)
            {
                sync = new object();
                DataStore = dataStore;
                lastNotifyTime = new DateTime(DateTime.MinValue.Ticks);
                _callback = onEvent;
                this.notifyType = new ChangeEventArgs(type);
                timeout = new TimeSpan(0, 0, 0, 0, delay); // Time span to wait before invoking callback
            }
            /// <summary>
            /// Only stops a pending timer; a callback that is already running is not waited for.
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
                if (timer != null)
                {
                    timer.Dispose();
                }
            }

            /// <summary>
            /// The lock makes the check and the creation one step, so two concurrent calls cannot
            /// start two timers.
            /// </summary>
            public void Notify()
            {
                lock (sync)
                {
                    if (timer == null)
                    {
                        timer = new Timer(OnTimer, null, timeout, noRepeat);
                    }
                }
            }

            /// <summary>
            /// Replaces the delegate under the lock. ProcessNotify copies the field before invoking
            /// it, so a change made during a callback takes effect on the next one.
            /// </summary>
            internal void UpdateCallback(DataStoreAccessHelper.DBChanged onEvent)
            {
                lock (sync)
                {
                    _callback = onEvent;
                }
            }

            private void OnTimer(object none)
            {
                // The timer is cleared before the callback runs, so a Notify call made while the
                // callback runs schedules another one.
                lock (sync)
                {
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                }

                ProcessNotify();
            }

            private void ProcessNotify()
            {
                try
                {
                    lock (sync)
                    {
                        lastNotifyTime = DateTime.Now;

                    }
                    // The local copy keeps the null check and the call on the same delegate, even
                    // if UpdateCallback swaps the field in between.
                    DataStoreAccessHelper.DBChanged cb = _callback;
                    if (cb != null)
                    {
                        // Notify is done outside of any lock
                        cb(null, notifyType);
                    }
                }
                catch (Exception e)
                {
                    // A callback that throws is logged and handed to the data store's
                    // UnsubscribeFromNotifications instead of letting the exception escape on the
                    // timer thread.
                    Tracing tracer = new Tracing("CoreConsole", "DataStoreAccess");
                    tracer.Trace("Got unexpected exception in ConsoleDataStoreAccessEx_Delay::OnTimer(), removing subscription", e);
                    this.DataStore.UnsubscribeFromNotifications(_callback);
                }
            }
        }

        #endregion

        #region private member

        private NotificationDelayer m_StatusInsertUpdateNotificationDelayer;
        private DataStoreAccessHelper.DBChanged m_LocalStatusInsertUpdateHandler;
        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdateSubscribers;
        private NotificationDelayer m_LogEventsInsertNotificationDelayer;
        private DataStoreAccessHelper.DBChanged m_LocalLogEventsInsertHandler;
        private DataStoreAccessHelper.DBChanged m_LogEventsInsertSubscribers;

        int m_Delay;

        #endregion
    }
}
