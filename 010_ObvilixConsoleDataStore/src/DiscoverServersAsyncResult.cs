/*
 * Runs SQL Server instance discovery on a thread-pool thread, started from the constructor, and
 * exposes the outcome through the IAsyncResult pattern. When the work finishes, Complete stores
 * the names, marks completion, signals the wait handle if one was requested, then calls the
 * callback. The handle is created lazily. A lock shared by the getter and Complete keeps a waiter
 * from missing the signal. Discovery errors are logged and reported as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    public class DiscoverServersAsyncResult : IAsyncResult
    {
        private AsyncCallback Callback { get; set; }
        public List<string> Results { get; private set; }

        private ManualResetEvent m_Handle;
        private readonly object m_sync;

        public DiscoverServersAsyncResult(AsyncCallback callback, object state)
        {
            AsyncState = state;
            Callback = callback;
            m_sync = new object();

            // Work starts here, so Callback and AsyncState must already be set. The callback can
            // fire before the constructor's caller receives the object.
            Execute();
        }

        #region IAsyncResult Members

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (m_sync)
                {
                    // The handle is made on first request; if the work has already completed it
                    // starts set.
                    if (m_Handle == null)
                    {
                        m_Handle = new ManualResetEvent(IsCompleted);
                    }
                }
                return m_Handle;
            }
        }

        /// <summary>
        /// Always false, since the work runs on a thread-pool thread even when it finishes quickly.
        /// </summary>
        public bool CompletedSynchronously { get { return false; } }

        public bool IsCompleted { get; private set; }

        #endregion

        private void Complete(IEnumerable<String> results)
        {
            Results = new List<String>(results);
            // IsCompleted is set before taking the lock. Either the getter then creates the handle
            // already set, or it created the handle earlier and this block sets it.
            IsCompleted = true;

            lock (m_sync)
            {
                if (m_Handle != null)
                {
                    m_Handle.Set();
                }
            }

            if (Callback != null)
            {
                Callback(this);
            }
        }

        private void Execute()
        {
            ThreadPool.QueueUserWorkItem(ignored =>
            {
                try
                {
                    var servers = DatabaseManager.GetInstalledServerNames();
                    Complete(servers);
                }
                catch (Exception ex)
                {
                    (new Tracing("CoreServer","DatabaseManager")).Error("Unhandled exception while discovering database instances", ex);
                    // A failure in discovery still completes the operation, with an empty list, so
                    // waiters are never left hanging; a callback that throws after completion does
                    // not complete it again.
                    if (!IsCompleted)
                    {
                        Complete(new List<String>());
                    }
                }
            });
        }
    }
}
