/*
 * Stands in for the data store contract with an implementation that does nothing. Mutating methods
 * return zero or false, or have empty bodies. Lookups return a new empty collection, an empty
 * string or a new default object. Every table-based query wraps the same one-column table that has
 * no rows. Nothing is stored between calls, so repeated calls give the same results whatever
 * arguments are passed.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Core.Server
{
    internal class FakeDataStoreAccessServer : IDataStoreAccessContract
    {
        /// <summary>
        /// Passed to every table-based result this instance returns. The initializer sets it to
        /// null, but the constructor always replaces it before any method can run.
        /// </summary>
        private readonly DataTable EmptyTable = null;

        internal FakeDataStoreAccessServer()
        {
            EmptyTable = new DataTable("emptyTable");
            // A single column named id gives the table a schema. This class never adds rows, so
            // every query returns this schema with zero rows.
            EmptyTable.Columns.Add("id");
        }

        #region IDataStoreAccessContract Members

        /// <summary>
        /// The status is discarded and zero is returned, and no store is touched.
        /// </summary>
        public int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return 0;
        }

        public int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return 0;
        }

        /// <summary>
        /// A new list is built on each call, so a caller can modify it without affecting later
        /// results.
        /// </summary>
        public List<WorkstationId> GetAllWorkstations()
        {
            return new List<WorkstationId>();
        }

        public Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return new Dictionary<WorkstationId, string>();
        }

        /// <summary>
        /// Returns an empty string rather than null, whatever id is passed.
        /// </summary>
        public string GetWorkstationName(WorkstationId wksId)
        {
            return string.Empty;
        }

        /// <summary>
        /// The time stamp, product and workstation filters are ignored, and the result wraps the
        /// shared empty table. The status queries below follow the same pattern.
        /// </summary>
        public WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstationGuids)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetAllStatusData()
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm) 
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        public WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return new WcfStatusDataResult(EmptyTable);
        }

        /// <summary>
        /// Built from the same shared empty table as the status queries, whatever time stamp is
        /// given.
        /// </summary>
        public WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp)
        {
            return new WcfRecentSwitchesIdResult(EmptyTable);
        }

        /// <summary>
        /// Deletion of history, workstations and credentials reports zero in each variant, and no
        /// data is removed.
        /// </summary>
        public int DeleteOldHistory(DateTime deleteToIncl)
        {
            return 0;
        }

        public int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return 0;
        }

        public int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            return 0;
        }

        /// <summary>
        /// The requested workstation list is passed through to the history result together with the
        /// shared empty table. The filter arguments of this method and of the following history
        /// methods are ignored.
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstationGuids)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        /// <summary>
        /// The single-workstation variants pass one id instead of a list to the same history result
        /// type.
        /// </summary>
        public WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstationGuid, ProductId productId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        /// <summary>
        /// Neither the item limit nor the end time is applied.
        /// </summary>
        public WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }

        public WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuid, EmptyTable));
        }

        public WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl) 
        {
            return new WcfLogHistoryResult(new DSAHLogHistoryResult(workstationGuids, EmptyTable));
        }


        /// <summary>
        /// Returns false without creating anything, which agrees with IsProductTableCreated also
        /// returning false for every product.
        /// </summary>
        public bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return false;
        }

        public bool DeleteProductStatusTable(ProductId productId)
        {
            return false;
        }

        public bool IsProductTableCreated(ProductId productId)
        {
            return false;
        }

        /// <summary>
        /// The events are not marked, and false is returned.
        /// </summary>
        public bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return false;
        }

        /// <summary>
        /// Returns an empty map even when ids are given, so a lookup for any requested workstation
        /// finds no entry.
        /// </summary>
        public Dictionary<WorkstationId, ConnectionInfo> GetCredentials(List<WorkstationId> workstationGuids)
        {
            return new Dictionary<WorkstationId, ConnectionInfo>();
        }

        /// <summary>
        /// Returns a freshly constructed ConnectionInfo rather than null, whatever workstation id
        /// is passed.
        /// </summary>
        public ConnectionInfo GetCredentials(WorkstationId workstationId)
        {
            return new ConnectionInfo();
        }

        public int DeleteWorkstationCredentials(List<WorkstationId> wksId)
        {
            return 0;
        }

        /// <summary>
        /// The credentials are not stored, so false is returned and a later GetCredentials still
        /// yields a new default object.
        /// </summary>
        public bool PutCredentials(WorkstationId wksId, ConnectionInfo info)
        {
            return false;
        }

        #endregion

        #region IDataStoreAccessContract Members


        /// <summary>
        /// No subscription is recorded, so no notifications follow and unsubscribing has nothing to
        /// undo.
        /// </summary>
        public void SubscribeToLksNotifications(EnterpiseNotification notifyType, int minPeriodBetweenNotificationMS)
        {
        }

        public void UnsubscribeFromNotifications(EnterpiseNotification notifyType)
        {
        }

        #endregion

        #region IDataStoreAccessContract Members


        /// <summary>
        /// The status items are discarded for all listed workstations, and neither enumerable is
        /// iterated.
        /// </summary>
        public void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            
        }

        #endregion  
    }
}
