using System;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// LongTimer has the following functions that override Timer's behaviour:
    /// 	1. Can support intervals longer than 25 days.
    /// </summary>
    public class LongTimer : IDisposable
    {
        private TimerCallback      m_callback;
        private Object             m_argument;
        private TimeSpan           m_dueTime;
        private TimeSpan           m_period;
        private Timer              m_timer;
        private int                m_daysRemaining;
        private readonly TimeSpan  OneDay = new TimeSpan( 1, 0, 0, 0 );        

        /// <summary>
        /// Constructs a new LongTimer.
        /// </summary>
        /// <param name="callback">TimerCallback that a timer's execution will call.</param>
        /// <param name="argument">Callback argument.</param>
        /// <param name="dueTime">TimeSpan representing the amount of time delay elapse before calling callback after the timer is started. Specify negative one to prevent the timer from executing. Specify zero to execute callback immediately.</param>
        /// <param name="period">TimeSpan representing the time interval between executing callback.</param>
        public LongTimer(TimerCallback callback, Object argument, TimeSpan dueTime, TimeSpan period)
        {
            m_callback = callback;
            m_argument = argument;
            m_period = period;
            m_daysRemaining = dueTime.Days;
            // Due time is split into whole days plus a remainder: 3 days 2 h 30 min waits one day
            // three times, then 2 h 30 min. A -1 ms due time leaves 0 days and a -1 ms remainder,
            // which Timer treats as never firing.
            m_dueTime = new TimeSpan(0, dueTime.Hours, dueTime.Minutes, dueTime.Seconds, dueTime.Milliseconds);
            Start();
        }

        /// <summary>
        /// Is used to implement the .NET IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            m_timer.Dispose();
        }

        /// <summary>
        /// Sets up and activates the timer
        /// </summary>
        private void Start()
        {
                if ( m_daysRemaining == 0 )
                {
                    m_timer = new Timer( new TimerCallback( TimerExpired ), m_argument, m_dueTime, OneDay );
                }
                else
                {
                    m_timer = new Timer( new TimerCallback( TimerExpired ), m_argument, OneDay /* ignore the due time */, OneDay );
                }
        }

        /// <summary>
        /// This method is called whenever the system timer expires.
        /// </summary>
        /// <param name="arg">Callback argument.</param>
        private void TimerExpired(Object arg)
        {
            // With a zero remaining due time the callback can run on a pool thread before the
            // constructor has assigned m_timer, so wait until it is set.
            do { ; } while (m_timer == null);
            // Each timer is disposed at its first firing, so its one-day period never repeats and
            // the callback runs once.
            m_timer.Dispose();

            if (m_daysRemaining > 0)
            {
                m_daysRemaining--;
                Start();
            }
            else
            {
                m_callback.Invoke(arg);
            }
        }
    }
}
