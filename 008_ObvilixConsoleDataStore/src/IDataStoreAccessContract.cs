/*
 * WCF service contract for the data store calls a console makes on the server. Each method marked
 * OperationContract becomes an operation in the "Obvilix.Services.DataStore" namespace. The calls
 * fall into a few groups: recording workstation status and product events; status reads returned
 * as WcfStatusDataResult; log history reads returned as WcfLogHistoryResult; and deletion and
 * product-table maintenance. Several status reads take a byte[] timeStamp together with a filter
 * by product, workstation list or status items.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// DataStoreAccess.svc: the data store calls a console makes on the server
    /// (DataStoreAccessServer implements it, DataStoreAccessClient calls it).
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.DataStore")]
    public interface IDataStoreAccessContract
    {
        [OperationContract]
        int UpdateStatus(WorkstationStatus workstationStatus);

        [OperationContract]
        int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent);

        [OperationContract]
        List<WorkstationId> GetAllWorkstations();

        /// <summary>
        /// WCF serializes a Dictionary as a list of key/value pairs, so WorkstationId has to be
        /// serializable to be used as a key.
        /// </summary>
        [OperationContract]
        Dictionary<WorkstationId, string> GetAllWksNames();

        [OperationContract]
        string GetWorkstationName(WorkstationId wksId);

        /// <summary>
        /// Same as GetStatusData, but restricted to the status of one product.
        /// </summary>
        [OperationContract]
        WcfStatusDataResult GetProductStatusData(byte[] timeStamp, ProductId product, List<WorkstationId> workstations);

        [OperationContract]
        WcfStatusDataResult GetStatusData(byte[] timeStamp, List<WorkstationId> workstations);

        /// <summary>
        /// Filters by status item ids rather than by workstations.
        /// </summary>
        [OperationContract]
        WcfStatusDataResult WcfGetStatusData(List<StatusItemId> statusItemsIds);

        [OperationContract]
        WcfStatusDataResult GetAllStatusData();

        [OperationContract]
        WcfStatusDataResult GetStatusDataRecent(byte[] timeStamp);

        /// <summary>
        /// The params keyword only changes how C# callers write the call. On the wire WCF sends prm
        /// as an ordinary array, so a client passes an array.
        /// </summary>
        [OperationContract]
        WcfStatusDataResult WcfGetStatusDataRecent2(byte[] timeStamp, params StatusItemId[] prm);

        [OperationContract]
        WcfStatusDataResult GetWorkstationsByCoreStatusFlags(int flags);

        /// <summary>
        /// Returns a WcfRecentSwitchesIdResult rather than status data, but takes the same
        /// timeStamp argument as GetStatusDataRecent.
        /// </summary>
        [OperationContract]
        WcfRecentSwitchesIdResult GetRecentSwitchesId(byte[] timeStamp);

        [OperationContract]
        int DeleteOldHistory(DateTime deleteToIncl);

        /// <summary>
        /// Unlike DeleteOldHistory, this one takes both a lower and an upper date and is limited to
        /// the listed workstations.
        /// </summary>
        [OperationContract]
        int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl);

        [OperationContract]
        int RemoveWorkstation(List<WorkstationId> workstationGuids);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryWorkstations(List<WorkstationId> workstations);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByProductId(List<WorkstationId> workstations, ProductId productId);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductId(WorkstationId workstation, ProductId productId);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByProductIdAndEventId(List<WorkstationId> workstations, ProductId productId, int actionEventId);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByProductIdAndEventId(WorkstationId workstation, ProductId productId, int actionEventId);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByTime(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByTime(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl);

        /// <summary>
        /// The only history query with an item limit. It takes a single end date instead of a
        /// from/to range.
        /// </summary>
        [OperationContract]
        WcfLogHistoryResult GetLogHistoryMaxItems(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByEvents(List<WorkstationId> workstations, List<ProductEventId> events);

        [OperationContract]
        WcfLogHistoryResult GetSingleWksLogHistoryByEvents(WorkstationId workstation, List<ProductEventId> events);

        [OperationContract]
        WcfLogHistoryResult GetLogHistoryByEventsAndTime(List<WorkstationId> workstations, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl);

        /// <summary>
        /// WCF serializes the IEnumerable columns as an array, so the service receives a concrete
        /// collection.
        /// </summary>
        [OperationContract]
        bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns);

        [OperationContract]
        bool DeleteProductStatusTable(ProductId productId);

        [OperationContract]
        bool IsProductTableCreated(ProductId productId);

        [OperationContract]
        bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents);

        /// <summary>
        /// The operation is not marked IsOneWay, so even though it returns void, the caller waits
        /// for it to finish and receives any fault.
        /// </summary>
        [OperationContract]
        void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds);
    }
}
