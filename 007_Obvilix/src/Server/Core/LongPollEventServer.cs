/*
 * Adds long polling to EventServer so clients can wait for new events instead of polling over and
 * over. BeginGetRecentEvents completes at once when the caller's start id differs from the tip,
 * and otherwise parks the request. Publish and the periodic cleanup both release every parked
 * request. EndGetRecentEvents then reads ids from the base class log using the start and max kept
 * in the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;


namespace Obvilix.Server.Core
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class LongPollEventServer : EventServer, IEventService
    {
        private System.Threading.AutoResetEvent WaitHandle { get; set; }

        private List<AsyncResult> PendingRequests { get; set; }

        public LongPollEventServer(TimeSpan cleanupFrequency)
            : base(cleanupFrequency)
        {
            WaitHandle = new System.Threading.AutoResetEvent(false);
            PendingRequests = new List<AsyncResult>();
        }

        public IAsyncResult BeginGetRecentEvents(int start, int max, AsyncCallback callback,
            object state)
        {
            // With the tip at 5, a request with start 5 waits until the next Publish assigns id 5.
            // A request with start 3 completes at once and ends with ids 3 and 4, given a max of
            // at least 2.
            var ar = new AsyncResult(callback, state, WaitHandle, start, max);
            if (start == GetTip())
            {
                // Place any sleeping connection on the pending list
                lock (PendingRequests)
                {
                    PendingRequests.Add(ar);
                }
            }
            else
            {
                // Return any connection immediately since there are
                // some events to process first
                ar.CompletedSynchronously = true;
                ar.Complete();
            }
            return ar;
        }

        public List<int> EndGetRecentEvents(IAsyncResult ar)
        {
            var localResult = ar as AsyncResult;
            // A result not created by this class gives an empty list.
            if (localResult == null)
                return new List<int>();
            return GetRecentEvents(localResult.Start, localResult.Max);
        }

        public override void Publish(string name, ServerEventInfo ev)
        {
            base.Publish(name, ev);
            // Listeners are woken only after the event is stored, so their End call can see it.
            NotifyListeners();
        }

        /// <summary>
        /// Parked requests are released on every cleanup, which limits the wait to about one
        /// period; a request released with no new event gets an empty list.
        /// </summary>
        protected override void CleanupState()
        {
            // Release waiting connections first!
            NotifyListeners();
            // Cleanup...
            base.CleanupState();
        }

        private void NotifyListeners()
        {
            IEnumerable<AsyncResult> localPending;

            lock (PendingRequests)
            {
                // Create a copy
                localPending = PendingRequests.ToList();
                // The list is copied and cleared under the lock, and the requests are completed
                // outside it so callbacks never run while the lock is held.
                PendingRequests.Clear();
            }

            // Return
            foreach (var ar in localPending)
                ar.Complete();
        }

        private class AsyncResult : IAsyncResult
        {
            private AsyncCallback Callback { get; set; }
            private System.Threading.AutoResetEvent Handle { get; set; }
            /// <summary>
            /// A per-request event that stays signalled once Complete runs, so any wait begun after
            /// completion returns at once.
            /// </summary>
            private readonly System.Threading.ManualResetEvent CompletedEvent =
                new System.Threading.ManualResetEvent(false);
            public int Start { get; private set; }
            public int Max { get; private set; }

            public AsyncResult(AsyncCallback callback, object state,
                System.Threading.AutoResetEvent handle, int start, int max)
            {
                Callback = callback;
                AsyncState = state;
                Handle = handle;
                Start = start;
                Max = max;
            }

            public object AsyncState { get; private set; }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return CompletedEvent; }
            }

            public bool CompletedSynchronously { get; set; }

            public bool IsCompleted { get; private set; }

            /// <summary>
            /// Invoking the callback is what, in the Begin/End pattern, leads the caller on to
            /// EndGetRecentEvents.
            /// </summary>
            public void Complete()
            {
                IsCompleted = true;
                CompletedEvent.Set();
                if (Callback != null)
                    Callback(this);
            }
        }
    }
}
