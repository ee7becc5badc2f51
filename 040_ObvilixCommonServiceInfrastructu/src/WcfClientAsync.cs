/*
 * Extends the client with begin/end pairs for asynchronous contract methods. Each begun operation
 * gets its own long-lasting call state and is tracked in a pending list guarded by a lock.
 * RemoteEnd must receive the IAsyncResult that RemoteBegin returned: it removes the entry and
 * closes that operation's channel. ForceCancel, or disposal of the client, force-closes operations
 * that are still pending.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class WcfClientAsync<I> : WcfClient<I>
    {
        private object Sync { get; set; }

        /// <summary>
        /// Holds results that were begun but not yet ended; every read or change of the list takes
        /// the Sync lock.
        /// </summary>
        private List<ClientAsyncResult<I>> PendingAsyncResults { get; set; }

        public WcfClientAsync(WcfObjectFactory wcfServiceFactory, string serviceName) : base(wcfServiceFactory, serviceName)
        {
            this.Sync = new object();
            this.PendingAsyncResults = new List<ClientAsyncResult<I>>();
        }

        protected override void Disposing()
        {
            lock (this.Sync)
            {
                // A copy of the list is iterated, and ForceCancel does not remove entries. Base
                // disposal of the shared state runs only after every pending channel has been
                // force-closed.
                foreach (var asyncResult in this.PendingAsyncResults.ToList())
                {
                    this.ForceCancel(asyncResult);
                }
            }

            base.Disposing();
        }

        public IRemoteCall<IAsyncResult> RemoteBegin(Func<I, IAsyncResult> func)
        {
            // Each begun call gets its own state; its channel is closed by RemoteEnd or
            // force-closed by ForceCancel.
            var state = new LongLastingState<I>(this.RCState);
            var rc = new RemoteCall<I, IAsyncResult>(state, i =>
            {
                // The entry is recorded only after func returns, so a begin call that throws
                // leaves nothing pending.
                var asyncResult = new ClientAsyncResult<I>(func(i), state);

                lock (this.Sync)
                {
                    this.PendingAsyncResults.Add(asyncResult);
                }

                return asyncResult;
            });

            this.AddDefaultErrorHandling(rc);
            return rc;
        }

        public IRemoteCall<T> RemoteEnd<T>(IAsyncResult asyncResult, Func<I, T> func)
        {
            this.Validate(asyncResult);
            var ar = asyncResult as ClientAsyncResult<I>;
            var state = ar.State;

            var rc = new RemoteCall<I, T>(state, i =>
            {
                lock (this.Sync)
                {
                    this.PendingAsyncResults.Remove(ar);
                }

                try
                {
                    return func(i);
                }
                finally
                {
                    // The channel is closed even when func throws; the pending entry was already
                    // removed above.
                    state.CloseChannel();
                }
            });

            this.AddDefaultErrorHandling(rc);
            return rc;
        }

        public void ForceCancel(IAsyncResult asyncResult)
        {
            this.Validate(asyncResult);
            (asyncResult as ClientAsyncResult<I>).State.ForceClose();
        }

        /// <summary>
        /// Runs Validation of the IAsyncResult being passed.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult to validate.</param>
        private void Validate(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }

            // Only results produced by RemoteBegin carry the state needed to end or cancel an
            // operation, so any other IAsyncResult is rejected before the cast.
            if (!(asyncResult is ClientAsyncResult<I>))
            {
                throw new ArgumentException("IAsyncResult was not created by RemoteBegin");
            }
        }
    }
}
