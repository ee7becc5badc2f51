/*
 * Exposes a ComputedStatusStorage through the DataStoreAccessBase contract, passing status reads,
 * updates and workstation removal straight to that storage. When built with notification on, it
 * listens to the storage's status-changed event. Each changed item of a batch is written into a
 * RecentChangesStore, and subscribers then get one LKSInsertUpdate notification. The recent-status
 * queries return everything gathered since the previous query, because RecentChangesStore replaces
 * its table on each read. No status or switch timestamp is kept.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceModel;

#pragma warning disable 0693  // generic type param hides the class name
#pragma warning disable 0067  // unused event


namespace Obvilix.Console.DataStore
{
    public class ComputedStatusDataStoreAccess : DataStoreAccessBase
    {
        /// <summary>
        /// Backing storage that holds the computed status and raises the change events this class
        /// listens to.
        /// </summary>
        private ComputedStatusStorage Storage { get; set; }

        /// <summary>
        /// Collects changes raised by Storage until GetStatusDataRecent or GetStatusDataRecent2
        /// drains them; it stays empty when the instance was built without notification.
        /// </summary>
        private RecentChangesStore RecentChanges { get; set; }

        /// <summary>
        /// Subscribers added through SubscribeToLksNotifications; raised once per batch in
        /// HandleStatusUpdate.
        /// </summary>
        private event DataStoreAccessHelper.DBChanged OnStatusChanged;

        /// <summary>
        /// Computed status carries no timestamp: the getter yields null and assignments are
        /// discarded, so saving and restoring it around a query has no effect here.
        /// </summary>
        protected internal override byte[] StatusTimeStamp
        {
            get 
            {
                return null;
            }
            set
            {
            }
        }
      
        /// <summary>
        /// Same as StatusTimeStamp: always null, and setting it does nothing.
        /// </summary>
        protected internal override byte[] SwitchesTimeStamp
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Constructor for ComputedStatusDataStoreAccess
        /// </summary>
        /// <param name="withNotification">Should we handle new status notifications</param>
        public ComputedStatusDataStoreAccess(bool withNotification)
            : this(withNotification, new ComputedStatusStorage())
        {            
        }

        /// <summary>
        /// Constructor for ComputedStatusDataStoreAccess
        /// </summary>
        /// <param name="withNotification">Should we handle new status notifications</param>
        /// <param name="storage">The storage class to use</param>
        public ComputedStatusDataStoreAccess(bool withNotification, ComputedStatusStorage storage)
        {
            Storage = storage;
            RecentChanges = new RecentChangesStore();
            if (withNotification)
            {
                // Recent changes are only recorded through this handler, so without notification
                // the recent queries return a table holding just the MachineId key column.
                Storage.OnStatusChanged += HandleStatusUpdate;
            }
        }

        /// <summary>
        /// Not Supported by ComputedStatusDataStoreAccess
        /// </summary>
        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            // A null columns argument makes the foreach throw NullReferenceException; an empty one
            // passes straight to the false result.
            foreach (var column in columns)
            {
                // The whole Computed flag must be present, so an Options value of Computed
                // combined with other flags passes, and a column lacking it throws for the first
                // such column found.
                if ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed)
                    throw new DataStoreException(string.Format("Column {0} is not a computed column", column.StatusItemId));
            }

            // No product table is created or loaded by this store, so after validation the answer
            // is always false.
            return false;
        }

        /// <summary>
        /// Not Supported by ComputedStatusDataStoreAccess
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            foreach (var column in columns)
            {
                // Same check as CheckProductLoadin: any column without the Computed flag aborts
                // the call before anything is reported.
                if ((column.Options & StatusItemOptions.Computed) != StatusItemOptions.Computed)
                    throw new DataStoreException(string.Format("Column {0} is not a computed column", column.StatusItemId));
            }

            return false;
        }

        /// <summary>
        /// Update the status of the workstation with the workstationStatus
        /// </summary>
        /// <param name="workstationStatus"></param>
        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            // The storage updates in batches, so the single status is wrapped in a one-element
            // list; the return value is the count of the sequence the storage hands back, and
            // Count() also enumerates it.
            return Storage.UpdateStatus(new List<WorkstationStatus>() { workstationStatus }).Count();
        }

        /// <summary>
        /// Get the status for workstations for a given product
        /// </summary>
        /// <param name="product">The id of the product</param>
        /// <param name="workstationGuids">The workstations to get the status for</param>
        /// <returns>The matching result set</returns>
        public override StatusDataResult GetStatusData(ProductId product, List<WorkstationId> workstationGuids)
        {
            // Keeps only the columns whose ProductId equals the requested product; for example,
            // with columns a1 and a2 for product A and b1 for product B, a request for A passes a1
            // and a2. The Where is lazy and is evaluated inside GetStatus.
            var columns = Storage.GetColumns().Where(column => column.ProductId.Equals(product));

            return Storage.GetStatus(workstationGuids, columns);
        }

        /// <summary>
        /// Get the status for workstations without indicating specific product
        /// </summary>
        /// <param name="workstationGuids"></param>
        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return Storage.GetStatus(workstationGuids);
        }

        /// <summary>
        /// Returns every workstation and every column the storage holds.
        /// </summary>
        public override StatusDataResult GetStatusDataAll()
        {
            return Storage.GetAllStatus();
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return Storage.GetStatus(statusItemsIds);
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            // Draining read: the returned result wraps the table built so far, and the store
            // starts a new empty one. A second call with no changes in between returns no rows.
            return RecentChanges.GetRecentChanges();
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            // Returns and drains the same accumulated changes as GetStatusDataRecent; prm does not
            // narrow the result.
            return RecentChanges.GetRecentChanges();
        }

        protected override void Dispose(bool isDisposing)
        {
            // The base cleanup runs first; event teardown happens only on explicit disposal, not
            // from a finalizer path.
            base.Dispose(isDisposing);

            if (isDisposing)
            {
                // Dropping all subscribers and detaching from Storage stops further changes being
                // recorded or forwarded, and the storage no longer keeps a reference to this
                // instance.
                OnStatusChanged = null;
                Storage.OnStatusChanged -= HandleStatusUpdate;
            }
        }
      
        /// <summary>
        /// Remove the given workstationGuids from the computed status table
        /// </summary>
        /// <param name="workstationGuids">The list of workstation guids to remove</param>
        /// <returns>The number of workstations successfully removed</returns>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            // Drops the workstations' pending rows first, so a later recent-changes query does not
            // report workstations that are being removed.
            RecentChanges.RemoveWorkstations(workstationGuids);
            return Storage.RemoveWorkstation(workstationGuids).Count();
        }

        /// <summary>
        /// Register a delegate to be executed when the status changes
        /// </summary>
        /// <param name="delegateChanged">the delegate to execute</param>
        /// <param name="notifType">The type of notification</param>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            if (delegateChanged == null)
            {
                throw new ArgumentNullException("delegateChanged");
            }
            // HandleStatusUpdate only ever raises LKSInsertUpdate, so any other notification kind
            // is rejected rather than silently never firing.
            if (notifType != EnterpiseNotification.LKSInsertUpdate)
            {
                throw new ArgumentException("ComputedStatusDataStoreAccess only supports notification for LKSInsertUpdate");
            }

            OnStatusChanged += delegateChanged;
        }

        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            if (delegateChanged == null)
            {
                throw new ArgumentNullException("delegateChanged");
            }
            // For this field-like event, removing a delegate that was never added leaves the
            // subscriber list unchanged.
            OnStatusChanged -= delegateChanged;
        }

        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            throw new NotImplementedException();
        }

        public override string GetWorkstationName(WorkstationId wksId)
        {
            throw new NotImplementedException();
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            throw new NotImplementedException();
        }

        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            throw new NotImplementedException();
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            throw new NotImplementedException();
        }

        public override List<WorkstationId> GetAllWorkstations()
        {
            throw new NotImplementedException();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            throw new NotImplementedException();
        }

        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            throw new NotImplementedException();
        }

        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            throw new NotImplementedException();
        }

        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            throw new NotImplementedException();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            throw new NotImplementedException();
        }

        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            throw new NotImplementedException();
        }

        #region private methods

        /// <summary>
        /// Every item of every status in the batch is recorded before subscribers are told. A
        /// listener that reacts by calling GetStatusDataRecent therefore sees the whole batch: two
        /// workstations with three items each give six AddChange calls and one notification.
        /// </summary>
        private void HandleStatusUpdate(IEnumerable<WorkstationStatus> statusSet)
        {           
            foreach (WorkstationStatus status in statusSet)
            {
                foreach (StatusItem item in status.StatusItems)
                {
                    RecentChanges.AddChange(status.WorkstationId, item);
                }
            }
            // Copying the delegate to a local means an unsubscribe from another thread between the
            // null check and the call cannot leave a null to invoke.
            var handler = OnStatusChanged;
            if (handler != null)
            {
                // The sender is this access object, not the storage, and the argument always names
                // LKSInsertUpdate.
                handler(this, new ChangeEventArgs(EnterpiseNotification.LKSInsertUpdate));
            }
        }

        #endregion private methods
    }
}
