/*
 * Builds in-memory event filters from product event ids and workstation lists, and persists them
 * across the filter, clause and clause-workstation tables in one transaction. It also removes or
 * clears filters through stored procedures and reads a filter back by id. Every command goes
 * through the Connection property, which tries to open the shared connection on each access and
 * silences SqlException on open. After a failed open, commands get a closed connection, so the
 * failure shows up at the command instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Compression;
using System.ServiceModel;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Console.DataStore
{
    public class EventFilterManager : IDisposable, IEventFilterFactory
    {
        #region Fields

        /// <summary>
        /// Connection shared by every command this manager creates. Dispose releases it only when
        /// it is open.
        /// </summary>
        private SqlConnection m_connection = null;

        /// <summary>
        /// The {0} slot takes a product guid string that the ObvilixCore function maps to a numeric
        /// product id. The query then lists the filters having a clause for that product.
        /// </summary>
        private static string GetFiltersFromProductId = "Declare @ProductNumberId int Set @ProductNumberId=ObvilixCore.dbo.GetProductIdFromProductGuid('{0}'); "
                                    +"SELECT FilterId FROM tbl_Filters WHERE FilterId IN (SELECT FilterId FROM tbl_FilterClauses WHERE ProductNumberId = @ProductNumberId)";
        /// <summary>
        /// SCOPE_IDENTITY comes back from ExecuteScalar as a boxed decimal, so callers unbox to
        /// decimal before narrowing to int.
        /// </summary>
        private static string CreateFilterCommandFormat = "INSERT tbl_Filters DEFAULT VALUES "
                                                        + "SELECT SCOPE_IDENTITY();";
        private static string CreateFilterClauseCommandFormat = "Declare @ProductNumberId int Set @ProductNumberId=ObvilixCore.dbo.GetProductIdFromProductGuid(@ProductGuid); "
                                                        + "INSERT INTO tbl_FilterClauses(FilterId, ClauseId, ActionEventId, ProductNumberId) VALUES ({0}, {1}, {2}, @ProductNumberId); SELECT SCOPE_IDENTITY();";
        /// <summary>
        /// Writes one row linking a workstation id to a clause. It is run once per workstation.
        /// </summary>
        private static string CreateFilterClauseWorkstationsCommandFormat
                                                        = "INSERT INTO tbl_FilterClauseWorkstations(MachineId, FilterClauseId) VALUES (@MachineId, @FilterClauseId);";
        /// <summary>
        /// Joins tbl_Products to turn the stored numeric ProductNumberId back into its ProductGuid,
        /// aliased ProductId, which GetFilterByIdWithTransaction reads by that name.
        /// </summary>
        private static string GetFilterClausesByFilterIdCommandFormat 
                                                        = "SELECT c.FilterClauseId, c.ActionEventId, p.ProductGuid as ProductId FROM tbl_FilterClauses c INNER JOIN tbl_Products p ON p.ProductId = c.ProductNumberId WHERE c.FilterId = {0}";
        private static string GetFilterClauseWorkstationsByFilterClauseIdCommandFormat
                                                        = "SELECT MachineId FROM tbl_FilterClauseWorkstations WHERE FilterClauseId = {0}";

        #endregion

        #region Connections

        //helpers
        private SqlConnection Connection
        {
            // Each read tries to open the connection first. If that open failed silently, the
            // returned connection may still be closed, or null once Dispose has released it.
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

        public EventFilterManager(SqlConnection conn) : base()
        {
            Connection = conn;
        }

        public EventFilterManager(string connString)
            : base()
        {
            Connection = new SqlConnection(connString);
        }

        /// <summary>
        /// The finalizer passes false, and Dispose(bool) acts only when disposing is true, so
        /// finalization closes nothing.
        /// </summary>
        ~EventFilterManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Opens only a non-null connection that is not already Open. A SqlException, such as when
        /// no server is found, is swallowed, leaving the state unchanged.
        /// </summary>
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

        /// <summary>
        /// Only an open connection is closed and set to null; a closed connection is left as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_connection != null && m_connection.State == ConnectionState.Open)
                {
                    m_connection.Close();
                    m_connection = null;
                }
            }
        }

        #endregion
        #region Public Methods

        //public methods

        public Obvilix.Console.SDK.EventFilter CreateFilter(Dictionary<ProductEventId, List<Common.WorkstationId>> ProductEventIdDict)
        {
            // Every clause and the filter itself get id 0 here, since nothing is written to the
            // database. CreateFilterInDB later produces the real ids.
            List<EventFilterClause> filterClauses = new List<EventFilterClause>();
            foreach (KeyValuePair<ProductEventId, List<Common.WorkstationId>> productEventId in ProductEventIdDict)
            {
                EventFilterClause filterClause = new EventFilterClause(0, productEventId.Key.ProductId, productEventId.Key.EventCode, productEventId.Value);
                filterClauses.Add(filterClause);
            }
            BasicEventFilter retVal = new BasicEventFilter(0, filterClauses);
            return retVal;
        }

        public Obvilix.Console.SDK.EventFilter CreateFilter(List<ProductEventId> ProductEventIdList)
        {
            Dictionary<ProductEventId, List<Common.WorkstationId>> ProductEventIdDict = new Dictionary<ProductEventId, List<Common.WorkstationId>>();
            // One list holding only AnyWorkstationId is shared by every entry. A ProductEventId
            // appearing twice in the input makes Dictionary.Add throw ArgumentException.
            List<Common.WorkstationId> defaultList = new List<Common.WorkstationId>();
            defaultList.Add(ObvilixCoreConstants.AnyWorkstationId);
            foreach (ProductEventId productEventId in ProductEventIdList)
            {
                ProductEventIdDict.Add(productEventId, defaultList);
            }
            return CreateFilter(ProductEventIdDict);
        }

        public void ClearAllFilters()
        {
            // Any exception, including a connection that could not open, is swallowed, so callers
            // cannot tell whether the tables were cleared.
            try
            {                
                using (SqlCommand command = SqlClientFactory.CreateCommand("ClearFilterTables", Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;                    
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {                
            }
        }

        public bool RemoveFilter(int filterId)
        {
            int rowsAffected = 0;
            try
            {                
                // Runs the RemoveFilter stored procedure for the given id.
                using (SqlCommand command = SqlClientFactory.CreateCommand("RemoveFilter", Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@FilterId", filterId);

                    rowsAffected = command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }
            // Zero rows and any failure both give false. ADO.NET reports -1 when the procedure
            // suppresses row counts, and -1 counts as true here.
            return rowsAffected != 0;
        }

        public int CreateFilterInDB(Obvilix.Console.SDK.EventFilter eventFilter)
        {
            // Only a BasicEventFilter can be stored. Any other EventFilter, or null, returns 0
            // without touching the database.
            BasicEventFilter filter = eventFilter as BasicEventFilter;
            int filterId = 0;
            if (filter == null)
            {
                return filterId;
            }

            // The filter row, its clause rows and their workstation rows are written inside this
            // transaction. An exception before Commit leaves it uncommitted, and disposing it
            // rolls everything back. BeginTransaction throws if the connection could not be
            // opened.
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                filterId = CreateFilterRecordWithTransaction(transaction);

                if (filterId != 0)
                {
                    CreateFilterClauseRecordWithTransaction(filterId, filter.EventFilterClauseList, transaction);
                }
                else
                {
                    throw new DataStoreException("Failed to create a filter record in the tbl_Filters.");
                }

                transaction.Commit();
            }

            return filterId;
        }

        #endregion
        #region Support Methods

        private int CreateFilterRecordWithTransaction(SqlTransaction transaction)
        {
            int filterId = 0;
            using (SqlCommand command = SqlClientFactory.CreateCommand(CreateFilterCommandFormat, Connection))
            {
                command.Transaction = transaction;
                command.CommandType = CommandType.Text;
                // A NULL identity would come back as DBNull, and the unboxing cast would then
                // throw InvalidCastException.
                filterId = (int)(decimal)command.ExecuteScalar();
                if (filterId == 0)
                {
                    throw new DataStoreException(String.Format("Failed to INSERT record into tbl_Filters. {0}", command.CommandText));
                }
            }
            return filterId;
        }

        private void CreateFilterClauseRecordWithTransaction(int filterId, List<EventFilterClause> filterClauseList, SqlTransaction transaction)
        {
            foreach (EventFilterClause filterClause in filterClauseList)
            {
                int filterClauseId = 0;

                // Every clause row of the filter therefore stores ClauseId 0, and rows are told
                // apart only by their FilterClauseId identity.
                int clauseId = 0; // in current design, we only need 1 clause per filter

                // For filterId 12 and ActionEventId 7, the formatted insert reads "VALUES (12, 0,
                // 7, @ProductNumberId)".
                using (SqlCommand command = SqlClientFactory.CreateCommand(String.Format(CreateFilterClauseCommandFormat, filterId, clauseId, filterClause.ActionEventId), Connection))
                {
                    command.Transaction = transaction;
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@ProductGuid", Convert.ToString(filterClause.ProductId));
                    filterClauseId = (int)(decimal)command.ExecuteScalar();
                    if (filterClauseId == 0)
                    {
                        throw new DataStoreException(String.Format("Failed to INSERT record into tbl_FilterClauses. {0}", command.CommandText));
                    }
                    // The clause identity must exist before its workstation rows can reference it,
                    // so they are written here, after each clause's insert, within the same
                    // transaction.
                    CreateFilterClauseWorkstationsRecordWithTransaction(filterClauseId, filterClause.FilteredWorkstations, transaction);
                }
            }
        }

        private void CreateFilterClauseWorkstationsRecordWithTransaction(int filterClauseId, List<Common.WorkstationId> lstWksId, SqlTransaction transaction)
        {
            // An empty workstation list writes no rows for the clause.
            foreach (WorkstationId wksId in lstWksId)
            {
                using (SqlCommand command = SqlClientFactory.CreateCommand(CreateFilterClauseWorkstationsCommandFormat, Connection))
                {
                    command.Transaction = transaction;
                    command.CommandType = CommandType.Text;
                    command.Parameters.AddWithValue("@MachineId", Convert.ToString(wksId));
                    command.Parameters.AddWithValue("@FilterClauseId", filterClauseId);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads a stored filter in two passes. The first collects the clauses with empty
        /// workstation lists while one reader is open. Then, with that reader closed, it queries
        /// each clause's workstations. A SQL Server connection without MARS allows only one open
        /// reader at a time. A filter id with no clause rows yields a filter with an empty clause
        /// list.
        /// </summary>
        private Obvilix.Console.SDK.EventFilter GetFilterByIdWithTransaction(int filterId, SqlTransaction transaction)
        {
            List<EventFilterClause> filterClauses = new List<EventFilterClause>();
            List<EventFilterClause> eventFilterClauses = new List<EventFilterClause>();

            using (SqlCommand command = SqlClientFactory.CreateCommand(String.Format(GetFilterClausesByFilterIdCommandFormat, filterId), Connection))
            {
                command.Transaction = transaction;
                command.CommandType = CommandType.Text;
                using (SqlDataReader sqlReader = command.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        int filterClauseId = (int)sqlReader["FilterClauseId"];
                        int actionEventId = (int)sqlReader["ActionEventId"];
                        // The `as string` conversion yields null when the column value is not a
                        // string, for example DBNull.
                        ProductId productId = new ProductId(sqlReader["ProductId"] as string);
                        List<Common.WorkstationId> filteredWorkstations = new List<Common.WorkstationId>();
                        EventFilterClause clause = new EventFilterClause(filterClauseId, productId, actionEventId, filteredWorkstations);
                        filterClauses.Add(clause);
                    }
                }

                if (filterClauses.Count > 0)
                {
                    foreach (EventFilterClause clause in filterClauses)
                    {
                        List<Common.WorkstationId> workstations = new List<Common.WorkstationId>();
                        using (SqlCommand filteredWorkstationCmd = SqlClientFactory.CreateCommand(String.Format(GetFilterClauseWorkstationsByFilterClauseIdCommandFormat, clause.FilterClauseId), Connection))
                        {
                            filteredWorkstationCmd.Transaction = transaction;
                            filteredWorkstationCmd.CommandType = CommandType.Text;

                            using (SqlDataReader reader = filteredWorkstationCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    WorkstationId wksId = new WorkstationId(reader["MachineId"].ToString());
                                    workstations.Add(wksId);
                                }
                            }
                        }
                        // The clause is rebuilt rather than updated, with the same id, product and
                        // event, and the loaded workstation list.
                        EventFilterClause eventClause = new EventFilterClause(clause.FilterClauseId, clause.ProductId, clause.ActionEventId, workstations);
                        eventFilterClauses.Add(eventClause);
                    }
                }
            }            
            return new BasicEventFilter(filterId, eventFilterClauses);
        }

        #endregion
    }
}
