using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

using Obvilix.Common.Services;


namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// encapsulates the datastore access and locking for alerts history.
    /// </summary>
    class AlertHistoryManager : Obvilix.Console.SDK.ILockable<List<AlertId>>
    {
        private static Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        private enum EState
        {
            NotReady, 
            Ready,
        }

        private object m_lockObj;

        private AlertsDataStoreAccess m_alertDataStoreAccess;
        private AlertsReportingDataStoreaAccess m_alertReportingDataStoreAccess;
        private AlertsManager m_alertsManager;
        private AlertModelManager m_alertModelManager;


        /// <summary>
        /// Exposes the lock table so other code can share the same locks on alert ids.
        /// </summary>
        internal LockManager<List<AlertId>> HistoryLockManager
        {
            get { return m_lockManager; }
        }        
        private LockManager<List<AlertId>> m_lockManager;

        // State management
        private EState m_state;        

        /// <summary>
        /// Default ctor must not be used.
        /// </summary>
        public AlertHistoryManager()
        {
            g_tracer.Assert(false, "AlertHistoryManager: Must not use default constructor.");
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="alertsManager">AlertsManager</param>
        /// <param name="alertModelManager">AlertModelManager.</param>
        /// <param name="alertDataStoreAccess">AlertsDataStoreAccess.</param>
        public AlertHistoryManager(AlertsManager alertsManager, AlertModelManager alertModelManager, AlertsDataStoreAccess alertDataStoreAccess, AlertsReportingDataStoreaAccess alertDataStoreAccessForRDB)
        {
            g_tracer.Assert(null != alertsManager, "Must not construct AlertHistoryManager with null AlertsManager.");
            g_tracer.Assert(null != alertModelManager, "Must not construct AlertHistoryManager with null AlertModelManager.");
            g_tracer.Assert(null != alertDataStoreAccess, "Must not construct AlertHistoryManager with null AlertsDataStoreAccess.");
            
            m_lockObj = new object();

            // Initialize member variables
            m_alertDataStoreAccess = alertDataStoreAccess;
            m_alertReportingDataStoreAccess = alertDataStoreAccessForRDB;
            m_alertsManager = alertsManager;
            m_alertModelManager = alertModelManager;

            // Lock collisions and subsets are worked out per alert id in the list, so overlapping
            // id lists conflict even when the lists are not equal.
            m_lockManager = new LockManager<List<AlertId>>(LockManager<List<AlertId>>.ListCollisionDetectorStrategy<AlertId>, LockManager<List<AlertId>>.ListSubsetDetectorStrategy<AlertId>);

            m_state = EState.NotReady;
        }

        /// <summary>
        /// Must be called after creation before use (to avoid complex object construction in ctor).
        /// </summary>
        public void Initialize()
        {
            // The whole initialization runs under the lock, so the timer and config callbacks,
            // which take the same lock, wait until setup is finished.
            lock (m_lockObj)
            {
                // Protect against multiple calls to Initialize (Guard against state resetting).
                if (EState.Ready == m_state)
                {
                    g_tracer.Trace("AlertHistoryManager: Initialize called in wrong state.");
                    return;
                }

                //Expire old alerts
                ExpireOldAlerts();

                // State is set to Ready before the timer and subscription are created, so a
                // callback that fires at once finds the manager Ready instead of dropping the
                // event.
                m_state = EState.Ready;

                // Set up daily timer to expire old alerts.
                g_tracer.Trace("Setting expiry interval timer in AlertHistoryManager.");
                // Adding one day to today's midnight gives tomorrow's midnight, so expiry runs at
                // the start of each day rather than at a fixed offset from startup.
                DateTime expiryStart = DateTime.Today.Date + new TimeSpan(1, 0, 0, 0);
                TimerCallback timerCb = OnExpiryTimerFired;
                // First fire is at the next local midnight: tomorrow's date minus the current
                // time, e.g. at 22:30 the due time is 1h30m. Then it repeats every 24 hours. The
                // timer is kept in a field so it stays referenced.
                m_expiryTimer = new System.Threading.Timer(timerCb, null, expiryStart - DateTime.Now, new TimeSpan(1, 0, 0, 0));

                // Subscribe to server config change events to detect changes in alerts history expiry period 
                Obvilix.Server.Common.ServerConfig.Subscribe(Obvilix.Server.Common.EWatchableServerProperties.Alerts, OnAlertsConfigChanged);
            }
        }

        /// <summary>
        /// Delegate for server config changed events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnAlertsConfigChanged(object sender, Obvilix.Console.Common.PropertyChangedEventArgs args)
        {
            g_tracer.Trace("Alert configuration changed in server config.");
            lock (m_lockObj)
            {
                // Protect against events arriving in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: OnAlertsConfigChanged called in wrong state.");
                    return;
                }

                // Only a changed config object is acted on. If the same instance is passed as old
                // and new value, nothing is re-expired or re-sent to loadins.
                if (!object.ReferenceEquals(args.OldValue, args.NewValue))
                {

                    Obvilix.Server.Common.AlertsConfig oldAlertsConfig = args.OldValue as Obvilix.Server.Common.AlertsConfig;
                    Obvilix.Server.Common.AlertsConfig newAlertsConfig = args.NewValue as Obvilix.Server.Common.AlertsConfig;


                    // Both values are cast with "as", so this line assumes both are AlertsConfig
                    // instances.
                    bool bAlertsEnabledChanged = oldAlertsConfig.AlertsEnabled != newAlertsConfig.AlertsEnabled;

                    // Loadins are only told when the enabled flag flips, not on every config
                    // change such as a change of expiry days.
                    if (bAlertsEnabledChanged)
                    {
                        NotifyLoadinsToEnableDisableAlertsDetection(newAlertsConfig.AlertsEnabled);
                    }

                    //Expire Old Alerts
                    ExpireOldAlerts();
                }
            }
        }

        private void NotifyLoadinsToEnableDisableAlertsDetection(bool enableAlertsDetection)
        {
            // Every alert model of a loadin gets the same flag, so a global toggle switches
            // detection on or off for all of that loadin's models at once.
            foreach (Obvilix.Console.SDK.Loadin loadin in m_alertsManager.LoadinManager.Loadins)
            {
                if (null != loadin.AlertModels && 0 != loadin.AlertModels.Count)
                {

                    // A failing loadin is logged and skipped so the remaining loadins are still
                    // configured.
                    try
                    {
                        Dictionary<AlertModelId, bool> enableAlertDict = new Dictionary<AlertModelId, bool>();
                        foreach(var alert in loadin.AlertModels)
                        {
                            enableAlertDict[alert.AlertModelId] = enableAlertsDetection;
                        }

                        loadin.ConfigureAlertDetection(enableAlertDict);
                    }
                    catch (Exception e)
                    {
                        // The message says "disable" even when detection is being enabled; the
                        // same path handles both.
                        g_tracer.Warning("Failed to disable alerts detection for loadin: " + loadin.ProductInfo.DisplayName, e);
                    }
                }
            }
        }

        /// <summary>
        /// Delegate for periodic expiry timer.
        /// </summary>
        /// <param name="state"></param>
        public void OnExpiryTimerFired(object state)
        {
            lock (m_lockObj)
            {
                // Protect against events arriving in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: OnExpiryTimerFired called in wrong state.");
                    return;
                }

                ExpireOldAlerts();
            }
        }


        /// <summary>
        /// Add a new alert and return it.
        /// </summary>
        /// <param name="alertInfo"></param>
        /// <returns></returns>
        public Alert AddAlert(AlertInfo alertInfo)
        {
            g_tracer.Trace("AlertHistoryManager.AddAlert entered.");

            lock (m_lockObj)
            {
                Alert alert = null;

                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: AddAlert called in wrong state.");
                    return alert;
                }

                // The model is read from both the model manager and the reporting store. The first
                // decides whether the alert is valid and logged; the second decides whether a
                // reporting copy is written.
                AlertModel alertModel = m_alertModelManager.GetAlertModelById(alertInfo.ModelId);
                AlertModel alertModelFromRDB = m_alertReportingDataStoreAccess.GetAlertModelById(alertInfo.ModelId);


                //Check alert model and throw ArgumentException if model does not exist.
                if (null == alertModel)
                {
                    g_tracer.Warning("AlertsHistoryManager trying to add alert for which the model cannot be found. AlertInfo: " + alertInfo.ToString());
                    throw new ArgumentException("AlertModel does not exist", "alertInfo");
                }

                // An alert is stored only when alerting is enabled globally and its model asks for
                // LogToDb. Otherwise null is returned and no subscriber is told.
                if ((Obvilix.Server.Common.ServerConfig.Instance.Alerts.AlertsEnabled)
                        && (alertModel.AlertBehaviour.ContainsAction(Obvilix.Console.SDK.AlertBehaviour.EActionType.LogToDb)))
                {
                    //Store alert in the datastore
                    try
                    {
                        alert = m_alertDataStoreAccess.AddAlert(alertInfo);


                        
                    }
                    catch (DataStoreException e)
                    {
                        g_tracer.Error("DataStoreException while adding alert.", e);
                    }

                    if (null == alert)
                    {
                        g_tracer.Error("Adding alert to datastore returned null.");
                    }
                    else
                    {
                        //notify alert subscribers
                        List<AlertId> ids = new List<AlertId>() { alert.Id };
                        AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.AddAlert, ids, null, alert);

                        m_alertsManager.NotifyAlertSubscribers(alertEvent);
                    }

                    // The reporting copy is written whenever its model exists, even if the main
                    // store add failed, so the two stores can differ for that alert. An exception
                    // from this call is not caught here.
                    if (alertModelFromRDB != null)
                    {
                        m_alertReportingDataStoreAccess.AddAlert(alertInfo);                        
                    }


                }
                return alert;
            }
        }


        /// <summary>
        /// delete a list of alerts from the datastore
        /// </summary>
        /// <param name="key">LockId</param>
        /// <param name="ids">List of AlertIds.</param>
        /// <returns>true if the locked items are deleted</returns>
        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.DeleteAlert entered.");

            lock (m_lockObj)
            {
                //Check if services has started
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: DeleteAlert called in wrong state.");
                    return false;
                }

                if (null == key || null == ids)
                {
                    g_tracer.Warning("AlertHistoryManager: DeleteAlert called with null parameters.");
                    return false;
                }

                // Changing or deleting needs the caller's key to hold a lock on every id in the
                // list. A lock on only some of them is refused.
                if (!IsEveryPartLocked(key, ids))
                {
                    g_tracer.Error(string.Format("Cannot remove alerts because the key {0} is invalid.", key));
                    return false;
                }

                //Delete from ODB
                List<AlertId> deletedAlertIds = DeleteAlerts(ids, true).ToList();

                //Delete from RDB
                DeleteAlerts(ids, false);

                // The event is sent even when no id was deleted, so subscribers may get an empty
                // delete event.
                AlertEvent ae = new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, deletedAlertIds, null, null);
                m_alertsManager.NotifyAlertSubscribers(ae);
            }
            return true;
        }

        /// <summary>
        /// Update the status of a collection of alerts
        /// </summary>
        /// <param name="key">LockId</param>
        /// <param name="ids">List of AlertIds</param>
        /// <param name="newStatus">New status</param>
        /// <returns></returns>
        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            g_tracer.Trace("AlertHistoryManager.UpdateAlertStatus entered.");
			
			bool returnValue = true;

            lock (m_lockObj)
            {
                //Check if services has started
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: UpdateAlertStatus called in wrong state.");
                    return false;
                }

                if (null == key || null == ids)
                {
                    g_tracer.Warning("AlertHistoryManager: UpdateAlertStatus called with null parameters.");
                    return false;
                }

                if (!IsEveryPartLocked(key, ids))
                {
                    g_tracer.Error(string.Format("Cannot update alert status because the key {0} is invalid.", key));
                    return false;
                }

                //Update from ODB
                List<AlertId> updatedAlertIds = m_alertDataStoreAccess.UpdateAlertStatus(ids, newStatus).ToList();

                //Update In RDB
                m_alertReportingDataStoreAccess.UpdateAlertStatus(ids, newStatus);
                


                // No event is sent when nothing changed. The method still returns true once the
                // lock check passes.
                if (updatedAlertIds.Any())
                {
                    // The new status travels in the event as its integer value.
                    AlertEvent ae = new AlertEvent(AlertEvent.EAlertEventType.UpdateAlert, updatedAlertIds, null, (int)newStatus);
                    m_alertsManager.NotifyAlertSubscribers(ae);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Get an alert with the given id.
        /// </summary>
        /// <param name="id">AlertId</param>
        /// <returns>Alert specified by the id.</returns>
        public Alert GetAlertById(AlertId id)
        {
            lock (m_lockObj)
            {
                Alert alert = null;

                //Check if services has started
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertById called in wrong state.");
                    return alert;
                }

                if (null == id)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertById called with null parameters.");
                    return alert;
                }

                try
                {
                    alert = m_alertDataStoreAccess.GetAlertById(id);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting updating alert by id: " + id.ToString() + ".", e);
                }

                return alert;
            }
        }

        /// <summary>
        /// Method to get the list of Alerts. 
        /// </summary>
        /// <param name="startDate">start date</param>
        /// <param name="endDate">end date</param>
        /// <param name="Status">Alert status</param>
        /// <param name="Severity">severity of the alert.</param>
        /// <param name="alertModelId">AlertModelId</param>
        /// <param name="wksList">WorkstationsIds</param>
        /// <returns>List of Alerts.</returns>
        public List<Alert> GetAlertsHistory(DateTime startDate, DateTime endDate, List<Alert.EStatus> Status, List<AlertModel.ESeverity> Severity, AlertModelId alertModelId, List<WorkstationId> wksList)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsHistory entered.");

            // Each query holds the manager lock for the whole datastore call, so queries, edits
            // and expiry run one at a time.
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();

                //Check if services has started
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlerts called in wrong state.");
                    return alerts;
                }

                // Status and Severity must be non-null lists. alertModelId and wksList are passed
                // on unchecked, even when null.
                if (null == Status || null == Severity)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsHistory called with null parameters.");
                    return alerts;
                }

                try
                {
                    // History is read from the reporting store, unlike the other queries, which
                    // read the main store. Its contents can differ because it has its own expiry
                    // days.
                    alerts = m_alertReportingDataStoreAccess.GetAlertsHistory(startDate, endDate, Status, Severity, alertModelId, wksList);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert history.", e);
                }

                return alerts;
            }
        }


        /// <summary>
        /// Method to get the list of AlertIds. 
        /// </summary>
        /// <returns>List of Ids.</returns>
        public List<AlertId> GetAlerts()
        {
            g_tracer.Trace("AlertHistoryManager.GetAlerts entered.");

            lock (m_lockObj)
            {
                List<AlertId> alertids = new List<AlertId>();

                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlerts called in wrong state.");
                    return alertids;
                }

                try
                {
                    alertids = m_alertDataStoreAccess.GetAlerts();
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts.", e);
                }

                return alertids;
            }
        }


        /// <summary>
        /// Get all alerts in the specified date range.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <returns>All alerts in the specified date range.</returns>
        public List<Alert> GetAlertsByDateRange(DateTime startDate, DateTime endDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByDateRange entered.");

            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();

                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByDateRange called in wrong state.");
                    return alerts;
                }

                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(startDate, endDate);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Method to get all alerts older than specified date
        /// </summary>
        /// <param name="endDate">end date</param>
        /// <returns>List of Alerts.</returns>
        public List<Alert> GetAlertsOlderThanDate(DateTime endDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsOlderThanDate entered.");

            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsOlderThanDate called in wrong state.");
                    return alerts;
                }


                try
                {
                    // DateTime.MinValue as the lower bound makes this an open-ended range up to
                    // endDate.
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, endDate);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Method to get all alerts newer than specified date
        /// </summary>
        /// <param name="startDate">start date</param>
        /// <returns>List of Alerts.</returns>
        public List<Alert> GetAlertsNewerThanDate(DateTime startDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsNewerThanDate entered.");

            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsNewerThanDate called in wrong state.");
                    return alerts;
                }


                try
                {
                    // DateTime.MaxValue as the upper bound makes this an open-ended range from
                    // startDate.
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(startDate, DateTime.MaxValue);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Get all alerts by status.
        /// </summary>
        /// <param name="status">Alert status (Open or Closed).</param>
        /// <returns>All alerts matching the given status.</returns>
        public List<Alert> GetAlertsByStatus(Alert.EStatus status)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByStatus entered.");

            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();

                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByStatus called in wrong state.");
                    return alerts;
                }


                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByStatus(status);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by status.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Get all alerts by severity.
        /// </summary>
        /// <param name="severity">Alert severity.</param>
        /// <returns>All alerts matching the given severity.</returns>
        public List<Alert> GetAlertsBySeverity(AlertModel.ESeverity severity)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsBySeverity entered.");

            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsBySeverity called in wrong state.");
                    return alerts;
                }


                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsBySeverity(severity);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by severity.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Get all alerts associated with the given owner.
        /// </summary>
        /// <param name="owner">Alert owner</param>
        /// <returns>All alerts matching the given owner.</returns>
        public List<Alert> GetAlertsByOwner(Obvilix.Console.SDK.User owner)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByOwner entered.");

            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByOwner called in wrong state.");
                    return alerts;
                }

                if (null == owner)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByOwner called with null parameters.");
                    return alerts;
                }

                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByOwner(owner);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by owner.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Get all alerts associated with the given machine ID.
        /// </summary>
        /// <param name="workstationIds">List of workstation ids.</param>
        /// <returns>All alerts matching the given machine id.</returns>
        public List<Alert> GetAlertsByWorkstations(List<WorkstationId> workstationIds)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByWorkstations entered.");

            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByWorkstations called in wrong state.");
                    return alerts;
                }

                if (null == workstationIds)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByWorkstations called with null parameters.");
                    return alerts;
                }


                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByWorkstations(workstationIds);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alerts by workstations.", e);
                }

                return alerts;
            }
        }

        /// <summary>
        /// Lock the given list of ids for editing.
        /// </summary>
        /// <param name="ids">Ids to lock.</param>
        /// <returns>Returns a LockId. LockId.Invalid if lock fails.</returns>
        public LockId Lock(List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.Lock entered.");
            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: Lock called in wrong state.");
                    // Before Initialize, Lock returns null, not the LockId.Invalid named for a
                    // failed lock, so callers must handle both.
                    return null;
                }

                return HistoryLockManager.Lock(ids);
            }
        }

        /// <summary>
        /// Determine if any alert id in the given list is locked.
        /// </summary>
        /// <param name="ids">List of ids to check.</param>
        /// <returns>Returns true if any of the given ids is locked.</returns>
        public bool IsAnyPartLocked(List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.IsLocked entered.");
            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: IsLocked called in wrong state.");
                    // Before Initialize this reports everything as locked, so callers treat the
                    // ids as unavailable.
                    return true;
                }

                return HistoryLockManager.IsAnyPartLocked(ids);
            }
        }

        /// <summary>
        /// Unlock the given list of ids.
        /// </summary>
        /// <param name="key">LockId associated with the id to unlock.</param>
        /// <param name="ids">Ids to unlock.</param>        
        /// <returns>Returns true if any of the given ids are unlocked.</returns>
        public bool Unlock(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.Unlock entered.");
            lock (m_lockObj)
            {
                
                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: Unlock called in wrong state.");
                    return false;
                }
                return HistoryLockManager.Unlock(key, ids);
            }
        }


        /// <summary>
        /// Determine if all the ids in the given list are locked by the given key.
        /// </summary>
        /// <param name="key">Lockid.</param>
        /// <param name="ids">List of ids to check.</param>
        /// <returns>Returns true if all the ids are locked by the given key.</returns>
        private bool IsEveryPartLocked(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.IsEveryPartLocked entered.");
            lock (m_lockObj)
            {
                // Protect against method being called in the wrong state.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: IsEveryPartLocked called in wrong state.");
                    // This returns true in the NotReady state. Its public callers check the state
                    // first, so this branch is not reached from them.
                    return true;
                }

                return HistoryLockManager.IsEveryPartLocked(key, ids);
            }
        }


        /// <summary>
        /// IsODB picks the main store when true and the reporting store when false. The ids are
        /// passed on as a lazy sequence.
        /// </summary>
        private IEnumerable<AlertId> DeleteAlerts(IEnumerable<AlertId> alerts, bool IsODB)
        {
            IEnumerable<AlertId> deletedids = null;
            if (IsODB)
            {
                deletedids = m_alertDataStoreAccess.DeleteAlerts(alerts);
            }
            else
            {
                deletedids = m_alertReportingDataStoreAccess.DeleteAlerts(alerts);
            }
            return deletedids;
        }

        private System.Threading.Timer m_expiryTimer;

        /// <summary>
        /// Delete Alerts older than set number of number of days.
        /// </summary>
        private void ExpireOldAlerts()
        {
            g_tracer.Trace("AlertHistoryManager.ExpireOldAlerts entered.");
            // The main store is expired first, then the reporting store, each with its own days
            // setting. A failure in one query does not stop the other.
            DeleteAlertsFromODB();
            DeleteAlertsFromRDB();            
        }

        private void DeleteAlertsFromRDB()
        {
            List<Alert> alerts = null;

            // The cutoff is today's midnight minus the configured days. For example, 30 days on 15
            // March gives 14 February 00:00, and alerts up to that point are removed.
            DateTime endDate = DateTime.Today - new TimeSpan(Obvilix.Server.Common.ServerConfig.Instance.Alerts.AlertsRDBExpiryDays, 0, 0, 0);
            try
            {
                alerts = m_alertReportingDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, endDate);
            }
            catch (DataStoreException e)
            {
                g_tracer.Error("DataStoreException while getting alerts by date range.", e);
            }

            // A failed query leaves alerts null and skips deletion. Reporting store expiry sends
            // no subscriber event.
            if (alerts != null)
            {
                DeleteAlerts(alerts.Select(a => a.Id), false);                
            }
        }

        private void DeleteAlertsFromODB()
        {
            List<Alert> alerts = null;

            DateTime endDate = DateTime.Today - new TimeSpan(Obvilix.Server.Common.ServerConfig.Instance.Alerts.AlertsODBExpiryDays, 0, 0, 0);
            try
            {
                alerts = m_alertDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, endDate);
            }
            catch (DataStoreException e)
            {
                g_tracer.Error("DataStoreException while getting alerts by date range.", e);
            }

            if (alerts != null)
            {
                // Only main store expiry tells subscribers, listing the ids that were actually
                // deleted. The event is sent even when that list is empty.
                List<AlertId> deletedAlertIds = DeleteAlerts(alerts.Select(a => a.Id), true).ToList();

                AlertEvent ae = new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, deletedAlertIds, null, null);
                m_alertsManager.NotifyAlertSubscribers(ae);
            }
        }


    }
}
