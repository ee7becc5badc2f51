/*
 * Forwards alert and alert-model operations, lock requests and disposal to an AlertsManagerClient
 * built on the given CoreServiceClient, while keeping a local dictionary of alert models keyed by
 * id. The constructor fills that cache once from the client. After that, only alert-model events
 * passed to NotifyAlertModelEventSubscribers change it: Created, Deleted and Updated are applied
 * to the cache before subscribed handlers run. Model reads come from the cache under m_lockObj,
 * and each returned model first gets its short name and description replaced by strings from the
 * loadin for its product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;

namespace Obvilix.Console.MMC
{
    public class AlertsManagerProxy : IAlertsManager, ILockable<List<AlertModelId>>, ILockable<List<AlertId>>, IDisposable
    {
        #region Expose IAlertsManagerContract through proxy

        private const string g_alertsServiceName = "AlertsManager.svc";
        private AlertsManagerClient m_alertsClient;
        private CoreServiceClient m_coreClient;
        /// <summary>
        /// Handlers for alert events and alert-model events are kept in separate managers, keyed by
        /// id and event type.
        /// </summary>
        private AlertSubscriptionManager<AlertEventHandler> m_alertSubscriptionManager;
        private AlertModelSubscriptionManager<AlertModelEventHandler> m_alertModelSubscriptionManager;
        /// <summary>
        /// Guards every read and write of m_alertModels and the localization step. The lock is
        /// re-entered when a read calls localization, which C# lock allows on the same thread.
        /// </summary>
        private object m_lockObj;
        /// <summary>
        /// Holds the same AlertModel instances that are handed to callers, so localization and
        /// cache updates are visible through objects callers already hold.
        /// </summary>
        private Dictionary<AlertModelId, AlertModel> m_alertModels;

        public AlertsManagerProxy(CoreServiceClient coreClient)
        {
            g_tracer.Assert(coreClient != null, "Must not construct AlertsManagerProxy with null CoreServiceClient.");
            m_alertsClient = new AlertsManagerClient(coreClient, g_alertsServiceName, this);
            m_coreClient = coreClient;
            m_alertSubscriptionManager = new AlertSubscriptionManager<AlertEventHandler>();
            m_alertModelSubscriptionManager = new AlertModelSubscriptionManager<AlertModelEventHandler>();
            m_lockObj = new object();
            m_alertModels = new Dictionary<AlertModelId, AlertModel>();
            // A null list leaves the cache empty. Duplicate ids in the list are traced, and the
            // first model seen is kept.
            var alertModels = m_alertsClient.GetAlertModels();
            if (alertModels != null)
            {
                foreach (var model in alertModels)
                    AddModelToCache(model);
            }
        }

        #region Alert and AlertModel methods

        public Alert AddAlert(AlertInfo alertInfo)
        {
            return m_alertsClient.AddAlert(alertInfo);
        }

        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            return m_alertsClient.DeleteAlert(key, ids);
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            return m_alertsClient.UpdateAlertStatus(key, ids, newStatus);
        }

        public Alert GetAlertById(AlertId id)
        {
            return m_alertsClient.GetAlertById(id);
        }

        public List<AlertId> GetAlerts()
        {
            return m_alertsClient.GetAlerts();
        }

        public void AddAlertModel(AlertModel alertModel)
        {
            m_alertsClient.AddAlertModel(alertModel);
            // Will get notification.
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            return m_alertsClient.DeleteAlertModel(key, id);
            // Will get notification.
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            return m_alertsClient.UpdateAlertModel(key, alertModel);
            // Will get notification.
        }

        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            return m_alertsClient.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription);
            // Will get notification.
        }
        #endregion

        /// <summary>
        /// Returns null for an unknown id. A found model is localized in place before return, on
        /// every call.
        /// </summary>
        public AlertModel GetAlertModelById(AlertModelId id)
        {
            AlertModel requestedModel = null;
            lock (m_lockObj)
            {
                if (!m_alertModels.TryGetValue(id, out requestedModel))
                    g_tracer.Trace("Could not find alert model by id: " + id);
                else
                    LocalizeAlertModelDisplayStrings(requestedModel);
            }
            return requestedModel;
        }

        public List<AlertModel> GetAlertModels()
        {
            // This empty list is replaced inside the lock; it only matters if the lock body throws
            // before assignment.
            var result = new List<AlertModel>();
            lock (m_lockObj)
            {
                // ToList copies the references, so later cache adds or removals do not change the
                // returned list. The models themselves are still shared.
                result = m_alertModels.Values.ToList();
                foreach (var model in result)
                    LocalizeAlertModelDisplayStrings(model);
            }
            return result;
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
            return m_alertsClient.GetAlertModelProductDisplayName(id);
        }

        public void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            // Null callbacks are dropped here so the subscription manager never holds one.
            // Unsubscribe does no such check.
            if (callback == null)
            {
                g_tracer.Trace("Subscribed to alert events with null callback.  Ignoring.");
                return;
            }
            m_alertSubscriptionManager.SubscribeToAlertEvents(alertId, eventType, callback);
        }

        public void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            m_alertSubscriptionManager.UnsubscribeFromAlertEvents(alertId, eventType, callback);
        }

        public void SubscribeToAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            if (callback == null)
            {
                g_tracer.Trace("Subscribed to alert model events with null callback.  Ignoring.");
                return;
            }
            m_alertModelSubscriptionManager.SubscribeToEvents(id, eventType, callback);
        }

        public void UnsubscribeFromAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            m_alertModelSubscriptionManager.UnsubscribeFromEvents(id, eventType, callback);
        }

        #region LockID methods
        /// <summary>
        /// The two Lock/IsAnyPartLocked/Unlock sets satisfy the two ILockable interfaces, one for
        /// model ids and one for alert ids. All of them defer to the client.
        /// </summary>
        public LockId Lock(List<AlertModelId> ids)
        {
            return m_alertsClient.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertModelId> ids)
        {
            return m_alertsClient.IsLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            return m_alertsClient.Unlock(key, ids);
        }

        public LockId Lock(List<AlertId> ids)
        {
            return m_alertsClient.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertId> ids)
        {
            return m_alertsClient.IsLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            return m_alertsClient.Unlock(key, ids);
        }
        #endregion

        #region Dispose the client
        /// <summary>
        /// Only the alerts client is disposed. The CoreServiceClient passed in stays with whoever
        /// created it.
        /// </summary>
        public void Dispose()
        {
            m_alertsClient.Dispose();
        }
        #endregion

        #region Notifications to subscribers
        /// <summary>
        /// Handlers run synchronously on the calling thread, with this proxy as sender. A null
        /// subscriber list means nobody is subscribed.
        /// </summary>
        internal void NotifyAlertEventSubscribers(AlertEvent alertEvent)
        {
            var subscribers = m_alertSubscriptionManager.GetSubscribers(alertEvent);
            if (subscribers != null)
            {
                foreach (var del in subscribers)
                    del(this, alertEvent);
            }
        }

        internal void NotifyAlertModelEventSubscribers(AlertModelEvent alertModelEvent)
        {
            // The cache is updated first, so a handler that calls GetAlertModelById or
            // GetAlertModels already sees the created, updated or removed model.
            HandleAlertModelEvent(alertModelEvent);
            var subscribers = m_alertModelSubscriptionManager.GetSubscribers(alertModelEvent);
            if (subscribers != null)
            {
                foreach (var del in subscribers)
                    del(this, alertModelEvent);
            }
        }
        #endregion
        #endregion

        #region Alert model cache handling
        private void AddModelToCache(AlertModel model)
        {
            lock (m_lockObj)
            {
                // A repeated Created event for a cached id is traced and ignored, keeping the
                // existing instance.
                if (!m_alertModels.ContainsKey(model.AlertModelId))
                    m_alertModels.Add(model.AlertModelId, model);
                else
                    g_tracer.Trace("Tried to add alert model to cache for model already present in cache:" + model.AlertModelId);
            }
        }

        private void DeleteModelFromCache(AlertModelId modelId)
        {
            lock (m_lockObj)
            {
                // Remove returns false when the id is absent, which covers a Deleted event for a
                // model never cached.
                if (!m_alertModels.Remove(modelId))
                    g_tracer.Trace("Alert model deleted event received for alert that is not present in cache:" + modelId);
            }
        }

        private void UpdateModelInCache(AlertModel model)
        {
            lock (m_lockObj)
            {
                // Updates replace only existing entries. An Updated event for an unknown id does
                // not add it, so such a model stays missing until a Created event arrives.
                if (m_alertModels.ContainsKey(model.AlertModelId))
                    m_alertModels[model.AlertModelId] = model;
                else
                    g_tracer.Trace("Alert model updated event received for alert that is not present in cache:" + model.AlertModelId);
            }
        }

        private void HandleAlertModelEvent(AlertModelEvent alertModelEvent)
        {
            // An event without an AlertModelId cannot be matched to a cache entry, so it is
            // rejected before the switch.
            if (alertModelEvent == null || null == alertModelEvent.AlertModelId)
            {
                g_tracer.Error("Alert model event received with null values for required fields.");
                return;
            }

            switch (alertModelEvent.EventType)
            {
                case AlertModelEvent.EAlertModelEventType.Created:
                    // Created and Updated take the model from NewValue, while Deleted needs only
                    // the id carried on the event.
                    AddModelToCache(alertModelEvent.NewValue);
                    break;
                case AlertModelEvent.EAlertModelEventType.Deleted:
                    DeleteModelFromCache(alertModelEvent.AlertModelId);
                    break;
                case AlertModelEvent.EAlertModelEventType.Updated:
                    UpdateModelInCache(alertModelEvent.NewValue);
                    break;
                default:
                    g_tracer.Trace("Unrecognized alert model event: " + alertModelEvent);
                    break;
            }
        }
        #endregion

        #region Localization
        /// <summary>
        /// Looks up the loadin by the model's ProductId and copies its short name and description
        /// onto the model. A null string from the loadin keeps the current value. With no loadin,
        /// the model is left as is and a trace is written.
        /// </summary>
        private void LocalizeAlertModelDisplayStrings(AlertModel model)
        {
            lock (m_lockObj)
            {
                var displayString = String.Empty;

                if (null == model)
                {
                    g_tracer.Warning("AlertsManagerProxy: LocalizeAlertModelDisplayStrings called with null parameters.");
                    return;
                }

                var loadin = m_coreClient.LoadinManager.FindLoadin(model.AlertModelId.ProductId);

                if (loadin != null)
                {
                    displayString = loadin.GetAlertModelShortNameDisplayString(model.AlertModelId);
                    if (displayString != null)
                        model.ShortName = displayString;

                    displayString = loadin.GetAlertModelDescriptionDisplayString(model.AlertModelId);
                    if (displayString != null)
                        model.LongDescription = displayString;
                }
                else
                    g_tracer.Trace("LocalizeAlertModelDisplayStrings could not get product info for product " + model.AlertModelId.ProductId + ".  Product may be uninstalled?");
            }
        }
        #endregion

        /// <summary>
        /// Kept private so the proxy can only be built with a CoreServiceClient; reaching it fires
        /// an assert.
        /// </summary>
        private AlertsManagerProxy()
        {
            g_tracer.Assert(false, "AlertsManagerProxy: Must not use default constructor.");
        }

        /// <summary>
        /// One tracer shared by all instances, used for asserts, traces, warnings and errors in
        /// this class.
        /// </summary>
        private static Tracing g_tracer = new Tracing("CoreConsole", "AlertsManager");
    }
}
