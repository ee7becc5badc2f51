/*
 * Keeps the inherited list of discovered workstation ids current from data store notifications.
 * The constructor opens a second data store helper for subscriptions, reads status data once, then
 * subscribes to agent status, workstation deletion and workstation id switch notifications. Each
 * handler pushes its work to the thread pool through RunBackground, which logs any exception
 * instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC
{
    public class WorkstationManager : Obvilix.Console.DataStore.WksManagement
    {
        DataStoreAccessHelper SubscriberStore { get; set; }

        internal WorkstationManager(CoreServiceClient coreClient) : base(coreClient.ServerId, coreClient.CreateDataStore())
        {
            // This helper is separate from the store passed to the base class and is used only for
            // the notification subscriptions and their follow-up reads.
            this.SubscriberStore = coreClient.CreateDataStoreAccessHelper(true);

            SubscriberStore.GetStatusData(new List<WorkstationId>{ new WorkstationId() }); // fetch data once
            SubscriberStore.SubscribeToLksNotifications(OnStatusChange, EnterpiseNotification.LimitedUserAgentStatus);
            SubscriberStore.SubscribeToLksNotifications(OnWorkstationDelete, EnterpiseNotification.DeleteWorkstationEntry);
            SubscriberStore.SubscribeToLksNotifications(OnWorkstationIdChange, EnterpiseNotification.SwitchWorkstationId);
        }

        private void OnStatusChange(object sender, ChangeEventArgs arg)
        {
            // Re-reads the most recent status data and passes every workstation id it contains to
            // UpdateDiscoveredIds.
            this.RunBackground(() =>
            {
                var status = SubscriberStore.GetStatusDataRecent();
                Dictionary<WorkstationId, WorkstationStatus>.KeyCollection discoveredWks = status.Data.Keys;
                UpdateDiscoveredIds(discoveredWks);
            });
        }

        private void OnWorkstationDelete(object sender, ChangeEventArgs arg)
        {
            // The deleted list is read on the notifying thread and captured, so the background
            // work does not touch the event args.
            List<WorkstationId> workstations = arg.DeletedWks;
            RunBackground(() => RemoveDiscoveredIds(workstations));
        }

        private void OnWorkstationIdChange(object sender, ChangeEventArgs arg)
        {
            this.RunBackground(() =>
            {
                // Passes the latest map from each workstation id to a list of ids on to
                // UpdateDiscoveredIds.
                Dictionary<WorkstationId, List<WorkstationId>> switchIds = SubscriberStore.GetRecentSwitchesId().Data;
                UpdateDiscoveredIds(switchIds);
            });
        }

        private void RunBackground(Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Catching everything keeps an exception on the pool thread from ending the
                // process; the failed update is only logged.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    new Tracing("CoreConsole", "WorkstationManager").Error("Unhandled exception while updating discovered worsktations list", ex);
                }
            }); 
        }
    }
}
