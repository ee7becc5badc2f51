/*
 * Keeps a local copy of workstation status fetched from a remote data-store service over a duplex
 * WCF channel, held twice: a dictionary of WorkstationStatus per workstation and a DataTable keyed
 * by MachineId. FullCacheUpdate fills both from GetAllStatusData. The constructor subscribes
 * handlers to published service events; these fetch changed rows using the LastStatus stamp, merge
 * them into both structures and raise DatabaseChanged. Delete and id-change events remove entries
 * and report them as deleted. The Build methods copy a filtered snapshot into a StatusCacheResult
 * under the Cache lock, and BuildingStatusCache makes the handlers skip work while a full load
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Common.console;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Class is called by the DataStoreAccessProxy in the CoreConsole
    /// to access data in the remote datastore.  This 
    /// Holds a cache of workstationstatus that is constantly updated
    /// to contain the recent data from the remote service.
    /// </summary>
    public class DataStoreAccessClient : WcfDuplexClient<IDataStoreAccessContract>
    {
        /// <summary>
        /// Raised after the cache changes, with the notification type and the workstation ids
        /// affected.
        /// </summary>
        internal event DataStoreChangedHandler DatabaseChanged;
        /// <summary>
        /// Each incremental request sends this stamp so that the service returns only rows newer
        /// than the last fetch.
        /// </summary>
        internal byte[] LastStatusStamp { get { return LastStatus; } }

        /// <summary>
        /// Used as the table of the fallback result when a remote status call fails, so callers
        /// still receive a non-null table.
        /// </summary>
        protected static readonly DataTable EmptyDataTable;

        /// <summary>
        /// Stamp for the id-switch query, kept apart from LastStatus; it starts null and is
        /// replaced by each GetRecentSwitchesId result.
        /// </summary>
        private byte[] LastWorkstationSwitchesStamp { get; set; }

        /// <summary>
        /// Also serves as the lock object that guards both this dictionary and CacheTable, so the
        /// two stay in step for readers.
        /// </summary>
        protected Dictionary<WorkstationId, WorkstationStatus> Cache { get; set; }

        private DataTable m_CacheTable;
        /// <summary>
        /// Created from the first fetched table and keyed by MachineId; the getter sets
        /// case-insensitive comparison every time it is read, so key lookups ignore letter case.
        /// </summary>
        protected DataTable CacheTable
        {
            get
            {
                if (m_CacheTable != null)
                {
                    m_CacheTable.CaseSensitive = false;
                }
                return m_CacheTable;
            }
            set
            {
                m_CacheTable = value;
            }
        }

        /// <summary>
        /// Set while FullCacheUpdate runs; every event handler returns early while it is true, and
        /// the Finally step clears it when the call ends.
        /// </summary>
        protected bool BuildingStatusCache { get; set; }

        /// <summary>
        /// Null until the first fetch; replaced by the stamp of each status result that is applied.
        /// </summary>
        protected byte[] LastStatus { get; set; }

        static DataStoreAccessClient()
        {
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        public DataStoreAccessClient(WcfObjectFactory wcfServiceFactory, string wcfObjectName)
            : base(wcfServiceFactory, wcfObjectName)
        {
            BuildingStatusCache = false;
            Cache = new Dictionary<WorkstationId, WorkstationStatus>();
            LastWorkstationSwitchesStamp = null;
            LastStatus = null;

            // Computed-status events name their workstations, so only those are fetched; the
            // inserted, status and temporary-status events share HandleStatusChangeEvent, which
            // fetches everything newer than LastStatus.
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/ComputedStatusChange", HandleComputedStatusChangeEvent);
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/" + EnterpiseNotification.WORKSTATION_INSERTED, HandleStatusChangeEvent);
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/" + EnterpiseNotification.WORKSTATION_DELETED, HandleWorkstationDeleteEvent);
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/" + EnterpiseNotification.WORKSTATION_STATUS, HandleStatusChangeEvent);
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/" + EnterpiseNotification.WORKSTATION_TEMP_STATUS, HandleStatusChangeEvent);
            wcfServiceFactory.ServiceEvents.Subscribe("DataStoreAccess/" + EnterpiseNotification.WORKSTATION_ID_CHANGE, HandleWorkstationIdChangeEvent);
        }

        protected void ClearCache()
        {
            // Both structures are cleared under one lock so no reader sees one emptied and the
            // other still filled.
            lock (Cache)
            {
                Cache.Clear();
                if (CacheTable != null)
                {
                    CacheTable.Rows.Clear();
                }
            }
        }

        protected void FireDatabaseChangedEvent(ChangeEventArgs args)
        {
            DatabaseChanged((args.EventType), args);
        }

        /// <summary>
        /// Rows without a MachineId are dropped first because the primary key cannot hold null;
        /// Select returns an array, so removing rows inside the loop is allowed. On the first call
        /// the cache copies the incoming schema without rows; later merges match on MachineId,
        /// replacing an existing machine's row values and appending new machines.
        /// </summary>
        protected virtual void UpdateTableCache(DataTable table)
        {
            foreach (DataRow row in table.Select("MachineId is Null"))
            {
                table.Rows.Remove(row);
            }
            if (CacheTable == null)
            {
                CacheTable = table.Clone();
                CacheTable.PrimaryKey = new[] {CacheTable.Columns["MachineId"]};
                CacheTable.CaseSensitive = false;
            }
            CacheTable.Merge(table);
            // Marks merged rows unchanged so the table holds no pending row states.
            CacheTable.AcceptChanges();
        }

        /// <summary>
        /// Returns true on every path. A new workstation lacking a CoreVersion item gets a null
        /// string item for it. For a known workstation, items are merged by StatusItemId with
        /// incoming items winning: cached {Name, CoreVersion} plus update {Name} gives the new Name
        /// and the old CoreVersion.
        /// </summary>
        protected virtual bool AddToCache(WorkstationId workstation, WorkstationStatus status)
        {
            if (Cache.Count == 0 || !Cache.ContainsKey(workstation))
            {
                if (status[StatusItemIdConstants.CoreVersion] == null)
                {
                    status.StatusItems.Add(new StatusItem(StatusItemIdConstants.CoreVersion, StatusItemType.STRING, null));
                    status = new WorkstationStatus(workstation, status.StatusItems);
                }
                Cache[workstation] = status;
                return true;
            }

            WorkstationStatus cachedStatus = Cache[workstation];
            Dictionary<StatusItemId, StatusItem> cachedStatusItems = new Dictionary<StatusItemId, StatusItem>();
            foreach (StatusItem item in cachedStatus.StatusItems)
            {
                cachedStatusItems[item.StatusItemId] = item;
            }
            foreach (StatusItem item in status.StatusItems)
            {
                cachedStatusItems[item.StatusItemId] = item;
            }
            status = new WorkstationStatus(workstation, cachedStatusItems.Values.ToList());

            Cache[workstation] = status;
            return true;
        }

        /// <summary>
        /// Callers hold the Cache lock. The row is found with a string filter on MachineId and
        /// removed only when exactly one row matches; with no match the table is left unchanged.
        /// </summary>
        protected void RemoveFromCache(WorkstationId workstation)
        {
            Cache.Remove(workstation);
            DataRow[] row = CacheTable.Select(string.Format("{0}='{1}'", "MachineId", workstation));
            Cache.Remove(workstation);
            if (row.Length == 1)
            {
                CacheTable.Rows.Remove(row[0]);
            }
        }

        /// <summary>
        /// The results are OR-ed, so this is true if any entry was added; empty input gives false,
        /// and UpdateWorkstationStatus then skips the table merge.
        /// </summary>
        protected virtual bool AddDataToCache(Dictionary<WorkstationId, WorkstationStatus> data)
        {
            bool result = false;
            foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair in data)
            {
                result |= AddToCache(pair.Key, pair.Value);
            }
            return result;
        }

        protected virtual void FullCacheUpdate()
        {
            RemoteCall(service =>
                           {
                               BuildingStatusCache = true;
                               WcfStatusDataResult dataResult = service.GetAllStatusData();
                               // The stamp is stored before the rows are merged, and the table is
                               // merged before the dictionary, both inside one lock.
                               LastStatus = dataResult.TimeStamp;
                               DSAHStatusDataResult result = new DSAHStatusDataResult(dataResult.DataTable);
                               lock (Cache)
                               {
                                   UpdateTableCache(dataResult.DataTable);
                                   foreach (KeyValuePair<WorkstationId, WorkstationStatus> d in result.Data)
                                   {
                                       AddToCache(d.Key, d.Value);
                                   }
                               }
                           }).Finally(() => BuildingStatusCache = false).Execute();
        }

        /// <summary>
        /// Reads the dictionary without taking the lock.
        /// </summary>
        protected internal bool ContainsWorkstation(WorkstationId workstation)
        {
            return Cache.ContainsKey(workstation);
        }

        /// <summary>
        /// Copies the keys under the lock so callers can iterate the list without holding it.
        /// </summary>
        protected internal List<WorkstationId> GetWorkstations()
        {
            List<WorkstationId> result = new List<WorkstationId>();
            lock (Cache)
            {
                foreach (WorkstationId key in Cache.Keys)
                {
                    result.Add(key);
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps the requested ids that are cached, in input order; an id repeated in the input is
        /// repeated in the result.
        /// </summary>
        protected internal List<WorkstationId> GetWorkstations(IEnumerable<WorkstationId> workstations)
        {
            List<WorkstationId> keys = GetWorkstations();
            List<WorkstationId> result = new List<WorkstationId>();
            foreach (WorkstationId workstation in workstations)
            {
                if (keys.Contains(workstation))
                {
                    result.Add(workstation);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an empty map until the first table exists; workstations whose Name item is
        /// missing or null are left out.
        /// </summary>
        protected internal Dictionary<WorkstationId, string> GetWorkstationNames()
        {
            Dictionary<WorkstationId, string> wksIdAndName = new Dictionary<WorkstationId, string>();
            if (CacheTable != null)
            {
                lock (Cache)
                {
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair in Cache)
                    {
                        Obvilix.Console.SDK.StatusItem item = pair.Value[StatusItemIdConstants.Name];
                        if (item != null && !item.IsNull())
                        {
                            wksIdAndName[pair.Key] = (string)item.Value;
                        }
                    }
                }
            }
            return wksIdAndName;
        }

        /// <summary>
        /// Scans every entry for the key; the result is an empty string when no table exists yet or
        /// the name is unknown or null.
        /// </summary>
        protected internal string GetWorkstationName(WorkstationId wksId)
        {
            string workstationName = string.Empty;
            if (CacheTable != null)
            {
                lock (Cache)
                {
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair in Cache)
                    {
                        if (!pair.Key.Equals(wksId))
                        {
                            continue;
                        }
                        Obvilix.Console.SDK.StatusItem item = pair.Value[StatusItemIdConstants.Name];
                        if (item != null && !item.IsNull())
                        {
                            workstationName = (string)item.Value;
                        }
                    }
                }
            }
            return workstationName;
        }

        /// <summary>
        /// The copy is taken under the lock so the result does not change as the cache does; before
        /// the first load it has no data and a null table.
        /// </summary>
        protected internal StatusDataResult BuildStatusDataResult()
        {
            StatusCacheResult result = new StatusCacheResult();
            if (CacheTable != null)
            {
                lock (Cache)
                {
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair in Cache)
                    {
                        result.Data[pair.Key] = pair.Value;
                    }
                    result.m_Table = CacheTable.Copy();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a table holding MachineId plus one column per requested item, named as in the
        /// cache table; ImportRow then copies the cached row into whichever of these columns have
        /// matching names, and each status is cut down to the requested items.
        /// </summary>
        protected internal StatusDataResult BuildStatusDataResult(IEnumerable<StatusItemId> statusItems)
        {
            StatusCacheResult result = new StatusCacheResult();
            if (CacheTable != null)
            {
                DataTable resultTable = new DataTable(CacheTable.TableName, CacheTable.Namespace);
                resultTable.Columns.Add("MachineId");
                resultTable.PrimaryKey = new[] { resultTable.Columns[0] };
                resultTable.CaseSensitive = false;

                foreach (StatusItemId item in statusItems)
                {
                    // Hyphens are replaced only in the product part, before "_Status_" and the
                    // item text are appended: a product string "{1a2b-3c}" gives the prefix
                    // "tbl1a2b_3c_Status_".
                    String columnName = GetColumName(item);
                    resultTable.Columns.Add(columnName);
                }
                    lock (Cache)
                {
                    foreach (KeyValuePair<WorkstationId, WorkstationStatus> pair in Cache)
                    {
                        WorkstationId wksId = pair.Key;
                        // Finds by primary key, ignoring case, so the workstation id text matches
                        // regardless of letter case.
                        DataRow row = CacheTable.Rows.Find(wksId.ToString());
                        if (row != null && pair.Value != null)
                        {
                            WorkstationStatus status = FilterStatus(pair.Value, statusItems);
                            result.Data[wksId] = status;
                            resultTable.ImportRow(row);
                        }
                    }
                }
                resultTable.AcceptChanges();
                result.m_Table = resultTable;
            }
            return result;
        }

        /// <summary>
        /// A workstation is included only if it has both a table row and a dictionary entry;
        /// unknown ids are skipped without error.
        /// </summary>
        protected internal StatusDataResult BuildStatusDataResult(IEnumerable<WorkstationId> workstations)
        {
            StatusCacheResult result = new StatusCacheResult();
            if (CacheTable != null)
            {
                lock (Cache)
                {
                    DataTable resultTable = CacheTable.Clone();
                    foreach (WorkstationId wksId in workstations)
                    {
                        DataRow row = CacheTable.Rows.Find(wksId.ToString());
                        WorkstationStatus status;
                        if (row != null && Cache.TryGetValue(wksId, out status))
                        {
                            result.Data[wksId] = status;
                            resultTable.ImportRow(row);
                        }
                    }
                    resultTable.AcceptChanges();
                    result.m_Table = resultTable;
                }
            }
            return result;
        }

        protected internal StatusDataResult BuildProductDataResult(ProductId product, IEnumerable<WorkstationId> workstations)
        {
            StatusCacheResult result = new StatusCacheResult();
            string prodId;
            // Product columns start with "tbl" plus the product GUID without braces and with
            // hyphens as underscores; only the loadin product is uppercased, since StartsWith
            // compares case: "{ab-cd}" gives "tblab_cd", while the loadin product would give
            // "tblAB_CD".
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
            {
                prodId = "tbl" + product.ToString().Trim('{', '}').Replace('-', '_').ToUpper();
            }
            else
            {
                prodId = "tbl" + product.ToString().Trim('{', '}').Replace('-', '_');
            }
            if (CacheTable == null)
            {
                return result;
            }
            DataTable resultTable = new DataTable(CacheTable.TableName, CacheTable.Namespace);
            foreach (DataColumn column in CacheTable.Columns)
            {
                if (column.ColumnName.StartsWith(prodId) || column.ColumnName == "MachineId")
                {
                    resultTable.Columns.Add(column.ColumnName);
                }
            }
            lock (Cache)
            {
                foreach (WorkstationId wksId in workstations)
                {
                    DataRow row = CacheTable.Rows.Find(wksId.ToString());
                    WorkstationStatus status;
                    List<StatusItem> statusItems;
                    // Workstations that have no status items for the product are left out of both
                    // the data and the table.
                    if (row != null && Cache.TryGetValue(wksId, out status) && status.GetStatusItemsByProduct().TryGetValue(product, out statusItems))
                    {
                        result.Data[wksId] = new WorkstationStatus(wksId, statusItems);
                        resultTable.ImportRow(row);
                    }
                }
            }
            resultTable.AcceptChanges();
            result.m_Table = resultTable;
            return result;
        }

        /// <summary>
        /// Supplied status is for only one workstation
        /// </summary>
        /// <param name="status"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private WorkstationStatus FilterStatus(WorkstationStatus status, IEnumerable<StatusItemId> filter)
        {
            // Requested items the status lacks are skipped, so the result may hold fewer items
            // than the filter; order follows the filter.
            List<StatusItem> items = new List<StatusItem>();
            foreach (StatusItemId itemId in filter)
            {
                StatusItem item = status[itemId];
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return new WorkstationStatus(status.WorkstationId, items);
        }

        private string GetColumName(StatusItemId item)
        {
            string prodId = item.ProductId.ToString();
            StringBuilder colName = new StringBuilder("tbl", 64);
            colName.Append(prodId.Trim('{', '}'));
            colName.Replace("-", "_");
            colName.Append("_Status_");
            colName.Append(item.ToString());
            return colName.ToString();
        }

        private void HandleComputedStatusChangeEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            EnterpiseNotification type = args.Details.Get<EnterpiseNotification>("type");
            List<WorkstationId> workstations = args.Details.GetList<Guid>("workstations").Select(g => new WorkstationId(g)).ToList();

            // If the call fails, the wrapper returns the fallback result stamped with LastStatus
            // instead of throwing.
            WcfStatusDataResult resultData = RemoteCall(
                service => service.GetStatusData(LastStatus, workstations)).Execute();
            // A partial fetch keeps the shared stamp where it was.
            resultData.TimeStamp = LastStatus;
            UpdateWorkstationStatus(type, resultData);
        }

        private void HandleStatusChangeEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }

            EnterpiseNotification type = args.Details.Get<EnterpiseNotification>("type");

            // Fetches every row changed since LastStatus; UpdateWorkstationStatus then moves the
            // stamp forward.
            WcfStatusDataResult dataResult = RemoteCall(service => service.GetStatusDataRecent(LastStatus)).Execute();
            UpdateWorkstationStatus(type, dataResult);
        }

        private void HandleWorkstationDeleteEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }
            IEnumerable<WorkstationId> workstationIds = args.Details.GetList<Guid>("workstations").Select(g => new WorkstationId(g));
            List<WorkstationId> wksId = new List<WorkstationId>();

            // Only ids present in the cache are removed and reported; if none are cached, no event
            // is raised.
            lock (Cache)
            {
                foreach (WorkstationId workstationId in workstationIds)
                {
                    if (Cache.ContainsKey(workstationId))
                    {
                        wksId.Add(workstationId);
                        RemoveFromCache(workstationId);
                    }
                }
            }
            if (wksId.Count > 0)
            {
                CacheTable.AcceptChanges();
                ChangeEventArgs eventArgs = new ChangeEventArgs(EnterpiseNotification.WORKSTATION_DELETED, wksId);
                DatabaseChanged(EnterpiseNotification.WORKSTATION_DELETED, eventArgs);
            }
        }

        private void HandleWorkstationIdChangeEvent(object sender, PublishedEventArgs args)
        {
            if (BuildingStatusCache)
            {
                Tracer.Trace("Ignoring database change events: building data cache");
                return;
            }
            // Unlike the status calls, this call is set to let exceptions through, so a failure
            // ends the handler before the stamp or cache change.
            WcfRecentSwitchesIdResult dataResult =
                RemoteCall<WcfRecentSwitchesIdResult>(
                    service => service.GetRecentSwitchesId(LastWorkstationSwitchesStamp))
                .Throws<Exception>().Execute();
            LastWorkstationSwitchesStamp = dataResult.TimeStamp;
            DSAHRecentSwitchesResult result = new DSAHRecentSwitchesResult(dataResult.DataTable);
            List<WorkstationId> wksId = new List<WorkstationId>();
            lock (Cache)
            {
                // Every cached id named in the switch data is dropped and reported as deleted; the
                // id-change notification below is raised even when nothing was removed.
                foreach (List<WorkstationId> switches in result.Data.Values)
                {
                    foreach (WorkstationId workstationId in switches)
                    {
                        if (Cache.ContainsKey(workstationId))
                        {
                            wksId.Add(workstationId);
                            RemoveFromCache(workstationId);
                        }
                    }
                }
            }
            if (wksId.Count > 0)
            {
                CacheTable.AcceptChanges();
                ChangeEventArgs eventArgs = new ChangeEventArgs(EnterpiseNotification.WORKSTATION_DELETED, wksId);
                DatabaseChanged(EnterpiseNotification.WORKSTATION_DELETED, eventArgs);
            }

            ChangeEventArgs args2 = new ChangeEventArgs(EnterpiseNotification.WORKSTATION_ID_CHANGE);
            DatabaseChanged(EnterpiseNotification.WORKSTATION_ID_CHANGE, args2);
        }

        private void UpdateWorkstationStatus(EnterpiseNotification eventType, WcfStatusDataResult wcfData)
        {
            // The stamp is taken from the result before merging, so a fallback result leaves it
            // unchanged and the next fetch asks for the same range again.
            LastStatus = wcfData.TimeStamp;
            DSAHStatusDataResult result = new DSAHStatusDataResult(wcfData.DataTable);
            lock (Cache)
            {
                // The table is merged only when the dictionary reports a change, which happens
                // whenever the parsed data is non-empty.
                if (AddDataToCache(result.Data))
                {
                    UpdateTableCache(wcfData.DataTable);
                }
            }
            if (result.Data.Any())
            {
                DatabaseCacheChangedArgs args = new DatabaseCacheChangedArgs(result.Data.Keys.ToList());
                DatabaseChanged(eventType, args);
                // Status events raise a second, inserted event with the same arguments, whose own
                // type is always WORKSTATION_INSERTED.
                if (eventType == EnterpiseNotification.WORKSTATION_STATUS)
                {
                    DatabaseChanged(EnterpiseNotification.WORKSTATION_INSERTED, args);
                }
            }
        }

        /// <summary>
        /// Exceptions are traced and swallowed; OnError then supplies the empty table with the
        /// current stamp, so callers of this wrapper get a result instead of an exception.
        /// </summary>
        private IRemoteCall<WcfStatusDataResult> RemoteCall(Func<IDataStoreAccessContract, WcfStatusDataResult> func)
        {
            return base.RemoteCall<WcfStatusDataResult>(func)
                .Catch<Exception>(ex => Tracer.Trace(
                    "Caught exception while getting latest workstation status changes, will again try later", ex)
                ).OnError(() => new WcfStatusDataResult(EmptyDataTable) { TimeStamp = LastStatus });
        }

        public void PerformCallback(DataStoreAccessHelper.DBChanged changeEvent, EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            // The handler runs through SynchronizedInvoke rather than directly on the calling
            // thread.
            SynchronizedInvoke(() => changeEvent(this, args));
        }

        protected override void Disposing()
        {
            if (Cache != null)
            {
                // Empties both structures under the lock before the base teardown runs.
                lock (Cache)
                {
                    Cache.Clear();
                    if (CacheTable != null)
                    {
                        CacheTable.Clear();
                    }
                }
            }
            base.Disposing();
        }
    }

    /// <summary>
    /// Exposes the base class's workstation list, which the base names DeletedWks, as the recently
    /// changed workstations, and always tags the arguments as WORKSTATION_INSERTED.
    /// </summary>
    public class DatabaseCacheChangedArgs : ChangeEventArgs
    {
        public List<WorkstationId> RecentlyChangedWorkstations
        {
            get { return DeletedWks; }
        }

        public DatabaseCacheChangedArgs(List<WorkstationId> workstations)
            : base(EnterpiseNotification.WORKSTATION_INSERTED, workstations)
        {
        }
    }

    /// <summary>
    /// Data and table are filled directly by the Build methods in DataStoreAccessClient; m_Table is
    /// internal so they can assign it, and it stays null until they do.
    /// </summary>
    [Serializable]
    public class StatusCacheResult : StatusDataResult
    {
        private Dictionary<WorkstationId, WorkstationStatus> m_Data = null;
        internal DataTable m_Table = null;

        public StatusCacheResult()
        {
            m_Data = new Dictionary<WorkstationId, WorkstationStatus>();
        }

        /// <summary>
        /// Empty, so converting a table adds nothing to Data here.
        /// </summary>
        protected override void TableToDictionary(DataTable table)
        {
           
        }

        public override DataTable DataTable
        {
            get { return m_Table; }
        }

        public override Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get { return m_Data; }
        }
    }
}
