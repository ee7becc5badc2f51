/*
 * Turns data store notifications and computed status changes into PublishedEventArgs raised
 * through OnEvent. Database events become the topic DataStoreAccess/ followed by the event type,
 * with the numeric type in the payload. Delete events and computed changes also carry the affected
 * workstation guids. Nothing flows until Subscribe is called, and Dispose undoes the subscriptions
 * and disposes the data store.
 */
using System;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Server.Core {
  public class DatabaseEventService : IEventPublisher {
    private DataStoreAccessHelper DataStore { get; set; }
    private IAdvancedWorkstationStatusProvider StatusProvider { get; set; }

    public DatabaseEventService(DataStoreAccessHelper datastore, IAdvancedWorkstationStatusProvider statusProvider) {
      StatusProvider = statusProvider;
      DataStore = datastore;
    }

    /// <summary>
    /// The finalizer path does no work; cleanup happens only on an explicit Dispose.
    /// </summary>
    ~DatabaseEventService() { Dispose(false); }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing) {
      // Clearing DataStore makes a second Dispose do nothing.
      if (isDisposing && DataStore != null) {
        Unsubscribe();
        DataStore.Dispose();
        DataStore = null;
      }
    }

    public void Subscribe() {
      StatusProvider.ComputedStatusChanged += ComputedStoreChanged;
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.CBQ);
      DataStore.SubscribeToLksNotifications(HandleWorkstationDeleteEvent, EnterpiseNotification.CBQDelete);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.ConfigChanged);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent,  EnterpiseNotification.WorkstationChanged);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.PackageChanged);
    }

    /// <summary>
    /// HandleDatabaseEvent is removed four times, once for each of its four subscriptions in
    /// Subscribe.
    /// </summary>
    public void Unsubscribe() {
      StatusProvider.ComputedStatusChanged -= ComputedStoreChanged;
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleWorkstationDeleteEvent);
    }

    public event Action<object, PublishedEventArgs> OnEvent;

    private void ComputedStoreChanged(object sender, StatusChangedArgs args) {
      // Copying the event to a local means a subscriber that detaches after the null check cannot
      // cause a call on null.
      Action<object, PublishedEventArgs> handler = OnEvent;
      if (handler != null) {
        var notification = new ServerEventInfo();
        // Computed changes are published under their own topic but typed as CBQ, and they list the
        // changed workstations' guids.
        notification["type"] = (int)EnterpiseNotification.CBQ;
        notification.Put(args.Workstations.Select(w => w.guid), "workstations");
        var eventInfo = new PublishedEventArgs("DataStoreAccess/ComputedStatusChange", notification);
        handler(this, eventInfo);
      }
    }

    private void HandleDatabaseEvent(object sender, ChangeEventArgs args) {
      Action<object, PublishedEventArgs> handler = OnEvent;
      if (handler != null) {
        var notification = new ServerEventInfo();
        notification["type"] = (int)args.EventType;
        // One handler serves CBQ, ConfigChanged, WorkstationChanged and PackageChanged, and the
        // topic text comes from the event type's string form.
        var eventInfo = new PublishedEventArgs("DataStoreAccess/" + args.EventType, notification);
        handler(this, eventInfo);
      }
    }

    private void HandleWorkstationDeleteEvent(object sender, ChangeEventArgs args) {
      Action<object, PublishedEventArgs> handler = OnEvent;
      if (handler != null) {
        var notification = new ServerEventInfo();
        notification["type"] = (int)args.EventType;
        notification.Put(args.DeletedWks.Select(w => w.guid), "workstations");
        var eventInfo = new PublishedEventArgs("DataStoreAccess/" + args.EventType, notification);
        handler(this, eventInfo);
      }
    }
  }
}
