/*
 * Reads alerts from the reporting database instead of the main one, reusing the base class's alert
 * operations with the reporting connection string and the workstation-guid column.
 * GetAlertsHistory clamps the date range to what SQL Server datetime accepts and passes status and
 * severity filters as comma-separated integer lists. When workstations are given, it loads them
 * into a temporary table and gives the procedure that table's name. Those rows yield alert ids,
 * which are read through GetAlertById after the connection closes; otherwise alerts are built
 * straight from the rows. Errors are traced, and whatever was collected is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using SqlClientFactory = Obvilix.Console.DataStore.SqlClientFactory;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// The same alert operations on the reporting database, whose procedures name a machine by
    /// its workstation guid.
    /// </summary>
    public class AlertsReportingDataStoreaAccess : AlertsDataStoreAccess
    {
        /// <summary>
        /// Every inherited operation that opens its connection here runs against the reporting
        /// database.
        /// </summary>
        protected override SqlConnection CreateSqlConnection()
        {
            return new SqlConnection(ServerConfig.Instance.DataStore.RDBConnectionString);
        }

        /// <summary>
        /// The name that inherited code uses for the machine id column; in the reporting database
        /// that column is the workstation guid.
        /// </summary>
        protected override string MachineIdColumnName
        {
            get { return @"WorkstationGuid"; }
        }

        /// <summary>
        /// The reporting procedure also filters by workstations, handed over in a temporary table;
        /// it then returns only the ids of the alerts, which are read one by one.
        /// </summary>
        internal List<Alert> GetAlertsHistory(DateTime startDate, DateTime endDate, List<Alert.EStatus> Status, List<AlertModel.ESeverity> Severity, AlertModelId alertModelID, List<WorkstationId> wksList)
        {
            List<Alert> alerts = new List<Alert>();
            // A failed database check returns the empty list, with nothing traced.
            if (!CheckDataBase())
            {
                return alerts;
            }

            // A null or empty list means no workstation filter, so no table is made and the
            // procedure gets an empty table name.
            bool byWorkstations = wksList != null && wksList.Count > 0;
            string tmpTableName = byWorkstations ? MakeTmpTableName(@"AlertMachines") : string.Empty;
            // With no model, 0 goes to the procedure for both product and alert type.
            int productId = alertModelID != null ? GetProductId(alertModelID.ProductId) : 0;
            List<AlertId> alertIds = new List<AlertId>();

            using (SqlConnection conn = CreateSqlConnection())
            {
                try
                {
                    conn.Open();
                    if (byWorkstations)
                    {
                        // The # prefix makes a temporary table that lives only as long as this
                        // connection, so creating it, bulk-copying into it and running the
                        // procedure must all use conn.
                        SqlClientFactory.CreateCommand(string.Format(@"CREATE TABLE #{0} (MachineId uniqueidentifier PRIMARY KEY)", tmpTableName), conn).ExecuteNonQuery();
                        GetBulkCpyObj(conn, tmpTableName).WriteToServer(MakeTableFromList(tmpTableName, wksList));
                    }

                    SqlCommand sqlCmd = SqlClientFactory.CreateCommand("GetAlertsHistory", conn);
                    sqlCmd.CommandType = CommandType.StoredProcedure;
                    // SqlDateTime covers a narrower range than DateTime, so a start of
                    // DateTime.MinValue becomes SqlDateTime.MinValue instead of failing the call;
                    // the end is clamped to SqlDateTime.MaxValue the same way.
                    sqlCmd.Parameters.AddWithValue("@dtStartDate", startDate < System.Data.SqlTypes.SqlDateTime.MinValue.Value ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : startDate);
                    sqlCmd.Parameters.AddWithValue("@dtEndDate", endDate > System.Data.SqlTypes.SqlDateTime.MaxValue.Value ? System.Data.SqlTypes.SqlDateTime.MaxValue.Value : endDate);
                    // A null or empty list gives "", and statuses whose values are 1 and 3 give
                    // "1,3"; severities below are joined the same way.
                    sqlCmd.Parameters.AddWithValue("@Status", string.Join(",", (Status ?? new List<Alert.EStatus>()).Select(status => (int)status)));
                    sqlCmd.Parameters.AddWithValue("@Severities", string.Join(",", (Severity ?? new List<AlertModel.ESeverity>()).Select(severity => (int)severity)));
                    sqlCmd.Parameters.AddWithValue("@ProductID", productId);
                    sqlCmd.Parameters.AddWithValue("@AlertTypeID", alertModelID != null ? alertModelID.AlertTypeId : 0);
                    sqlCmd.Parameters.AddWithValue("@tempTableName", tmpTableName);

                    using (SqlDataReader dataReader = sqlCmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // With a workstation table only the AlertId column is read; the full
                            // alerts are read after the reader and connection are closed.
                            if (byWorkstations)
                            {
                                alertIds.Add(new AlertId(Convert.ToInt64(dataReader["AlertId"])));
                            }
                            else
                            {
                                alerts.Add(CreateAlert(dataReader));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // After an exception, the alerts and ids gathered before it are still
                    // returned.
                    Tracer.Error("Got Exception in Get AlertsHistory", e);
                }
            }

            // Ids whose alert cannot be read come back null and are dropped.
            alerts.AddRange(alertIds.Select(GetAlertById).Where(alert => alert != null));
            return alerts;
        }
    }
}

// AlertsManager.Server.cs names this namespace; the tracer it uses is Obvilix.Console.Common.Tracing.
namespace Obvilix.Common.Tracing
{
}
