/*
 * Hands out locks through a LockManager and records when each key was last refreshed, so keys that
 * stop being refreshed can be released. A timer fires every keep-alive period and releases each
 * key whose last refresh is older than that period. Lock, Unlock, RefreshLock and the timer
 * callback all hold m_Sync, so the timestamp table and the lock manager change together. The two
 * query methods call the LockManager directly and take no lock. Dispose only stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Locks taken by remote clients: each key must be refreshed (IRemoteLock.RefreshLock) within
    /// the keep-alive period, else its lock is released, so a console that goes away cannot keep
    /// an item locked. Locks taken directly on a shared LockManager are not expired here.
    /// </summary>
    public class RemoteLockManager<T> : IDisposable
    {
        private static readonly Tracing g_tracer = new Tracing("ServiceInfrastructure", "RemoteLockManager");

        private readonly Object m_Sync = new Object();
        /// <summary>
        /// Holds only the keys returned by Lock; a key that is not in this table is never refreshed
        /// and never expired here.
        /// </summary>
        private readonly Dictionary<LockId, DateTime> m_LastRefresh = new Dictionary<LockId, DateTime>();
        private readonly LockManager<T> m_LockManager;
        private readonly TimeSpan m_KeepAlivePeriod;
        private readonly Timer m_ExpiryTimer;

        public RemoteLockManager(TimeSpan keepAlivePeriod)
            : this(keepAlivePeriod, new LockManager<T>())
        {
        }

        public RemoteLockManager(TimeSpan keepAlivePeriod, LockManager<T> lockManager)
        {
            m_KeepAlivePeriod = keepAlivePeriod;
            m_LockManager = lockManager;
            // The first check runs one period after construction, and later checks run once per
            // period. An unrefreshed lock can therefore live almost two periods: with a 30 s
            // period, a refresh at 0.1 s has an age of 29.9 s at the 30 s check, which is not over
            // the limit, so the lock is released at the 60 s check.
            m_ExpiryTimer = new Timer(OnExpiryTimer, null, keepAlivePeriod, keepAlivePeriod);
        }

        public LockId Lock(T item)
        {
            lock (m_Sync)
            {
                LockId key = m_LockManager.Lock(item);
                // A null key gets no timestamp and is returned unchanged, so the timer never sees
                // it.
                if (key != null)
                {
                    m_LastRefresh[key] = DateTime.UtcNow;
                }
                return key;
            }
        }

        public Boolean IsAnyPartLocked(T item)
        {
            return m_LockManager.IsAnyPartLocked(item);
        }

        public Boolean IsLocked(LockId key, T item)
        {
            return m_LockManager.IsEveryPartLocked(key, item);
        }

        public Boolean Unlock(LockId key, T item)
        {
            lock (m_Sync)
            {
                Boolean unlocked = m_LockManager.Unlock(key, item);
                // If the unlock fails, the timestamp stays, so the timer can still release the key
                // later.
                if (unlocked)
                {
                    m_LastRefresh.Remove(key);
                }
                return unlocked;
            }
        }

        public void RefreshLock(LockId key)
        {
            lock (m_Sync)
            {
                // Unknown keys, and keys that have already expired, are ignored, so a late refresh
                // cannot bring back a lock that the timer has released.
                if (key != null && m_LastRefresh.ContainsKey(key))
                {
                    m_LastRefresh[key] = DateTime.UtcNow;
                }
            }
        }

        private void OnExpiryTimer(Object state)
        {
            lock (m_Sync)
            {
                DateTime now = DateTime.UtcNow;
                // The expired keys are copied to a list first, because removing entries from the
                // dictionary while enumerating it would throw. The comparison is strictly greater
                // than, so an age equal to the period still counts as alive.
                List<LockId> expired = m_LastRefresh.Where(entry => now - entry.Value > m_KeepAlivePeriod).Select(entry => entry.Key).ToList();
                foreach (LockId key in expired)
                {
                    g_tracer.Trace("Lock " + key + " was not kept alive; releasing it");
                    m_LastRefresh.Remove(key);
                    m_LockManager.Release(key);
                }
            }
        }

        public void Dispose()
        {
            // Only the timer is stopped; locks still held in the LockManager stay held and will no
            // longer expire.
            m_ExpiryTimer.Dispose();
        }
    }
}
