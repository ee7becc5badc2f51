/*
 * Wraps a duplex WCF alerts service for the console. It forwards alert and alert-model operations
 * as remote calls and keeps a locked local cache of Alert objects keyed by id. The cache is filled
 * lazily by GetAlertById, pruned by GetAlerts and patched by alert events published on the
 * "AlertManager/Alert" topic. Those events update the cache first and are then passed to the
 * proxy's subscribers through SynchronizedInvoke. Lock keys obtained here are registered with a
 * RemoteLockClient, which is given this instance as its IRemoteLock, and Unlock deregisters them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;

namespace Obvilix.Console.MMC
{
    internal class AlertsManagerClient : WcfDuplexClient<IAlertsManagerContract>, IRemoteLock
    {
        private static Tracing g_tracer = new Tracing("CoreConsole", "AlertsManager");
        /// <summary>
        /// Receives every forwarded alert and alert-model notification; it is assigned once in the
        /// constructor.
        /// </summary>
        private AlertsManagerProxy m_alertsManagerProxy = null;

        /// <summary>
        /// Every member takes m_Sync, and Intersect replaces the whole dictionary instance while
        /// holding that lock, so callers never see a half-pruned cache.
        /// </summary>
        private class AlertsCache
        {
            private Dictionary<AlertId, Alert> Alerts { get; set; }
            private object m_Sync;

            public AlertsCache()
            {
                m_Sync = new object();
                Alerts = new Dictionary<AlertId, Alert>();
            }

            public bool Any()
            {
                lock (m_Sync)
                {
                    return Alerts.Any();
                }
            }

            public List<AlertId> GetAll()
            {
                lock (m_Sync)
                {
                    // The id list is copied while the lock is held, so callers can enumerate it
                    // without holding m_Sync.
                    return Alerts.Values.Select(a => a.Id).ToList();
                }
            }

            /// <summary>
            /// A miss returns null, which GetAlertById treats as the signal to ask the service.
            /// </summary>
            public Alert GetAlert(AlertId id)
            {
                Alert result = null;

                lock (m_Sync)
                {
                    if (Alerts.TryGetValue(id, out result))
                    {
                        return result;
                    }
                }

                return null;
            }

            public void CacheAlert(Alert alert)
            {
                // Null alerts are skipped, which matters because GetAlertById passes the service
                // result through unchecked.
                if (alert != null)
                {
                    lock (m_Sync)
                    {
                        // The indexer overwrites an existing entry with the same id instead of
                        // throwing, so a rebuilt alert replaces the old one.
                        Alerts[alert.Id] = alert;
                    }
                }
            }

            public void Clear()
            {
                lock (m_Sync)
                {
                    Alerts.Clear();
                }
            }

            /// <summary>
            /// Workstation deletions are applied first, then either a status change or a removal of
            /// the listed ids. The returned ids are alerts that were rebuilt or had their status
            /// changed; alerts removed here are not reported.
            /// </summary>
            public IEnumerable<AlertId> Update(AlertEvent alertEvent)
            {
                lock (m_Sync)
                {
                    var affectedAlerts = new List<AlertId>();

                    if (alertEvent.DeletedWks != null)
                    {
                        // ToList snapshots the values so that the CacheAlert and Remove calls in
                        // the loop below don't change the collection being enumerated. Example: an
                        // alert on workstations A, B and C, with B deleted, keeps A and C and is
                        // rebuilt. If A, B and C are all deleted, the alert is dropped.
                        var alertsWithDeletedWks = Alerts.Values.ToList().Select(alert => new
                        {
                            alert,
                            removedWorkstations = alertEvent.DeletedWks.Intersect(alert.Info.WorkstationIds)
                        }).Where(
                            a => a.removedWorkstations.Any()).Select(a => new { alert = a.alert, Workstations = a.alert.Info.WorkstationIds.ToList(), DeletedWorkstations = a.removedWorkstations });

                        foreach (var alertWithDeletedWks in alertsWithDeletedWks)
                        {
                            foreach (WorkstationId deletedWorkstationId in
                                alertWithDeletedWks.DeletedWorkstations)
                            {
                                alertWithDeletedWks.Workstations.Remove(deletedWorkstationId);
                            }

                            if (alertWithDeletedWks.Workstations.Any())
                            {
                                AlertInfo newAlertInfo = new AlertInfo(
                                    alertWithDeletedWks.alert.Info.ModelId, alertWithDeletedWks.Workstations,
                                    alertWithDeletedWks.alert.Info.Description);

                                // The rebuilt alert keeps the original id, timestamp and status;
                                // only its workstation list changes.
                                Alert newAlert = new Alert(alertWithDeletedWks.alert.Id, newAlertInfo, alertWithDeletedWks.alert.DateTime);
                                newAlert.Status = alertWithDeletedWks.alert.Status;
                                // CacheAlert takes m_Sync again on the same thread, which C# lock
                                // allows because Monitor locks are reentrant.
                                CacheAlert(newAlert);
                                affectedAlerts.Add(newAlert.Id);
                            }
                            else
                            {
                                Alerts.Remove(alertWithDeletedWks.alert.Id);
                            }
                        }

                    }

                    // For Status events, NewValue holds the status put there by HandleAlertEvent.
                    // Ids not present in the cache are ignored and so are not reported as
                    // affected.
                    if (alertEvent.EventType == AlertEvent.EAlertEventType.Status)
                    {
                        Alert.EStatus newStatus = (Alert.EStatus)alertEvent.NewValue;

                        foreach (AlertId alertId in alertEvent.AlertIds)
                        {
                            if (Alerts.Keys.Contains(alertId))
                            {
                                Alerts[alertId].Status = newStatus;
                                affectedAlerts.Add(alertId);
                            }
                        }
                    }
                    else
                    {
                        // Any other event type simply evicts the listed ids; they are fetched
                        // again on the next GetAlertById.
                        foreach (AlertId alertId in alertEvent.AlertIds)
                        {
                            Alerts.Remove(alertId);
                        }
                    }

                    return affectedAlerts;
                }
            }

            /// <summary>
            /// Keeps only cached alerts whose ids are in the given list. Example: cache {1, 2, 3}
            /// with list {2, 3, 4} leaves {2, 3}; id 4 is not added because there is no Alert
            /// object for it.
            /// </summary>
            internal void Intersect(List<AlertId> alerts)
            {
                lock (m_Sync)
                {
                    var newAlerts = new Dictionary<AlertId, Alert>();
                    foreach (var commonAlert in Alerts.Values.Select(alert => alert.Id).Intersect(alerts))
                    {
                        newAlerts.Add(commonAlert, Alerts[commonAlert]);
                    }

                    Alerts = newAlerts;
                }
            }
        }

        private AlertsCache AlertCache
        {
            get;
            set;
        }

        private RemoteLockClient LockClient
        {
            get;
            set;
        }

        private CoreServiceClient CoreClient
        {
            get;
            set;
        }

        /// <summary>
        /// The handlers for both event topics are subscribed here. The lock client gets the
        /// keep-alive interval and this instance as its IRemoteLock.
        /// </summary>
        public AlertsManagerClient(CoreServiceClient wcfFactory, string objectName, AlertsManagerProxy alertsManagerProxy)
            : base(wcfFactory, objectName)
        {
            g_tracer.Assert(wcfFactory != null, "Must not construct AlertsManagerServer with null WcfObjectFactory.");
            g_tracer.Assert(objectName != null, "Must not construct AlertsManagerServer with null objectName.");
            g_tracer.Assert(alertsManagerProxy != null, "Must not construct AlertsManagerServer with null AlertsManager.");

            wcfFactory.ServiceEvents.Subscribe("AlertManager/Alert", new Action<object, PublishedEventArgs>(HandleAlertEvent));
            wcfFactory.ServiceEvents.Subscribe("AlertManager/AlertModel", new Action<object, PublishedEventArgs>(HandleAlertModelEvent));

            CoreClient = wcfFactory;
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);
            m_alertsManagerProxy = alertsManagerProxy;
            AlertCache = new AlertsCache();
        }


        public Alert AddAlert(AlertInfo alertInfo)
        {
            // No OnError fallback is given here, unlike the bool-returning calls below.
            return RemoteCall(service => service.AddAlert(alertInfo)).Execute();
        }

        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            // A failed remote call yields false through the OnError fallback rather than an
            // exception result.
            return RemoteCall(service => service.DeleteAlert(key, ids)).OnError(() => false).Execute();
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            return RemoteCall(service => service.UpdateAlertStatus(key, ids, newStatus)).OnError(() => false).Execute();
        }

        /// <summary>
        /// The cache is consulted first. On a miss the service result is cached, but a null result
        /// is not, so the next call asks the service again.
        /// </summary>
        public Alert GetAlertById(AlertId id)
        {
            Alert alert = AlertCache.GetAlert(id);

            if (alert == null)
            {
                alert = RemoteCall(service => service.GetAlertById(id)).Execute();
                AlertCache.CacheAlert(alert);
            }

            return alert;
        }

        /// <summary>
        /// The list always comes from the service, and cached alerts missing from it are dropped.
        /// That result is not cached here.
        /// </summary>
        public List<AlertId> GetAlerts()
        {
            // A failed call maps to null, and then to an empty list, leaving the cache untouched
            // instead of clearing it.
            List<AlertId> alerts = RemoteCall(service => service.GetAlerts()).OnError(() => null).Execute();
            if (alerts == null)
                return new List<AlertId>();

            AlertCache.Intersect(alerts);
            return alerts;
        }

        public void AddAlertModel(AlertModel alertModel)
        {
            RemoteCall(service => { service.AddAlertModel(alertModel); }).Execute();
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            return RemoteCall(service => service.DeleteAlertModel(key, id)).OnError(() => false).Execute();
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            return RemoteCall(service => service.UpdateAlertModel(key, alertModel)).OnError(() => false).Execute();
        }

        public bool UpdateAlertModelDestinations(
            LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId,
            string actionDestinationDescription)
        {
            return
                RemoteCall(
                    service =>
                    service.UpdateAlertModelDestinations(
                        key, alertModel, alertActionTypeId, actionDestinationDescription)).OnError(() => false).Execute();
        }

        public AlertModel GetAlertModelById(AlertModelId id)
        {
            return RemoteCall(service => service.GetAlertModelById(id)).Execute();
        }

        public List<AlertModel> GetAlertModels()
        {
            // On error an empty list is returned, so callers can iterate without a null check.
            return RemoteCall(service => service.GetAlertModels()).OnError(() => new List<AlertModel>()).Execute();
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
            // On error the display name falls back to an empty string.
            return RemoteCall(service => service.GetAlertModelProductDisplayName(id)).OnError(() => String.Empty).Execute();
        }

        public LockId Lock(List<AlertModelId> ids)
        {
            // The key is registered for keep-alive inside the remote lambda, only after the
            // service has returned it. A throwing Lock call leaves nothing monitored.
            return RemoteCall(service =>
            {
                LockId key = service.Lock(ids);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public bool IsLocked(List<AlertModelId> ids)
        {
            return RemoteCall(service => service.IsLocked(ids)).OnError(() => false).Execute();
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            // Monitoring stops before the remote unlock, so keep-alive for the key ends even when
            // the unlock call fails and returns false.
            LockClient.RemoveMonitor(key);
            return RemoteCall(service => service.Unlock(key, ids)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Same flow as the alert-model overload above, for alert ids.
        /// </summary>
        public LockId Lock(List<AlertId> ids)
        {
            return RemoteCall(service =>
            {
                LockId key = service.Lock(ids);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public bool IsLocked(List<AlertId> ids)
        {
            return RemoteCall(service => service.IsLocked(ids)).OnError(() => false).Execute();
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            LockClient.RemoveMonitor(key);
            return RemoteCall(service => service.Unlock(key, ids)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Decodes the published details into an AlertEvent. WorkstationDeleted carries workstation
        /// GUIDs; other types carry long alert ids plus old and new alerts. The event updates the
        /// cache before any subscriber is notified.
        /// </summary>
        private void HandleAlertEvent(object sender, PublishedEventArgs args)
        {
            AlertEvent.EAlertEventType eventType =
                (AlertEvent.EAlertEventType)args.Details["type"];

            AlertEvent alertEvent;
            if (eventType == AlertEvent.EAlertEventType.WorkstationDeleted)
            {
                var deletedWks = args.Details.GetList<Guid>("deletedWorkstations").Select(g => new WorkstationId(g)).ToList();
                alertEvent = new AlertEvent(eventType, deletedWks); 
            }
            else
            {
                var ids = args.Details.GetList<long>("ids").Select(e => new AlertId(e)).ToList();

                object newValue = args.Details.GetAlert("new");
                Alert oldValue = args.Details.GetAlert("old");
                if (eventType == AlertEvent.EAlertEventType.Status)
                {
                    // For Status events the new value is replaced by the status from the details,
                    // which AlertsCache.Update casts to Alert.EStatus.
                    newValue = args.Details.GetAlertStatus("status");
                }

                alertEvent = new AlertEvent(eventType, ids, oldValue, newValue);
            }

            IEnumerable<AlertId> affectedAlerts = AlertCache.Update(alertEvent);

            // Alerts changed by the cache update are announced first, as a Status event with null
            // old and new values, and the original event follows it.
            if (affectedAlerts.Any())
            {
                AlertEvent statusEvent = new AlertEvent(AlertEvent.EAlertEventType.Status, affectedAlerts.ToList(), null, null);
                SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertEventSubscribers(statusEvent));
            }

            SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertEventSubscribers(alertEvent));
        }

        /// <summary>
        /// Alert-model events bypass the cache. Models are decoded using the product info of the
        /// core client's loadins, then passed straight to the proxy.
        /// </summary>
        private void HandleAlertModelEvent(object sender, PublishedEventArgs args)
        {
            AlertModelId id = args.Details.GetAlertModelId("id");

            AlertModelEvent.EAlertModelEventType eventType =
                (AlertModelEvent.EAlertModelEventType)args.Details["type"];

            AlertModel newValue = args.Details.GetAlertModel("new", CoreClient.Loadins.Select(l => l.ProductInfo));
            AlertModel oldValue = args.Details.GetAlertModel("old", CoreClient.Loadins.Select(l => l.ProductInfo));

            AlertModelEvent alertEvent = new AlertModelEvent(eventType, id, oldValue, newValue);

            SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertModelEventSubscribers(alertEvent));
        }

        /// <summary>
        /// Implements IRemoteLock, the role in which this instance is handed to the lock client.
        /// The channel is cast to IRemoteLock to reach the service's own refresh, with no OnError
        /// fallback.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            // Returns the server's answer, so a key that was not renewed is reported.
            return RemoteCall(service => ((IRemoteLock)service).RefreshLock(key)).Execute();
        }
    }
}
