/*
 * Alerts on the core server are handled in two layers: an in-process facade that checks arguments
 * and hands each call to a model manager, a history manager, an email manager or a subscription
 * registry, and a service class that exposes the same operations to remote callers. The facade
 * builds one pair of data store accessors and shares it with the model and history managers, and
 * the history manager also receives the model manager. The service class wraps the facade's local
 * lock managers in keep-alive remote lock managers. It also subscribes to alert and alert model
 * events and republishes each one as a keyed payload on a single event. Callers build the facade,
 * wrap it in the service, call Initialize before use and call Shutdown at the end.
 */
using System;

using System.Collections.Generic;

using Obvilix.Common;
using Obvilix.Common.Tracing;
using Obvilix.Common.Services;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Core.Common.Alerts;
using Obvilix.Server.Alerts.Email;
using Obvilix.Server.Common;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK.Datastore;
using System.Linq;
using Obvilix.Core.Common;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// ILockable is implemented twice, once for each id list type, so Lock, IsAnyPartLocked and
    /// Unlock are overloaded by argument type and each overload goes to the manager that owns that
    /// kind of record.
    /// </summary>
    public class AlertsManager : IAlertsManager, ILockable<List<AlertModelId>>, ILockable<List<AlertId>>
    {
        #region Trace

        private static readonly Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        #endregion

        #region Members

        /// <summary>
        /// Both accessors are created once in the constructor and passed to both the model manager
        /// and the history manager, so those managers read and write through the same accessor
        /// objects.
        /// </summary>
        AlertsDataStoreAccess               m_alertDataStoreAccess;
        AlertsReportingDataStoreaAccess     m_alertDataStoreAccessForRDB;
        /// <summary>
        /// Callback registries keyed by id and event type; the internal Notify methods near the end
        /// of the class look up handlers here.
        /// </summary>
        AlertSubscriptionManager<AlertEventHandler>             m_alertSubscriptionManager;
        AlertModelSubscriptionManager<AlertModelEventHandler>   m_alertModelSubscriptionManager;

        AlertModelManager                   m_alertModelManager;
        AlertHistoryManager                 m_alertHistoryManager;
        AlertsEmailManager                  m_alertsEmailManager;

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the history manager's lock manager so AlertsManagerServer can build a
        /// RemoteLockManager over it.
        /// </summary>
        internal LockManager<List<AlertId>> HistoryLockManager
        {
            get
            {
                return m_alertHistoryManager.HistoryLockManager;
            }
        }

        /// <summary>
        /// Exposes the model manager's lock manager in the same way, for the server's model
        /// RemoteLockManager.
        /// </summary>
        internal LockManager<List<AlertModelId>> ModelLockManager
        {
            get
            {
                return m_alertModelManager.ModelLockManager;
            }
        }

        internal Loadin CoreLoadin { get; private set; }

        internal LoadinManagerServer    LoadinManager { get; set; }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Construction order matters: the model manager must exist before the history manager,
        /// which takes it as a dependency. Every manager receives this facade while its
        /// LoadinManager and CoreLoadin properties are still unset, because they are assigned last.
        /// </summary>
        public AlertsManager(LoadinManagerServer loadinManager)
        {
            g_tracer.Assert(loadinManager != null, "Must not construct AlertsManager with null LoadinManagerServer.");

            m_alertDataStoreAccess                  = new AlertsDataStoreAccess();
            m_alertDataStoreAccessForRDB            = new AlertsReportingDataStoreaAccess();
            m_alertSubscriptionManager              = new AlertSubscriptionManager<AlertEventHandler>();
            m_alertModelSubscriptionManager         = new AlertModelSubscriptionManager<AlertModelEventHandler>();

            m_alertModelManager                     = new AlertModelManager(loadinManager, this, m_alertDataStoreAccess, m_alertDataStoreAccessForRDB);
            m_alertHistoryManager                   = new AlertHistoryManager(this, m_alertModelManager, m_alertDataStoreAccess, m_alertDataStoreAccessForRDB);
            m_alertsEmailManager                    = new AlertsEmailManager(this);

            LoadinManager                           = loadinManager;
            CoreLoadin                              = loadinManager.CoreLoadin;
        }

        /// <summary>
        /// Initializes in dependency order: models, then history, then email.
        /// AlertsManagerServer.Initialize calls this before it sets up its own data store helper.
        /// </summary>
        public void Initialize()
        {
            m_alertModelManager.Initialize();
            m_alertHistoryManager.Initialize();
            m_alertsEmailManager.Initialize();
        }

        /// <summary>
        /// Only the email manager is disposed; the model manager, the history manager and the
        /// accessors have no teardown here.
        /// </summary>
        public void Shutdown()
        {
            m_alertsEmailManager.Dispose();
        }

        #endregion

        #region IAlertsManager interface
        #region History

        /// <summary>
        /// The alert is stored through the history manager first, and the Alert it returns is what
        /// gets emailed. The email flag is read from ServerConfig on each call, so a change to it
        /// applies to the next alert.
        /// </summary>
        public Alert AddAlert(AlertInfo alertInfo)
        {
            if (alertInfo == null)
            {
                // Argument error
                throw new ArgumentNullException("alertInfo");
            }

            Alert alert = m_alertHistoryManager.AddAlert(alertInfo);

            if(ServerConfig.Instance.Alerts.EnableAlertsEmailNotification) 
            {
                m_alertsEmailManager.EmailAlert(alert);
            }

            return alert;
        }

        /// <summary>
        /// Only ids is checked for null; the lock key is passed on unchanged and its handling is
        /// left to the history manager.
        /// </summary>
        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            return m_alertHistoryManager.DeleteAlert(key, ids);
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            if (ids == null)
            {
                throw new ArgumentNullException("ids");
            }

            return m_alertHistoryManager.UpdateAlertStatus(key, ids, newStatus);
        }

        public Alert GetAlertById(AlertId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            
            return m_alertHistoryManager.GetAlertById(id);
        }

        /// <summary>
        /// Returns only alert ids, while GetAlertModels returns full models.
        /// </summary>
        public List<AlertId> GetAlerts()
        {
            return m_alertHistoryManager.GetAlerts();
        }

        #endregion
        #region Models

        /// <summary>
        /// Unlike the update and delete methods, adding a model takes no lock key.
        /// </summary>
        public void AddAlertModel(AlertModel alertModel)
        {
            if (alertModel == null)
            {
                throw new ArgumentNullException("alertModel");
            }

            m_alertModelManager.AddAlertModel(alertModel);
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return m_alertModelManager.DeleteAlertModel(key, id);
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            if (alertModel == null)
            {
                throw new ArgumentNullException("alertModel");
            }

            return m_alertModelManager.UpdateAlertModel(key, alertModel);
        }

        /// <summary>
        /// Only alertModel is checked; the action type and destination description are passed on as
        /// given.
        /// </summary>
        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            if (alertModel == null)
            {
                throw new ArgumentNullException("alertModel");
            }

            return m_alertModelManager.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription);
        }

        public AlertModel GetAlertModelById(AlertModelId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return m_alertModelManager.GetAlertModelById(id);
        }

        public List<AlertModel> GetAlertModels()
        {
            return m_alertModelManager.GetAlertModels();
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
             if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return m_alertModelManager.GetAlertModelProductDisplayName(id);
        }

        #endregion

        #region Alerts Subscription
        /// <summary>
        /// A null alertId is passed straight to the registry; AlertsManagerServer subscribes with a
        /// null id and EAlertEventType.Any in order to forward alert events.
        /// </summary>
        public void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            m_alertSubscriptionManager.SubscribeToAlertEvents(alertId, eventType, callback);
        }

        public void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            m_alertSubscriptionManager.UnsubscribeFromAlertEvents(alertId, eventType, callback);
        }
        #endregion

        #region AlertModels Subscription
        public void SubscribeToAlertModelEvents(AlertModelId alertModelId, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            m_alertModelSubscriptionManager.SubscribeToEvents(alertModelId, eventType, callback);
        }

        public void UnsubscribeFromAlertModelEvents(AlertModelId alertModelId, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            m_alertModelSubscriptionManager.UnsubscribeFromEvents(alertModelId, eventType, callback);
        }
        #endregion
        #endregion

        #region ILockable<List<AlertModelId>> interface
        /// <summary>
        /// Lock calls for model ids go to the model manager; the overloads for alert ids below go
        /// to the history manager.
        /// </summary>
        public LockId Lock(List<AlertModelId> ids)
        {
            return m_alertModelManager.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertModelId> ids)
        {
            return m_alertModelManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            return m_alertModelManager.Unlock(key, ids);
        }
        #endregion

        #region ILockable<List<AlertId>> interface
        public LockId Lock(List<AlertId> ids)
        {
            return m_alertHistoryManager.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertId> ids)
        {
            return m_alertHistoryManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            return m_alertHistoryManager.Unlock(key, ids);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reads machine names directly from the shared data store accessor and does not go through
        /// the history manager.
        /// </summary>
        internal List<string> GetAlertMachineNames(AlertId alertId)
        {
            return m_alertDataStoreAccess.GetAlertMachineNames(alertId);
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread, with this facade as sender. A null
        /// list means nothing matched. If one handler throws, the handlers after it in the list do
        /// not run.
        /// </summary>
        internal void NotifyAlertSubscribers(AlertEvent alertEvent)
        {
            List<AlertEventHandler> subscribers = m_alertSubscriptionManager.GetSubscribers(alertEvent);
            if (subscribers != null)
            {
                foreach (AlertEventHandler subscriber in subscribers)
                {
                    subscriber(this, alertEvent);
                }
            }
        }

        /// <summary>
        /// Same dispatch as for alert events, using the model subscription registry.
        /// </summary>
        internal void NotifyAlertModelSubscribers(AlertModelEvent alertModelEvent)
        {
            List<AlertModelEventHandler> subscribers = m_alertModelSubscriptionManager.GetSubscribers(alertModelEvent);
            if (subscribers != null)
            {
                foreach (AlertModelEventHandler subscriber in subscribers)
                {
                    subscriber(this, alertModelEvent);
                }
            }
        }
        #endregion

        #region Private New
        /// <summary>
        /// Reachable only from inside the class; it asserts and leaves every manager field null.
        /// </summary>
        private AlertsManager()
        {
            g_tracer.Assert(false, "AlertsManager: Must not use default constructor.");
        }
        #endregion
    }

    /// <summary>
    /// A single instance with Multiple concurrency means one AlertsManagerServer serves all service
    /// calls, possibly on several threads at once, so everything it forwards to must tolerate
    /// concurrent calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]

    public class AlertsManagerServer : IAlertsManagerContract, IRemoteLock, IEventPublisher
    {
        #region Trace

        private static readonly Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        #endregion

        #region Properties

        public ICoreServer CoreServer { get; private set; }
        #endregion

        #region Members

        AlertsManager           m_alertsManager;

        /// <summary>
        /// Both remote lock managers wrap the facade's local lock managers and take their
        /// keep-alive period from the GroupsManager section of ServerConfig, not from an alerts
        /// setting.
        /// </summary>
        RemoteLockManager<List<AlertId>> m_historyRemoteLockManager;
        RemoteLockManager<List<AlertModelId>>   m_modelRemoteLockManager;

        /// <summary>
        /// Created in Initialize and released in Shutdown; it is null before Initialize runs.
        /// </summary>
        private DataStoreAccessHelper m_DataStoreAccessHelper;
        #endregion

        #region Lifecycle
        /// <summary>
        /// The subscriptions are made here, before Initialize, so events raised while the facade
        /// initializes already reach OnEvent if it has handlers. The private Notify methods of this
        /// class serve as the callbacks.
        /// </summary>
        public AlertsManagerServer(AlertsManager alertsManager, ICoreServer coreServer)
        {
            g_tracer.Assert(alertsManager != null, "Must not construct AlertsManagerServer with null AlertsManager.");

            m_alertsManager             = alertsManager;    
            m_historyRemoteLockManager  = new RemoteLockManager<List<AlertId>>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod, m_alertsManager.HistoryLockManager);
            m_modelRemoteLockManager    = new RemoteLockManager<List<AlertModelId>>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod, m_alertsManager.ModelLockManager);

            CoreServer                  = coreServer;

            m_alertsManager.SubscribeToAlertEvents(null, AlertEvent.EAlertEventType.Any, NotifyAlertSubscribers);
            m_alertsManager.SubscribeToAlertModelEvents(null, AlertModelEvent.EAlertModelEventType.Any, NotifyAlertModelSubscribers);
        }

        /// <summary>
        /// The facade is initialized before the data store helper is created, so
        /// workstation-deletion notifications can only arrive once the managers are ready.
        /// </summary>
        public void Initialize()
        {
            m_alertsManager.Initialize();

            m_DataStoreAccessHelper = CoreServer.CreateDataStoreAccessHelper(true);
            m_DataStoreAccessHelper.SubscribeToLksNotifications(HandleWksDelete,EnterpiseNotification.WksDeleted);
        }

        /// <summary>
        /// The handler is unsubscribed before the helper is disposed. The null check lets Shutdown
        /// run even if Initialize never ran, and a second call skips the helper.
        /// </summary>
        public void Shutdown()
        {
            if (m_DataStoreAccessHelper != null)
            {
                m_DataStoreAccessHelper.UnsubscribeFromNotifications(HandleWksDelete);
                m_DataStoreAccessHelper.Dispose();
                m_DataStoreAccessHelper = null;
            }

            m_alertsManager.Shutdown();
        }
        /// <summary>
        /// Deleted workstations become an AlertDelete event that is published directly to OnEvent.
        /// It bypasses the facade's subscription registry, so in-process subscribers of
        /// AlertsManager do not receive it. A null or empty list publishes nothing.
        /// </summary>
        public void HandleWksDelete(object sender, ChangeEventArgs arg)
        {
            if (arg.DeletedWks != null && arg.DeletedWks.Count > 0)
            {
                AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.AlertDelete, arg.DeletedWks);
                NotifyAlertSubscribers(this, alertEvent);
            }
		}
        #endregion

        #region IAlertsManagerContract interface
        #region History

        /// <summary>
        /// The contract methods only forward to the facade, which performs the null checks; the
        /// extra braces inside some bodies have no effect.
        /// </summary>
        public Alert AddAlert(AlertInfo alertInfo)
        {
            return m_alertsManager.AddAlert(alertInfo);
        }

        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            return m_alertsManager.DeleteAlert(key, ids);
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            {
                return m_alertsManager.UpdateAlertStatus(key, ids, newStatus);
            }
        }

        public Alert GetAlertById(AlertId id)
        {
            {
                return m_alertsManager.GetAlertById(id);
            }
        }

        public List<AlertId> GetAlerts()
        {
            {
                return m_alertsManager.GetAlerts();
            }
        }

        #endregion
        #region Models

        public void AddAlertModel(AlertModel alertModel)
        {
            {
                m_alertsManager.AddAlertModel(alertModel);
            }
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            {
                return m_alertsManager.DeleteAlertModel(key, id);
            }
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            {
                return m_alertsManager.UpdateAlertModel(key, alertModel);
            }
        }


        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            {
                return m_alertsManager.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription);
            }
        }



        public AlertModel GetAlertModelById(AlertModelId id)
        {
            {
                return m_alertsManager.GetAlertModelById(id);
            }
        }

        public List<AlertModel> GetAlertModels()
        {
            {
                return m_alertsManager.GetAlertModels();
            }
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
            {
                return m_alertsManager.GetAlertModelProductDisplayName(id);
            }
        }
        #endregion
        #endregion

        #region IRemoteLock
        /// <summary>
        /// A LockId may belong to either a history lock or a model lock, so the key is refreshed in
        /// both managers. The result is true whether or not either manager held the key.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            m_historyRemoteLockManager.RefreshLock(key);
            m_modelRemoteLockManager.RefreshLock(key);
            return true;
        }
        #endregion

        #region IAlertModelsManagerContract
        #region LockId
        /// <summary>
        /// Remote lock calls go through the RemoteLockManager instances rather than through the
        /// facade's Lock overloads.
        /// </summary>
        public LockId Lock(List<AlertModelId> ids)
        {
            return m_modelRemoteLockManager.Lock(ids);
        }

        /// <summary>
        /// The contract's IsLocked is answered by IsAnyPartLocked on the model remote lock manager.
        /// </summary>
        public bool IsLocked(List<AlertModelId> ids)
        {
            return m_modelRemoteLockManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            return m_modelRemoteLockManager.Unlock(key, ids);
        }

        #endregion
        #endregion

        #region IAlertHistoryManagerContract
        #region LockId
        public LockId Lock(List<AlertId> ids)
        {
            return m_historyRemoteLockManager.Lock(ids);
        }

        /// <summary>
        /// Same mapping for alert ids, using the history remote lock manager.
        /// </summary>
        public bool IsLocked(List<AlertId> ids)
        {
            return m_historyRemoteLockManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            return m_historyRemoteLockManager.Unlock(key, ids);
        }
        #endregion
        #endregion

        #region Event handling

        /// <summary>
        /// One event carries both alert and alert model notifications; listeners tell them apart by
        /// the topic string passed to PublishedEventArgs.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;
        /// <summary>
        /// Copying OnEvent into a local before the null check keeps the call from failing if the
        /// last handler unsubscribes in between. For example, for a status change whose NewValue is
        /// a boxed status value, neither the Alert checks nor the AlertModel checks match, so the
        /// payload holds only type, ids and status.
        /// </summary>
        private void NotifyAlertSubscribers(object sender, AlertEvent alertEvent)
        {
            Action<object, PublishedEventArgs> onEvent = OnEvent;
            if (onEvent != null)
            {
                ServerEventInfo info = new ServerEventInfo();
                // The event type is stored as its integer value, not as the enum.
                info["type"] = (int)alertEvent.EventType;
                // AlertDelete events carry workstation guids under deletedWorkstations instead of
                // alert ids; every other event type puts the alert id values under ids.
                if (alertEvent.EventType == AlertEvent.EAlertEventType.AlertDelete)
                {
                    info.Put(alertEvent.DeletedWks.Select(w => w.guid), "deletedWorkstations");
                }
                else
                {
                    info.Put(alertEvent.AlertIds.Select(a => a.Value), "ids");
                }

                // The type checks are independent: new and old are each filled from an Alert or an
                // AlertModel, and a key is left out when neither type matches.
                if (alertEvent.NewValue is Alert)
                {
                    info.Put("new", (Alert)alertEvent.NewValue);
                }

                if (alertEvent.OldValue is Alert)
                {
                    info.Put("old", (Alert)alertEvent.OldValue);
                }

                if (alertEvent.NewValue is AlertModel)
                {
                    info.Put("new", (AlertModel)alertEvent.NewValue);
                }

                if (alertEvent.OldValue is AlertModel)
                {
                    info.Put("old", (AlertModel)alertEvent.OldValue);
                }

                // Only status changes add status; its value is NewValue unboxed to int.
                if (alertEvent.EventType == AlertEvent.EAlertEventType.AlertStatusChange)
                {
                    info.Put("status", (int)alertEvent.NewValue);
                }

                PublishedEventArgs publishedEvent = new PublishedEventArgs("AlertManager/Alert", info);
                onEvent(this, publishedEvent);
            }
        }

        /// <summary>
        /// Unlike alert events, the model payload always passes id, new and old to Put, whether or
        /// not those values are set.
        /// </summary>
        private void NotifyAlertModelSubscribers(object sender, AlertModelEvent alertModelEvent)
        {
            Action<object, PublishedEventArgs> onEvent = OnEvent;
            if (onEvent != null)
            {
                ServerEventInfo info = new ServerEventInfo();
                info.Put("id", alertModelEvent.AlertModelId);
                info["type"] = (int)alertModelEvent.EventType;
                info.Put("new", alertModelEvent.NewValue);
                info.Put("old", alertModelEvent.OldValue);

                PublishedEventArgs publishedEvent = new PublishedEventArgs("AlertManager/AlertModel", info);
                onEvent(this, publishedEvent);
            }
        }
        #endregion

        #region Private New
        /// <summary>
        /// Private parameterless constructor: it asserts and sets the facade field to null.
        /// </summary>
        AlertsManagerServer()
        {
            g_tracer.Assert(false, "AlertsManagerServer: Must not use default constructor.");
            m_alertsManager = null;
        }
        #endregion
    }
}
