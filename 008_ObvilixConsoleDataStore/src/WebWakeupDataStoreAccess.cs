/*
 * Reads the managed workstations of the core status table for this server as DataTable rows.
 * GetManagedWorkstations picks a filter-specific reader; most of these send the SELECT built by
 * GetAllManagedWorkstationsQueryStr to a stored procedure along with the filter value. It then
 * wraps any failure through PropagateDSAHException and keeps only this server's rows with
 * FilterTableByServer. GetInstalledManagedWorkstations runs its own query joined with the log
 * events table and answers failures with an empty table instead of throwing. The constructor
 * builds the column names once from the core table name, and all queries share them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    public class WebWakeupDataStoreAccess : DataStoreAccessDecorator
    {
        /// <summary>
        /// Bit mask tested against the status flags column: a row whose flags contain all its bits
        /// gets Relay 1, otherwise 0.
        /// </summary>
        private const int RelayEnabledFlag = 134217728;
        /// <summary>
        /// Last core event ids that drop a workstation from the managed lists; both queries use the
        /// shutdown id, but only GetAllManagedWorkstationsQueryStr uses the cannot-connect id.
        /// </summary>
        private const int CoreShutdownEvent = 1302;
        private const int CannotConnectToCoreEvent = 1400;

        /// <summary>
        /// The column names below are the core table name plus a suffix, set in the constructor;
        /// MachineId and Relay are bare names.
        /// </summary>
        private string m_coreTableName;
        private string m_MachineId;
        private string m_MachineName;
        private string m_IPAddresses;
        private string m_MACAddresses;
        private string m_WksAgentLastEvent;
        private string m_IsDiscovered;
        private string m_Relay;
        private string m_StatusFlags;
        private string m_ServerIdColumnName;
        private string m_ServerIdFilterQuery;
        private string m_CoreVersion;
        

        Tracing m_tracing = new Tracing("CoreConsole", "WebWakeupDataStoreAccess");      

        public WebWakeupDataStoreAccess()
            : base(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
        {
            m_coreTableName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status";
            m_MachineId = "MachineId";
            m_MachineName = m_coreTableName + "_MachineName";
            m_IPAddresses = m_coreTableName + "_IpAddresses";
            m_MACAddresses = m_coreTableName + "_MacAddresses";
            m_WksAgentLastEvent = m_coreTableName + "_LastCoreEvent";
            m_IsDiscovered = m_coreTableName + "_IsDiscovered";
            m_StatusFlags = m_coreTableName + "_StatusFlags";
            m_ServerIdColumnName = m_coreTableName + "_ServerId";
            m_Relay = "Relay";
            m_CoreVersion = m_coreTableName + "_Version";
            // Fixed at construction from ServerConfig, so this instance does not see a later
            // server id change; for server id S the filter reads <table>_ServerId='S'.
            m_ServerIdFilterQuery = string.Format("{0}='{1}'", m_ServerIdColumnName, ServerConfig.Instance.ServerId.ToString());
        }

        /// <summary>
        /// value2 must hold at least one element for the IP range and group filters, which read
        /// value2[0], and value1 must suit the cast the chosen filter applies. Every exception,
        /// including a bad cast or a missing value2 element, is logged and rethrown as a data store
        /// exception.
        /// </summary>
        public DataTable GetManagedWorkstations(ManagedWksFiler filter, object value1, params object[] value2)
        {
            DataTable wksList = new DataTable();
            try
            {
                switch (filter)
                {
                    case ManagedWksFiler.IPRange:
                        wksList = GetManagedWorkstationsAccordingIPRange(value1, value2[0]);
                        break;
                    case ManagedWksFiler.MACAddress:
                        wksList = GetManagedWorkstationsAccordingMACAddress((string)value1);
                        break;
                    case ManagedWksFiler.WksName:
                        wksList = GetManagedWorkstationsAccordingName((string)value1);
                        break;
                    case ManagedWksFiler.WksGroupName:
                        wksList = GetManagedWorkstationsAccordingGroup((DataTable)value1, (DataTable)value2[0]);
                        break;
                    case ManagedWksFiler.WksList:
                        wksList = GetManagedWorkstationsAccordingList((List<string>)value1);
                        break;
                    case ManagedWksFiler.AllWorkstations:
                        wksList = GetAllManagedWorkstations();
                        break;
                    // An unknown filter throws here; the ArgumentException handler below catches
                    // it and rethrows it as a data store exception.
                    default:
                        m_tracing.Error("Attemt to fileter workstations according an unknown filter type.");
                        throw new ArgumentException(string.Format("Not handled filter type {0}.", filter.ToString()));
                }
            }
            catch (ArgumentException ex)
            {
                // PropagateDSAHException always throws, so the return below is reached only after
                // a successful read.
                PropagateDSAHException("Exception in GetManagedWorkstations", ex);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                PropagateDSAHException("Exception in GetManagedWorkstations", ex);
            }
            catch (Exception ex)
            {
                PropagateDSAHException("Exception in GetManagedWorkstations", ex);
            }
            // Empty tables from the list and IP range early returns have no columns, so they pass
            // through unfiltered.
            return FilterTableByServer(wksList);
        }

        private DataTable GetAllManagedWorkstations()
        {
            DataTable managedWorkstations = new DataTable();
            string allManagedWorkstationsQueryStr = GetAllManagedWorkstationsQueryStr();
            using (SqlConnection dbConnection = SqlClientFactory.CreateConnection())
            {
                SqlCommand dbCommand = new SqlCommand("GetAllManagedWorkstations", dbConnection)
                {
                    CommandType = CommandType.StoredProcedure
                };
                dbCommand.Parameters.AddWithValue("@queryStr", allManagedWorkstationsQueryStr);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                dbConnection.Open();
                dataAdapter.Fill(managedWorkstations);
                dbConnection.Close();
            }
            return managedWorkstations;
        }

        /// <summary>
        /// Returns id, IP addresses, name and latest core event for workstations whose IsDiscovered
        /// is null or not 'true' and whose latest event for the core product is not a shutdown. The
        /// result can be limited to the given ids; a null or empty wksIds applies no id limit.
        /// </summary>
        public DataTable GetInstalledManagedWorkstations(List<WorkstationId> wksIds)
        {
            string statusQueryString = "";
            string eventAliasSuffix = "b6267655_c0de_4057_b801_f9ff8612a9c9";

            if (wksIds != null && wksIds.Count > 0)
            {
                // Each id gets its own placeholder; for two ids this appends " AND
                // ((<table>.MachineId = @wksId0) OR (<table>.MachineId = @wksId1))", and values
                // are bound at the matching index below.
                statusQueryString += " AND (";
                for (int i = 0; i < wksIds.Count; i++)
                {
                    if (i > 0)
                    {
                        statusQueryString += " OR ";
                    }
                    statusQueryString += string.Format("({0}.{1} = @wksId{2})", m_coreTableName, m_MachineId, i);
                }
                statusQueryString += ")";
            }

            string installedWksQueryStr = "";
            installedWksQueryStr += "SELECT " + m_coreTableName + ".MachineId," + m_IPAddresses + "," + m_MachineName + "," + m_IsDiscovered + "," ;
            // Exposes the joined event id under a last-core-event column name spelled with the
            // lowercase suffix.
            installedWksQueryStr += string.Format("LE1{0}.ActionEventId as 'tbl{0}_Status_LastCoreEvent' ", eventAliasSuffix);
            installedWksQueryStr += string.Format("FROM {0} ", m_coreTableName);
            installedWksQueryStr += "LEFT OUTER JOIN ";
            // The left join keeps machines with no log event. LE1 matches the machine's log rows
            // whose timestamp equals its latest timestamp among events of the product looked up
            // from the GUID, so ActionEventId is null when no such event exists.
            installedWksQueryStr += string.Format("tbl_LogEvents LE1{0} ", eventAliasSuffix);
            installedWksQueryStr += string.Format("ON LE1{0}.MachineId={1}.MachineId ", eventAliasSuffix, m_coreTableName);
            installedWksQueryStr += string.Format("AND (LE1{0}.TmpStmp = ", eventAliasSuffix);
            installedWksQueryStr += string.Format("(SELECT MAX(TmpStmp) FROM tbl_LogEvents LE2{0} ", eventAliasSuffix);
            installedWksQueryStr += string.Format("WHERE LE1{0}.MachineId=LE2{0}.MachineId ", eventAliasSuffix);
            installedWksQueryStr += "AND ProductNumberId = [ObvilixCore].[dbo].GetProductIdFromProductGuid('{b6267655-c0de-4057-b801-f9ff8612a9c9}') ";
            installedWksQueryStr += ")) ";
            // Keeps rows whose IsDiscovered is null or not 'true', and whose latest event is
            // either missing or not the shutdown id.
            installedWksQueryStr += string.Format("WHERE (({0}_IsDiscovered is null) ", m_coreTableName);
            installedWksQueryStr += string.Format("OR ({0}_IsDiscovered <> 'true')) ", m_coreTableName);
            installedWksQueryStr += "AND (";
            installedWksQueryStr += string.Format("(LE1{0}.ActionEventId is null)", eventAliasSuffix);
            installedWksQueryStr += " OR ";
            installedWksQueryStr += string.Format("(NOT (LE1{0}.ActionEventId = '{1}'))", eventAliasSuffix, CoreShutdownEvent);
            installedWksQueryStr += ")";
            installedWksQueryStr += statusQueryString;

            var installedWksTable = new DataTable("WorkstationsThatMatch");
            SqlConnection dbConnection = null;
            try
            {
                using (dbConnection = SqlClientFactory.CreateConnection())
                {
                    dbConnection.Open();
                    SqlCommand dbCommand = SqlClientFactory.CreateCommand(installedWksQueryStr, dbConnection);
                    // Binds a value for every @wksId placeholder built above; an empty list adds
                    // none, since the query then has no placeholders.
                    if (wksIds != null)
                    {
                        for (int i = 0; i < wksIds.Count; i++)
                        {
                            dbCommand.Parameters.AddWithValue("@wksId" + i, wksIds[i].ToString());
                        }
                    }
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    dataAdapter.Fill(installedWksTable);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, breaks into an attached debugger, and yields an empty
                // table of the same name, so callers see the same result as for no matching rows.
                m_tracer.Error("Cannot fetch data from database. " + ex.Message);
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return new DataTable("WorkstationsThatMatch");
            }
            finally
            {
                if (dbConnection != null && dbConnection.State == ConnectionState.Open)
                {
                    dbConnection.Close();
                    dbConnection = null;
                }
            }
            // IsDiscovered is in the SELECT list, so the column exists here and is removed before
            // returning; the error path returns earlier with a table that lacks it.
            installedWksTable.Columns.Remove(m_coreTableName + "_IsDiscovered");
            return installedWksTable;
        }

        private DataTable GetManagedWorkstationsAccordingName(string wksName)
        {
            DataTable wksMatchingQuery = new DataTable();
            string query = GetAllManagedWorkstationsQueryStr();
            // Names over 300 characters throw ArgumentException, which GetManagedWorkstations
            // wraps; the name goes to the procedure as a parameter along with the name column and
            // the managed-workstation SELECT.
            TestInputParameter(ManagedWksFiler.WksName, wksName);
            using (SqlConnection dbConnection = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("GetManagedWorkstationsAccordingName", dbConnection))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.AddWithValue("@columnCoreMachineName", m_MachineName);
                    dbCommand.Parameters.AddWithValue("@allWks", query);
                    dbCommand.Parameters.AddWithValue("@wksName", wksName);
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    dbConnection.Open();
                    dataAdapter.Fill(wksMatchingQuery);
                    dbConnection.Close();
                }
            }
            return wksMatchingQuery;
        }

        private DataTable GetManagedWorkstationsAccordingMACAddress(string macAddress)
        {
            DataTable wksMatchingQuery = new DataTable();
            string query = GetAllManagedWorkstationsQueryStr();
            using (SqlConnection dbConnection = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("GetManagedWorkstationsAccordingMACAddress", dbConnection))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    // The MAC column name and value are passed as procedure parameters alongside
                    // the managed-workstation SELECT text.
                    dbCommand.Parameters.AddWithValue("@columnCoreMACAddress", m_MACAddresses);
                    dbCommand.Parameters.AddWithValue("@allwks", query);
                    dbCommand.Parameters.AddWithValue("@macAddress", macAddress);
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    dbConnection.Open();
                    dataAdapter.Fill(wksMatchingQuery);
                    dbConnection.Close();
                }
            }
            return wksMatchingQuery;
        }

        /// <summary>
        /// Builds a fixed-schema table from allManagedWks rows whose MachineId matches a row of
        /// wksIdFromGroup, ignoring case. Both tables need the MachineId column. allManagedWks also
        /// needs the server id, name, IP, MAC, last-event and status-flags columns read by Field.
        /// </summary>
        private DataTable GetManagedWorkstationsAccordingGroup(DataTable allManagedWks, DataTable wksIdFromGroup)
        {
            DataTable filteredTable = new DataTable();
            DataColumn dtColumn = new DataColumn(m_MachineId, Type.GetType("System.String"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_MachineName, Type.GetType("System.String"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_IPAddresses, Type.GetType("System.String"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_MACAddresses, Type.GetType("System.String"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_WksAgentLastEvent, Type.GetType("System.Int32"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_Relay, Type.GetType("System.Int32"));
            filteredTable.Columns.Add(dtColumn);
            dtColumn = new DataColumn(m_ServerIdColumnName, Type.GetType("System.String"));
            filteredTable.Columns.Add(dtColumn);

            // The join yields one row per matching pair, so an id repeated in wksIdFromGroup
            // repeats that workstation; a null MachineId in either table throws on ToLower.
            foreach (var match in from r in allManagedWks.AsEnumerable()
                                  join c in wksIdFromGroup.AsEnumerable()
                                    on r.Field<string>(m_MachineId).ToLower() equals c.Field<string>(m_MachineId).ToLower()
                                  select new
                                  {
                                      machineId = r.Field<string>(m_MachineId),
                                      serverId = r.Field<string>(m_ServerIdColumnName),
                                      machineName = r.Field<string>(m_MachineName),
                                      ipAddresses = r.Field<string>(m_IPAddresses),
                                      macAddresses = r.Field<string>(m_MACAddresses),
                                      wksAgentLastEvent = r.Field<int?>(m_WksAgentLastEvent),
                                      relay = r.Field<int?>(m_StatusFlags),
                                  })
            {
                DataRow dr = filteredTable.NewRow();
                dr[m_IPAddresses] = match.ipAddresses;
                dr[m_MACAddresses] = match.macAddresses;
                dr[m_MachineId] = match.machineId;
                dr[m_MachineName] = match.machineName;
                dr[m_ServerIdColumnName] = match.serverId;
                if (match.wksAgentLastEvent == null)
                {
                    dr[m_WksAgentLastEvent] = DBNull.Value;//work station never connected to console will have a last core agent event NULL so core agent console will display status unknown
                }
                else
                {
                    dr[m_WksAgentLastEvent] = match.wksAgentLastEvent;
                }
                if (match.relay == null)
                {
                    dr[m_Relay] = DBNull.Value;//this status is set to null, when a workstation is pending restart or when core agent is uninstalled
                }
                else
                {
                    // Collapses the status flags to 0 or 1; e.g. flags of RelayEnabledFlag plus 1
                    // give 1, and flags of 1 give 0.
                    dr[m_Relay] = (match.relay & RelayEnabledFlag) == RelayEnabledFlag ? 1 : 0;
                }
                filteredTable.Rows.Add(dr);
            }

            return filteredTable;
        }

        private DataTable GetManagedWorkstationsAccordingList(List<string> wksList)
        {
            DataTable wksMatchingQuery = new DataTable();
            if (wksList.Count == 0)
            {//avoid to create the string: "()" for the query and specially to avoid the runtime error with SqlDataAdapter.Fill(), e.g. error when calling this function with an empty list.
                return wksMatchingQuery;
            }
            string query = GetAllManagedWorkstationsQueryStr();
            // Joins the ids with a quote-comma-quote separator, e.g. [a,b,c] gives a','b','c, and
            // passes the result as @wksList with the qualified MachineId column.
            string wksIdsList = string.Join("','", wksList.ToArray());
            using (SqlConnection dbConnection = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("GetManagedWorkstationsAccordingList", dbConnection))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.AddWithValue("@columnCoreMachineId", m_coreTableName + "." + m_MachineId);
                    dbCommand.Parameters.AddWithValue("@allWks", query);
                    dbCommand.Parameters.AddWithValue("@wksList", wksIdsList);
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    dbConnection.Open();
                    dataAdapter.Fill(wksMatchingQuery);
                    dbConnection.Close();
                }
            }
            return wksMatchingQuery;
        }

        private DataTable GetManagedWorkstationsAccordingIPRange(object value1, object value2)
        {
            DataTable allWksInRange = new DataTable();
            // A non-string value becomes null here; like an empty string, it returns an empty
            // column-less table with a warning instead of throwing.
            string ipFrom = value1 as string;
            string ipTo = value2 as string;

            if (string.IsNullOrEmpty(ipFrom) || string.IsNullOrEmpty(ipTo))
            {
                m_tracing.Warning("Missing IP address value.");
                return allWksInRange;
            }
            // RemoveEmptyEntries drops empty parts, so "10..1.2.3" still splits into four octets.
            string[] octetsFrom = ipFrom.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            string[] octetsTo = ipTo.Split(new String[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            if (octetsFrom.GetUpperBound(0) != 3 || octetsFrom.GetUpperBound(0) != octetsTo.GetUpperBound(0)
                || octetsFrom[0] != octetsTo[0] || octetsFrom[1] != octetsTo[1])
            {
                m_tracing.Warning("IP address is not valid.");
                throw new ArgumentException("IP range: 1st two octets must be the same.");
            }

            for (int i = 0; i <= octetsFrom.GetUpperBound(0); i++)
            {
                byte temp;
                // Each octet must parse as a byte from 0 to 255; "256" or "a" throws.
                if (!Byte.TryParse(octetsFrom[i], out temp) || !Byte.TryParse(octetsTo[i], out temp))
                {
                    m_tracing.Warning("IP address contains non valid characters or IP octet exceeds max. value 255.");
                    throw new ArgumentException("IP address contains non valid characters or IP octet exceeds max. value 255.");
                }
            }
            if (Byte.Parse(octetsFrom[2]) > Byte.Parse(octetsTo[2]))
            {
                m_tracing.Warning("IP address range is in reverse order.");
                throw new ArgumentException("IP address range is in reverse order.");
            }

            string query = GetAllManagedWorkstationsQueryStr();

            using (SqlConnection dbConnection = SqlClientFactory.CreateConnection())
            {
                using (SqlCommand dbCommand = new SqlCommand("GetManagedWorkstationsAccordingIPRange", dbConnection))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.Parameters.AddWithValue("@columnCoreIPAddresses", m_coreTableName + "." + m_IPAddresses);
                    dbCommand.Parameters.AddWithValue("@allWks", query);
                    dbCommand.Parameters.AddWithValue("@ipFrom", ipFrom);
                    dbCommand.Parameters.AddWithValue("@ipTo", ipTo);
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(dbCommand);
                    dbConnection.Open();
                    dataAdapter.Fill(allWksInRange);
                    dbConnection.Close();
                }
            }
            return allWksInRange;
        }

        /// <summary>
        /// Copies into a schema clone only the rows whose server id column equals this server's id,
        /// using the DataTable.Select filter built in the constructor. A table without that column
        /// is returned as the same instance.
        /// </summary>
        private DataTable FilterTableByServer(DataTable table)
        {
            if (table.Columns.Contains(m_ServerIdColumnName))
            {
                DataTable finalTable = table.Clone();

                DataRow[] rows = table.Select(m_ServerIdFilterQuery);
                foreach (DataRow row in rows)
                {
                    finalTable.ImportRow(row);
                }
                return finalTable;
            }
            else
            {
                return table;
            }
        }

        /// <summary>
        /// Builds the SELECT that the filter readers use. It derives a Relay column of 1 or 0 from
        /// the status flags via T-SQL 'alias' = expression naming. It keeps only rows whose
        /// IsDiscovered is null or not 'true', whose last core event is null or neither the
        /// shutdown nor the cannot-connect id, and whose version is not null. The server id column
        /// is selected so FilterTableByServer can narrow the result.
        /// </summary>
        private string GetAllManagedWorkstationsQueryStr()
        {
            //return all workstations are managed and by their corresponde server if status flag for relay is enabled.
            string query = string.Format("'{0}' = CASE WHEN ({2}&{1})={1} THEN 1 ELSE 0 END ", m_Relay, RelayEnabledFlag, m_StatusFlags);
            string allManagedWkstations =
                "SELECT " + string.Format("{0},{1},{2},{3},{4},{5},{6} ", m_MachineId, m_MachineName, m_IPAddresses, m_MACAddresses, m_WksAgentLastEvent, query, m_ServerIdColumnName) +
                string.Format("FROM {0} ", m_coreTableName) +
                string.Format("WHERE (({0} is null) OR ({0} <> 'true')) AND ", m_IsDiscovered) +
                string.Format("(({0} is null) OR ((NOT ({0} = '{1}')) AND (NOT ({0} = '{2}')))) AND ", m_WksAgentLastEvent, CoreShutdownEvent, CannotConnectToCoreEvent) +
                string.Format("({0} is not null);", m_CoreVersion);
            return allManagedWkstations;
        }

        /// <summary>
        /// Logs the message with the exception, then always throws a data store exception wrapping
        /// it, so it never returns to its caller.
        /// </summary>
        private void PropagateDSAHException(string message, Exception ex)
        {
            m_tracing.Error(message, ex);
            throw DataStoreAccessBase.CreateDataStoreException(message, ex);
        }

        /// <summary>
        /// For the name filter, throws ArgumentException above 300 characters, e.g. at 301; a null
        /// value throws NullReferenceException when Length is read.
        /// </summary>
        private void TestInputParameter(ManagedWksFiler filter, string value)
        {
            if (filter == ManagedWksFiler.WksName)
            {
                if (value.Length > 300)
                {
                    throw new ArgumentException("The workstation name is longer than 300 characters.");
                }
            }
            else if (filter == ManagedWksFiler.MACAddress)
            {
                string expressionMACAddress = "((\\d|([a-f]|[A-F])){2}:){5}(\\d|([a-f]|[A-F])){2}";
                bool isMatchRegex = Regex.IsMatch(value, expressionMACAddress);
                if (!isMatchRegex)
                {
                    throw new ArgumentException("The workstation MAC address has wrong format.");
                }
            }
        }
    }
}
