/*
 * Combines a status result from a persistent store with one from a computed store into one table.
 * An empty persistent result is rebuilt from the persistent store for the computed result's
 * workstations, with the computed columns added. An empty computed result leaves the persistent
 * rows. When both have rows, the computed, then refreshed persistent, then original persistent
 * data are merged in turn. The persistent store's StatusTimeStamp is put back after each extra
 * lookup.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Helper that finds the recend status of a list of workstations
    /// </summary>
    public class RecentStatusMerger
    {
        #region Private Properties

        /// <summary>
        /// The persisten storage (probably sql server datastore)
        /// </summary>
        private DataStoreAccessBase Persistent { get; set; }

        /// <summary>
        /// The computed store of recent workstations
        /// </summary>
        private DataStoreAccessBase Computed { get; set; }

        #endregion Private Properties

        public RecentStatusMerger(DataStoreAccessBase persistentStore, DataStoreAccessBase computedStore)
        {
            Persistent = persistentStore;
            Computed = computedStore;
        }

        public StatusDataResult Merge(StatusDataResult pStatus, StatusDataResult cStatus)
        {
            if (pStatus == null)
            {
                throw new ArgumentNullException("pStatus");
            }
            if (cStatus == null)
            {
                throw new ArgumentNullException("cStatus");
            }

            DataTable mergedTable;

            // The keys of cStatus.Data are used as the workstation list, so only workstations with
            // computed changes are fetched.
            if (pStatus.DataTable.Rows.Count == 0)
            {                
                //save the old timestamp since we tweaked the stored procedure to change it
                var timeStamp = Persistent.StatusTimeStamp;
                var pStatusFiltered = Persistent.GetStatusData(cStatus.Data.Keys.ToList());
                //restore the old time stamp
                Persistent.StatusTimeStamp = timeStamp;
                mergedTable = pStatusFiltered.DataTable;

                var cStatusTable = Computed.GetStatusData(cStatus.Data.Keys.ToList());
                // Only columns that appear in the computed change set are kept from the full
                // computed status, so unchanged computed columns are not added.
                var cColumns = (from DataColumn column in cStatus.DataTable.Columns select column.ColumnName);
                FilterColumns(cStatusTable.DataTable, cColumns);

                mergedTable.Merge(cStatusTable.DataTable);
                mergedTable.AcceptChanges();
            }
            else if (cStatus.DataTable.Rows.Count == 0)
            {                
                // With no computed changes the result is just the persistent rows whose first
                // column holds a value.
                mergedTable = FilterNullRows(pStatus.DataTable);
            }
            else
            {                
                // Starts from pStatus's schema, including any primary key. When keys match, each
                // later Merge overwrites earlier values, so the original persistent rows, merged
                // last, take precedence.
                mergedTable = pStatus.DataTable.Clone();
                var pStatusTable = FilterNullRows(pStatus.DataTable);
                // Computed status is fetched for the union of both results' workstations, so a
                // workstation seen by either source gets its computed columns.
                var cStatusTable = Computed.GetStatusData(pStatus.Data.Keys.Union(cStatus.Data.Keys).ToList());
                var cColumns = (from DataColumn column in cStatus.DataTable.Columns select column.ColumnName);
                FilterColumns(cStatusTable.DataTable, cColumns);

                mergedTable.Merge(cStatusTable.DataTable);

                var timeStamp = Persistent.StatusTimeStamp;
                var pStatusFiltered = Persistent.GetStatusData(cStatus.Data.Keys.ToList()).DataTable;
                //restore the old time stamp
                Persistent.StatusTimeStamp = timeStamp;

                var pColumns = (from DataColumn column in pStatusTable.Columns select column.ColumnName);
                // Trims the refreshed persistent data to the columns the original persistent
                // result carried.
                FilterColumns(pStatusFiltered, pColumns);

                mergedTable.Merge(pStatusFiltered);
                mergedTable.Merge(pStatusTable);
                mergedTable.AcceptChanges();
            }
            return new DSAHStatusDataResult(mergedTable);
        }

        private DataTable FilterNullRows(DataTable table)
        {
            DataTable filteredTable = table.Clone();

            foreach (DataRow row in table.Rows)
            {
                // Rows whose first column is DBNull are left out; every other row is copied along
                // with its values.
                if (!(row[0] is DBNull))
                {
                    filteredTable.ImportRow(row);
                }
            }
            filteredTable.AcceptChanges();
            
            return filteredTable;
        }

        private void FilterColumns(DataTable table, IEnumerable<string> validColumns)
        {
            var columnNames = from DataColumn colum in table.Columns select colum.ColumnName;

            // ToArray takes a snapshot of the names, because removing columns while enumerating
            // the live collection would throw. The table is changed in place.
            foreach (var column in columnNames.ToArray())
            {
                if (!validColumns.Contains(column))
                {
                    table.Columns.Remove(column);
                }
            }
        }
    }
}
