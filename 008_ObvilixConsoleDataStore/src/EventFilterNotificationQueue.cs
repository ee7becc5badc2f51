/*
 * Reads matched filter events back from the database and groups them by filter id. It also runs
 * the commands that delete all matches or the matches of one filter. Its Connection property uses
 * the same lazy-open pattern as EventFilterManager, trying to open on each access and silencing
 * SqlException. Failures in every public method are traced rather than thrown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public class EventFilterNotificationQueue
    {
        #region Fields
                
        private SqlConnection m_connection = null;

        /// <summary>
        /// Tracer shared by all methods for reporting swallowed failures.
        /// </summary>
        private Tracing m_Tracer = new Tracing("DataStore", "EventNotificationQueue");
        #endregion
        #region Connections

        private SqlConnection Connection
        {
            get
            {
                TryOpenDatabaseIfRequired();
                return m_connection;
            }
            set
            {
                m_connection = value;
            }
        }

        public EventFilterNotificationQueue(SqlConnection conn) : base()
        {
            Connection = conn;
        }

        #endregion
        #region Public Methods

        public void ClearAllMatches()
        {
            // The command is sent as text holding only the name DeleteAllMatches, and SQL Server
            // runs a batch that starts with a procedure name as a call to it.
            using (SqlCommand command = new SqlCommand("DeleteAllMatches", Connection))
            {
                try
                {
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    m_Tracer.Trace("EventNotificationQueue::ClearAllMatches: cannot delete matches from tbl_MatchedEvents.");
                }
            }
        }

        public void ClearMatches(BasicEventFilter filter)
        {
            using (SqlCommand command = new SqlCommand("DeleteMatches", Connection))
            {
                try
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // A null filter throws NullReferenceException here, inside the try, so it is
                    // traced like a database failure.
                    command.Parameters.AddWithValue("@filterId", filter.FilterId);

                    command.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    m_Tracer.Trace("EventNotificationQueue::ClearAllMatches: cannot delete matches from tbl_MatchedEvents.");
                }
            }
        }

        public Dictionary<int, List<WorkstationProductEvent>> PopRecentEventFilterMatches()
        {
            Dictionary<int, List<WorkstationProductEvent>> matchedFilterEventsDictionary = new Dictionary<int, List<WorkstationProductEvent>>();
            
            DataTable dataTable = new DataTable();

            
            List<WorkstationProductEvent> matchedFilterEventsList = null;
            try
            {
                // The procedure's rows are loaded completely into a DataTable before any row is
                // parsed.
                using (SqlCommand command = SqlClientFactory.CreateCommand("PopRecentEventFilterMatches", Connection))
                {                    
                    command.CommandType = CommandType.StoredProcedure;
                    SqlDataAdapter daView = new SqlDataAdapter(command);
                    daView.Fill(dataTable);                    
                }
                // Rows are grouped by FilterId in row order. For example, rows with FilterId 3, 5,
                // 3 give {3: [row1, row3], 5: [row2]}. A failing row, such as one with a bad cast,
                // stops the loop, and the caller gets only the groups built so far.
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    XmlDocument xmlRow = new XmlDocument();
                    // No XmlResolver is set, so loading the row's XML does not fetch external
                    // resources.
                    xmlRow.XmlResolver = null;
                    
                    // A DBNull or empty XMLData leaves an empty XmlDocument on the event instead
                    // of failing the row.
                    if (!(dataRow["XMLData"] is System.DBNull) && !string.IsNullOrEmpty((string)dataRow["XMLData"]))
                        xmlRow.LoadXml((string)dataRow["XMLData"]);

                    // The unboxing casts require LogEventId to arrive as a 64-bit integer,
                    // ActionEventId as a 32-bit integer and both log times as DateTime. Any other
                    // type throws InvalidCastException.
                    WorkstationProductEvent workstationEvent = new WorkstationProductEvent((long)dataRow["LogEventId"],
                                                                            new WorkstationId(dataRow["MachineId"].ToString()),
                                                                            new ProductEventId(new ProductId(dataRow["ProductGuid"].ToString()), (int)dataRow["ActionEventId"]),
                                                                            (DateTime)dataRow["wksLogTime"],
                                                                            (DateTime)dataRow["ServerLogTime"],
                                                                            xmlRow);

                    object filterIdObj = dataRow["FilterId"];
                    int filterId = (int)filterIdObj;
                    matchedFilterEventsList = null;

                    if( matchedFilterEventsDictionary.TryGetValue( filterId, out matchedFilterEventsList ) )
                    {
                        matchedFilterEventsList.Add(workstationEvent);
                    }
                    else
                    {
                        matchedFilterEventsList = new List<WorkstationProductEvent>();
                        matchedFilterEventsList.Add(workstationEvent);
                        matchedFilterEventsDictionary.Add(filterId, matchedFilterEventsList);
                    }
                }
            }
            catch (Exception e)
            {
                m_Tracer.Trace("Failed to obtain matched filters from a database.", e);
            }
          
            return matchedFilterEventsDictionary;

        }

        #endregion

        #region Support Methods

        private void TryOpenDatabaseIfRequired()
        {
            try
            {
                if (m_connection != null && m_connection.State != ConnectionState.Open)
                {
                    m_connection.Open();
                }
            }
            catch (SqlException)
            {
                // Will get here if server not found
                // Silence exceptions in the case of server disconnection/no server found
            }
        }

        #endregion
    }
}
