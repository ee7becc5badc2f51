/*
 * Stores and reads alerts and alert models in a SQL Server database, mostly through stored
 * procedures, with each call opening its own connection from CreateSqlConnection. An alert model
 * is identified by a product GUID plus an alert type id, and almost every model or
 * alert-definition operation first turns that GUID into an integer product id with GetProductId,
 * giving up when the result is 0. Operations on many ids (delete, status change, lookup by
 * workstation) create a connection-local temp table with a unique name, bulk-copy the ids into it,
 * and pass the table name to a procedure on the same connection. Reads build Alert objects with
 * CreateAlert, which runs a further query per alert for its workstations. Most failures are caught
 * and traced, so callers usually get null, false, 0 or an empty or partial list rather than an
 * exception.
 */
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using System.Text;
using SqlClientFactory = Obvilix.Console.DataStore.SqlClientFactory;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// Provides all methods to add/update/delete/select the alert entities in the database.
    /// </summary>
    public class AlertsDataStoreAccess
    {
        /// <summary>
        /// Holds no connection or cached rows; every method opens and closes its own connections,
        /// so no call order between methods is required.
        /// </summary>
        public AlertsDataStoreAccess()
        {
        }

        /// <summary>
        /// Adds a new alert to the database
        /// </summary>
        /// <param name="alertInfo">information about new alert</param>
        /// <returns>Returns the new Alert, Returns null on failure.</returns>
        internal Alert AddAlert(AlertInfo alertInfo)
        {
            int alertDefinitionId = 0;
            int alertId = 0;
            Alert newAlert = null;
            // Taken once so the same timestamp is written to the database and placed in the
            // returned Alert.
            DateTime logTime = DateTime.Now;

            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Two lookups happen here, product id then definition id; 0 means the product or
            // definition was not found or the lookup failed, and in that case nothing is inserted
            // and null is returned.
            alertDefinitionId = GetAlertDefinitionId(alertInfo.ModelId);

            if (alertDefinitionId > 0)
            {
                // Declared outside the try so the catch block can roll back and the finally block
                // can see whether the connection is still open.
                SqlConnection conn = null;
                SqlTransaction transaction = null;
                try
                {
                    using (conn = CreateSqlConnection())
                    {
                        conn.Open();

                        // The alert row and its machine rows share this transaction, so they are
                        // committed together or not at all.
                        using (transaction = conn.BeginTransaction())
                        {
                            // InsertAlert must run on this same connection and transaction; it
                            // returns 0 when the procedure yields no value.
                            alertId = InsertAlert(conn, transaction, alertInfo, alertDefinitionId, logTime);

                            if (alertId > 0)
                            {
                                // An alert with no workstations is still inserted and committed;
                                // only the machine rows are skipped.
                                if (alertInfo.WorkstationIds != null && alertInfo.WorkstationIds.Count > 0)
                                {
                                    // One text command carries one EXEC of AddAlertMachines per
                                    // workstation, so three workstations cost one round trip, not
                                    // three.
                                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand(GetAlertMachinesInsertQuery(alertId, alertInfo.WorkstationIds), conn);
                                    sqlCmd.CommandType = CommandType.Text;
                                    // A command on a connection with a pending local transaction
                                    // must be given that transaction, or execution fails.
                                    sqlCmd.Transaction = transaction;
                                    sqlCmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    Tracer.Trace("AlertsDataStoreAccess.AddAlert: workstation ids were null.");
                                }
                                // Commit comes before the Alert object is built, so a returned
                                // Alert always matches committed rows.
                                transaction.Commit();
                                conn.Close();
                                // Nulling the variable makes the finally block skip its close; the
                                // using statement still disposes the connection because it keeps
                                // its own reference to it.
                                conn = null;
                                newAlert = new Alert(new AlertId(alertId), alertInfo, logTime);
                                // Matches the status id InsertAlert wrote, so the object and the
                                // stored row agree.
                                newAlert.Status = Alert.EStatus.Unread;
                            }
                            else
                            {
                                // The transaction is disposed without commit when the using block
                                // ends, which rolls it back, and null is returned.
                                Tracer.Trace("AlertsDataStoreAccess.AddAlert: alert id <= 0.");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (transaction != null)
                    {
                        // Disposing an uncommitted transaction has already rolled it back, so a
                        // failure here is only traced.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception rollbackException)
                        {
                            Tracer.Trace("AlertsDataStoreAccess.AddAlert: rollback not performed. " + rollbackException.Message);
                        }
                    }
                    // Failures are logged as a warning and swallowed; newAlert is still null when
                    // the failure happens before it is built.
                    Tracer.Warning("Error occured in AlertsDataStoreAccess.AddAlert() method.", e);
                }
                finally
                {
                    // Reached with an open connection only on the failure path, since the success
                    // path already closed and nulled it.
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                        conn = null;
                    }
                }
            }
            else
            {
                Tracer.Trace("AlertsDataStoreAccess.AddAlert: alert definition id <= 0.");
            }

            // Null when the definition was missing, the insert gave no id, or any step threw.
            return newAlert;
        }

        /// <summary>
        /// Inserts the alert row through the AddAlert procedure on the caller's open connection and
        /// transaction, and returns the id read with ExecuteScalar, which is the first column of
        /// the first row.
        /// </summary>
        private int InsertAlert(SqlConnection conn, SqlTransaction transaction, AlertInfo alertInfo, int alertDefinitionId, DateTime logTime)
        {
            int newAlertId = 0;
            int alertStatusId = (int)Alert.EStatus.Unread;

            // command for insert into tblalert table
            SqlCommand sqlCmd = SqlClientFactory.CreateCommand("AddAlert", conn);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            // Required because the connection already has a pending local transaction started by
            // AddAlert.
            sqlCmd.Transaction = transaction;

            sqlCmd.Parameters.AddWithValue("@AlertDefinitionId", alertDefinitionId);
            sqlCmd.Parameters.AddWithValue("@AlertStatusId", alertStatusId);
            sqlCmd.Parameters.AddWithValue("@LogTime", logTime);
            // The description is passed through unchanged, so the procedure decides how it treats
            // a null or empty one.
            sqlCmd.Parameters.AddWithValue("@AlertDescription", alertInfo.Description);

            object res = sqlCmd.ExecuteScalar();
            // ExecuteScalar returns null when the procedure yields no rows, which leaves the id at
            // 0 and makes AddAlert skip the commit.
            if (res != null)
            {
                newAlertId = Convert.ToInt32(res);
            }

            return newAlertId;
        }

        /// <summary>
        /// Maps an alert model id to its definition row id in two steps: product GUID to product
        /// id, then product id plus alert type id to the definition id; 0 is returned when either
        /// step finds nothing or throws.
        /// </summary>
        private int GetAlertDefinitionId(AlertModelId alertModelId)
        {
            int alertDefinitionId = 0;
            int productId = 0;

            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Runs on its own connection, opened and closed before this method opens one.
            productId = GetProductId(alertModelId.ProductId);

            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertDefinitionId", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", alertModelId.AlertTypeId);

                        conn.Open();

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        // If the procedure returns several rows the last one wins; with no rows
                        // the id stays 0.
                        while (dataReader.Read())
                        {
                            alertDefinitionId = Convert.ToInt32(dataReader["AlertDefinitionId"]);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is only traced, so callers see 0 exactly as they would for
                        // a missing definition.
                        Tracer.Error("Got Exception in Get AlertDefinitionId", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Get Alert definition by id.");
            }
            return alertDefinitionId;
        }

        /// <summary>
        /// Delets Alerts by matching the id 
        /// </summary>
        /// <param name="ids">Alert Ids</param>
        /// <returns>Returns Alert Ids of all deleted alerts</returns>
        internal IEnumerable<AlertId> DeleteAlerts(IEnumerable<AlertId> ids)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> alertIds = new List<AlertId>();
            // The GUID suffix gives each call a distinct table name, for example AlertIds_
            // followed by the GUID digits with underscores.
            string tmpTableName = MakeTmpTableName(@"AlertIds");

            // Built before any connection opens; a duplicate id violates the unique column and
            // throws here, outside the try, so that exception reaches the caller.
            DataTable dataOfPreviousIds = MakeTable(tmpTableName, ids);
            DataTable dataOfDeletedIds = new DataTable();

            using (SqlConnection conn = CreateSqlConnection())
            {
                // The bulk copy object is tied to this connection; it can only write after Open,
                // and it targets the same temp table the next command creates.
                SqlBulkCopy bulkCpyObj = GetBulkCpyObj(conn, tmpTableName);

                try
                {

                    conn.Open();
                    // A single-hash temp table exists only in this connection's session, so the
                    // create, the bulk copy and the procedure must all run on this one open
                    // connection; BigInt matches the long column built by MakeTable.
                    SqlCommand createTmpTblCmd = SqlClientFactory.CreateCommand(string.Format(@"CREATE TABLE #{0} (AlertId BigInt PRIMARY KEY)", tmpTableName), conn);
                    createTmpTblCmd.ExecuteNonQuery();

                    // The DataTable has a single column, so the default ordinal mapping puts every
                    // id into the AlertId column.
                    bulkCpyObj.WriteToServer(dataOfPreviousIds);

                    SqlCommand selectCmd;

                    selectCmd = SqlClientFactory.CreateCommand("DeleteAlerts", conn);
                    selectCmd.CommandType = CommandType.StoredProcedure;
                    // The procedure receives the name without the '#' prefix that the create
                    // statement and the bulk copy destination use.
                    selectCmd.Parameters.AddWithValue("@alertIdTableName", tmpTableName);

                    SqlDataAdapter da = new SqlDataAdapter(selectCmd);
                    // The connection is already open, so Fill uses it and leaves it open; the rows
                    // it reads become the returned ids.
                    da.Fill(dataOfDeletedIds);
                }
                catch (Exception e)
                {
                    // On failure the result table holds whatever rows arrived before the error,
                    // usually none, so the method returns a short or empty list instead of
                    // throwing.
                    Tracer.Error("Got Exception in DeleteAlert", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            // Each row's AlertId column is converted to long; a row with a null there would make
            // Convert.ToInt64 return 0.
            foreach (DataRow row in dataOfDeletedIds.Rows)
            {
                AlertId alertId = new AlertId(Convert.ToInt64(row["AlertId"]));
                alertIds.Add(alertId);
            }
            return alertIds;
        }

        /// <summary>
        /// Deletes Alerts older than particular date
        /// </summary>
        internal bool DeleteAlertsOlderThanDate(DateTime date)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool result = false;

            // DateTime covers a wider range than the SQL datetime type, so the value is pulled
            // into the SqlDateTime range first; DateTime.MinValue, for example, becomes
            // SqlDateTime.MinValue.
            if (date < SqlDateTime.MinValue.Value)
            {
                date = SqlDateTime.MinValue.Value;
            }
            else if (date > SqlDateTime.MaxValue.Value)
            {
                date = SqlDateTime.MaxValue.Value;
            }

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand deleteCommand = SqlClientFactory.CreateCommand("DeleteAlertsOlderThanDate", conn);
                try
                {
                    deleteCommand.CommandType = CommandType.StoredProcedure;
                    deleteCommand.Parameters.AddWithValue("@LogTime", date);

                    conn.Open();
                    deleteCommand.ExecuteNonQuery();
                    // True means only that the procedure ran without an exception; it says nothing
                    // about how many alerts were deleted.
                    result = true;
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in DeleteAlertsOlderThanDate", e);
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Updates the status of various alerts in one go.
        /// </summary>
        /// <param name="ids">list of ids</param>
        /// <param name="newStatus">status to be updated to</param>
        /// <returns>returns list of alert id which are unchanged in the database</returns>
        internal IEnumerable<AlertId> UpdateAlertStatus(IEnumerable<AlertId> ids, Alert.EStatus newStatus)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> alertIds = new List<AlertId>();
            // Uses the same temp-table steps as DeleteAlerts: unique name, create on this
            // connection, bulk copy the ids, then call the procedure with the bare name.
            string tmpTableName = MakeTmpTableName(@"AlertIds");

            // Duplicate ids throw here, outside the try, so the caller sees the exception rather
            // than an empty list.
            DataTable dataOfPreviousIds = MakeTable(tmpTableName, ids);
            DataTable dataOfUnchangedIds = new DataTable();

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlBulkCopy bulkCpyObj = GetBulkCpyObj(conn, tmpTableName);

                try
                {

                    conn.Open();
                    SqlCommand createTmpTblCmd = SqlClientFactory.CreateCommand(string.Format(@"CREATE TABLE #{0} (AlertId BigInt PRIMARY KEY)", tmpTableName), conn);
                    createTmpTblCmd.ExecuteNonQuery();

                    bulkCpyObj.WriteToServer(dataOfPreviousIds);

                    SqlCommand updateCmd;

                    updateCmd = SqlClientFactory.CreateCommand("UpdateAlertStatus", conn);
                    updateCmd.CommandType = CommandType.StoredProcedure;
                    updateCmd.Parameters.AddWithValue("@alertIdTableName", tmpTableName);
                    // The enum is sent as its numeric value, so the database status ids must
                    // follow the numbering of Alert.EStatus.
                    updateCmd.Parameters.AddWithValue("@alertStatusId", (int)newStatus);

                    SqlDataAdapter da = new SqlDataAdapter(updateCmd);
                    // The procedure's result set is read as the list of ids it did not change,
                    // which is what the method returns.
                    da.Fill(dataOfUnchangedIds);
                }
                catch (Exception e)
                {
                    // After a failure the unchanged list may be empty even though no status was
                    // changed, so an empty result does not prove success.
                    Tracer.Error("Got Exception in Update AlertStatus", e);
                }
                finally
                {
                    conn.Close();
                }
            }

            foreach (DataRow row in dataOfUnchangedIds.Rows)
            {
                AlertId alertId = new AlertId(Convert.ToInt64(row["AlertId"]));
                alertIds.Add(alertId);
            }

            return alertIds;
        }

        /// <summary>
        /// Retrieves the alert for the specified alert Id.
        /// </summary>
        /// <param name="id">Alert id used to identify the alert to be retrieved.</param>
        /// <returns>Returns the alert</returns>
        internal Alert GetAlertById(AlertId id)
        {
            Alert alert = null;
            // Only a null id throws; every other failure below is traced and returns null.
            if (null == id)
            {
                Tracer.Error(@"In GetAlertById: AlertId cannot be null");
                throw new NullReferenceException("Id cannot be null");
            }

            // CheckDataBase opens and closes a separate connection first; if that fails the method
            // returns null without tracing anything.
            if (CheckDataBase())
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsById", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@AlertId", id.Value);
                        conn.Open();

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        // If the procedure returns more than one row the last one wins;
                        // CreateAlert opens a second connection for the machines while this reader
                        // is still open.
                        while (dataReader.Read())
                        {
                            alert = CreateAlert(dataReader);
                        }
                    }
                    catch (Exception e)
                    {
                        // Query or conversion errors are traced and null is returned, the same as
                        // for an id that does not exist.
                        Tracer.Error("Got Exception in Get AlertById", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alert;
        }

        /// <summary>
        /// Retrieves all alert ids which are there in database.
        /// </summary>
        /// <returns>Returns the list of alerts Ids</returns>
        internal List<AlertId> GetAlerts()
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<AlertId> alertIds = new List<AlertId>();
            Alert alert = null;

            // An unreachable database gives an empty list, indistinguishable from a database with
            // no alerts.
            if (CheckDataBase())
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAllAlerts", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        conn.Open();

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            // A full Alert is built only to take its Id, so every row also costs
                            // one GetAlertMachines query.
                            alert = CreateAlert(dataReader);
                            alertIds.Add(alert.Id);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in GetAlerts", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Returns alerts matching a date window plus optional status, severity and model filters,
        /// passing the lists to the procedure as comma-separated strings and the model as product
        /// id and alert type id.
        /// </summary>
        internal List<Alert> GetAlertsHistory(DateTime startDate, DateTime endDate, List<Alert.EStatus> Status, List<AlertModel.ESeverity> Severity, AlertModelId alertModelID)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Only the lower bound of the start and the upper bound of the end are clamped to the
            // SqlDateTime range.
            if (startDate < SqlDateTime.MinValue.Value)
            {
                startDate = SqlDateTime.MinValue.Value;
            }

            if (endDate > SqlDateTime.MaxValue.Value)
            {
                endDate = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alertHistoryList = new List<Alert>();
            Alert alert = null;
            StringBuilder strStatus = new StringBuilder();
            StringBuilder strSeverity = new StringBuilder();
            ProductId productGuid = null;
            int productAlertId = 0;
            int productId = 0;


            if (CheckDataBase())
            {

                // A null or empty status list leaves the string empty, and it is sent as an empty
                // string.
                if (Status != null)
                {
                    foreach (System.Enum status in Status)
                    {
                        // IndexOf finds an element equal to status, so this appends the status's
                        // own numeric value; values 1 and 3 give "1,3" once the trailing comma is
                        // removed, and duplicates appear twice.
                        strStatus.Append((int)Status[Status.IndexOf((Alert.EStatus)status)]);
                        strStatus.Append(",");
                    }
                }

                if (strStatus.Length > 0)
                {
                    // Drops the trailing comma left by the loop, turning "1,3," into "1,3".
                    strStatus.Remove(strStatus.Length - 1, 1);
                }

                if (Severity != null)
                {
                    foreach (System.Enum severity in Severity)
                    {
                        // Works like the status loop: each severity's numeric value is appended
                        // once per occurrence in the list.
                        strSeverity.Append((int)Severity[Severity.IndexOf((AlertModel.ESeverity)severity)]);
                        strSeverity.Append(",");
                    }
                }

                if (strSeverity.Length > 0)
                {
                    strSeverity.Remove(strSeverity.Length - 1, 1);
                }

                // Without a model both product id and alert type id stay 0; with a model whose
                // product is unknown, product id is 0 while the alert type id is still sent.
                if (alertModelID != null)
                {
                    productGuid = alertModelID.ProductId;
                    productId = GetProductId(productGuid);
                    productAlertId = alertModelID.AlertTypeId;
                }

                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsHistory", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@dtStartDate", startDate);
                        sqlCmd.Parameters.AddWithValue("@dtEndDate", endDate);
                        sqlCmd.Parameters.AddWithValue("@Status", strStatus.ToString());
                        sqlCmd.Parameters.AddWithValue("@Severities", strSeverity.ToString());
                        sqlCmd.Parameters.AddWithValue("@ProductID", productId);
                        sqlCmd.Parameters.AddWithValue("@AlertTypeID", productAlertId);
                        conn.Open();

                        // Each row is turned into an Alert by CreateAlert, which also queries that
                        // alert's workstations.
                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            alert = CreateAlert(dataReader);
                            alertHistoryList.Add(alert);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure part way through returns the alerts read so far.
                        Tracer.Error("Got Exception in Get AlertsHistory", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }

            }
            return alertHistoryList;
        }

        /// <summary>
        /// Retrieves all alerts which are generated between specified start and end dates
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>Returns the alert's which are generated between start date and end date</returns>
        internal List<Alert> GetAlertsByDateRange(DateTime startDate, DateTime endDate)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Clamped for the same reason as in DeleteAlertsOlderThanDate, but only on the outer
            // bound of each date.
            if (startDate < SqlDateTime.MinValue.Value)
            {
                startDate = SqlDateTime.MinValue.Value;
            }

            if (endDate > SqlDateTime.MaxValue.Value)
            {
                endDate = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;

            if (CheckDataBase())
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByDateRange", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@dtStartDate", startDate);
                        sqlCmd.Parameters.AddWithValue("@dtEndDate", endDate);
                        conn.Open();

                        // Each row becomes a full Alert with its workstations through CreateAlert.
                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            alert = CreateAlert(dataReader);
                            alertIds.Add(alert);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in Get Alerts By DateRange", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Retrieves all alerts newer than specified date.
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>Returns list of alerts newer than specified date.</returns>
        internal List<Alert> GetAlertsNewerThanDate(DateTime date)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            // Clamped into the SqlDateTime range so the datetime parameter cannot overflow.
            if (date < SqlDateTime.MinValue.Value)
            {
                date = SqlDateTime.MinValue.Value;
            }
            else if (date > SqlDateTime.MaxValue.Value)
            {
                date = SqlDateTime.MaxValue.Value;
            }

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;

            // No CheckDataBase call here; a connection failure lands in the catch below and yields
            // an empty list.
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByNewerThanDate", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.AddWithValue("@dtDate", date);
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        alert = CreateAlert(dataReader);
                        alertIds.Add(alert);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get Alerts NewerThanDate", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Retrieves all alerts whose status equals with the specified status
        /// </summary>
        /// <param name="status">Status</param>
        /// <returns>Returns list of alerts whose status equals with the specified status</returns>
        internal List<Alert> GetAlertsByStatus(Alert.EStatus status)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByStatus", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    // The numeric value of the status is sent, matching the ids stored by
                    // InsertAlert and UpdateAlertStatus.
                    sqlCmd.Parameters.AddWithValue("@AlertStatus", (int)status);
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        alert = CreateAlert(dataReader);
                        alertIds.Add(alert);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get Alerts By Status", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Retrieves all alerts whose severity equals with the specified severity
        /// </summary>
        /// <param name="severity">Severity</param>
        /// <returns>Returns list of alerts whose severity equals with the specified severity</returns>
        internal List<Alert> GetAlertsBySeverity(AlertModel.ESeverity severity)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsBySeverity", conn);

                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    // The numeric value of the severity is sent as the severity id.
                    sqlCmd.Parameters.AddWithValue("@AlertSeverityId", (int)severity);
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        alert = CreateAlert(dataReader);
                        alertIds.Add(alert);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get Alerts By Severity", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Retrieves all alerts whose owner equals with the specified user
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <returns>Returns list of alerts whose owner equals with the specified owner</returns>
        internal List<Alert> GetAlertsByOwner(User owner)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByOwner", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    // A null owner throws here inside the try, so it is traced and an empty list
                    // is returned; only the owner name is sent, not the user object.
                    sqlCmd.Parameters.AddWithValue("@OwnerName", owner.Name);
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        alert = CreateAlert(dataReader);
                        alertIds.Add(alert);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get Alerts By Owner", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertIds;
        }

        /// <summary>
        /// Retrieves all alerts of an workstation
        /// </summary>
        /// <param name="workstationIds">Workstation Id's</param>
        /// <returns>Returns all alert very specific to specified workstation</returns>
        internal List<Alert> GetAlertsByWorkstations(List<WorkstationId> workstationIds)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alertList = new List<Alert>();
            Alert alert = null;
            // A null or empty list returns an empty result without touching the database.
            if (workstationIds != null && workstationIds.Count > 0)
            {
                // A different prefix from the alert-id tables, but the same GUID suffix keeps each
                // call's name distinct.
                string tmpTableName = MakeTmpTableName(@"AlertMachines");
                // Duplicate workstation ids throw here, outside the try, because the MachineId
                // column is unique.
                DataTable dataOfWorkstationId = MakeTableFromList(tmpTableName, workstationIds);


                SqlConnection conn = null;
                try
                {
                    using (conn = CreateSqlConnection())
                    {
                        SqlBulkCopy bulkCpyObj = GetBulkCpyObj(conn, tmpTableName);

                        StringBuilder cmdCreateTempTable = new StringBuilder(128);
                        // uniqueidentifier matches the Guid column built by MakeTableFromList, and
                        // MachineId matches its column name.
                        cmdCreateTempTable.AppendFormat(@"CREATE TABLE #{0} (MachineId uniqueidentifier PRIMARY KEY)", tmpTableName);
                        SqlCommand createTmpTableCmd = SqlClientFactory.CreateCommand(cmdCreateTempTable.ToString(), conn);

                        conn.Open();
                        createTmpTableCmd.ExecuteNonQuery();
                        // The table must exist before this write, which is why the create command
                        // runs first on the same open connection.
                        bulkCpyObj.WriteToServer(dataOfWorkstationId);

                        SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByWorkstations", conn);
                        sqlCmd.CommandType = CommandType.StoredProcedure;

                        // The bare table name is passed here under the parameter name
                        // @tempTableName.
                        sqlCmd.Parameters.AddWithValue("@tempTableName", tmpTableName);

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        while (dataReader.Read())
                        {
                            AlertId alertId = new AlertId(Convert.ToInt64(dataReader["AlertId"]));
                            if (alertId != null)
                            {
                                // Each id found triggers GetAlertById, which runs a database
                                // check, the alert query and a machine query on further
                                // connections while this reader stays open.
                                alert = GetAlertById(alertId);
                                alertList.Add(alert);
                            }
                        }

                        conn.Close();
                        // Nulled so the finally block skips the close; the using statement still
                        // disposes the connection.
                        conn = null;
                    }
                }
                catch (Exception e)
                {
                    // A failure after some alerts were added returns that partial list.
                    Tracer.Error("Got Exception in Get Alerts By Workstations", e);
                }
                finally
                {
                    if (conn != null && conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                        conn = null;
                    }
                }
            }

            return alertList;
        }

        /// <summary>
        /// Gets an SqlBulkCopy object which is initialized to write to a temp table in the database
        /// </summary>
        /// <param name="conn">SqlConnection</param>
        /// <returns>Returns the SqlBulkCopy object</returns>
        protected SqlBulkCopy GetBulkCpyObj(SqlConnection conn, string tmpTableName)
        {
            SqlBulkCopy bulkCpyObj = new SqlBulkCopy(conn);
            // The '#' prefix makes the destination the connection-local temp table created by the
            // caller under the same name.
            bulkCpyObj.DestinationTableName = @"#" + tmpTableName;

            return bulkCpyObj;
        }

        /// <summary>
        /// Takes a table name and a guid(i.e tableId) and combines them together to form table name.
        /// </summary>
        /// <param name="tblName">Table name</param>
        /// <returns>New Table name</returns>
        protected string MakeTmpTableName(string tblName)
        {
            StringBuilder tmpTblName = new StringBuilder(tblName, 80);
            tmpTblName.Append(@"_");
            // The GUID's default text form has 36 characters with four hyphens; for "AlertIds" the
            // result is 9 + 36 = 45 characters.
            tmpTblName.Append(Guid.NewGuid());
            // Hyphens are not allowed in an unquoted identifier, so they become underscores before
            // the name is used in CREATE TABLE.
            tmpTblName = tmpTblName.Replace('-', '_');
            // SQL Server limits local temp table names to 116 characters; the 80 given to the
            // StringBuilder is only its starting capacity.
            if (tmpTblName.Length > 116)
            {
                // The generated name is passed as the parameter-name argument of the exception.
                throw new ArgumentOutOfRangeException(tmpTblName.ToString(), @"The name for temporary table is too long. Max. length is 116 characters.");
            }
            return tmpTblName.ToString();
        }

        /// <summary>
        /// Converts list of AlertIds into a DataTable with a single column
        /// </summary>
        /// <param name="tableName">tale name</param>
        /// <param name="items">list of Alert Ids</param>
        /// <returns>Returns the DataTable</returns>
        private DataTable MakeTable(string tableName, IEnumerable<AlertId> items)
        {
            // The DataTable's own name is not used by the bulk copy, which writes to the
            // destination set in GetBulkCpyObj.
            DataTable idInfo = new DataTable(tableName);

            DataColumn dc = new DataColumn(@"AlertId");
            dc.DataType = typeof(long);
            // Unique and non-null mirror the primary key of the temp table, so duplicates fail
            // here as a ConstraintException before reaching the server.
            dc.Unique = true;
            dc.AllowDBNull = false;
            idInfo.Columns.Add(dc);

            // A null items sequence or a null AlertId inside it throws here.
            foreach (AlertId id in items)
            {
                DataRow dr = idInfo.NewRow();
                dr[@"AlertId"] = id.Value;
                idInfo.Rows.Add(dr);
            }
            return idInfo;
        }

        /// <summary>
        /// Converts list of WorkstationIds into a DataTable with a single column
        /// </summary>
        /// <param name="tableName">tale name</param>
        /// <param name="items">list of workstation Ids</param>
        /// <returns>Returns the DataTable</returns>
        protected DataTable MakeTableFromList(string tableName, List<WorkstationId> items)
        {
            DataTable newTable = new DataTable(tableName);

            DataColumn dc = new DataColumn(@"MachineId");
            // Resolves to the Guid type so the column matches the uniqueidentifier column of the
            // temp table.
            dc.DataType = System.Type.GetType(@"System.Guid");
            dc.Unique = true;
            dc.AllowDBNull = false;
            newTable.Columns.Add(dc);

            foreach (WorkstationId id in items)
            {
                DataRow dr = newTable.NewRow();
                // The row value is the workstation's guid field; a duplicate guid throws because
                // the column is unique.
                dr[@"MachineId"] = id.guid;
                newTable.Rows.Add(dr);
            }
            return newTable;
        }

        /// <summary>
        /// Retrieves all alerts whose alert model equals with the specified alert model
        /// </summary>
        /// <param name="id">Alert model id</param>
        /// <returns>Returns list of alerts whose alert model equals with the specified alert model</returns>
        internal List<Alert> GetAlertsByModel(AlertModelId id)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            List<Alert> alertIds = new List<Alert>();
            Alert alert = null;
            int productId = 0;
            // Called outside the try, so a null id throws to the caller; an unknown product gives
            // 0 and an empty list.
            productId = GetProductId(id.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsByModel", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", id.AlertTypeId);
                        conn.Open();

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        // Each model alert becomes a full Alert through CreateAlert, including its
                        // workstation query.
                        while (dataReader.Read())
                        {
                            alert = CreateAlert(dataReader);
                            alertIds.Add(alert);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in Get Alerts By Model", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Get Alerts By Model.");
            }
            return alertIds;
        }

        /// <summary>
        /// Reports whether the procedure returns at least one row for the model's product id and
        /// alert type id; an unknown product or any exception gives false.
        /// </summary>
        private bool CheckAlertModelExists(AlertModelId alertModelId)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool alertModelExists = false;
            int productId = 0;
            productId = GetProductId(alertModelId.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("CheckAlertModelExist", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", alertModelId.AlertTypeId);
                        conn.Open();

                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        // Only the presence of rows matters; no column is read.
                        if (dataReader.HasRows)
                        {
                            alertModelExists = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in CheckAlertModelExists", e);
                    }
                }
            }
            return alertModelExists;
        }

        /// <summary>
        /// Stores a new alert model with its owner, severity, texts and action list, and returns
        /// true only when the database is reachable, the model is not yet stored, the product is
        /// known and the procedure runs without an exception.
        /// </summary>
        internal bool AddAlertModel(AlertModel alertModel)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool exitStatus = false;
            exitStatus = CheckDataBase();
            if (exitStatus)
            {
                // Reset so a reachable database alone does not count as success.
                exitStatus = false;

                // An existing model is left unchanged and false is returned; UpdateAlertModel
                // handles changes.
                if (!CheckAlertModelExists(alertModel.AlertModelId))
                {
                    int ownerTypeId = 2;
                    // Decided by the owner's runtime type: a LoadinUser owner sends 1, any other
                    // owner sends 2.
                    if (alertModel.Owner is LoadinUser)
                    {
                        ownerTypeId = 1;
                    }

                    StringBuilder actionList = new StringBuilder();
                    // Enum.GetValues lists the action types in ascending numeric order, so the
                    // encoded list always follows that order whatever order the actions were added
                    // in.
                    foreach (AlertBehaviour.EActionType alertTypeValue in Enum.GetValues(typeof(AlertBehaviour.EActionType)))
                    {
                        if (alertModel.AlertBehaviour.ContainsAction(alertTypeValue))
                        {
                            actionList.Append((int)alertTypeValue);
                            //Append destinations if any
                            IList<string> destinations = null;
                            // Each action is encoded as its number, then ':' and comma-joined
                            // destinations when it has any, then ';'; for example action 1 with
                            // destinations d1 and d2 plus action 2 without any gives "1:d1,d2;2"
                            // after the trim below.
                            if (alertModel.AlertBehaviour.TryGetDestinations(alertTypeValue, out destinations) && destinations != null && destinations.Count > 0)
                            {
                                List<string> destinationList = new List<string>(destinations);
                                if (destinations != null && destinationList.Count > 0)
                                {
                                    actionList.Append(@":");
                                    actionList.Append(string.Join(@",", destinationList.ToArray()));
                                }
                            }
                            actionList.Append(@";");
                        }
                    }

                    if (actionList.Length > 0)
                    {
                        // Removes the trailing ';' so the last entry is not followed by an empty
                        // one; a behaviour with no actions sends an empty string.
                        actionList.Remove(actionList.Length - 1, 1);
                    }

                    // Identifies this server by its configured machine id, sent as text.
                    string serverId = ServerConfig.Instance.MachineId.ToString();
                    int productId = 0;
                    productId = GetProductId(alertModel.AlertModelId.ProductId);
                    if (productId > 0)
                    {
                        using (SqlConnection conn = CreateSqlConnection())
                        {
                            SqlCommand sqlCmd = SqlClientFactory.CreateCommand("AddAlertModel", conn);
                            try
                            {
                                sqlCmd.CommandType = CommandType.StoredProcedure;
                                sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                                sqlCmd.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                                sqlCmd.Parameters.AddWithValue("@OwnerTypeId", ownerTypeId);
                                sqlCmd.Parameters.AddWithValue("@ServerId", serverId);
                                sqlCmd.Parameters.AddWithValue("@UserName", alertModel.Owner.Name);
                                sqlCmd.Parameters.AddWithValue("@AlertSeverityId", (int)alertModel.Severity);
                                sqlCmd.Parameters.AddWithValue("@AlertDefinitionShortName", alertModel.ShortName);
                                sqlCmd.Parameters.AddWithValue("@AlertDefinitionDescription", alertModel.LongDescription);
                                sqlCmd.Parameters.AddWithValue("@AlertActionTypeId", actionList.ToString());

                                conn.Open();
                                sqlCmd.ExecuteNonQuery();
                                exitStatus = true;
                            }
                            catch (Exception e)
                            {
                                Tracer.Error("Got Exception in Add AlertModel", e);
                            }
                            finally
                            {
                                conn.Close();
                            }
                        }
                    }
                    else
                    {
                        // When the runtime type is AlertsReportingDataStoreaAccess, a missing
                        // product is only traced at trace level instead of as an error.
                        if (this is AlertsReportingDataStoreaAccess)
                        {
                            Tracer.Trace(@"Product not found in AddAlertModel. Normalized alert model id: " + alertModel.AlertModelId.ToString(true));
                        }
                        else
                        {
                            Tracer.Error(@"Product not found in AddAlertModel. Normalized alert model id: " + alertModel.AlertModelId.ToString(true));
                        }
                    }
                }
            }
            return exitStatus;
        }

        /// <summary>
        /// Deletes a stored model by product id and alert type id; false when the model does not
        /// exist, the product is unknown or the procedure throws.
        /// </summary>
        internal bool DeleteAlertModel(AlertModelId id)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool exitStatus = false;
            int productId = 0;

            // This check resolves the product id once, and the line below resolves it again on
            // another connection.
            if (!CheckAlertModelExists(id))
                return false;

            productId = GetProductId(id.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("DeleteAlertModel", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", id.AlertTypeId);

                        conn.Open();
                        sqlCmd.ExecuteNonQuery();
                        exitStatus = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in Delete AlertModel", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Delete Alert Model.");
            }

            return exitStatus;
        }

        /// <summary>
        /// Updates the stored definition fields of an existing model and returns false when it does
        /// not exist; the behaviour's actions are not sent here.
        /// </summary>
        internal bool UpdateAlertModel(AlertModel alertModel)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool exitStatus = false;
            // Unlike AddAlertModel there is no CheckDataBase call; an unreachable database makes
            // this check return false.
            if (!CheckAlertModelExists(alertModel.AlertModelId))
            {
                return false;
            }
            // Uses the same owner type rule as AddAlertModel, so both methods store the same value
            // for the same owner.
            int ownerTypeId = 2;
            if (alertModel.Owner is LoadinUser)
            {
                ownerTypeId = 1;
            }

            string serverId = ServerConfig.Instance.MachineId.ToString();
            int productId = 0;
            productId = GetProductId(alertModel.AlertModelId.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("UpdateAlertModel", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                        sqlCmd.Parameters.AddWithValue("@OwnerTypeId", ownerTypeId);
                        sqlCmd.Parameters.AddWithValue("@ServerId", serverId);
                        sqlCmd.Parameters.AddWithValue("@UserName", alertModel.Owner.Name);
                        sqlCmd.Parameters.AddWithValue("@AlertSeverityId", (int)alertModel.Severity);
                        sqlCmd.Parameters.AddWithValue("@AlertDefinitionShortName", alertModel.ShortName);
                        sqlCmd.Parameters.AddWithValue("@AlertDefinitionDescription", alertModel.LongDescription);

                        conn.Open();
                        sqlCmd.ExecuteNonQuery();
                        exitStatus = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in Update AlertModel", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in Update alert model");
            }

            return exitStatus;
        }

        /// <summary>
        /// Sends one action type and its destination text for an existing model to
        /// UpdateAlertModelDestinations; false when the model is missing, the product is unknown or
        /// the procedure throws.
        /// </summary>
        internal bool UpdateAlertModelDestinations(AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            bool exitStatus = false;
            if (!CheckAlertModelExists(alertModel.AlertModelId))
            {
                return false;
            }
            int productId = 0;
            productId = GetProductId(alertModel.AlertModelId.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("UpdateAlertModelDestinations", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", alertModel.AlertModelId.AlertTypeId);
                        // The enum value itself is passed rather than an int cast as in the other
                        // methods.
                        sqlCmd.Parameters.AddWithValue("@AlertActionTypeId", alertActionTypeId);
                        // The destination text is stored as given; GetAlertModelBehaviour later
                        // splits it on commas, semicolons and spaces.
                        sqlCmd.Parameters.AddWithValue("@ActionDestinationDescription", actionDestinationDescription);

                        conn.Open();
                        sqlCmd.ExecuteNonQuery();
                        exitStatus = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in Update AlertModel", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in AlertDataStoreAccess.UpdateAlertModelDestinations");
            }
            return exitStatus;
        }

        /// <summary>
        /// Loads every stored model, and for each row resolves the product id again and loads its
        /// behaviour, so each model costs two further connections.
        /// </summary>
        public List<AlertModel> GetAlertModels()
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            AlertBehaviour alertBehaviour = null;
            AlertModel.ESeverity severityId;
            List<AlertModel> alertModelList = new List<AlertModel>();
            AlertModel alertModel = null;

            if (CheckDataBase())
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertModels", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        conn.Open();
                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();

                        while (dataReader.Read())
                        {
                            // The product GUID comes back as text and is rebuilt into a ProductId,
                            // which GetProductId then maps back to the integer id needed for the
                            // behaviour query.
                            ProductId productGuid = new ProductId(dataReader["ProductGuid"].ToString());
                            int productAlertId = Convert.ToInt32(dataReader["ProductAlertId"]);
                            User user = new User(dataReader["UserName"].ToString());
                            severityId = (AlertModel.ESeverity)Convert.ToInt32(dataReader["AlertSeverityId"]);
                            string shortName = dataReader["AlertDefinitionShortName"].ToString();
                            string longDescription = dataReader["AlertDefinitionDescription"].ToString();

                            int productId = 0;
                            productId = GetProductId(productGuid);
                            if (productId > 0)
                            {
                                alertBehaviour = GetAlertModelBehaviour(productId, productAlertId);
                            }
                            else
                            {
                                Tracer.Error("Product not found in database");
                            }
                            // Every row produces a model even when the product lookup failed.
                            alertModel = new AlertModel(productGuid, productAlertId, user, severityId, shortName, longDescription, alertBehaviour);
                            alertModelList.Add(alertModel);

                        }
                    }
                    catch (Exception e)
                    {
                        // A failure part way through returns the models read so far.
                        Tracer.Error("Got Exception in GetAlertModels", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return alertModelList;
        }

        /// <summary>
        /// Rebuilds a model's AlertBehaviour from its action rows, one row per action type with an
        /// optional destination string; an empty behaviour is returned when there are no rows or
        /// the query fails.
        /// </summary>
        private AlertBehaviour GetAlertModelBehaviour(int ProductId, int AlertTypeId)
        {
            AlertBehaviour alertBehaviour = new AlertBehaviour();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertModelBehaviour", conn);

                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.AddWithValue("@ProductId", ProductId);
                    sqlCmd.Parameters.AddWithValue("@ProductAlertId", AlertTypeId);
                    conn.Open();
                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            string alertType = dataReader["AlertActionTypeId"].ToString();

                            string destinations = dataReader["ActionDestinationDescription"].ToString();
                            string[] emailArray = null;
                            if (!string.IsNullOrEmpty(destinations))
                            {
                                // Splits on commas, semicolons and spaces and drops empty pieces,
                                // so "d1; d2" gives d1 and d2; this also accepts the comma-joined
                                // form AddAlertModel writes.
                                emailArray = destinations.Split(m_emailSeparators, StringSplitOptions.RemoveEmptyEntries);
                            }

                            if (!string.IsNullOrEmpty(alertType))
                            {
                                // Enum.Parse accepts numeric text such as "2" as well as names; an
                                // unknown value throws, which the catch traces, leaving the
                                // actions added so far.
                                AlertBehaviour.EActionType alertEnum = (AlertBehaviour.EActionType)Enum.Parse(typeof(AlertBehaviour.EActionType), alertType);
                                if (emailArray != null && emailArray.Length > 0)
                                {
                                    foreach (string email in emailArray)
                                    {
                                        // Each destination is added as its own entry for the same
                                        // action type.
                                        alertBehaviour.AddAction(alertEnum, email);
                                    }
                                }
                                else
                                {
                                    // An action with no destinations is still recorded, with an
                                    // empty destination.
                                    alertBehaviour.AddAction(alertEnum, string.Empty);
                                }
                            }//end of if
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get AlertModelBehaviour", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return alertBehaviour;
        }

        /// <summary>
        /// Fetches one model by product GUID and alert type id and loads its behaviour; null when
        /// the product is unknown, no row matches, or the query fails.
        /// </summary>
        internal AlertModel GetAlertModelById(AlertModelId modelId)
        {
            Tracer.Trace(MethodBase.GetCurrentMethod().Name + " entered.");

            AlertModel.ESeverity StatusId;
            AlertModel alertModel = null;
            int productId = 0;
            productId = GetProductId(modelId.ProductId);
            if (productId > 0)
            {
                using (SqlConnection conn = CreateSqlConnection())
                {
                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertModelById", conn);
                    try
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.AddWithValue("@ProductId", productId);
                        sqlCmd.Parameters.AddWithValue("@ProductAlertId", modelId.AlertTypeId);
                        conn.Open();
                        SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                        // If several rows are returned the last one wins.
                        while (dataReader.Read())
                        {
                            ProductId productGuid = new ProductId(dataReader["ProductGuid"].ToString());
                            int productAlertId = Convert.ToInt32(dataReader["ProductAlertId"]);
                            User owner = new User(dataReader["UserName"].ToString());
                            StatusId = (AlertModel.ESeverity)Convert.ToInt32(dataReader["AlertSeverityId"]);
                            string shortName = dataReader["AlertDefinitionShortName"].ToString();
                            string longDescription = dataReader["AlertDefinitionDescription"].ToString();
                            // Behaviour is loaded with the requested alert type id and the
                            // resolved product id, on a further connection opened while this
                            // reader is open.
                            AlertBehaviour alertBehaviour = GetAlertModelBehaviour(productId, modelId.AlertTypeId);
                            alertModel = new AlertModel(productGuid, productAlertId, owner, StatusId, shortName, longDescription, alertBehaviour);

                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Error("Got Exception in GetAlertModelById", e);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            else
            {
                Tracer.Error("Product not found in GetAlert Model By Id.");
            }
            return alertModel;
        }

        #region Protected members

        /// <returns>New SqlConnection</returns>
        protected virtual SqlConnection CreateSqlConnection()
        {
            // Virtual, so a derived class can supply a different connection; every query in this
            // class gets its connections from here.
            return SqlClientFactory.CreateConnection();
        }

        /// <summary>
        /// Gets computer Names of  specified AlertId
        /// </summary>
        /// <param name="alertId">Alert id</param>
        /// <returns>Returns the computer names</returns>
        internal virtual List<string> GetAlertMachineNames(AlertId alertId)
        {
            // Returns an empty list when the alert has no machines or the query fails.
            List<string> machineNames = new List<string>();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertMachineNames", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.AddWithValue("@alertId", alertId.Value);
                    // A fixed table name is passed to the procedure as text.
                    sqlCmd.Parameters.AddWithValue("@coreTableName", @"tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status");

                    conn.Open();
                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();

                    if (dataReader.HasRows)
                    {
                        while (dataReader.Read())
                        {
                            machineNames.Add(dataReader["MachineName"].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get AlertMachines", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return machineNames;
        }
        /// <summary>
        /// Gets  workstations Ids of specified AlertId 
        /// </summary>
        /// <param name="id">Alert id</param>
        /// <returns>Returns the list of id</returns>
        protected List<WorkstationId> GetAlertMachines(AlertId id)
        {
            // Reads the workstation ids stored for one alert; CreateAlert calls this for every
            // alert it builds.
            List<WorkstationId> machineIds = new List<WorkstationId>();
            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetMachinesByAlertId", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    sqlCmd.Parameters.AddWithValue("@AlertId", id.Value);
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // The column is read through MachineIdColumnName, so a derived class that
                        // overrides it changes both this read and the insert batch below.
                        WorkstationId machineId = new WorkstationId(dataReader[MachineIdColumnName].ToString());
                        machineIds.Add(machineId);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in Get AlertMachines", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return machineIds;
        }

        /// <summary>
        /// Creates the Insert Query for the tblAlertMachines table
        /// </summary>
        /// <param name="alertId">AlertId</param>
        /// <param name="wksList">list of workstation guids</param>
        /// <returns>Returns a Query</returns>
        protected string GetAlertMachinesInsertQuery(int alertId, IList<WorkstationId> wksList)
        {
            StringBuilder sb = new StringBuilder();
            // An empty or null list yields an empty string.
            if (wksList != null && wksList.Count > 0)
            {
                foreach (WorkstationId wksID in wksList)
                {
                    // Produces one EXEC per workstation with the values written into the text; for
                    // alert 7 and two workstations the batch holds two EXEC statements that differ
                    // only in the guid.
                    sb.AppendFormat(@" EXEC [dbo].[AddAlertMachines] @AlertId = {0}, @{1} = '{2}'", alertId, MachineIdColumnName, wksID.guid);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Resolves a product GUID to its integer id through the GetProductId procedure; 0 means
        /// not found, and also results from any exception, including a null productGuid.
        /// </summary>
        protected int GetProductId(ProductId productGuid)
        {
            int productId = 0;

            using (SqlConnection conn = CreateSqlConnection())
            {
                SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetProductId", conn);
                try
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    // The GUID is sent as its string form.
                    sqlCmd.Parameters.AddWithValue("@ProductGuid", productGuid.ToString());
                    conn.Open();

                    SqlDataReader dataReader = (SqlDataReader)sqlCmd.ExecuteReader();
                    // With several rows the last one wins; with none the id stays 0.
                    while (dataReader.Read())
                    {
                        productId = Convert.ToInt32(dataReader["ProductId"]);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Error("Got Exception in GerProductId", e);
                }
                finally
                {
                    conn.Close();
                }
            }
            return productId;
        }

        /// <summary>
        /// Returns true only if a new connection can be opened; the exception from a failed open is
        /// swallowed without tracing, and the connection is closed either way.
        /// </summary>
        protected bool CheckDataBase()
        {
            bool exitStatus = false;
            SqlConnection conn = null;
            try
            {
                conn = CreateSqlConnection();
                conn.Open();
                exitStatus = true;
            }
            catch
            {
            }
            finally
            {
                conn.Close();
            }
            return exitStatus;
        }

        /// <summary>
        /// Builds an Alert from the reader's current row, which the caller must have positioned
        /// with Read; it runs GetAlertMachines on a separate connection, so each alert built costs
        /// one extra query.
        /// </summary>
        protected Alert CreateAlert(SqlDataReader reader)
        {
            Alert alert = null;
            // HasRows describes the whole result, not the current row, so it only guards an empty
            // result.
            if (reader.HasRows)
            {
                // The AlertId column is read here and again below for the Alert itself.
                List<WorkstationId> wksIds = GetAlertMachines(new AlertId(Convert.ToInt64(reader[@"AlertId"])));
                AlertInfo alertInfo = new AlertInfo(
                                            new AlertModelId(
                                                new ProductId(reader[@"ProductGuid"].ToString()),
                                                Convert.ToInt32(reader[@"ProductAlertId"])
                                                ), wksIds, reader[@"AlertDescription"].ToString());
                // The stored status number is cast back to Alert.EStatus, so the database must use
                // the enum's numbering.
                Alert.EStatus status = (Alert.EStatus)Convert.ToInt32(reader[@"AlertStatusId"]);
                // LogTime is cast directly, so the column must hold a non-null datetime or the
                // cast throws.
                alert = new Alert(new AlertId(Convert.ToInt64(reader[@"AlertId"])), alertInfo, (DateTime)reader[@"LogTime"]);
                alert.Status = status;
            }


            return alert;
        }

        /// <summary>
        /// Virtual, so a derived class can log through its own tracer; by default all instances
        /// share the static one.
        /// </summary>
        protected virtual Tracing Tracer
        {
            get { return g_tracer; }
        }

        /// <summary>
        /// Virtual column and parameter name for machine ids, read by GetAlertMachines and written
        /// into GetAlertMachinesInsertQuery.
        /// </summary>
        protected virtual string MachineIdColumnName
        {
            get { return @"MachineId"; }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Static, so every instance of this class that does not override Tracer writes to this one
        /// tracer.
        /// </summary>
        private static Tracing g_tracer = new Tracing(@"CoreServer", @"AlertsManager");
        /// <summary>
        /// Separators used by GetAlertModelBehaviour to split a stored destination string into
        /// single destinations.
        /// </summary>
        private char[] m_emailSeparators = { ',', ';', ' ' };
        #endregion

    }
}
