/*
 * Persisted side of the workstation status store, backed by two DataStoreAccessHelper instances.
 * DataStore handles every read, update and removal. NotifyingDataStore is subscribed in the
 * constructor to the status insert/update and delete notifications, which the class turns into
 * StatusChanged and StatusRemoved events. Because the subscriptions are made during construction,
 * notifications can arrive as soon as the object exists, which is why both handlers check for a
 * subscriber first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The persisted side of WorkstationStatusProvider: status kept in the data store. One accessor
    /// serves the calls; the other, with notification, reports new status (read back as the recent
    /// changes) through StatusChanged and deleted workstations through StatusRemoved.
    /// </summary>
    public class PersistedStatusProvider : IPartialWorkstationStatusProvider
    {
        /// <summary>
        /// The accessor created with false becomes DataStore; the one created with true becomes
        /// NotifyingDataStore.
        /// </summary>
        public PersistedStatusProvider()
            : this(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false), ConsoleDataStoreAccess.CreateServerDataStoreAccess(true))
        {
        }

        public PersistedStatusProvider(DataStoreAccessHelper dataStore, DataStoreAccessHelper notifyingDataStore)
        {
            DataStore = dataStore;
            NotifyingDataStore = notifyingDataStore;
            // Subscribed here with no matching unsubscribe in this class, so the handlers stay
            // attached for as long as the notifying accessor raises notifications.
            NotifyingDataStore.SubscribeToLksNotifications(HandleStatusInsertUpdate, EnterpiseNotification.StatusInsertUpdate);
            NotifyingDataStore.SubscribeToLksNotifications(HandleStatusDelete, EnterpiseNotification.StatusDelete);
        }

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        public event Action<IEnumerable<WorkstationId>> StatusRemoved;

        /// <summary>
        /// Sends one UpdateStatus call per status, with no batching. If one call throws, the
        /// statuses after it are not sent.
        /// </summary>
        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            foreach (WorkstationStatus status in workstationStatus)
            {
                DataStore.UpdateStatus(status);
            }
        }

        public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations)
        {
            // Enumerates the input once, so the same list is both sent to the store and returned
            // to the caller.
            List<WorkstationId> removed = workstations.ToList();
            DataStore.RemoveWorkstation(removed);
            return removed;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            return DataStore.GetStatusData(workstations.ToList()).Data;
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return DataStore.GetStatusData(items.ToList()).Data;
        }

        /// <summary>
        /// The workstations' status cut down to the items (MachineId is kept).
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            // Example: items {Ips} gives each returned status exactly MachineId and Ips. Only
            // workstations the store returns appear in the result.
            var wanted = new HashSet<StatusItemId>(items);
            return GetStatus(workstations).Values
                .Select(status => new WorkstationStatus(status.WorkstationId, status.StatusItems
                    .Where(item => wanted.Contains(item.StatusItemId) || item.StatusItemId.Equals(StatusItemIdConstants.MachineId)).ToList()))
                .ToDictionary(status => status.WorkstationId);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return DataStore.GetStatusData(productId, workstations.ToList()).Data;
        }

        private void HandleStatusInsertUpdate(object sender, ChangeEventArgs args)
        {
            // Copied to a local so a subscriber removed between the null check and the call cannot
            // cause a null invocation.
            var handler = StatusChanged;
            if (handler != null)
            {
                // The notification arguments are not used. The changes are read back from the
                // store as its recent data, and if that data is empty no event is raised.
                var changed = NotifyingDataStore.GetStatusDataRecent().Data.Values.ToList();
                if (changed.Any())
                {
                    handler(this, new StatusChangedArgs(changed));
                }
            }
        }

        private void HandleStatusDelete(object sender, ChangeEventArgs args)
        {
            var handler = StatusRemoved;
            // Only a delete notification that carries a DeletedWks list produces a StatusRemoved
            // event.
            if (handler != null && args.DeletedWks != null)
            {
                handler(args.DeletedWks);
            }
        }

        private DataStoreAccessHelper DataStore { get; set; }

        private DataStoreAccessHelper NotifyingDataStore { get; set; }
    }
}
