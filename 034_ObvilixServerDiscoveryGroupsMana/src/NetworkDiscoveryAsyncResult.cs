/*
 * Runs network-neighbourhood discovery for one resource on a thread-pool thread and reports the
 * outcome through the IAsyncResult pattern. The constructor queues the work at once. The worker
 * discovers the resource's children, registers each discovered workstation in the server data
 * store and waits a configured interval. It then fills Result and invokes the callback. Callers
 * learn of completion only through the callback or by polling IsCompleted.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Server.Common;
using Obvilix.Console.SDK.Datastore;

using System.Threading;


namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class NetworkDiscoveryAsyncResult : IAsyncResult
    {
        // return data
        private AsyncCallback Callback { get; set; }
        public NetworkGroupRefreshResult Result { get; private set; }

        public NetworkDiscoveryAsyncResult(NetworkGroupRefreshResult result, AsyncCallback callback, Object state)
        {
            Result = result;
            AsyncState = state;
            Callback = callback;
            // Work starts here, so the callback may run on the pool thread before the
            // constructor's caller has stored this object.
            Execute();
        }

        #region IAsyncResult Members

        public object AsyncState { get; private set; }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            // No wait handle is offered, so completion must come from the callback or from
            // polling.
            get { throw new NotSupportedException(); }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted { get; private set; }

        #endregion

        private void Complete(NetResource resource, NetNeighbourhoodGroupData discoveryData)
        {
            Result.Resource = resource;
            Result.Data = discoveryData;

            IsCompleted = true;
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
                                                     ThreadCallback();
                                                 }
                                                 catch (Exception e)
                                                 {
                                                     var tracer = new Tracing("CoreServer", "DiscoveredWorkstations");
                                                     tracer.Error(string.Format("Unhandled exception while discovering workstations for group {0}", Result.Group), e);
                                                     // Skips a second Complete when the failure came from
                                                     // the callback itself, since IsCompleted is set
                                                     // before the callback runs.
                                                     if (!IsCompleted)
                                                     {
                                                         // On failure the caller still gets a completion,
                                                         // carrying the original resource and a fresh data
                                                         // object built from it.
                                                         Complete(Result.Resource, new NetNeighbourhoodGroupData(Result.Resource));
                                                     }
                                                 }
                                             });
        }

        private void ThreadCallback()
        {
            NetResource resource = Result.Resource;
            var manager = new NetNeighbourhoodManager();
            // DiscoverChildren takes the resource by ref, and the possibly updated value is the
            // one Complete reports.
            NetNeighbourhoodGroupData discoveryData = manager.DiscoverChildren(ref resource);
            using (DataStoreAccessBase dataStore = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
            {
                WksManagement wksManagement = new WksManagement(ServerConfig.Instance.ServerId, dataStore);
                foreach (var discoveredWorkstation in discoveryData.GetDiscoveredWorkstations())
                {
                    // Called only for its effect; the returned value is discarded.
                    wksManagement.GetOrCreateWorkstationId(discoveredWorkstation);
                }
            }
            // Delays completion by the configured minimum interval between database notifications.
            System.Threading.Thread.Sleep(ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS);
            Complete(resource, discoveryData);
        }
    }
}
