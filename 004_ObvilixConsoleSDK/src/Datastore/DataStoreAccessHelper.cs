/*
 * Abstract contract for datastore access, with no state of its own. It covers subscribing
 * delegates to change notifications that deliver ChangeEventArgs, writing workstation status and
 * product events, reading workstations, status data and log history, deleting history and
 * workstations, and creating, checking or dropping per-product status tables. Implementations
 * supply every behaviour; callers work only through this surface.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
  public abstract class DataStoreAccessHelper : IDisposable
  {
    public DataStoreAccessHelper()
    {
    }

    public abstract void Dispose();
    /// <summary>
    /// Handler signature for change notifications; the second argument carries the event type and
    /// any deleted or renamed workstation ids.
    /// </summary>
    public delegate void DBChanged( object sender, ChangeEventArgs arg );
    public abstract void SubscribeToLksNotifications( DBChanged delegateChanged, EnterpiseNotification notifType );
    /// <summary>
    /// Same as the two-argument overload, with an extra integer whose name gives it as a minimum
    /// gap, in milliseconds, between notifications.
    /// </summary>
    public abstract void SubscribeToLksNotifications( DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS );
    /// <summary>
    /// Unlike the subscribe overloads, this takes no notification type, only the delegate that was
    /// passed in.
    /// </summary>
    public abstract void UnsubscribeFromNotifications( DBChanged delegateChanged );

    /// <summary>
    /// Status writes and event logging report an integer result rather than a status object.
    /// </summary>
    public abstract int UpdateStatus( WorkstationStatus workstationStatus );
    public abstract int LogProductEvent( WorkstationId workstationId, ProductEvent productEvent );
    public abstract List<WorkstationId> GetAllWorkstations();
    public abstract Dictionary<WorkstationId, string> GetAllWksNames();
    public abstract string GetWorkstationName( WorkstationId wksId );

    /// <summary>
    /// The status queries differ only in how they select rows: by product and workstations, by
    /// workstations alone, all, recent, or by specific status item ids.
    /// </summary>
    public abstract StatusDataResult GetStatusData( ProductId prodId, List<WorkstationId> workstationGuids );
    public abstract StatusDataResult GetStatusData( List<WorkstationId> workstationGuids );
    public abstract StatusDataResult GetStatusDataAll();
    public abstract StatusDataResult GetStatusDataRecent();
    /// <summary>
    /// The params array lets callers list status item ids inline or pass an existing array.
    /// </summary>
    public abstract StatusDataResult GetStatusDataRecent2( params StatusItemId[] statusItemIds );

    public abstract StatusDataResult GetStatusData( List<StatusItemId> statusItemsIds );
    public abstract RecentSwitchesIdResult GetRecentSwitchesId();

    /// <summary>
    /// Parameter names mark the date bounds as inclusive, so a row stamped exactly at deleteToIncl
    /// is within the range.
    /// </summary>
    public abstract int DeleteOldHistory( DateTime deleteToIncl );
    /// <summary>
    /// Takes both bounds inclusive, matching the naming used by the ranged log history queries.
    /// </summary>
    public abstract int DeleteWorkstationHistory( List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl );
    public abstract int RemoveWorkstation( List<WorkstationId> workstationGuids );

    //LogHistoryResult methods

    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids );
    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids, ProductId productId );
    public abstract LogHistoryResult GetLogHistory( WorkstationId workstationGuid, ProductId productId );
    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids, ProductId productId, int actionEventId );
    public abstract LogHistoryResult GetLogHistory( WorkstationId workstationGuid, ProductId productId, int actionEventId );
    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl );
    public abstract LogHistoryResult GetLogHistory( WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl );
    /// <summary>
    /// Unlike the other ranged overloads, this one pairs an item cap with an end bound that its
    /// name marks as exclusive.
    /// </summary>
    public abstract LogHistoryResult GetLogHistory( WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl );
    public abstract LogHistoryResult GetLogHistory( WorkstationId workstationGuid, List<ProductEventId> events );
    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids, List<ProductEventId> events );
    public abstract LogHistoryResult GetLogHistory( List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl );

    /// <summary>
    /// Status table management is per product; the columns come from StatusItemInfo descriptions
    /// and success is reported as a bool.
    /// </summary>
    public abstract bool CreateProductStatusTable( ProductInfo productInfo, IEnumerable<StatusItemInfo> columns );
    public abstract bool DeleteProductStatusTable( ProductId productId );
    public abstract bool IsProductTableCreated( ProductId productId );
    public abstract StatusDataResult GetWorkstationsByCoreStatusFlags( int flags );

    public abstract bool MarkEventsTobeDeleted( List<WorkstationProductEvent> workstationEvents );
    /// <summary>
    /// Applies one set of status items to many workstations in a single call and returns nothing.
    /// </summary>
    public abstract void UpdateStatusForWorkstationList( IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds );
  }
}
