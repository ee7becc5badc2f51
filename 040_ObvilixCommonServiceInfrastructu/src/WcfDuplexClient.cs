/*
 * Runs callback actions on the synchronization context that was current when the client was built,
 * so they reach the thread that created the client.
 */
namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.Threading;

    /// <summary>
    /// Provide methods for Duplex Client Service
    /// </summary>
    public class WcfDuplexClient<I> : WcfClient<I>
    {
        private SynchronizationContext CallbackContext { get; set; }

        public WcfDuplexClient(WcfObjectFactory wcfServiceFactory, string serviceName)
            : base(wcfServiceFactory, serviceName)
        {
            this.CallbackContext = SynchronizationContext.Current;
        }

        protected void SynchronizedInvoke(Action action)
        {
            // Without a captured context, the action runs inline on the calling thread, with no
            // connection check and no exception catching.
            if (this.CallbackContext == null)
            {
                action();
                return;
            }

            // Post queues the action and returns at once. The action runs later only if the
            // factory is still connected, and any exception it throws is logged rather than
            // rethrown.
            this.CallbackContext.Post(state => this.LoggedCallback(action), null);
        }

        private void LoggedCallback(Action action)
        {
            try
            {
                if (this.RCState.ServiceFactory.Connected)
                {
                    action();
                }
            }
            catch (Exception ex)
            {
                this.RCState.Tracer.Error("Unhandled exception while performing callback", ex);
            }
        }
    }
}
