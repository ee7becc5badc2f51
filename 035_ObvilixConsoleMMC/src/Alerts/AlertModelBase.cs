using System;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// Base class for Alert Model
    /// </summary>
    public abstract class AlertModelBase
    {
        /// <summary>
        /// Tracing source shared by all alert models.
        /// </summary>
        protected Tracing _Tracer = new Tracing("Power Save", "AlertModelBase");

        #region Members

        private Thread _AlertModelDetectionThread = null;
        private AutoResetEvent _AlertModelAutoResetEvent = null;
        private Timer _AlertModelTimer = null;
        private bool _ContinueAlertModelDetectionThread = false;
        private bool _IsSubscribed = false;
        private readonly object _AlertModelLock = new object();

        /// <summary>
        /// Hour and minute of the daily check; seconds are ignored.
        /// </summary>
        protected TimeSpan _AlertModelCheckTime;
        protected DateTime _AlertLastFireTime;
        /// <summary>
        /// Minimum gap between fires; compared in whole days.
        /// </summary>
        protected TimeSpan _AlertScheduleTime;
       
        #endregion

        #region Abstract methods

        /// <summary>
        /// Abstract method to check and Add Alert if required
        /// on a per alert basis
        /// </summary>
        abstract protected void CheckAndAddAlertIfRequired();
        #endregion

        #region Subscribe/UnSubscribe API

        /// <summary>
        /// Subscribe to Alert based on Alert model
        /// </summary>
        public void SubscribeForAlert()
        {
            try
            {
                // Repeated calls do nothing until UnsubscribeToAlert clears the flag.
                if (_IsSubscribed)
                {
                    // Already subscribed
                    return;
                }

                // Init and start thread
                lock (_AlertModelLock)
                {
                    // Reset resources used in thread
                    _AlertModelAutoResetEvent = new AutoResetEvent(false);
                    _ContinueAlertModelDetectionThread = true;
                    _AlertModelDetectionThread = new Thread(new ThreadStart(CheckIfAlertNeedsToBeAddedThread));
                    // A background thread does not keep the process alive at shutdown.
                    _AlertModelDetectionThread.IsBackground = true;
                    _AlertModelDetectionThread.Start();
                }
                _IsSubscribed = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unsubscribe to Alert based on Alert model
        /// </summary>
        public void UnsubscribeToAlert()
        {
            if (null != _AlertModelDetectionThread)
            {
                // Kill the thread
                try
                {
                    // Clearing the flag before setting the event lets the woken thread see it and
                    // leave the loop.
                    _ContinueAlertModelDetectionThread = false;

                    if (null != _AlertModelAutoResetEvent)
                    {
                        _AlertModelAutoResetEvent.Set();
                    }
                }
                catch (Exception)
                {
                }

                // Release the timer resources
                if (null != _AlertModelTimer)
                {
                    // The timer is disposed here, but the event handle stays with the exiting
                    // thread.
                    _AlertModelTimer.Dispose();
                    _AlertModelTimer = null;
                }

                // Release the thread object 
                _AlertModelDetectionThread = null;
            }

            _IsSubscribed = false;
        }
        #endregion

        #region Thread methods
        /// <summary>
        /// Thread method to check time and add alert 
        /// </summary>
        private void CheckIfAlertNeedsToBeAddedThread()
        {
            // Resources used in thread are reset by SubscribeForAlert before the thread starts
            AutoResetEvent alertModelAutoResetEvent;
            lock (_AlertModelLock)
            {
                if (_AlertModelDetectionThread != Thread.CurrentThread)
                {
                    return;
                }
                alertModelAutoResetEvent = _AlertModelAutoResetEvent;
            }

            // Timer period: no periodic signalling, the timer is rescheduled manually
            TimeSpan timeToFireScheduled = new TimeSpan(0, 0, 0, 0, -1);

            // Init and start time based on the curret time and time at disposal
            DateTime currentTime = DateTime.Now;
            DateTime timeToFire = new DateTime(currentTime.Year,
                    currentTime.Month, currentTime.Day, _AlertModelCheckTime.Hours, _AlertModelCheckTime.Minutes, 0);

            // When the check time has already passed today, including the exact minute, the first
            // run moves to tomorrow; e.g. at 10:05 with a 10:00 check time the first fire is in
            // 23h55m.
            if (currentTime.Hour > _AlertModelCheckTime.Hours ||
                (currentTime.Hour == _AlertModelCheckTime.Hours && currentTime.Minute >= _AlertModelCheckTime.Minutes))
            {
                // Remaining time in today and schedule for next day
                timeToFire = timeToFire.AddDays(1);
            }
            TimeSpan timeSpanToFireNow = timeToFire - currentTime;

            // The timer only signals the event with a period of -1, so it fires once and the loop
            // reschedules it after each check.
            Timer alertModelTimer = new Timer((evt) =>
            {
                ((AutoResetEvent)evt).Set();
            }, alertModelAutoResetEvent, timeSpanToFireNow, timeToFireScheduled);
            _AlertModelTimer = alertModelTimer;

            try
            {
                while (_ContinueAlertModelDetectionThread && _AlertModelDetectionThread == Thread.CurrentThread)
                {
                    // Wait for the timer to signal thread to process
                    bool threadSignalled = WaitHandle.WaitAll(new WaitHandle[] { alertModelAutoResetEvent });

                    // A Set from UnsubscribeToAlert also wakes the wait; the flag check keeps that
                    // wake-up from running a check.
                    if (threadSignalled && _ContinueAlertModelDetectionThread && _AlertModelDetectionThread == Thread.CurrentThread)
                    {
                        // Check sheduled time has elapsed since last fire ?
                        double timeFromLastFireInHrs = 0;
                        double scheduledTimeInHrs = 0;

                        // Whole days are compared, not times of day: the last fire date and today
                        // are both truncated, so a 7-day schedule fires on the seventh calendar
                        // day whatever the hour.
                        timeFromLastFireInHrs = (DateTime.Now.Date - _AlertLastFireTime.Date).TotalHours;
                        scheduledTimeInHrs = _AlertScheduleTime.TotalHours;

                        // With a default last fire time the gap is enormous, so the first
                        // scheduled check always runs the alert check.
                        if (scheduledTimeInHrs <= timeFromLastFireInHrs)
                        {
                            // Check if alert needs to be added
                            try
                            {
                                CheckAndAddAlertIfRequired();
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Reschedule next day alert check
                        timeSpanToFireNow = new TimeSpan(24, 0, 0);
                        // The next check is 24 hours from now, so the check time drifts by however
                        // long the check itself took.
                        alertModelTimer.Change(timeSpanToFireNow, timeToFireScheduled);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                alertModelTimer.Dispose();
            }
        }
        #endregion
    }
}
