using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Collects the latest value of each status item per workstation, one row per workstation and
    /// one column per status item, until the next read.
    /// </summary>
    public class RecentChangesStore
    {
        /// <summary>
        /// Guards both the table and StatusItems; the table instance is replaced on read, so
        /// callers never hold the live one.
        /// </summary>
        object m_Lock;

        /// <summary>
        /// The list of recend changes
        /// </summary>
        private DataTable RecentChanges { get; set; }

        /// <summary>
        /// The list of status items that already have a column in the data table
        /// </summary>
        private HashSet<StatusItemId> StatusItems { get; set; }

        #region Constructors

        /// <summary>
        /// Constructor, create table with a single column, the workstationid
        /// </summary>
        public RecentChangesStore()
        {
            m_Lock = new object();
            RecentChanges = CreateTable();
            StatusItems = new HashSet<StatusItemId>();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Get the recent changes
        /// </summary>
        /// <returns>The recent changes result data set</returns>
        public StatusDataResult GetRecentChanges()
        {
            lock (m_Lock)
            {
                var result = new DSAHStatusDataResult(RecentChanges);
                // Column set and table are reset together so StatusItems keeps matching the
                // table's columns.
                StatusItems.Clear();
                RecentChanges = CreateTable();
                return result;
            }
        }

        /// <summary>
        /// Add a status change
        /// </summary>
        /// <param name="workstationId">The id of the workstation that was updated</param>
        /// <param name="item">The status item</param>
        public void AddChange(WorkstationId workstationId, StatusItem item)
        {
            if (workstationId == null)
            {
                throw new ArgumentNullException("workstationId");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            lock (m_Lock)
            {
                string columnName = GetColumnName(item.StatusItemId);
                // A column is added only the first time an item id is seen since the last read;
                // its data type comes from that first item.
                if (StatusItems.Add(item.StatusItemId))
                {                    
                    RecentChanges.Columns.Add(columnName, item.Type);
                }

                string id = workstationId.ToString();
                // MachineId is the primary key, so Find gives the workstation's existing row, if
                // any.
                DataRow row = RecentChanges.Rows.Find(id);

                if (row == null)
                {
                    row = RecentChanges.NewRow();
                    row["MachineId"] = id;
                    RecentChanges.Rows.Add(row);
                }
                // A later change to the same item on the same workstation overwrites the earlier
                // value, so only the latest is kept.
                row[columnName] = item.Value;
                RecentChanges.AcceptChanges();
            }
        }

        /// <summary>
        /// Remove removed workstations from the recent changes
        /// </summary>
        /// <param name="workstations">The ids of the workstations to remove</param>
        public void RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }
                       
            lock (m_Lock)
            {
                foreach (var workstationId in workstations)
                {
                    // Ids with no row are skipped, so unknown or repeated ids are not an error.
                    DataRow row = RecentChanges.Rows.Find(workstationId.ToString());
                    if (row != null)
                    {
                        RecentChanges.Rows.Remove(row);
                    }
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Create a new DataTable with the primary key workstationid
        /// </summary>
        /// <returns>a new table</returns>
        private DataTable CreateTable()
        {
            var table = new DataTable();
            table.Columns.Add("MachineId");
            // The key on MachineId makes Rows.Find work and stops two rows for one workstation.
            table.PrimaryKey = new DataColumn[] { table.Columns[0] };
            return table;
        }

        /// <summary>
        /// Get a unique column name from a given status item
        /// </summary>
        /// <param name="item">The item to compose the column name from</param>
        /// <returns>The column name</returns>
        private string GetColumnName(StatusItemId item)
        {
            // The product guid goes in with '_' in place of '-', and the item id is appended, so
            // items of different products with the same Id get separate columns.
            return "tbl" + item.ProductId.Guid.ToString("D").Replace("-", "_") + "_Status_" + item.Id;
        }

        #endregion Private Methods
        
    }
}
