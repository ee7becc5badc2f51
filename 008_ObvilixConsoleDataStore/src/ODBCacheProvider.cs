/*
 * Keeps in-memory caches of product database metadata loaded by three stored procedures. The first
 * maps product guids to aliases, log-event column names and numeric ids. The second maps products
 * to table names, and the third maps table names to column names. The caches are static, so all
 * instances share them, and every read and swap happens under the static cacheLock. Constructing
 * with a connection string fills whichever caches are empty, and ResetCache reloads them all.
 * After loading, EnsureAllValidProductTables drops table-name and column entries for products
 * outside the last loaded-products list, and the lookups answer from what remains.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Obvilix.Console.Common;
using System.Linq;
using System.Collections.Generic;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Provider that maintains the ODBCache.
    /// This Provider is used by DataStore to maintain ODBCache
    /// ODBCache list is maintained to improve performance of the database access
    /// Every time data is saved in the database, Datastore maintains a ODBCache
    /// list to simplify and provide fast data insertion into database 
    /// </summary>
    public class ODBCacheProvider
    {
        /// <summary>
        /// Used only by the Initialize methods; the caches they fill are static and shared by every
        /// instance.
        /// </summary>
        private readonly string m_ConnectionString;
        /// <summary>
        /// Provides Cache name
        /// </summary>
        public static string CacheName
        {
            // Also used as the DataTable name of DBCache.
            get { return "ODBCacheProvider"; }
        }

        /// <summary>
        /// DateTable for ODBCache.
        /// </summary>
        private static DataTable DBCache { get; set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="connString"></param>
        public ODBCacheProvider(string connString)
        {
            // ProductsLoaded is static and created once, so later instances keep the list stored
            // by earlier ones.
            if (ProductsLoaded == null) ProductsLoaded = new List<string>();
            m_ConnectionString = connString;

            // With an empty connection string nothing is loaded, and the lookups rely on caches
            // already loaded by another instance.
            if (!string.IsNullOrEmpty(m_ConnectionString))
                InitializeCache(false);
        }


        #region private methods
        /// <summary>
        /// Intialize the Cache
        /// </summary>
        /// <param name="reset">Flag to determine whether to do a hard reset</param>
        private void InitializeCache(bool reset)
        {
            lock (cacheLock)
            {
                // Without reset, only missing or empty caches are loaded, so once the caches are
                // filled, new instances do not query the database again.
                if (reset || DBCache == null || DBCache.Rows.Count == 0)
                    Initialize_ODBCache();
                if (reset || ProductTableNamesCache == null || ProductTableNamesCache.Rows.Count == 0)
                    Initialize_ProductTableNamesCache();
                if (reset || AllProductTableColumnsCache == null || AllProductTableColumnsCache.Keys.Count == 0)
                    Initialize_AllProductTableColumnsCache();
                // Pruning uses the stored ProductsLoaded list. It runs on reset, or on each
                // initialization until a prune with a non-empty list has succeeded.
                if (!EnsuredValidProductTables || reset)
                    EnsureAllValidProductTables(ProductsLoaded);
            }
        }

        #endregion

        /// <summary>
        /// Resets and Recreates all the ODB Cache tables
        /// </summary>
        public void ResetCache()
        {
            InitializeCache(true);
        }

        /// <summary>
        /// Get ProductAlias corresponding to a ProductGuid and LogEventColumnName
        /// </summary>        
        /// <returns></returns>
        public string GetMappedItems(Guid productGuid)
        {
            string[] productsAlias = null;
            string returnLogEventColumnName = string.Empty;

            lock (cacheLock)
            {
                // ProductGuid is matched case-insensitively against the Guid in braced "B" form.
                // All matching aliases are joined with commas, and no match gives an empty string.
                productsAlias = DBCache.AsEnumerable().
                                           Where(tmp => string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0).
                                           Select(tmp => tmp.Field<string>("ProductAlias")).ToArray<string>();
            }

            return string.Join(",", productsAlias);
        }

        /// <summary>
        /// Get ProductAlias,LogEventColumnName pair corresponding to a ProductGuid
        /// </summary>
        /// <param name="productGuid"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetOriginalAndMappedItems(Guid productGuid)
        {
            Dictionary<string, string> ret = null;
            lock (cacheLock)
            {
                // Maps each LogEventsColumnName of the product to its alias. ToDictionary throws
                // if two rows for the product share a column name.
                ret = DBCache.AsEnumerable().
                                  Where(tmp => string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0).
                                  Select(tmp => new { LogEventsColumnName = tmp.Field<string>("LogEventsColumnName"), ProductAlias = tmp.Field<string>("ProductAlias") }).
                                  AsEnumerable().ToDictionary(k => k.LogEventsColumnName, v => v.ProductAlias);
            }
            return ret;
        }

        /// <summary>
        /// Get ProductID correponding to ProductGuid
        /// </summary>
        /// <param name="productGuid"></param>
        /// <returns></returns>
        public int GetProductId(Guid productGuid)
        {
            int retValue;
            lock (cacheLock)
            {
                // FirstOrDefault yields 0 when no row matches, so 0 is read as not cached. The
                // caches are then fully reloaded and the lookup repeated once, still giving 0 if
                // the product is absent.
                retValue = DBCache.AsEnumerable().
                                          Where(tmp => string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0).
                                          Select(tmp => tmp.Field<int>("ProductId")).FirstOrDefault();
                if (retValue == 0)
                {
                    ResetCache();
                    retValue = DBCache.AsEnumerable().
                                              Where(tmp => string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0).
                                              Select(tmp => tmp.Field<int>("ProductId")).FirstOrDefault();
                }
            }
            return retValue;
        }

        #region Private Methods

        private void Initialize_ODBCache()
        {
            // The table is filled outside the lock and only the finished table is swapped in, so
            // readers never see a partly filled cache.
            DataTable dTable = new DataTable(CacheName);
            SqlCommand command = null;
            SqlConnection sqlConn = null;
            try
            {
                sqlConn = new SqlConnection(m_ConnectionString);

                command = new SqlCommand("GetODBCache", sqlConn);
                command.CommandType = CommandType.StoredProcedure;


                SqlDataAdapter adapter = new SqlDataAdapter(command);
                // SqlDataAdapter.Fill opens the closed connection itself and closes it again.
                adapter.Fill(dTable);
                lock (cacheLock)
                {
                    DBCache = dTable;
                }
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException is wrapped in DataStoreException; other errors,
                // such as SqlException, propagate as thrown.
                throw new DataStoreException("Cannot create ODB Cache. ", e) { ORIGINALDESCRIPTION = e.Message };
            }
            finally
            {
                if (command != null) command.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }

        private static DataTable ProductTableNamesCache { get; set; }

        private static Dictionary<string, string> AllProductTableColumnsCache { get; set; }

        private static List<string> ProductsLoaded { get; set; }

        /// <summary>
        /// Set only after a prune with a non-empty loaded list has run to completion.
        /// </summary>
        private static bool EnsuredValidProductTables { get; set; }

        private void Initialize_ProductTableNamesCache()
        {
            DataTable dTable = new DataTable("ProductTableNamesCache");
            SqlCommand command = null;
            SqlConnection sqlConn = null;
            try
            {
                sqlConn = new SqlConnection(m_ConnectionString);

                command = new SqlCommand("GetProductTableNamesCache", sqlConn);
                command.CommandType = CommandType.StoredProcedure;

                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dTable);
                lock (cacheLock)
                {
                    ProductTableNamesCache = dTable;
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DataStoreException("Cannot create ProductTableNamesCache Cache. ", e) { ORIGINALDESCRIPTION = e.Message };
            }
            finally
            {
                if (command != null) command.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }

        /// <summary>
        /// Ensures ProductTableNamesCache has valid entries about loaded products
        /// </summary>
        /// <param name="loadedProducts"></param>
        public void EnsureAllValidProductTables(List<string> loadedProducts)
        {
            lock (cacheLock)
            try
            {
                // A null or empty list changes nothing, leaving ProductsLoaded and the flag as
                // they were.
                if (loadedProducts == null || loadedProducts.Count == 0) return;

                // A copy is stored, so later changes to the caller's list do not affect the next
                // reset.
                ProductsLoaded = new List<string>(loadedProducts);

                // Builds a quoted list for the DataTable filter. For example, p1 and p2 become
                // 'p1', 'p2', giving ProductId NOT IN ('p1', 'p2').
                string productsJoined = string.Join("', '", loadedProducts.ToArray());
                productsJoined = "'" + productsJoined + "'";

                // This method takes cacheLock itself; the call from InitializeCache already holds
                // it, which a Monitor lock allows on the same thread.
                DataRow[] rowsToRemove = ProductTableNamesCache.Select(string.Format("ProductId NOT IN ({0})", productsJoined));
                if (rowsToRemove != null && rowsToRemove.Any())
                {
                    foreach (DataRow cleanUpRow in rowsToRemove)
                    {
                        try
                        {
                            string product_table = cleanUpRow["ProductTableName"] as string;
                            // The column entry keyed by that row's table name is removed along
                            // with the row.
                            AllProductTableColumnsCache.Remove(product_table);
                            cleanUpRow.Delete();
                        }
                        catch (Exception) { }
                    }
                    // AcceptChanges removes the rows marked deleted, so later queries no longer
                    // see them.
                    ProductTableNamesCache.AcceptChanges();
                }
                // Any exception in the block is swallowed. If one occurs before this point, the
                // flag stays false and the next InitializeCache tries again.
                EnsuredValidProductTables = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Check wether a product table exists in the cache
        /// </summary>
        /// <param name="productId">Product ID</param>
        /// <returns>True if the product table exists.</returns>
        public bool DoesProductExistsInCache(string productId)
        {
            // The string is wrapped in a ProductId so it is compared in the same text form
            // GetTableName uses.
            var product = new ProductId(productId);
            string row = null;

            lock (cacheLock)
            {
                // SingleOrDefault throws InvalidOperationException if more than one row matches.
                // An absent or empty table name counts as not cached.
                row = ProductTableNamesCache.AsEnumerable().
                                             Where(tmp => string.Compare(tmp.Field<string>("ProductId"), product.ToString(), StringComparison.OrdinalIgnoreCase) == 0).
                                             Select(tmp => tmp.Field<string>("ProductTableName")).SingleOrDefault();
            }

            if (string.IsNullOrEmpty(row)) return false;
            return true;
        }

        /// <summary>
        /// Retrieves the product table name from cache for a given product ID.
        /// </summary>
        /// <param name="product">Product ID</param>
        /// <returns>Table Name</returns>
        public string GetTableName(ProductId product)
        {
            string row = null;

            lock (cacheLock)
            {
                row = ProductTableNamesCache.AsEnumerable().
                                             Where(tmp => string.Compare(tmp.Field<string>("ProductId"), product.ToString(), StringComparison.OrdinalIgnoreCase) == 0).
                                             Select(tmp => tmp.Field<string>("ProductTableName")).SingleOrDefault();
            }

            // Unlike DoesProductExistsInCache, an absent or empty name is reported by throwing
            // DataStoreException.
            if (string.IsNullOrEmpty(row))
                throw new DataStoreException(string.Format("The product {0} does not exist in the ProductTableNamesCache. ", product.ToString())) { ORIGINALDESCRIPTION = string.Format("The product {0} does not exist in the ProductTableNamesCache. ", product.ToString()) };
            return row;
        }

        /// <summary>
        /// Get all product table names from the cache.
        /// </summary>
        /// <returns>List of table names</returns>
        public List<string> GetAllProductTableNames()
        {
            List<string> tableNames = new List<string>();
            lock (cacheLock)
            {
                // Returns a new list, so callers can change it without touching the cache.
                tableNames = ProductTableNamesCache.AsEnumerable().Select(tmp => tmp.Field<string>("ProductTableName")).ToList();
            }
            return tableNames;
        }

        /// <summary>
        /// Get product table names and the columns that exist in that table.
        /// </summary>
        /// <returns>Dictionary of table names and column names</returns>
        public Dictionary<string, string> GetAllProductTableColumns()
        {
            Dictionary<string, string> results;
            lock (cacheLock)
            {
                // Copied under the lock, so the caller gets a snapshot that later reloads or
                // pruning do not change.
                results = new Dictionary<string, string>(AllProductTableColumnsCache);
            }
            return results;
        }

        /// <summary>
        /// Get column names for the product table.
        /// </summary>
        /// <param name="product">Product ID</param>
        /// <returns>List of column names</returns>
        public string GetColumnNames(ProductId product)
        {
            string columns = string.Empty;
            // GetTableName throws when the product has no table, so an unknown product raises
            // DataStoreException instead of returning empty.
            var table_name = GetTableName(product);
            if (!string.IsNullOrEmpty(table_name))
            {
                lock (cacheLock)
                {
                    // If the table has no column entry, TryGetValue sets columns to null, and null
                    // is returned.
                    AllProductTableColumnsCache.TryGetValue(table_name, out columns);
                }
            }
            return columns;
        }

        private void Initialize_AllProductTableColumnsCache()
        {
            Dictionary<string, string> ret = null;

            DataTable dTable = new DataTable("AllProductTableColumnsCache");
            SqlCommand command = null;
            SqlConnection sqlConn = null;

            try
            {
                sqlConn = new SqlConnection(m_ConnectionString);

                command = new SqlCommand("GetAllProductTableColumnsCache", sqlConn);
                command.CommandType = CommandType.StoredProcedure;

                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dTable);

                // Each row maps a table name to its ColumnNames value. A repeated table name makes
                // ToDictionary throw ArgumentException, which is not wrapped.
                ret = dTable.AsEnumerable().
                                 Select(tmp => new { TableNames = tmp.Field<string>("TableNames"), ColumnNames = tmp.Field<string>("ColumnNames") }).
                                 AsEnumerable().ToDictionary(k => k.TableNames, v => v.ColumnNames);

                lock (cacheLock)
                {
                    AllProductTableColumnsCache = ret;
                }
            }
            catch (InvalidOperationException e)
            {
                throw new DataStoreException("Cannot create ProductTableNamesCache Cache. ", e) { ORIGINALDESCRIPTION = e.Message };
            }
            finally
            {
                if (command != null) command.Dispose();
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// Static, so one lock guards the static caches across all instances; every method that
        /// reads or replaces them locks on it.
        /// </summary>
        private static object cacheLock = new object();
    }
}
