using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Keeps the locks a console holds alive: every interval each monitored key is refreshed
    /// through the given IRemoteLock (the proxy that took the lock). The timer runs only while
    /// keys are monitored.
    /// </summary>
    public class RemoteLockClient
    {
        private static readonly Tracing g_tracer = new Tracing("CoreClient", "RemoteLockClient");

        private readonly Object m_Sync = new Object();
        private readonly List<LockId> m_Keys = new List<LockId>();
        private readonly TimeSpan m_KeepAliveInterval;
        private readonly IRemoteLock m_RemoteLock;
        private readonly Timer m_KeepAliveTimer;

        public RemoteLockClient(TimeSpan keepAliveInterval, IRemoteLock remoteLock)
        {
            m_KeepAliveInterval = keepAliveInterval;
            m_RemoteLock = remoteLock;
            m_KeepAliveTimer = new Timer(OnKeepAliveTimer);
        }

        /// <summary>
        /// A null key (a refused lock) is not monitored.
        /// </summary>
        public void MonitorKey(LockId key)
        {
            if (key == null)
            {
                return;
            }

            lock (m_Sync)
            {
                if (!m_Keys.Contains(key))
                {
                    m_Keys.Add(key);
                }
                if (m_Keys.Count == 1)
                {
                    m_KeepAliveTimer.Change(m_KeepAliveInterval, m_KeepAliveInterval);
                }
            }
        }

        public void RemoveMonitor(LockId key)
        {
            if (key == null)
            {
                return;
            }

            lock (m_Sync)
            {
                m_Keys.Remove(key);
                if (m_Keys.Count == 0)
                {
                    m_KeepAliveTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// A key the server refuses to refresh is no longer monitored; a failed call is traced
        /// and retried on the next tick.
        /// </summary>
        private void OnKeepAliveTimer(Object state)
        {
            LockId[] keys;
            lock (m_Sync)
            {
                keys = m_Keys.ToArray();
            }

            foreach (LockId key in keys)
            {
                try
                {
                    if (!m_RemoteLock.RefreshLock(key))
                    {
                        g_tracer.Warning("Lock " + key + " could not be refreshed");
                        RemoveMonitor(key);
                    }
                }
                catch (Exception ex)
                {
                    g_tracer.Error(ex, "Error while refreshing lock " + key);
                }
            }
        }
    }
}
