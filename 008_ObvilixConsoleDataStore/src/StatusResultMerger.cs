/*
 * Combines two status results into one table. When either result has no rows, the other result's
 * own table is used as is. Otherwise both are merged into a copy of the first table's schema; when
 * that schema has a primary key, r2's values replace r1's for matching rows.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Data;

namespace Obvilix.Console.DataStore
{
    public class StatusResultMerger
    {
        /// <summary>
        /// Merge two datatables and remove duplicates
        /// </summary>
        /// <param name="r1">the first DataTable</param>
        /// <param name="r2">the second DataTable</param>
        public StatusDataResult Merge(StatusDataResult r1, StatusDataResult r2)
        {
            if (r1 == null)
            {
                throw new ArgumentNullException("r1");
            }
            if (r2 == null)
            {
                throw new ArgumentNullException("r2");
            }

            DataTable mergedTable;

            if (r1.DataTable.Rows.Count == 0)
            {
                // No copy is made, so the returned result shares r2's DataTable.
                mergedTable = r2.DataTable;
            }
            else if (r2.DataTable.Rows.Count == 0)
            {
                mergedTable = r1.DataTable;
            }
            else
            {
                mergedTable = r1.DataTable.Clone();
                mergedTable.Merge(r1.DataTable);
                // Merged second, so with a shared key r2 wins for any row present in both.
                mergedTable.Merge(r2.DataTable);
                mergedTable.AcceptChanges();
            }
            return new DSAHStatusDataResult(mergedTable);
        }
    }
}
