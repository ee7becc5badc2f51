/*
 * Reads and writes the product status tables and the log events of a SQL Server database. Each
 * public call opens its own connection through Execute, builds stored-procedure or text commands
 * on it, and rethrows SqlException and InvalidOperationException as DataStoreException. Table and
 * column names come from the naming helpers, and the set of product tables and their columns comes
 * from a cache that is created lazily and reset by every method that changes the schema. Lists of
 * workstations or events are written row by row into #temp tables on the same connection and
 * passed to procedures by name. Change notifications come from a two-second poll of rowversion
 * maxima that starts with the first subscription when notifications are on; subscribers are kept
 * per notification type under a lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Data store access on the ObvilixCore SQL Server database. Status lives in one table per
    /// product ("tbl" + product guid + "_Status", one column per status item, registered in
    /// tbl_Owners), events in tbl_LogEvents. The work is done by the CLR stored procedures of
    /// StoredProcedures.dll; lists of workstations or events reach them in #temp tables. With
    /// notification on, the LKS watch tables and tbl_LogEvents are polled and subscribers are told
    /// of new status and events.
    /// </summary>
    public class ConsoleDataStoreAccess : DataStoreAccessBase
    {
        #region constants

        /// <summary>
        /// Status table of the core loadin.
        /// </summary>
        internal const string CoreTableName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status";

        /// <summary>
        /// Serves both as the first delay and as the interval of the poll timer, so a written
        /// change is usually reported within about two seconds.
        /// </summary>
        private const int NotificationPollPeriodMS = 2000;
        /// <summary>
        /// SQL Server's error number for a deadlock victim, compared with procedure return values
        /// in ThrowOnDeadlock.
        /// </summary>
        private const int SqlDeadlockErrorNumber = 1205;

        #endregion

        #region static members

        /// <summary>
        /// Guards the subscriber lists of all data store accessors.
        /// </summary>
        protected static readonly object g_eventsLock = new object();

        /// <summary>
        /// Creates the data store the server and the event receiver work with: deadlock retries and
        /// notifications batched by the configured delay.
        /// </summary>
        public static DataStoreAccessBase CreateServerDataStoreAccess(bool withNotification)
        {
            return new ConsoleDataStoreAccessEx_Delay(withNotification);
        }

        /// <summary>
        /// Creates a plain accessor without notifications, for maintenance and setup work.
        /// </summary>
        public static ConsoleDataStoreAccess CreateSpecialDataStore()
        {
            // Passing false means subscriptions never start the poll timer.
            return new ConsoleDataStoreAccess(false);
        }

        #endregion

        #region constructor

        /// <summary>
        /// Takes the connection and the server id from the server configuration. Nothing is
        /// opened here; a database that cannot be reached fails the first call.
        /// </summary>
        protected internal ConsoleDataStoreAccess(bool notify)
        {
            // Fixed at construction. With false, subscriptions are recorded but no poll timer
            // starts, so subscribers hear only notifications raised directly, such as
            // RemoveWorkstation's StatusDelete.
            m_Notify = notify;
            m_Subscribers = new Dictionary<EnterpiseNotification, DataStoreAccessHelper.DBChanged>();
            // Read once; a later change of the data store settings in ServerConfig does not reach
            // this instance.
            m_ConnectionString = ServerConfig.Instance.DataStore.ConnectionString;
            m_ServerId = ServerConfig.Instance.ServerId.ToString();
        }

        #endregion

        #region timestamps

        /// <summary>
        /// Carried between calls: FillWithStamp sends it to the procedure and keeps the value the
        /// procedure returns, so each instance tracks its own point for recent queries.
        /// </summary>
        protected internal override byte[] StatusTimeStamp { get; set; }

        protected internal override byte[] SwitchesTimeStamp { get; set; }

        #endregion

        #region notifications

        /// <summary>
        /// The custom accessors route += and -= into the subscriber dictionary, so event
        /// subscriptions and SubscribeToLksNotifications share one list per type.
        /// </summary>
        public virtual event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add { SubscribeToLksNotifications(value, EnterpiseNotification.StatusInsertUpdate); }
            remove { RemoveSubscriber(value, EnterpiseNotification.StatusInsertUpdate); }
        }

        public virtual event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add { SubscribeToLksNotifications(value, EnterpiseNotification.LogEventsInsert); }
            remove { RemoveSubscriber(value, EnterpiseNotification.LogEventsInsert); }
        }

        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            // The lock is static and shared by every accessor, so subscriber-list work on one
            // instance waits for the same work on any other.
            lock (g_eventsLock)
            {
                DataStoreAccessHelper.DBChanged current;
                // TryGetValue leaves current null for a new type, and Delegate.Combine with null
                // returns just the new delegate, so the first subscriber needs no special case.
                m_Subscribers.TryGetValue(notifType, out current);
                // Combining keeps duplicates: a handler subscribed twice is called twice and needs
                // two removals.
                m_Subscribers[notifType] = (DataStoreAccessHelper.DBChanged)Delegate.Combine(current, delegateChanged);

                // Starts with the first subscription of any type and only when notifications are
                // on; later subscriptions reuse the timer, and removing every subscriber does not
                // stop it.
                if (m_Notify && m_PollTimer == null)
                {
                    // Ticks run on pool threads, so a tick can start while a slow earlier one is
                    // still running; m_Polling handles that case.
                    m_PollTimer = new Timer(OnPollTimer, null, NotificationPollPeriodMS, NotificationPollPeriodMS);
                }
            }
        }

        /// <summary>
        /// The database is polled at a fixed period, so the minimum period is met by the decorators
        /// that batch notifications.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            // The minimum period is dropped here, so this overload behaves exactly like the
            // two-argument one.
            SubscribeToLksNotifications(delegateChanged, notifType);
        }

        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            lock (g_eventsLock)
            {
                // The keys are copied with ToList because RemoveSubscriber can delete entries from
                // the dictionary being looped over; RemoveSubscriber re-enters the same lock,
                // which Monitor allows on one thread.
                foreach (EnterpiseNotification type in m_Subscribers.Keys.ToList())
                {
                    RemoveSubscriber(delegateChanged, type);
                }
            }
        }

        protected internal override void NotifySubscribers(object sender, ChangeEventArgs args)
        {
            DataStoreAccessHelper.DBChanged handler;
            lock (g_eventsLock)
            {
                // Only the lookup is locked and the handler runs outside it, so a slow subscriber
                // does not block subscriptions; a delegate removed meanwhile can still receive
                // this one call.
                m_Subscribers.TryGetValue(args.EventType, out handler);
            }

            if (handler != null)
            {
                handler(sender, args);
            }
        }

        private void RemoveSubscriber(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            lock (g_eventsLock)
            {
                DataStoreAccessHelper.DBChanged current;
                if (m_Subscribers.TryGetValue(notifType, out current))
                {
                    // Delegate.Remove returns null once the last handler is gone, and the key is
                    // then dropped; removing a handler that was never added leaves the list as it
                    // was.
                    current = (DataStoreAccessHelper.DBChanged)Delegate.Remove(current, delegateChanged);
                    if (current == null)
                        m_Subscribers.Remove(notifType);
                    else
                        m_Subscribers[notifType] = current;
                }
            }
        }

        /// <summary>
        /// New status (LKS watch items, stamped by every status and event write) and new log events
        /// move the maximum rowversion of their table; each move is one notification.
        /// </summary>
        private void OnPollTimer(object state)
        {
            // A tick that finds an earlier poll still running returns at once instead of querying
            // again; the flag is cleared in finally, so a failing poll does not block later ones.
            if (Interlocked.Exchange(ref m_Polling, 1) == 1)
                return;

            try
            {
                byte[] statusStamp = null;
                byte[] eventsStamp = null;
                Execute(conn =>
                {
                    // Both maxima are read on one connection; MAX over an empty table returns
                    // DBNull, which the as-cast turns into null.
                    statusStamp = CreateCommand("SELECT MAX(TmpStmp) FROM tbl_LKSWatchStatusItems", conn).ExecuteScalar() as byte[];
                    eventsStamp = CreateCommand("SELECT MAX(TmpStmp) FROM tbl_LogEvents", conn).ExecuteScalar() as byte[];
                    return 0;
                });

                // The first successful poll only records a baseline, because the stored stamps are
                // still null, so no notification comes for changes made before it. Example: a
                // stored status stamp ending ...05 and a polled one ending ...07 fire
                // StatusInsertUpdate once, however many rows changed in between.
                bool statusChanged = m_PolledStatusStamp != null && !SameStamp(statusStamp, m_PolledStatusStamp);
                bool eventsChanged = m_PolledEventsStamp != null && !SameStamp(eventsStamp, m_PolledEventsStamp);
                // A null maximum is stored as eight zero bytes, so after the first poll the stored
                // stamp is never null and every later tick compares.
                m_PolledStatusStamp = statusStamp ?? new byte[8];
                m_PolledEventsStamp = eventsStamp ?? new byte[8];

                if (statusChanged)
                    NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.StatusInsertUpdate));
                if (eventsChanged)
                    NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.LogEventsInsert));
            }
            catch (Exception ex)
            {
                // A database failure is traced, and the stored stamps stay as they were, so a
                // change that happens during a failed poll is still seen on the next tick.
                m_tracer.Error("Polling the data store for changes failed", ex);
            }
            finally
            {
                Interlocked.Exchange(ref m_Polling, 0);
            }
        }

        private static bool SameStamp(byte[] a, byte[] b)
        {
            // SequenceEqual compares byte by byte, so two stamps are equal only when they have the
            // same length and content.
            return (a ?? new byte[8]).SequenceEqual(b ?? new byte[8]);
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Stops the timer and clears the subscribers under the shared lock; a tick already
                // running can finish its queries, but any lookup after Clear finds no handler.
                lock (g_eventsLock)
                {
                    if (m_PollTimer != null)
                    {
                        m_PollTimer.Dispose();
                        m_PollTimer = null;
                    }
                    m_Subscribers.Clear();
                }
            }
            base.Dispose(isDisposing);
        }

        #endregion

        #region status

        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            // The MachineId item is never written as a column; the row is found by the workstation
            // id instead.
            List<StatusItem> items = workstationStatus.StatusItems.Where(item => !item.StatusItemId.Equals(StatusItemIdConstants.MachineId)).ToList();
            // true: a workstation without a row in a product table gets one inserted.
            return WriteStatus(items, new List<WorkstationId> { workstationStatus.WorkstationId }, true);
        }

        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            // false: bulk updates change existing rows only; listed workstations without a row are
            // not inserted.
            WriteStatus(statusItems.ToList(), workstationIds.ToList(), false);
        }

        /// <summary>
        /// Writes the items into their product tables (items of products without a table, or
        /// without a column, are skipped), inserting the row of a single workstation when it is
        /// missing, then stamps the written columns in the LKS watch table.
        /// </summary>
        private int WriteStatus(List<StatusItem> items, List<WorkstationId> workstations, bool insertMissing)
        {
            // Keys are product table names and values are comma-separated column names, which the
            // Split below relies on.
            Dictionary<string, string> tableColumns = Cache.GetAllProductTableColumns();
            var writtenColumns = new List<string>();
            int rows = 0;

            Execute(conn =>
            {
                // The workstation temp table is created before the transaction begins, on the same
                // connection the UPDATE statements use.
                string wksTable = insertMissing ? null : CreateWorkstationTable(conn, workstations);
                // One transaction covers the writes to every product table; if any statement
                // throws, the connection is disposed without Commit and all of them roll back.
                SqlTransaction transaction = conn.BeginTransaction();
                // Grouping by product gives each product table a single statement.
                foreach (var product in items.GroupBy(item => item.StatusItemId.ProductId))
                {
                    string table = ProductTableName(product.Key);
                    string columns;
                    if (!tableColumns.TryGetValue(table, out columns))
                        continue;

                    // Items whose column is missing from the table are dropped without notice,
                    // just like products without a table.
                    HashSet<string> existing = new HashSet<string>(columns.Split(','), StringComparer.OrdinalIgnoreCase);
                    List<StatusItem> productItems = product.Where(item => existing.Contains(ColumnName(item.StatusItemId))).ToList();
                    if (productItems.Count == 0)
                        continue;

                    SqlCommand command = CreateCommand(string.Empty, conn);
                    command.Transaction = transaction;
                    var set = new List<string>();
                    // Each value gets its own parameter, and a null value goes as DBNull to set
                    // NULL. Example: items a and b give SET [tbl…_a]=@p0,[tbl…_b]=@p1.
                    for (int i = 0; i < productItems.Count; i++)
                    {
                        set.Add(string.Format("[{0}]=@p{1}", ColumnName(productItems[i].StatusItemId), i));
                        command.Parameters.AddWithValue("@p" + i, productItems[i].Value ?? DBNull.Value);
                    }

                    if (insertMissing)
                    {
                        // Only the first workstation is used on this path; UpdateStatus always
                        // passes a one-element list.
                        command.Parameters.AddWithValue("@machineId", workstations[0].ToString());
                        // Runs the UPDATE and, when it matched no row, an INSERT with the same
                        // parameters; @@ROWCOUNT is read right after the UPDATE in one batch.
                        command.CommandText = string.Format(
                            "UPDATE [{0}] SET {1} WHERE MachineId=@machineId; " +
                            "IF @@ROWCOUNT=0 INSERT INTO [{0}] (MachineId,{2}) VALUES (@machineId,{3});",
                            table, string.Join(",", set.ToArray()),
                            string.Join(",", productItems.Select(item => "[" + ColumnName(item.StatusItemId) + "]").ToArray()),
                            string.Join(",", Enumerable.Range(0, productItems.Count).Select(i => "@p" + i).ToArray()));
                    }
                    else
                    {
                        // The temp table holds uniqueidentifier values, and the CONVERT compares
                        // them with the nvarchar MachineId column.
                        command.CommandText = string.Format("UPDATE [{0}] SET {1} WHERE MachineId IN (SELECT CONVERT(nvarchar(38), MachineId) FROM #{2});",
                            table, string.Join(",", set.ToArray()), wksTable);
                    }
                    // ExecuteNonQuery counts rows across the whole batch, so with MachineId as the
                    // key an upsert adds 1 whether it updated or inserted.
                    rows += command.ExecuteNonQuery();
                    writtenColumns.AddRange(productItems.Select(item => ColumnName(item.StatusItemId)));
                }
                // Committed before the watch table is stamped, so the poll is triggered only after
                // the values it reports are committed.
                transaction.Commit();

                // Nothing is stamped when no item matched a column; the procedure receives the
                // written column names as one comma-separated string, with local time and this
                // server's id.
                if (writtenColumns.Count > 0)
                {
                    SqlCommand upsert = CreateProcedure("UpsertLKSWatchStatusItems", conn);
                    upsert.Parameters.AddWithValue("@items", string.Join(",", writtenColumns.ToArray()));
                    upsert.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
                    upsert.Parameters.AddWithValue("@serverId", m_ServerId);
                    upsert.ExecuteNonQuery();
                }
                return 0;
            });

            return rows;
        }

        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            // An empty list returns an empty table without touching the database.
            if (workstationGuids.Count == 0)
                return new DSAHStatusDataResult(new DataTable());

            // The ids travel to the procedure as one comma-separated string.
            return new DSAHStatusDataResult(Fill("GetProductStatusData",
                Param("@productTableName", ProductTableName(prodId)),
                Param("@wksGuids", string.Join(",", workstationGuids.Select(w => w.ToString()).ToArray()))));
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return new DSAHStatusDataResult(Execute(conn =>
            {
                string wksTable = CreateWorkstationTable(conn, workstationGuids);
                // The inner join keeps only listed workstations that have a row in the core table.
                return FillText(conn, StatusQuery(null, string.Format("INNER JOIN #{0} w ON CONVERT(nvarchar(38), w.MachineId)={1}.MachineId", wksTable, CoreTableName)));
            }));
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            // Returns only the requested items' columns, for every workstation in the core table.
            return new DSAHStatusDataResult(Execute(conn => FillText(conn, StatusQuery(statusItemsIds, null))));
        }

        /// <summary>
        /// Runs through GetStatusData, which also returns the current LKS stamp for later recent
        /// queries.
        /// </summary>
        public override StatusDataResult GetStatusDataAll()
        {
            return new DSAHStatusDataResult(Execute(conn =>
            {
                SqlCommand command = CreateProcedure("GetStatusData", conn);
                // The whole query text goes to the procedure as nvarchar(max).
                command.Parameters.Add("@query", SqlDbType.NVarChar, -1).Value = StatusQuery(null, null);
                return FillWithStamp(command);
            }));
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            return new DSAHStatusDataResult(Execute(conn =>
            {
                SqlCommand command = CreateProcedure("GetStatusDataRecentAll", conn);
                command.Parameters.AddWithValue("@coreTableName", CoreTableName);
                return FillWithStamp(command);
            }));
        }

        /// <summary>
        /// The recent rows, cut down to the requested items (MachineId is kept).
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] statusItemIds)
        {
            // Columns are removed in memory after the query; the database still returns every
            // column.
            DataTable table = GetStatusDataRecent().DataTable;
            if (statusItemIds != null && statusItemIds.Length > 0)
            {
                HashSet<string> wanted = new HashSet<string>(statusItemIds.Select(ColumnName), StringComparer.OrdinalIgnoreCase);
                // The columns are copied with ToList first, because removing from the collection
                // being enumerated would throw.
                foreach (DataColumn column in table.Columns.Cast<DataColumn>().ToList())
                {
                    if (column.ColumnName != "MachineId" && !wanted.Contains(column.ColumnName))
                        table.Columns.Remove(column);
                }
            }
            return new DSAHStatusDataResult(table);
        }

        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return new DSAHStatusDataResult(Fill("GetWksAccordingFlag", Param("@tableName", CoreTableName), Param("@flag", flags)));
        }

        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            return new DSAHRecentSwitchesResult(Execute(conn =>
            {
                SqlCommand command = CreateProcedure("GetRecentSwitchesId", conn);
                // In-out parameter: sends the stamp of the previous call and receives the new one,
                // which is kept only after the fill succeeds.
                SqlParameter bumper = command.Parameters.Add("@bumper", SqlDbType.VarBinary, 8000);
                bumper.Direction = ParameterDirection.InputOutput;
                bumper.Value = SwitchesTimeStamp ?? new byte[8];
                DataTable table = FillCommand(command);
                SwitchesTimeStamp = bumper.Value as byte[];
                return table;
            }));
        }

        /// <summary>
        /// Builds SELECT core.MachineId, columns FROM the core table LEFT OUTER JOINed with the
        /// product tables holding the columns; null items mean every column of every table.
        /// </summary>
        private string StatusQuery(List<StatusItemId> items, string join)
        {
            // Columns of every product table go into the select list when items is null; otherwise
            // each table keeps only its columns that were asked for.
            Dictionary<string, string> tableColumns = Cache.GetAllProductTableColumns();
            var columns = new List<string>();
            var tables = new List<string>();
            foreach (KeyValuePair<string, string> table in tableColumns)
            {
                IEnumerable<string> tableItems = table.Value.Split(',');
                if (items != null)
                    tableItems = tableItems.Intersect(items.Select(ColumnName), StringComparer.OrdinalIgnoreCase);
                columns.AddRange(tableItems.Select(column => "[" + column + "]"));
                // The core table is the FROM table, so it is never joined a second time; a table
                // that gives no column is not joined at all.
                if (tableItems.Any() && !string.Equals(table.Key, CoreTableName, StringComparison.OrdinalIgnoreCase))
                    tables.Add(table.Key);
            }

            var query = new StringBuilder("SELECT " + CoreTableName + ".MachineId");
            foreach (string column in columns)
                query.Append(",").Append(column);
            query.Append(" FROM ").Append(CoreTableName);
            // The optional join comes before the LEFT OUTER JOINs; the workstation-list overload
            // uses it to filter on its temp table.
            if (join != null)
                query.Append(" ").Append(join);
            foreach (string table in tables)
                query.AppendFormat(" LEFT OUTER JOIN {0} ON {0}.MachineId={1}.MachineId", table, CoreTableName);
            return query.Append(";").ToString();
        }

        /// <summary>
        /// Fills the result of a procedure taking @serverId and the status stamp (@tmpStmp, in and
        /// out), and keeps the new stamp. A deadlock reported by the procedure becomes a
        /// DataStoreException.
        /// </summary>
        private DataTable FillWithStamp(SqlCommand command)
        {
            command.Parameters.AddWithValue("@serverId", m_ServerId);
            SqlParameter stamp = command.Parameters.Add("@tmpStmp", SqlDbType.VarBinary, 8000);
            stamp.Direction = ParameterDirection.InputOutput;
            stamp.Value = StatusTimeStamp ?? new byte[8];
            // A return value parameter can be read only after the reader is closed, which
            // SqlDataAdapter.Fill does before it returns.
            SqlParameter result = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
            result.Direction = ParameterDirection.ReturnValue;

            DataTable table = FillCommand(command);
            ThrowOnDeadlock(result.Value);
            // Kept only after the fill and the deadlock check have passed, so a failed call leaves
            // StatusTimeStamp unchanged and the next call starts again from the old point.
            StatusTimeStamp = stamp.Value as byte[];
            return table;
        }

        #endregion

        #region workstations

        public override List<WorkstationId> GetAllWorkstations()
        {
            // Each MachineId is read back as a string and parsed into a WorkstationId.
            return Fill("GetAllWorkstations", Param("@coreTableName", CoreTableName)).Rows.Cast<DataRow>()
                .Select(row => new WorkstationId(row["MachineId"].ToString())).ToList();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return Fill("GetAllWksNames", Param("@coreTableName", CoreTableName)).Rows.Cast<DataRow>()
                .ToDictionary(row => new WorkstationId(row["MachineId"].ToString()), row => row[1] as string);
        }

        /// <summary>
        /// The procedure puts the id into its query as it is, so it is passed as a quoted literal.
        /// </summary>
        public override string GetWorkstationName(WorkstationId wksId)
        {
            DataTable table = Fill("GetWorkstationName", Param("@coreTableName", CoreTableName),
                Param("@workstationId", "'" + wksId.ToString().Replace("'", "''") + "'"));
            // Null when the procedure returns no row for the workstation.
            return table.Rows.Count > 0 ? table.Rows[0][0] as string : null;
        }

        /// <summary>
        /// Removes the workstations from every table and tells StatusDelete subscribers.
        /// </summary>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            int rows = Execute(conn =>
            {
                // A #temp table is visible only on the connection that created it, so the table
                // and the procedure share this one.
                string wksTable = CreateWorkstationTable(conn, workstationGuids);
                SqlCommand command = CreateProcedure("RemoveWks", conn);
                command.Parameters.AddWithValue("@tmpTblName", wksTable);
                command.Parameters.AddWithValue("@coreTableName", CoreTableName);
                SqlParameter count = command.Parameters.Add("@nRows", SqlDbType.Int);
                count.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                // Returns the removed-row count that the procedure reports through @nRows.
                return (int)count.Value;
            });

            // Subscribers are told synchronously on the calling thread after the removal, and the
            // event carries the ids that were asked for even when some were not found.
            NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.StatusDelete, workstationGuids));
            return rows;
        }

        public void DeleteOldWorkstationTransitions(DateTime cutoff)
        {
            // Fill runs a procedure that returns no rows; the empty table is discarded.
            Fill("DeleteOldWorkstationTransitions", Param("@cutoff", cutoff));
        }

        #endregion

        #region log events

        /// <summary>
        /// Logs the event through LogProductEvent, which also writes the product table columns
        /// mapped to event fields (tbl_Map) and matches the event filters. A deadlock reported by
        /// the procedure becomes a DataStoreException.
        /// </summary>
        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            Guid productGuid = ProductGuid(productEvent.EventId.ProductId);
            int productNumberId = Cache.GetProductId(productGuid);
            // A 0 from the cache means the product has no number yet; the database finds or
            // allocates one, and the cache is reset so later calls see it.
            if (productNumberId == 0)
            {
                productNumberId = Convert.ToInt32(Fill("GetExistingOrNewProductId", Param("@productGuid", ProductGuidString(productGuid))).Rows[0][0]);
                Cache.ResetCache();
            }

            // The mapped names tell the procedure which status columns receive the event's time
            // and id; each name is an empty string when the product maps none.
            Dictionary<string, string> mapped = Cache.GetOriginalAndMappedItems(productGuid);
            string mappedLogTime;
            string mappedActionEventId;
            mapped.TryGetValue("LogTime", out mappedLogTime);
            mapped.TryGetValue("ActionEventId", out mappedActionEventId);

            return Execute(conn =>
            {
                SqlCommand command = CreateProcedure("LogProductEvent", conn);
                command.Parameters.AddWithValue("@machineId", workstationId.guid);
                command.Parameters.AddWithValue("@actionEventId", productEvent.EventId.EventCode.ToString());
                command.Parameters.AddWithValue("@productId", ProductGuidString(productGuid));
                command.Parameters.AddWithValue("@coreAgentLogTime", productEvent.LogTime);
                command.Parameters.AddWithValue("@productSequenceNumber", productEvent.ProductSequenceNumber.ToString());
                // An event without XML sends an empty string as the xml value.
                command.Parameters.Add("@extraDataXML", SqlDbType.Xml).Value = productEvent.XmlData != null ? productEvent.XmlData.OuterXml : string.Empty;
                command.Parameters.AddWithValue("@mappedLogTime", mappedLogTime ?? string.Empty);
                command.Parameters.AddWithValue("@mappedActionEventId", mappedActionEventId ?? string.Empty);
                command.Parameters.AddWithValue("@mappedColumns", Cache.GetMappedItems(productGuid));
                command.Parameters.AddWithValue("@productNumberId", productNumberId);
                command.Parameters.AddWithValue("@serverId", m_ServerId);
                SqlParameter result = command.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                result.Direction = ParameterDirection.ReturnValue;
                command.ExecuteNonQuery();

                ThrowOnDeadlock(result.Value);
                // After the deadlock check, the procedure's return value becomes the method's
                // result.
                return (int)result.Value;
            });
        }

        /// <summary>
        /// Returns the product of the newest log event, or null when there is none.
        /// </summary>
        public ProductId GetLogEventsLastProductId()
        {
            DataTable table = Fill("GetLogEventsLastProductId");
            // The first column of the first row is read as a guid string.
            return table.Rows.Count > 0 ? new ProductId(new Guid((string)table.Rows[0][0])) : null;
        }

        /// <summary>
        /// The history deletions return the rows the database reports deleted.
        /// </summary>
        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            return Execute(conn =>
            {
                SqlCommand command = CreateProcedure("DeleteOldHistory", conn);
                command.Parameters.Add(Param("@deleteToIncl", deleteToIncl));
                return command.ExecuteNonQuery();
            });
        }

        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            // The temp table is created inside the same Execute, so the procedure runs on the
            // connection that holds it.
            return Execute(conn => ProcedureWithTable(conn, "DeleteWorkstationHistory", "@tmpTableName", CreateWorkstationTable(conn, workstationGuids),
                Param("@dtFromIncl", deleteFromIncl), Param("@dtToIncl", deleteToIncl)).ExecuteNonQuery());
        }

        /// <summary>
        /// True when the database reports events newly marked to be deleted.
        /// </summary>
        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return Execute(conn =>
            {
                // Each row gets its own DateTime.Now, so the transfer times of one call can differ
                // by the time the inserts take.
                string table = TempTableName();
                CreateCommand(string.Format("CREATE TABLE #{0} (LogEventId bigint, TransferDate datetime);", table), conn).ExecuteNonQuery();
                foreach (WorkstationProductEvent productEvent in workstationEvents)
                {
                    SqlCommand insert = CreateCommand(string.Format("INSERT INTO #{0} (LogEventId, TransferDate) VALUES (@id, @date);", table), conn);
                    insert.Parameters.AddWithValue("@id", productEvent.LogEventId);
                    insert.Parameters.AddWithValue("@date", DateTime.Now);
                    insert.ExecuteNonQuery();
                }
                // True when the procedure reports at least one affected row.
                return ProcedureWithTable(conn, "MarkEventsTobeDeleted", "@tableName", table).ExecuteNonQuery() > 0;
            });
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            return LogHistory(workstationGuids, "GetLogHistory");
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            // This overload passes the product as a Guid; the event-id overload below passes the
            // braced upper-case string.
            return LogHistory(workstationGuids, "GetLogHistoryByProductId", Param("@productId", ProductGuid(productId)));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, productId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return LogHistory(workstationGuids, "GetLogHistoryByProductIdAndEventId",
                Param("@productId", ProductGuidString(ProductGuid(productId))), Param("@actionEventId", actionEventId));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, productId, actionEventId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistory(workstationGuids, "GetLogHistoryRange", Param("@dtFromIncl", dtFromIncl), Param("@dtToIncl", dtToIncl));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, dtFromIncl, dtToIncl);
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return new DSAHLogHistoryResult(workstationGuid, Fill("GetOlderLogHistory",
                Param("@machineId", workstationGuid.guid), Param("@dtEndExcl", dtEndExcl), Param("@maxItems", maxItems)));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, events);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return LogHistoryByEvents(workstationGuids, events, "GetLogHistoryByProductEventId");
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistoryByEvents(workstationGuids, events, "GetLogHistoryRangeByProductEventId", Param("@dtFromIncl", dtFromIncl), Param("@dtToIncl", dtToIncl));
        }

        private LogHistoryResult LogHistory(List<WorkstationId> workstations, string procedure, params SqlParameter[] parameters)
        {
            return new DSAHLogHistoryResult(workstations, Execute(conn =>
                FillCommand(ProcedureWithTable(conn, procedure, "@tmpTableName", CreateWorkstationTable(conn, workstations), parameters))));
        }

        private LogHistoryResult LogHistoryByEvents(List<WorkstationId> workstations, List<ProductEventId> events, string procedure, params SqlParameter[] parameters)
        {
            return new DSAHLogHistoryResult(workstations, Execute(conn =>
            {
                // Two temp tables on one connection, one for product and event pairs and one for
                // workstations, are passed to the procedure by name.
                string eventsTable = TempTableName();
                CreateCommand(string.Format("CREATE TABLE #{0} (ProductId nvarchar(38), ActionEventId int);", eventsTable), conn).ExecuteNonQuery();
                foreach (ProductEventId productEvent in events)
                {
                    SqlCommand insert = CreateCommand(string.Format("INSERT INTO #{0} (ProductId, ActionEventId) VALUES (@productId, @actionEventId);", eventsTable), conn);
                    insert.Parameters.AddWithValue("@productId", ProductGuidString(ProductGuid(productEvent.ProductId)));
                    insert.Parameters.AddWithValue("@actionEventId", productEvent.EventCode);
                    insert.ExecuteNonQuery();
                }
                SqlCommand command = ProcedureWithTable(conn, procedure, "@tmpWksTableName", CreateWorkstationTable(conn, workstations), parameters);
                command.Parameters.AddWithValue("@tmpProductEventsTableName", eventsTable);
                return FillCommand(command);
            }));
        }

        /// <summary>
        /// Copies the log events of a 2.4 database (same tbl_LogEvents, tbl_LogExtraData and
        /// tbl_Products layout) into this one through LogProductEvent. With bManaged only the
        /// workstations known to this database are copied.
        /// </summary>
        public void Move24LogHistory(bool bManaged, string userId, string password, string databaseServerPath)
        {
            // The known workstations are read before the old database is opened; without bManaged
            // the set stays empty and is never consulted.
            var known = new HashSet<WorkstationId>(bManaged ? GetAllWorkstations() : new List<WorkstationId>());
            var events = new List<KeyValuePair<WorkstationId, ProductEvent>>();
            try
            {
                // The last argument is true exactly when a user id is given.
                using (SqlConnection conn = SqlClientFactory.CreateConnectionForFcc24DB(userId, password, databaseServerPath, !string.IsNullOrEmpty(userId)))
                {
                    conn.Open();
                    // Ordering by log time makes the events get logged here in the order they
                    // happened.
                    SqlCommand command = CreateCommand(
                        "SELECT a.MachineId, a.ActionEventId, p.ProductGuid, a.LogTime, a.ProductSequenceNumber, b.XMLData FROM tbl_LogEvents a " +
                        "INNER JOIN tbl_Products p ON p.ProductId=a.ProductNumberId LEFT OUTER JOIN tbl_LogExtraData b ON b.LogEventId=a.LogEventId " +
                        "ORDER BY a.LogTime;", conn);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var workstation = new WorkstationId(reader.GetGuid(0));
                            if (bManaged && !known.Contains(workstation))
                                continue;

                            // Column 4 goes through Convert.ToInt32 so any numeric type works, and
                            // missing extra data gives a null XML string.
                            var productEvent = new ProductEvent(new ProductEventId(new ProductId(new Guid(reader.GetString(2))), reader.GetInt32(1)),
                                reader.GetDateTime(3), Convert.ToInt32(reader[4]), reader.IsDBNull(5) ? null : reader[5].ToString());
                            // All rows are gathered in memory and the old connection is closed
                            // before any writing, so the two databases are never open together.
                            events.Add(new KeyValuePair<WorkstationId, ProductEvent>(workstation, productEvent));
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is wrapped here; errors from parsing a row's values pass
                // through unchanged.
                throw CreateDataStoreException("Cannot read the log events of the 2.4 database. ", ex);
            }

            // Each event is written by LogProductEvent on its own connection; a failure stops the
            // copy, and the events before it stay written.
            foreach (KeyValuePair<WorkstationId, ProductEvent> logged in events)
            {
                LogProductEvent(logged.Key, logged.Value);
            }
        }

        #endregion

        #region product tables

        /// <summary>
        /// Creates the product's status table (MachineId, TmpStmp and one column per item) and
        /// registers it in tbl_Owners and tbl_Products.
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            string table = ProductTableName(productInfo.ProductId);
            var create = new StringBuilder();
            // Every item column allows NULL, and MachineId as primary key gives each workstation
            // at most one row per product.
            create.AppendFormat("CREATE TABLE [dbo].[{0}] ([MachineId] nvarchar(38) NOT NULL PRIMARY KEY, [TmpStmp] rowversion NOT NULL", table);
            foreach (StatusItemInfo column in columns)
            {
                create.Append(", ").Append(ColumnDefinition(column));
            }
            create.Append(");");

            Execute(conn =>
            {
                SqlCommand command = CreateProcedure("CreateProductTable", conn);
                // The whole CREATE text goes to the procedure along with the product id, version
                // and table name.
                command.Parameters.Add("@sqlCreate", SqlDbType.NVarChar, -1).Value = create.ToString();
                command.Parameters.AddWithValue("@productId", ProductGuidString(ProductGuid(productInfo.ProductId)));
                command.Parameters.AddWithValue("@productVersion", productInfo.Version.ToString());
                command.Parameters.AddWithValue("@tableName", table);
                return command.ExecuteNonQuery();
            });
            // Reset so the next write or query sees the new table and its columns.
            Cache.ResetCache();
            // Returns true whenever no exception was raised.
            return true;
        }

        /// <summary>
        /// Brings an existing product table in line with the loadin's items: columns of new items
        /// are added, columns of items no longer there are dropped. Creates the table when the
        /// product has none. Returns true when the table was changed.
        /// </summary>
        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            if (!IsProductTableCreated(prodInf.ProductId))
                return CreateProductStatusTable(prodInf, columns);

            string table = ProductTableName(prodInf.ProductId);
            // Existing names come from the cache; a product without cached columns gives an empty
            // set, so every item is added.
            HashSet<string> existing = new HashSet<string>((Cache.GetColumnNames(prodInf.ProductId) ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            HashSet<string> wanted = new HashSet<string>(columns.Select(column => ColumnName(column.StatusItemId)), StringComparer.OrdinalIgnoreCase);

            // toAdd holds full column definitions and toDelete holds bare names. Example: existing
            // a,b and wanted b,c give toAdd "[…_c] int NULL" and toDelete "…_a".
            string toAdd = string.Join(", ", columns.Where(column => !existing.Contains(ColumnName(column.StatusItemId))).Select(ColumnDefinition).ToArray());
            string toDelete = string.Join(", ", existing.Where(column => !wanted.Contains(column)).ToArray());
            // Nothing changed, so the database is not touched and false is returned.
            if (toAdd.Length == 0 && toDelete.Length == 0)
                return false;

            int success = Execute(conn =>
            {
                SqlCommand command = CreateProcedure("UpdateTableDefinition", conn);
                command.Parameters.AddWithValue("@tableName", table);
                command.Parameters.AddWithValue("@colToDelete", toDelete);
                command.Parameters.AddWithValue("@colToAdd", toAdd);
                command.Parameters.AddWithValue("@prodId", ProductGuidString(ProductGuid(prodInf.ProductId)));
                command.Parameters.AddWithValue("@newVersion", prodInf.Version.ToString());
                SqlParameter isSuccess = command.Parameters.Add("@isSuccess", SqlDbType.Int);
                isSuccess.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                return (int)isSuccess.Value;
            });
            // The cache is reset before the result is checked, so it is rebuilt even after a
            // failed update.
            Cache.ResetCache();

            // Any @isSuccess value other than 1 counts as a failure.
            if (success != 1)
                throw new DataStoreException("Cannot update the definition of " + table) { ORIGINALDESCRIPTION = "Cannot update the definition of " + table };
            return true;
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            // Fill runs the procedure and ignores its rows; the result is always true unless an
            // exception is raised.
            Fill("DeleteProductTable", Param("@tableName", ProductTableName(productId)));
            Cache.ResetCache();
            return true;
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            // Registered means the procedure returned at least one row for the product.
            return Fill("IsProductRegistered", Param("@productId", ProductGuidString(ProductGuid(productId)))).Rows.Count > 0;
        }

        /// <summary>
        /// Tells the cache which products are loaded, so it drops the tables of the others.
        /// </summary>
        public void SetLoadedProducts(List<string> productIds)
        {
            // The ids are accepted in any format that new Guid parses and are normalized to the
            // braced upper-case form the tables use.
            Cache.EnsureAllValidProductTables(productIds.Select(id => ProductGuidString(new Guid(id))).ToList());
        }

        /// <summary>
        /// Fills tbl_Map: the status items a product's log events write. An item whose id ends in
        /// "LastEvent" or "LastCoreEvent" takes the event id, one ending in "EventDateTime" the
        /// event time.
        /// </summary>
        public void InitializeMap(IEnumerable<Loadin> loadins)
        {
            Execute(conn =>
            {
                foreach (Loadin loadin in loadins)
                {
                    string product = ProductGuidString(ProductGuid(loadin.ProductInfo.ProductId));
                    // Each loadin's rows are deleted and written again, so repeated calls leave no
                    // duplicates; all loadins share one connection but no transaction.
                    SqlCommand delete = CreateCommand("DELETE FROM tbl_Map WHERE ProductId=@productId;", conn);
                    delete.Parameters.AddWithValue("@productId", product);
                    delete.ExecuteNonQuery();

                    foreach (StatusItemInfo item in loadin.StatusInfo)
                    {
                        string id = item.StatusItemId.Id;
                        // The LastEvent checks come first; EndsWith here is case-sensitive and
                        // uses the current culture.
                        string logEventsColumn = id.EndsWith("LastEvent") || id.EndsWith("LastCoreEvent") ? "ActionEventId"
                            : id.EndsWith("EventDateTime") ? "LogTime" : null;
                        if (logEventsColumn == null)
                            continue;

                        SqlCommand insert = CreateCommand("INSERT INTO tbl_Map (ProductId, LogEventsColumnName, ProductAlias) VALUES (@productId, @column, @alias);", conn);
                        insert.Parameters.AddWithValue("@productId", product);
                        insert.Parameters.AddWithValue("@column", logEventsColumn);
                        // The alias is the item's full column name in the product table.
                        insert.Parameters.AddWithValue("@alias", ColumnName(item.StatusItemId));
                        insert.ExecuteNonQuery();
                    }
                }
                return 0;
            });
            // Reset so the mapping cache is reloaded on the next LogProductEvent.
            Cache.ResetCache();
        }

        private static string ColumnDefinition(StatusItemInfo column)
        {
            return string.Format("[{0}] {1} NULL", ColumnName(column.StatusItemId), SqlType(column));
        }

        private static string SqlType(StatusItemInfo column)
        {
            // Types are matched exactly, so nullable and other types fall through to a string
            // column.
            Type type = column.Type;
            if (type == typeof(bool)) return "bit";
            if (type == typeof(short)) return "smallint";
            if (type == typeof(int)) return "int";
            if (type == typeof(long)) return "bigint";
            if (type == typeof(float)) return "real";
            if (type == typeof(double)) return "float";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(Guid)) return "uniqueidentifier";
            if (type == typeof(char)) return "nchar(1)";
            // A length from 1 to 4000 gives nvarchar(n); zero, a negative length or anything above
            // 4000 gives nvarchar(max), since nvarchar(n) allows at most 4000.
            return column.MaxStringLength > 0 && column.MaxStringLength <= 4000 ? "nvarchar(" + column.MaxStringLength + ")" : "nvarchar(max)";
        }

        #endregion

        #region naming

        internal static Guid ProductGuid(ProductId productId)
        {
            // Works only when ProductId.ToString returns a string that Guid can parse.
            return new Guid(productId.ToString());
        }

        /// <summary>
        /// Product ids are stored as braced upper-case guid strings (tbl_Products, tbl_Owners,
        /// tbl_Map).
        /// </summary>
        internal static string ProductGuidString(Guid productGuid)
        {
            return productGuid.ToString("B").ToUpperInvariant();
        }

        internal static string ProductTableName(ProductId productId)
        {
            // Example: guid aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee gives
            // tblAAAAAAAA_BBBB_CCCC_DDDD_EEEEEEEEEEEE_Status.
            return "tbl" + ProductGuid(productId).ToString("D").ToUpperInvariant().Replace('-', '_') + "_Status";
        }

        internal static string ColumnName(StatusItemId item)
        {
            // The table name is a prefix on every column, so items of two products with the same
            // id never clash in the joined status query.
            return ProductTableName(item.ProductId) + "_" + item.Id;
        }

        #endregion

        #region sql helpers

        private ODBCacheProvider Cache
        {
            get
            {
                // Created on first use inside Execute, so a failure while building the cache
                // reaches the caller as a DataStoreException.
                if (m_Cache == null)
                    m_Cache = Execute(conn => new ODBCacheProvider(m_ConnectionString));
                return m_Cache;
            }
        }

        /// <summary>
        /// Runs the work on an open connection. Database errors reach the caller as
        /// DataStoreException, whose ORIGINALDESCRIPTION holds the server's message.
        /// </summary>
        private T Execute<T>(Func<SqlConnection, T> work)
        {
            try
            {
                // A new connection per call, closed by using even on failure, so temp tables made
                // inside work disappear when it returns.
                using (SqlConnection conn = new SqlConnection(m_ConnectionString))
                {
                    conn.Open();
                    return work(conn);
                }
            }
            catch (SqlException ex)
            {
                throw CreateDataStoreException(ex);
            }
            catch (InvalidOperationException ex)
            {
                throw CreateDataStoreException(ex);
            }
        }

        private DataTable Fill(string procedure, params SqlParameter[] parameters)
        {
            return Execute(conn =>
            {
                SqlCommand command = CreateProcedure(procedure, conn);
                // The parameter objects become attached to this command, so one SqlParameter
                // instance cannot be added to a second command.
                command.Parameters.AddRange(parameters);
                return FillCommand(command);
            });
        }

        private static DataTable FillCommand(SqlCommand command)
        {
            var table = new DataTable();
            // The connection is already open, so the adapter leaves it open for the rest of the
            // work.
            new SqlDataAdapter(command).Fill(table);
            return table;
        }

        private static DataTable FillText(SqlConnection conn, string query)
        {
            return FillCommand(CreateCommand(query, conn));
        }

        private static SqlCommand CreateCommand(string query, SqlConnection conn)
        {
            return SqlClientFactory.CreateCommand(query, conn);
        }

        private static SqlCommand CreateProcedure(string procedure, SqlConnection conn)
        {
            SqlCommand command = SqlClientFactory.CreateCommand(procedure, conn);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        private static SqlCommand ProcedureWithTable(SqlConnection conn, string procedure, string tableParameter, string table, params SqlParameter[] parameters)
        {
            SqlCommand command = CreateProcedure(procedure, conn);
            command.Parameters.AddWithValue(tableParameter, table);
            command.Parameters.AddRange(parameters);
            return command;
        }

        private static SqlParameter Param(string name, object value)
        {
            // Null becomes DBNull, so the procedure receives SQL NULL.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static string TempTableName()
        {
            // A fresh name on every call, 32 hex digits without hyphens, so several temp tables on
            // one connection never collide.
            return "t" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Creates #name (MachineId uniqueidentifier) on the connection, holding the workstations;
        /// the procedures given the name read it.
        /// </summary>
        private static string CreateWorkstationTable(SqlConnection conn, IEnumerable<WorkstationId> workstations)
        {
            string table = TempTableName();
            CreateCommand(string.Format("CREATE TABLE #{0} (MachineId uniqueidentifier PRIMARY KEY);", table), conn).ExecuteNonQuery();
            // Distinct stops a repeated id from violating the primary key; each workstation costs
            // one INSERT round trip.
            foreach (WorkstationId workstation in workstations.Distinct())
            {
                SqlCommand insert = CreateCommand(string.Format("INSERT INTO #{0} (MachineId) VALUES (@machineId);", table), conn);
                insert.Parameters.AddWithValue("@machineId", workstation.guid);
                insert.ExecuteNonQuery();
            }
            return table;
        }

        private static void ThrowOnDeadlock(object procedureResult)
        {
            // Only an int equal to the deadlock number throws; DBNull, null and any other return
            // value pass.
            if (procedureResult is int && (int)procedureResult == SqlDeadlockErrorNumber)
            {
                string message = "Transaction was deadlocked on lock resources with another process.";
                throw new DataStoreException(message) { ORIGINALDESCRIPTION = message };
            }
        }

        #endregion

        #region private members

        private readonly bool m_Notify;
        private readonly string m_ConnectionString;
        private readonly string m_ServerId;
        private readonly Dictionary<EnterpiseNotification, DataStoreAccessHelper.DBChanged> m_Subscribers;
        /// <summary>
        /// Created lazily by the Cache property and dropped and refreshed through ResetCache after
        /// schema changes.
        /// </summary>
        private ODBCacheProvider m_Cache;
        /// <summary>
        /// Created by the first subscription when m_Notify is set, and disposed only in Dispose.
        /// </summary>
        private Timer m_PollTimer;
        /// <summary>
        /// 1 while a poll runs and 0 otherwise; changed only through Interlocked.
        /// </summary>
        private int m_Polling;
        /// <summary>
        /// Rowversion maxima of the last successful poll; null until the first one succeeds.
        /// </summary>
        private byte[] m_PolledStatusStamp;
        private byte[] m_PolledEventsStamp;

        #endregion
    }
}
