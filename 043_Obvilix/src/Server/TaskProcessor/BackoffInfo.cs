/*
 * Tracks retry backoff for one target and signals a shared AutoResetEvent when the next attempt
 * may run. Each failure marks the object not ready, asks the supplied delegate for a delay based
 * on the running failure count and starts a timer; when it fires, the timer disposes itself, sets
 * Ready and signals the handle. A separate counter limits repeated agent-not-started failures with
 * the same error code.
 */
using Obvilix.Server.Common;
using System;
using System.Threading;

namespace Obvilix.Server.TaskProcessor
{
    class BackoffInfo
    {
        public delegate TimeSpan ComputeBackoff(int failCount);

        ComputeBackoff m_backOffDelegate;
        TimeSpan m_retryDelay;
        /// <summary>
        /// Only ever incremented, so each delay comes from the total number of failures seen by
        /// this object.
        /// </summary>
        int m_failCount;
        System.Threading.Timer m_signalTimer;
        private bool m_ready;
        private AutoResetEvent m_handle;
        private int m_coreAgentFails;
        private int m_lastAgentNotStartedError;

        public bool Ready
        {
            get
            {
                return m_ready;
            }

            private set
            {
                m_ready = value;
            }
        }

        public TimeSpan RetryDelay { get { return m_retryDelay; } }

        /// <summary>
        /// True after a ServiceNotStarted call until WorkstationOffline resets the counter.
        /// </summary>
        public bool IsComingOnline { get { return m_coreAgentFails > 0; } }

        public BackoffInfo(AutoResetEvent handle, ComputeBackoff backoffDelegate)
        {
            // Int32.MinValue as the starting code makes the first ServiceNotStarted call reset the
            // counter.
            m_lastAgentNotStartedError = Int32.MinValue;
            m_backOffDelegate = backoffDelegate;
            m_failCount = 0;
            m_coreAgentFails = 0;
            m_handle = handle;
        }

        private void Fail()
        {
            Ready = false;
            m_failCount++;
            m_retryDelay = m_backOffDelegate(m_failCount);
            // The period equals the delay, but the callback disposes the timer on its first run,
            // so it fires only once.
            m_signalTimer = new System.Threading.Timer(new TimerCallback(TimerCallback), m_handle, m_retryDelay, m_retryDelay);
        }

        public bool ServiceNotStarted(int errorCode)
        {
            // The counter counts consecutive failures with one code; a different code starts over
            // at 1.
            if (errorCode != m_lastAgentNotStartedError)
            {
                m_lastAgentNotStartedError = errorCode;
                m_coreAgentFails = 0;
            }
            m_coreAgentFails++;
            Fail();
 
            // For example, with a limit of 3 and the same code each time, the calls return true,
            // true, then false.
            return m_coreAgentFails < ServerConfig.Instance.TaskProcessor.MaxRetriesForAgentNotFoundError;
        }

        public void WorkstationOffline()
        {
            m_coreAgentFails = 0;
            Fail();
        }
        public void Cancel()
        {
            m_signalTimer.Dispose();
        }

        private void TimerCallback(object obj)
        {
            m_signalTimer.Dispose();
            AutoResetEvent handle = (AutoResetEvent)obj;
            Ready = true;
            handle.Set();
        }
    }
}
