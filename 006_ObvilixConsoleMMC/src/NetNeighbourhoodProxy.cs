/*
 * Talks to the network-neighbourhood service through an asynchronous WCF client that this class
 * creates and disposes. GetRootNetResource is a single remote call that traces exceptions and
 * falls back to an empty NetResource. Group refresh follows the Begin/End pattern:
 * BeginGroupRefresh keeps the caller's callback and state in request data, and HandleAsyncComplete
 * wraps the service result with that data for the caller. EndGroupRefresh unwraps it to finish the
 * call.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    public class NetNeighbourhoodProxy : IDisposable
    {
        private Tracing Tracer { get; set; }
        private WcfClientAsync<INetNeighbourhoodManager> Client { get; set; }

        internal NetNeighbourhoodProxy(WcfObjectFactory serviceFactory)
        {
            Tracer = new Tracing("CoreConsole", "NetNeighbourhood");
            Client = new WcfClientAsync<INetNeighbourhoodManager>(serviceFactory, "NetNeighbourhoodManager.svc");
        }

        ~NetNeighbourhoodProxy()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal releases the client; the finalizer passes false and leaves the
        /// managed client alone.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Client.Dispose();
            }
        }
        #endregion

        public NetResource GetRootNetResource()
        {
            return Client.RemoteCall(service => service.GetRootNetResource())
                .Catch((Exception ex) => Tracer.Trace("Caught and handled exception while discovering resources", ex))
                .OnError(() => new NetResource()).Execute();
        }

        public IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, object state)
        {
            var data = new AsyncRequestData<NetworkGroupRefreshResult>(callback, state);
            // HandleAsyncComplete is the service callback and the request data is its state, so
            // completion can reach the caller's callback. The returned handle is also saved in the
            // data for EndGroupRefresh.
            data.AsyncResult = Client.RemoteBegin(service => service.BeginGroupRefresh(group, parentContainer, HandleAsyncComplete, data)).Execute();
            return data.AsyncResult;
        }

        public NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult)
        {
            // Accepts the AsyncRequestResult handed to the callback, or the handle returned by
            // BeginGroupRefresh, which wraps the service result and whose state is the request data.
            AsyncRequestResult<NetworkGroupRefreshResult> result = asyncResult as AsyncRequestResult<NetworkGroupRefreshResult>
                ?? new AsyncRequestResult<NetworkGroupRefreshResult>(((ClientAsyncResult<INetNeighbourhoodManager>)asyncResult).Instance, (AsyncRequestData<NetworkGroupRefreshResult>)asyncResult.AsyncState);
            // Ends the call with the handle saved by BeginGroupRefresh and passes the service's
            // own result to its EndGroupRefresh.
            return Client.RemoteEnd(result.Data.AsyncResult, service => service.EndGroupRefresh(result.AsyncResult))
                .Catch((Exception ex) => Tracer.Trace("Caught and handled exception while refreshing a workgroup", ex))
                .Execute();
        }

        private void HandleAsyncComplete(IAsyncResult asyncResult)
        {
            AsyncRequestData<NetworkGroupRefreshResult> data = (AsyncRequestData<NetworkGroupRefreshResult>)asyncResult.AsyncState;
            // Without a callback nothing is signalled here, so the caller must keep the handle
            // from BeginGroupRefresh and pass it to EndGroupRefresh.
            if (data.Callback != null)
            {
                AsyncRequestResult<NetworkGroupRefreshResult> result = new AsyncRequestResult<NetworkGroupRefreshResult>(asyncResult, data);
                data.Callback(result);
            }
        }
    }
}
