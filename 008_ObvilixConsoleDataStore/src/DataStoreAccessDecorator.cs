using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
  /// <summary>
  /// Decorator over a data access implementation. Every call is forwarded to the wrapped data store access object.
  /// </summary>
  public class DataStoreAccessDecorator : DataStoreAccessBase
  {
    /// <summary>
    /// This is the key field which references the object of decoratee class
    /// </summary>
    protected DataStoreAccessBase DataStore { get; private set; }
    /// <summary>
    /// Property which gets status timestamp
    /// </summary>
    protected override internal byte[] StatusTimeStamp
    {
      get
      {
        // Reads and writes go straight to the wrapped store, so the decorator keeps no timestamp
        // of its own and a value set through either object is seen through the other.
        return DataStore.StatusTimeStamp;
      }
      set
      {
        DataStore.StatusTimeStamp = value;
      }
    }
    /// <summary>
    /// Property which gets switches timestamp
    /// </summary>
    protected override internal byte[] SwitchesTimeStamp
    {
      get
      {
        // As with the status timestamp, the wrapped store owns this value; caching it here would
        // let the two copies drift between polls.
        return DataStore.SwitchesTimeStamp;
      }
      set
      {
        DataStore.SwitchesTimeStamp = value;
      }
    }

    /// <summary>
    /// Public constructor of the class
    /// </summary>
    /// <param name="concreteDecoratee">Concrete data store access object</param>
    public DataStoreAccessDecorator(DataStoreAccessBase concreteDecoratee)
    {
      // The check runs before the assignment so that every forwarding member can dereference
      // DataStore without its own null test; DataStore is only set here, so it never changes after
      // construction.
      if (concreteDecoratee == null)
      {
        throw new ArgumentNullException("concreteDecoratee");
      }
      DataStore = concreteDecoratee;
    }

    /// <summary>
    /// Dispose method for the class
    /// </summary>
    /// <param name="isDisposing">Set it to true to dispose</param>
    protected override void Dispose(bool isDisposing)
    {
      // Base cleanup runs first, then the wrapped store is disposed, so the decorator owns the
      // wrapped store and callers must not dispose it separately or keep using it afterwards.
      base.Dispose(isDisposing);

      // When called from a finalizer (isDisposing false) the wrapped store is left alone, since it
      // may already have been finalized.
      if (isDisposing)
      {
        DataStore.Dispose();
      }
    }

    /// <summary>
    /// Method to subscribe to lks notifications
    /// </summary>
    /// <param name="delegateChanged">Change event handler</param>
    /// <param name="notifType">Notification type</param>
    public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
    {
      // Subscriptions are registered on the wrapped store, so the handler is held there and fires
      // from there; the decorator itself keeps no list of subscribers.
      DataStore.SubscribeToLksNotifications(delegateChanged, notifType);
    }

    /// <summary>
    /// Method to subscribe to lks notifications
    /// </summary>
    /// <param name="delegateChanged">Change event handler</param>
    /// <param name="notifType">Notification type</param>
    /// <param name="minPeriodBetweenNotificationsMS">Minimum period between notifications in milliseconds</param>
    public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
    {
      // The minimum period is passed on unchanged; any throttling or check of its range is done by
      // the wrapped store.
      DataStore.SubscribeToLksNotifications(delegateChanged, notifType, minPeriodBetweenNotificationsMS);
    }
    /// <summary>
    /// Method to unsubscribe from notifications sent during changes in the database.
    /// </summary>
    /// <param name="delegateChanged">Delegate that is being removed</param>
    public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
    {
      // Removal must reach the same store the handler was added to, which it does because
      // subscribe and unsubscribe both forward to DataStore.
      DataStore.UnsubscribeFromNotifications(delegateChanged);
    }

    /// <summary>
    /// This method to update statuses of the workstation. It determines if such workstation exists in the database and adds a new one if it does not.
    /// Otherwise, workstation record is updated with the dates and target system. The caller should authenticate the client. To do this use AuthenticateKey.
    /// </summary>
    /// <param name="workstationStatus">Statuses available for the workstation</param>
    /// <returns>0 if everything is alright and error code otherwise</returns>
    public override int UpdateStatus(WorkstationStatus workstationStatus)
    {
      // The error code from the wrapped store is returned as is; 0 still means success and no
      // translation takes place here.
      return DataStore.UpdateStatus(workstationStatus);
    }

    /// <summary>
    /// Method to log an event for the given productID and workstation
    /// </summary>
    /// <param name="workstationId">Identifies the client workstation the event belongs to</param>
    /// <param name="productEvent">The event being logged</param>
    /// <returns>0 if everything went well else error code</returns>
    public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
    {
      return DataStore.LogProductEvent(workstationId, productEvent);
    }

    /// <summary>
    /// Get all the known workstation GUIDs from the table EPRO_Workstations. 
    /// </summary>
    /// <returns>List of workstation GUIDs.</returns>
    public override List<WorkstationId> GetAllWorkstations()
    {
      return DataStore.GetAllWorkstations();
    }

    /// <summary>
    /// Get all the known workstation names and ids from the table EPRO_Workstations. 
    /// </summary>
    /// <returns>List of workstation GUIDs.</returns>
    public override Dictionary<WorkstationId, string> GetAllWksNames()
    {
      return DataStore.GetAllWksNames();
    }

    /// <summary>
    /// Get workstation name for a given id.
    /// </summary>
    /// <returns>Name of a given workstation.</returns>
    public override string GetWorkstationName(WorkstationId wksId)
    {
      return DataStore.GetWorkstationName(wksId);
    }

    /// <summary>
    /// Returns latest statuses for the given product for each of the given workstations
    /// </summary>
    /// <param name="prodId">product identifier</param>
    /// <param name="workstationGuids">reference to the list of workstation IDs for which statuses are being read</param>
    /// <returns>datatable with one entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
    {
      return DataStore.GetStatusData(prodId, workstationGuids);
    }

    /// <summary>
    /// Returns latest statuses for the given product for each of the given workstations
    /// </summary>
    /// <param name="workstationGuids">reference to the list of workstation IDs for which statuses are being read</param>
    /// <returns>datatable with one entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
    {
      return DataStore.GetStatusData(workstationGuids);
    }

    /// <summary>
    /// Returns latest status for the given product
    /// </summary>
    /// <returns>datatable with one entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusDataAll()
    {
      return DataStore.GetStatusDataAll();
    }

    /// <summary>
    /// Returns latest status whose timestamp was updated since last polling
    /// </summary>
    /// <returns>datatable with one entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusDataRecent()
    {
      return DataStore.GetStatusDataRecent();
    }

    /// <summary>
    /// Returns latest status whose timestamp was updated since last polling
    /// </summary>
    /// <returns>datatable with one entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
    {
      // The params array is passed through as one array, so an empty call sends an empty array
      // rather than null.
      return DataStore.GetStatusDataRecent2(prm);
    }

    /// <summary>
    /// Returns latest statuses for the given workstation
    /// </summary>
    /// <param name="statusItemsIds">status items that need to be captured</param>
    /// <returns>datatable with single entry per workstation (always has EnterpriseControlConstants.PrimaryKeyWorkstation and 
    /// EnterpriseControlConstants.PrimaryKeyTimestamp columns)</returns>
    public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
    {
      return DataStore.GetStatusData(statusItemsIds);
    }

    /// <summary>
    /// Method to get the recent switches.
    /// </summary>
    /// <returns>Ids of the recent switches.</returns>
    public override RecentSwitchesIdResult GetRecentSwitchesId()
    {
      return DataStore.GetRecentSwitchesId();
    }

    /// <summary>
    /// Method to delete old history from the database
    /// </summary>
    /// <param name="deleteToIncl">delete records oldedr than this date</param>
    /// <returns>Error code which is 0 if no error was reported</returns>
    public override int DeleteOldHistory(DateTime deleteToIncl)
    {
      // The cut-off date is passed unchanged; whether it is inclusive is decided by the wrapped
      // store.
      return DataStore.DeleteOldHistory(deleteToIncl);
    }

    /// <summary>
    /// Delete workstation history from the database.
    /// </summary>
    /// <param name="workstationGuids">List of workstation of which history is being deleted</param>
    /// <param name="deleteFromIncl">start date from which history is being deleted</param>
    /// <param name="deleteToIncl">end date for which history is being deleted (inclusive)</param>
    /// <returns>Result of the operation: 0 - no error, non-zero error code if error occurred</returns>
    public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
    {
      // Both ends of the range are forwarded as given, with no check that the start is not after
      // the end.
      return DataStore.DeleteWorkstationHistory(workstationGuids, deleteFromIncl, deleteToIncl);
    }

    /// <summary>
    /// Method to remove workstation and all associated history from the database
    /// </summary>
    /// <param name="workstationGuids">List of workstations that need to be deleted</param>
    /// <returns>Error status (0 - if no error was reported)</returns>
    public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
    {
      // The list is forwarded as is, so null, empty or duplicate IDs are handled by the wrapped
      // store.
      return DataStore.RemoveWorkstation(workstationGuids);
    }

    /// <summary>
    /// Read the entire log history from the database.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
    {
      return DataStore.GetLogHistory(workstationGuids);
    }

    /// <summary>
    /// Read the entire log history from the database for a product.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
    {
      return DataStore.GetLogHistory(workstationGuids, productId);
    }

    /// <summary>
    /// Read the entire log history from the database for a product.
    /// </summary>
    /// <param name="workstationGuid">Client workstation to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
    {
      return DataStore.GetLogHistory(workstationGuid, productId);
    }

    /// <summary>
    /// Read the entire log history from the database for a product.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
    {
      return DataStore.GetLogHistory(workstationGuids, productId, actionEventId);
    }

    /// <summary>
    /// Read the entire log history from the database for a product.
    /// </summary>
    /// <param name="workstationGuid">Client workstation to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
    {
      return DataStore.GetLogHistory(workstationGuid, productId, actionEventId);
    }

    /// <summary>
    /// Read the log history from the database for a certain time period.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <param name="dtFromIncl">Start time for the history to be read, inclusive.</param>
    /// <param name="dtToIncl">End time for the history to be read, inclusive.</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
    {
      return DataStore.GetLogHistory(workstationGuids, dtFromIncl, dtToIncl);
    }

    /// <summary>
    /// Read the log history from the database for a certain time period.
    /// </summary>
    /// <param name="workstationGuid">Client workstation to read the log for</param>
    /// <param name="dtFromIncl">Start time for the history to be read, inclusive.</param>
    /// <param name="dtToIncl">End time for the history to be read, inclusive.</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
    {
      return DataStore.GetLogHistory(workstationGuid, dtFromIncl, dtToIncl);
    }

    /// <summary>
    /// Get workstation history.
    /// </summary>
    /// <param name="workstationGuid">Client workstation to read the log for</param>
    /// <param name="maxItems">maximum number of items to get</param>
    /// <param name="dtEndExcl">End time for the history to be read, exclusive.</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
    {
      // maxItems and the exclusive end time reach the wrapped store unchanged, so zero or negative
      // limits behave as the wrapped store defines.
      return DataStore.GetLogHistory(workstationGuid, maxItems, dtEndExcl);
    }

    /// <summary>
    /// Read workstation-specific log history for the certain events.
    /// </summary>
    /// <param name="workstationGuid">Client workstation to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
    {
      return DataStore.GetLogHistory(workstationGuid, events);
    }
    /// <summary>
    /// Read workstation-specific log history for the certain events.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
    {
      return DataStore.GetLogHistory(workstationGuids, events);
    }

    /// <summary>
    /// Read workstation-specific log history for the certain events.
    /// </summary>
    /// <param name="workstationGuids">Client workstations to read the log for</param>
    /// <returns>Log history, oldest first.</returns>
    public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
    {
      return DataStore.GetLogHistory(workstationGuids, events, dtFromIncl, dtToIncl);
    }

    /// <summary>
    /// Method to create product status table
    /// </summary>
    /// <param name="productInfo">Information about the product</param>
    /// <param name="columns">list of the status items</param>
    /// <returns>returns true if table is created</returns>
    public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
    {
      // The return value reports the wrapped store's result; this layer adds no check of its own
      // on whether the table exists.
      return DataStore.CreateProductStatusTable(productInfo, columns);
    }

    /// <summary>
    /// Method to check product status loadding
    /// </summary>
    /// <param name="prodInf">Information about the product</param>
    /// <param name="columns">Columns of the product table</param>
    public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
    {
      return DataStore.CheckProductLoadin(prodInf, columns);
    }
    /// <summary>
    /// Delete product status table from the database
    /// </summary>
    /// <param name="productId">Product used to identify the table to delete</param>
    /// <returns>true if deleted succesfully</returns>
    public override bool DeleteProductStatusTable(ProductId productId)
    {
      return DataStore.DeleteProductStatusTable(productId);
    }

    /// <summary>
    /// Method to check if product table is created
    /// </summary>
    /// <param name="productId">Product id</param>
    /// <returns>Flag to indicate if product table is created</returns>
    public override bool IsProductTableCreated(ProductId productId)
    {
      return DataStore.IsProductTableCreated(productId);
    }

    /// <summary>
    /// Method to fetch workstations based on status flags
    /// </summary>
    /// <param name="flags">Flags</param>
    /// <returns>returns workstation</returns>
    public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
    {
      return DataStore.GetWorkstationsByCoreStatusFlags(flags);
    }


    /// <summary>
    /// Sets articated flag for the items to be deleted
    /// </summary>
    /// <param name="workstationEvents">List of worksations which needs to be deleted</param>
    public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
    {
      // Events are only marked here; the actual removal is left to the wrapped store's own
      // deletion logic.
      return DataStore.MarkEventsTobeDeleted(workstationEvents);
    }

    /// <summary>
    /// Method to notify the subscribers
    /// </summary>
    /// <param name="sender">Calling object</param>
    /// <param name="args">List of agruments to be passed</param>
    protected internal override void NotifySubscribers(object sender, ChangeEventArgs args)
    {
      // Notifications are raised by the wrapped store, which holds the subscriber list, so
      // handlers registered through this decorator receive them with the given sender and args.
      DataStore.NotifySubscribers(sender, args);
    }

    /// <summary>
    /// Method to update status for workstation
    /// </summary>
    /// <param name="statusItems">Status itmes</param>
    /// <param name="workstationIds">workstationIds for which status is to be updated</param>
    public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
    {
      // Nothing is returned, so failures in the wrapped store surface only as exceptions passed
      // through this call.
      DataStore.UpdateStatusForWorkstationList(statusItems, workstationIds);
    }
  }
}
