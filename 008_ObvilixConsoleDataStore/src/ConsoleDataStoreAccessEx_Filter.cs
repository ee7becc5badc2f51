/*
 * Wraps another data store and narrows what callers see to the workstations that pass a
 * WorkstationFilter, kept as a set of ids in Cache. Assigning Filter rebuilds that set from the
 * full status data. When notifications are enabled, changes from the wrapped store arrive in
 * OnDatabaseChange, which updates the set on a thread-pool thread and then relays the change to
 * this object's own subscribers. Query overrides either intersect the requested ids with Cache
 * before asking the wrapped store, or fetch from it and drop rows whose MachineId fails the
 * filter. The Cache object is also the lock taken around most reads and writes of Cache,
 * RecentWorkstations and DeletedWorkstations.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Instances are built only through the protected constructor. FilterResultsChanged,
    /// GetFullCacheUpdateData and NotifySubscribers are the virtual hooks a derived class can
    /// override.
    /// </summary>
    public class ConsoleDataStoreAccessEx_Filter : DataStoreAccessDecorator
    {
        /// <summary>
        /// A shared one-column table ("id") placed in single-workstation GetLogHistory results when
        /// the workstation is outside the filter. Because it is static, every instance hands out
        /// the same table object.
        /// </summary>
        protected static readonly DataTable EmptyDataTable;
        /// <summary>
        /// Backing field of Filter. Assign through the property instead, so that the cache is
        /// rebuilt.
        /// </summary>
        private WorkstationFilter m_Fitler;
        /// <summary>
        /// One lock per notification kind, used by AddDelegate and RemoveDelegate. These objects
        /// are created only when the constructor gets enableNotification true, so subscribing
        /// relies on that flag.
        /// </summary>
        private object m_StatusInsertUpdateLock;
        private object m_StatusDeleteLock;
        private object m_LogEventsInsertLock;
        private object m_LogEventsDeleteLock;
        private object m_WorkstationIdChangedLock;

        /// <summary>
        /// Subscriber lists, one per notification kind handled here. GetEventDelegate maps a kind
        /// to its field, and a null field means no one listens for that kind.
        /// </summary>
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper.DBChanged m_StatusInsertUpdate;
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper.DBChanged m_StatusDelete;
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper.DBChanged m_LogEventsInsert;
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper.DBChanged m_LogEventsDelete;
        private Obvilix.Console.SDK.Datastore.DataStoreAccessHelper.DBChanged m_WorkstationIdChanged;

        public WorkstationFilter Filter
        {
            get { return m_Fitler; }
            // Replacing the filter at once recomputes Cache against all status data, and may raise
            // StatusInsertUpdate or StatusDelete to current subscribers.
            set
            {
                m_Fitler = value;
                FullCacheUpdate();
            }
        }

        protected Tracing Tracer { get; private set; }
        /// <summary>
        /// Ids that currently pass the filter. Every cache-based query is answered from this set,
        /// and the set object itself is the lock for all three id sets.
        /// </summary>
        protected HashSet<WorkstationId> Cache { get; set; }
        /// <summary>
        /// Matching ids not yet handed out by GetStatusDataRecent or GetStatusDataRecent2. Cache
        /// updates fill it, and reading it empties it.
        /// </summary>
        protected HashSet<WorkstationId> RecentWorkstations { get; set; }
        /// <summary>
        /// Ids from StatusDelete notifications that arrived while no one was subscribed to
        /// StatusDelete. They are pulled out of Cache at the start of the next UpdateCache.
        /// </summary>
        protected HashSet<WorkstationId> DeletedWorkstations { get; set; }

        static ConsoleDataStoreAccessEx_Filter()
        {
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        /// <summary>
        /// The wrapped store is used through the inherited DataStore member. The three sets must
        /// exist before Filter is assigned, because the setter runs FullCacheUpdate. No subscribers
        /// exist yet at that point, so this first rebuild raises no notifications.
        /// </summary>
        protected ConsoleDataStoreAccessEx_Filter(bool enableNotification, WorkstationFilter filter, DataStoreAccessHelper datastore)
            : base((DataStoreAccessBase)datastore)
        {
            Tracer = new Tracing("DataStoreAccess", "CDSAFilter");
            Cache = new HashSet<WorkstationId>();
            RecentWorkstations = new HashSet<WorkstationId>();
            DeletedWorkstations = new HashSet<WorkstationId>();

            Filter = filter;

            if (enableNotification)
            {
                m_StatusInsertUpdateLock = new object();
                m_StatusDeleteLock = new object();
                m_LogEventsInsertLock = new object();
                m_LogEventsDeleteLock = new object();
                m_WorkstationIdChangedLock = new object();

                // Every kind is routed to OnDatabaseChange, which updates Cache before forwarding.
                // With enableNotification false, Cache changes only when Filter is assigned.
                DataStore.SubscribeToLksNotifications(OnDatabaseChange, EnterpiseNotification.StatusInsertUpdate);
                DataStore.SubscribeToLksNotifications(OnDatabaseChange, EnterpiseNotification.StatusDelete);
                DataStore.SubscribeToLksNotifications(OnDatabaseChange, EnterpiseNotification.LogEventsInsert);
                DataStore.SubscribeToLksNotifications(OnDatabaseChange, EnterpiseNotification.LogEventsDelete);
                DataStore.SubscribeToLksNotifications(OnDatabaseChange, EnterpiseNotification.WorkstationIdChanged);
            }
        }

        /// <summary>
        /// Drops every subscriber of this wrapper and disposes the wrapped store passed to the
        /// constructor, so disposing the wrapper also ends the inner store's life.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                ClearDelegates();
                DataStore.Dispose();
            }
        }

        /// <summary>
        /// Custom accessors give each kind its own lock and send every add through the
        /// de-duplication in AddDelegate.
        /// </summary>
        private event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add { AddDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock); }
            remove { RemoveDelegate(ref m_StatusInsertUpdate, value, m_StatusInsertUpdateLock); }
        }

        private event DataStoreAccessHelper.DBChanged StatusDelete
        {
            add { AddDelegate(ref m_StatusDelete, value, m_StatusDeleteLock); }
            remove { RemoveDelegate(ref m_StatusDelete, value, m_StatusDeleteLock); }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add { AddDelegate(ref m_LogEventsInsert, value, m_LogEventsInsertLock); }
            remove { RemoveDelegate(ref m_LogEventsInsert, value, m_LogEventsInsertLock); }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsDelete
        {
            add { AddDelegate(ref m_LogEventsDelete, value, m_LogEventsDeleteLock); }
            remove { RemoveDelegate(ref m_LogEventsDelete, value, m_LogEventsDeleteLock); }
        }

        private event DataStoreAccessHelper.DBChanged WorkstationIdChanged
        {
            add { AddDelegate(ref m_WorkstationIdChanged, value, m_WorkstationIdChangedLock); }
            remove { RemoveDelegate(ref m_WorkstationIdChanged, value, m_WorkstationIdChangedLock); }
        }

        /// <summary>
        /// Removing toAdd before combining means a delegate subscribed twice stays in the list
        /// once. For example, adding handler H twice leaves just H, so a single removal fully
        /// unsubscribes it.
        /// </summary>
        private void AddDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toAdd, object syncLock)
        {
            lock (syncLock)
            {
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toAdd);
                target = (DataStoreAccessHelper.DBChanged)Delegate.Combine(target, toAdd);
            }
        }

        /// <summary>
        /// Delegate.Remove returns the list unchanged when toRemove is absent, and null once the
        /// last delegate is gone.
        /// </summary>
        private void RemoveDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toRemove, object syncLock)
        {
            lock (syncLock)
            {
                target = (DataStoreAccessHelper.DBChanged)Delegate.Remove(target, toRemove);
            }
        }

        /// <summary>
        /// Assigns without taking the per-event locks. Dispose calls it.
        /// </summary>
        protected void ClearDelegates()
        {
            m_StatusInsertUpdate = null;
            m_StatusDelete = null;
            m_LogEventsInsert = null;
            m_LogEventsDelete = null;
            m_WorkstationIdChanged = null;
        }

        /// <summary>
        /// Returns the current subscriber list for a kind, or null when there are no subscribers or
        /// the value is some other kind. Delegate lists are immutable, so the caller holds a
        /// snapshot that later adds or removes do not change.
        /// </summary>
        protected DataStoreAccessHelper.DBChanged GetEventDelegate(EnterpiseNotification notifyType)
        {
            DataStoreAccessHelper.DBChanged eventDelegate = null;
            switch (notifyType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    eventDelegate = m_StatusInsertUpdate;
                    break;
                case EnterpiseNotification.StatusDelete:
                    eventDelegate = m_StatusDelete;
                    break;
                case EnterpiseNotification.LogEventsInsert:
                    eventDelegate = m_LogEventsInsert;
                    break;
                case EnterpiseNotification.LogEventsDelete:
                    eventDelegate = m_LogEventsDelete;
                    break;
                case EnterpiseNotification.WorkstationIdChanged:
                    eventDelegate = m_WorkstationIdChanged;
                    break;
            }

            return eventDelegate;
        }

        /// <summary>
        /// Callback for the wrapped store's notifications. When no subscriber wants this kind,
        /// Cache is not refreshed. The one exception is StatusDelete, whose ids are parked in
        /// DeletedWorkstations so that Cache still loses them.
        /// </summary>
        protected void OnDatabaseChange(object sender, ChangeEventArgs args)
        {
            if (GetEventDelegate(args.EventType) == null)
            {
                if (args.EventType == EnterpiseNotification.StatusDelete)
                {
                    lock (Cache)
                    {
                        foreach (var workstation in args.DeletedWks)
                        {
                            DeletedWorkstations.Add(workstation);
                        }
                    }
                }

                return;
            }

            // Moved to a seperate thread to prevent blocking further database push notification processing
            ThreadPool.QueueUserWorkItem(
                (_) =>
                {
                    try
                    {
                        UpdateCache(args);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged rather than rethrown, because an exception
                        // escaping a thread-pool work item would end the process.
                        Tracer.Error("Unhandled exception while updating filtered data store workstation cache", ex);
                    }
                }
            );
        }

        /// <summary>
        /// Recomputes the part of Cache touched by one notification and collects the ids that
        /// entered and left the filter. It then notifies subscribers and reports both lists to
        /// FilterResultsChanged.
        /// </summary>
        private void UpdateCache(ChangeEventArgs args)
        {
            var addedWorkstations = new List<WorkstationId>();
            var removedWorkstations = new List<WorkstationId>();

            // Parked deletions are applied first, so they appear in the StatusDelete raised below
            // together with this event's own removals.
            if (DeletedWorkstations.Count > 0)
            {
                lock (Cache)
                {
                    foreach (var workstation in DeletedWorkstations)
                    {
                        if (Cache.Remove(workstation))
                        {
                            removedWorkstations.Add(workstation);
                            RecentWorkstations.Remove(workstation);
                        }
                    }

                    DeletedWorkstations.Clear();
                }
            }

            var subscribersNotifyNow = false;
            lock (Cache)
            {
                // Status inserts/updates and new log events re-evaluate only the recently changed
                // workstations, not the full data set.
                if (args.EventType == EnterpiseNotification.StatusInsertUpdate || args.EventType == EnterpiseNotification.LogEventsInsert)
                {
                    // Don't filter all systems for log events or status updates
                    StatusDataResult data;
                    // A DatabaseCacheChangedArgs names the changed ids directly. Otherwise the
                    // wrapped store's own recent list is read, not this wrapper's
                    // RecentWorkstations.
                    if (args is DatabaseCacheChangedArgs cacheArgs)
                    {
                        data = DataStore.GetStatusData(cacheArgs.RecentlyChangedWorkstations);
                    }
                    else
                    {
                        data = DataStore.GetStatusDataRecent2();
                    }

                    // Do the actual filtering and cache management
                    subscribersNotifyNow = EvaluateFilter(data, ref addedWorkstations, ref removedWorkstations);
                }
                else if (args.EventType == EnterpiseNotification.StatusDelete)
                {
                    // Only ids that were in Cache count as removed. Ids already outside the filter
                    // are dropped, so subscribers never hear about workstations they were never
                    // shown.
                    foreach (var workstation in args.DeletedWks)
                    {
                        if (Cache.Remove(workstation))
                        {
                            removedWorkstations.Add(workstation);
                            RecentWorkstations.Remove(workstation);
                        }
                    }
                }
                else
                {
                    // LogEventsDelete and WorkstationIdChanged leave Cache unchanged and are
                    // forwarded with their original arguments.
                    NotifySubscribers(args.EventType, args);
                }
            }

            // Don't notify while locked, as the subscribers may call back into teh datastore providing our locking should not be reentrant
            if (subscribersNotifyNow)
            {
                // The original arguments are forwarded only when at least one evaluated
                // workstation matched. If none matched, the insert/update is not passed on, and
                // only the resulting removals go out.
                NotifySubscribers(args.EventType, args);
            }

            if (removedWorkstations.Count > 0)
            {
                // For a StatusDelete notification, this replaces the original arguments.
                // Subscribers get a new StatusDelete that lists only the cached ids that left,
                // parked deletions included. Insert/update events that push ids out of the filter
                // are reported here as well.
                NotifySubscribers(EnterpiseNotification.StatusDelete, new ChangeEventArgs(EnterpiseNotification.StatusDelete, removedWorkstations));
            }

            // This hook is called after every update, even when both lists are empty.
            FilterResultsChanged(addedWorkstations, removedWorkstations);
        }

        /// <summary>
        /// Rebuilds Cache from the full data set returned by GetFullCacheUpdateData. Example: Cache
        /// {A, B} with the filter now matching {B, C} gives added [C], removed [A], Cache {B, C}
        /// and RecentWorkstations {B, C}.
        /// </summary>
        private void FullCacheUpdate()
        {
            // Cleared before the early return as well, so even a filter with no criteria resets
            // the recent list.
            RecentWorkstations.Clear();

            // With no rules, no preconditions and no explicit workstations, Cache and subscribers
            // are left as they were. Right after construction, Cache is therefore empty.
            if (Filter.RuleCount == 0 && Filter.PreconditionCount == 0 && Filter.WorkstationCount == 0)
            {
                // No filtering criteria was specified, filter doesn't apply to the dataset
                return;
            }

            List<WorkstationId> addedWorkstations = new List<WorkstationId>();
            List<WorkstationId> removedWorkstations = new List<WorkstationId>();

            var status = GetFullCacheUpdateData();
            var workstationStatuses = Filter.Evaluate(status.Data.Values);
            var matchingWorkstations = new HashSet<WorkstationId>();
            lock (Cache)
            {
                foreach (var workstation in workstationStatuses)
                {
                    var workstationId = workstation.WorkstationId;
                    matchingWorkstations.Add(workstationId);
                    // HashSet.Add returns false for ids already cached, so only new entries count
                    // as added.
                    if (Cache.Add(workstationId))
                    {
                        addedWorkstations.Add(workstationId);
                    }
                    RecentWorkstations.Add(workstationId);
                }

                // grab all the workstations not returned by the filter but contained in the old cache
                removedWorkstations = Cache.Where(workstation => !matchingWorkstations.Contains(workstation)).ToList();

                // remove those workstations from the cache
                foreach (var workstation in removedWorkstations)
                {
                    Cache.Remove(workstation);
                }
            }

            // Raised whenever anything matches, not only when something was added. It carries no
            // id list, so it tells subscribers only that the filtered set may have changed.
            if (Cache.Count > 0)
            {
                NotifySubscribers(EnterpiseNotification.StatusInsertUpdate, new ChangeEventArgs(EnterpiseNotification.StatusInsertUpdate));
            }

            if (removedWorkstations.Count > 0)
            {
                NotifySubscribers(EnterpiseNotification.StatusDelete, new ChangeEventArgs(EnterpiseNotification.StatusDelete, removedWorkstations));
            }

            FilterResultsChanged(addedWorkstations, removedWorkstations);
        }

        /// <summary>
        /// Merges one batch of status data into Cache. Matching ids are added and marked recent,
        /// batch ids that no longer match are removed, and cached ids outside the batch are
        /// untouched. Returns true when at least one id matched, even if all were already cached.
        /// Example: batch {A, B}, Cache {A, C}, filter passes only B: added [B], removed [A], Cache
        /// {B, C}, result true. The ref lists are appended to, never replaced.
        /// </summary>
        protected bool EvaluateFilter(StatusDataResult data, ref List<WorkstationId> added, ref List<WorkstationId> removed)
        {
            var changedFlag = false;
            var workstationStatuses = Filter.Evaluate(data.Data.Values);
            var matchingWorkstations = new HashSet<WorkstationId>();
            lock (Cache)
            {
                foreach (var workstation in workstationStatuses)
                {
                    var workstationId = workstation.WorkstationId;
                    matchingWorkstations.Add(workstationId);
                    // Matching ids are marked recent even when already cached, so
                    // GetStatusDataRecent returns every re-evaluated workstation that passes the
                    // filter.
                    RecentWorkstations.Add(workstationId);
                    if (Cache.Add(workstationId)) 
                    {
                        added.Add(workstationId);
                    }
                    changedFlag = true;
                }

                // Only workstations that were in the cache are reported as removed
                var noLongerMatching = data.Data.Keys.Where(workstation => !matchingWorkstations.Contains(workstation) && Cache.Contains(workstation)).ToList();
                foreach (var workstation in noLongerMatching)
                {
                    Cache.Remove(workstation);
                    RecentWorkstations.Remove(workstation);
                }
                removed.AddRange(noLongerMatching);
            }

            return changedFlag;
        }

        /// <summary>
        /// Raises the kind's event synchronously on the caller's thread, with this wrapper as
        /// sender. It does nothing when there are no subscribers.
        /// </summary>
        protected virtual void NotifySubscribers(EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            var eventDelegate = GetEventDelegate(notifyType);
            eventDelegate?.Invoke(this, args);
        }

        /// <summary>
        /// Extension point that receives the ids that entered and left Cache after each update. It
        /// is empty here.
        /// </summary>
        protected virtual void FilterResultsChanged(IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
        {
        }

        /// <summary>
        /// Supplies the data for a full rebuild. The default reads every workstation's status from
        /// the wrapped store. Filter is assigned in the constructor, so an override first runs
        /// before the derived class's constructor body.
        /// </summary>
        protected virtual StatusDataResult GetFullCacheUpdateData()
        {
            return DataStore.GetStatusDataAll();
        }

        /// <summary>
        /// Filters by evaluating each returned row against Filter, not by Cache membership.
        /// </summary>
        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            var result = DataStore.GetStatusData(statusItemsIds);
            return FilterStatusDataResult(result);
        }

        /// <summary>
        /// Subscribes to this wrapper's events, not the wrapped store's. Any other kind throws
        /// InvalidOperationException.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            switch (notifType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    StatusInsertUpdate += delegateChanged;
                    break;
                case EnterpiseNotification.StatusDelete:
                    StatusDelete += delegateChanged;
                    break;
                case EnterpiseNotification.LogEventsInsert:
                    LogEventsInsert += delegateChanged;
                    break;
                case EnterpiseNotification.LogEventsDelete:
                    LogEventsDelete += delegateChanged;
                    break;
                case EnterpiseNotification.WorkstationIdChanged:
                    WorkstationIdChanged += delegateChanged;
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The minimum period between notifications is ignored, and delivery follows UpdateCache.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            this.SubscribeToLksNotifications(delegateChanged, notifType);
        }

        /// <summary>
        /// Removes the delegate from every kind. Kinds it was never added to are unaffected.
        /// </summary>
        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            StatusInsertUpdate -= delegateChanged;
            StatusDelete -= delegateChanged;
            LogEventsInsert -= delegateChanged;
            LogEventsDelete -= delegateChanged;
            WorkstationIdChanged -= delegateChanged;
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the cache
        /// changes.
        /// </summary>
        public override List<WorkstationId> GetAllWorkstations()
        {
            var workstations = new List<WorkstationId>();
            lock (Cache)
            {
                foreach (var workstation in Cache)
                {
                    workstations.Add(workstation);
                }
            }

            return workstations;
        }

        /// <summary>
        /// Fetches all names from the wrapped store outside the lock, then keeps only cached ids.
        /// Cached ids that have no name are logged and left out.
        /// </summary>
        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            var all = DataStore.GetAllWksNames();
            var result = new Dictionary<WorkstationId, string>();

            lock (Cache)
            {
                foreach (var workstation in Cache)
                {
                    if (all.ContainsKey(workstation))
                        result[workstation] = all[workstation];
                    else
                        Tracer.Warning("In DataStore.GetAllWksNames(), Workstation not found in the dictionary: " + workstation);
                }
            }

            return result;
        }

        /// <summary>
        /// prodId is not passed on. The result covers only the requested ids that are in Cache.
        /// </summary>
        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return BuildStatusDataResult(workstationGuids);
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return BuildStatusDataResult(workstationGuids);
        }

        /// <summary>
        /// Passes Cache itself. BuildStatusDataResult enumerates it while holding the Cache lock,
        /// so concurrent updates wait.
        /// </summary>
        public override StatusDataResult GetStatusDataAll()
        {
            return BuildStatusDataResult(Cache);
        }

        /// <summary>
        /// Copies and empties RecentWorkstations in one locked step, so each matching id is
        /// returned once until a later update marks it again. The wrapped store is queried while
        /// the lock is still held.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            lock (Cache)
            {
                var recentWorkstations = new List<WorkstationId>(RecentWorkstations);
                RecentWorkstations.Clear();
                return DataStore.GetStatusData(recentWorkstations);
            }
        }

        /// <summary>
        /// Behaves the same as GetStatusDataRecent, and prm is ignored.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            lock (Cache)
            {
                var recentWorkstations = new List<WorkstationId>(RecentWorkstations);
                RecentWorkstations.Clear();
                return DataStore.GetStatusData(recentWorkstations);
            }
        }

        /// <summary>
        /// Rows whose workstation fails Filter are removed from the wrapped store's result.
        /// </summary>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            var result = DataStore.GetWorkstationsByCoreStatusFlags(flags);
            return FilterStatusDataResult(result);
        }

        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            // The switches result is filtered by Filter evaluation, not by Cache.
            var result = DataStore.GetRecentSwitchesId();
            return FilterRecentSwitchesResult(result);
        }

        /// <summary>
        /// The ids are first narrowed to Cache through GetStatusData, then read back from the
        /// MachineId column of the returned rows. Only ids for which the wrapped store returned a
        /// row reach the log query.
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations, productId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations, dtFromIncl, dtToIncl);
        }

        /// <summary>
        /// A workstation outside Cache gets a result wrapping the shared EmptyDataTable, and the
        /// wrapped store is not called.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            var workstationGuids = new List<WorkstationId>();
            workstationGuids.Add(workstationGuid);
            var status = GetStatusData(workstationGuids);
            if (GetWorkstationsFromFilterData(status).Count > 0)
            {
                return DataStore.GetLogHistory(workstationGuid, productId);
            }
            else
            {
                return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
            }
        }

        /// <summary>
        /// Uses the same cache check as the other single-workstation overloads. actionEventId is
        /// forwarded only when the workstation is cached.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            var workstationGuids = new List<WorkstationId>();
            workstationGuids.Add(workstationGuid);
            var status = GetStatusData(workstationGuids);
            if (GetWorkstationsFromFilterData(status).Count > 0)
            {
                return DataStore.GetLogHistory(workstationGuid, productId, actionEventId);
            }
            else
            {
                return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
            }
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations, productId, actionEventId);
        }

        /// <summary>
        /// Uses the same cache check. The date range is passed through unchanged.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var workstationGuids = new List<WorkstationId>();
            workstationGuids.Add(workstationGuid);
            var status = GetStatusData(workstationGuids);
            if (GetWorkstationsFromFilterData(status).Count > 0)
            {
                return DataStore.GetLogHistory(workstationGuid, dtFromIncl, dtToIncl);
            }
            else
            {
                return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
            }
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations, events);
        }

        /// <summary>
        /// Uses the same cache check. The events list is passed through unchanged.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            var workstationGuids = new List<WorkstationId>();
            workstationGuids.Add(workstationGuid);
            var status = GetStatusData(workstationGuids);
            if (GetWorkstationsFromFilterData(status).Count > 0)
            {
                return DataStore.GetLogHistory(workstationGuid, events);
            }
            else
            {
                return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
            }
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            var status = GetStatusData(workstationGuids);
            var originalWorkstations = GetWorkstationsFromFilterData(status);

            return DataStore.GetLogHistory(originalWorkstations, events, dtFromIncl, dtToIncl);
        }

        /// <summary>
        /// Uses the same cache check. maxItems and dtEndExcl are passed through unchanged.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            var workstationGuids = new List<WorkstationId>();
            workstationGuids.Add(workstationGuid);
            var status = GetStatusData(workstationGuids);
            if (GetWorkstationsFromFilterData(status).Count > 0)
            {
                return DataStore.GetLogHistory(workstationGuid, maxItems, dtEndExcl);
            }
            else
            {
                return new DSAHLogHistoryResult(workstationGuid, EmptyDataTable);
            }
        }

        /// <summary>
        /// Keeps the given ids that are in Cache, preserving their order and any duplicates, then
        /// queries the wrapped store outside the lock. An empty intersection still calls the
        /// wrapped store, with an empty list.
        /// </summary>
        private StatusDataResult BuildStatusDataResult(IEnumerable<WorkstationId> workstations)
        {
            var workstationCopy = new List<WorkstationId>();
            lock (Cache)
            {
                foreach (var workstation in workstations)
                {
                    if (Cache.Contains(workstation))
                    {
                        workstationCopy.Add(workstation);
                    }
                }
            }

            return DataStore.GetStatusData(workstationCopy);
        }

        /// <summary>
        /// Fetches status for every id in the switches result and evaluates each row's workstation
        /// against Filter. Rows that fail are removed from both DataTable and Data.
        /// </summary>
        private RecentSwitchesIdResult FilterRecentSwitchesResult(RecentSwitchesIdResult input)
        {
            var data = input.Data;
            var status = DataStore.GetStatusData(data.Keys.ToList());

            var rowsToRemove = new System.Collections.Generic.List<DataRow>();

            foreach (System.Data.DataRow row in input.DataTable.Rows)
            {
                var wsid = new WorkstationId(row["MachineId"].ToString());

                if (!Filter.Evaluate(status.Data[wsid]))
                {
                    rowsToRemove.Add(row);
                    input.Data.Remove(wsid);
                }
            }

            // Rows are removed after the loop because changing DataTable.Rows while enumerating it
            // invalidates the enumerator.
            foreach (var row in rowsToRemove)
            {
                input.DataTable.Rows.Remove(row);
            }

            return input;
        }

        /// <summary>
        /// Evaluates each row's workstation against its own entry in the same result's Data.
        /// Failing rows are removed from both the table and Data, which keeps the two in step.
        /// </summary>
        private StatusDataResult FilterStatusDataResult(StatusDataResult input)
        {
            var data = input.Data;
            var rowsToRemove = new System.Collections.Generic.List<DataRow>();

            foreach (System.Data.DataRow row in input.DataTable.Rows)
            {
                var wsid = new WorkstationId(row["MachineId"].ToString());

                if (!Filter.Evaluate(data[wsid]))
                {
                    rowsToRemove.Add(row);
                    input.Data.Remove(wsid);
                }
            }

            foreach (var row in rowsToRemove)
            {
                input.DataTable.Rows.Remove(row);
            }

            return input;
        }

        /// <summary>
        /// Turns each row's MachineId into a WorkstationId. Rows are taken in table order, and
        /// duplicates are kept.
        /// </summary>
        private List<WorkstationId> GetWorkstationsFromFilterData(StatusDataResult status)
        {
            var returnValue = new List<WorkstationId>();
            foreach (DataRow row in status.DataTable.Rows)
            {
                var workstation = new WorkstationId(row["MachineId"].ToString());
                returnValue.Add(workstation);
            }
            return returnValue;
        }
    }
}
