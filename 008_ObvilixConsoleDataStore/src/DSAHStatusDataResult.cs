/*
 * Turns a wide status DataTable, with one row per machine and one column per status item, into a
 * WorkstationStatus per machine, built lazily on the first read of Data. Column names longer than
 * 47 characters carry a product Guid in characters 3 to 38 and the item name from character 47 on,
 * and GetProductId decodes these. Every row shares the same columns, so product ids and
 * StatusItemIds are resolved once per column index and reused across rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    public class DSAHStatusDataResult : StatusDataResult
    {
        private DataTable m_dataTable;
        private Dictionary<WorkstationId, WorkstationStatus> m_data;


        public DSAHStatusDataResult(DataTable table)
        {
            m_dataTable = table;
        }


        public override DataTable DataTable
        {
            get
            {
                return m_dataTable;
            }
        }

        public override Dictionary<WorkstationId, WorkstationStatus> Data
        {
            get
            {
                if (m_data == null)
                    TableToDictionary(m_dataTable);
                return m_data;
            }
        }

        protected override void TableToDictionary(DataTable table)
        {
            m_data = new Dictionary<WorkstationId, WorkstationStatus>();
            if (table.Rows.Count <= 0)
                return;

            DataRowCollection rows = table.Rows;

            StatusItemId itemId;
            StatusItem item;
            Dictionary<Int32, StatusItemId> idMap = new Dictionary<int, StatusItemId>();
            Dictionary<Int32, ProductId> prodIdMap = new Dictionary<Int32, ProductId>();
            foreach (DataRow r in rows)
            {
                // Rows without a MachineId are skipped, and MachineId must be a string column.
                if ((r["MachineId"] is DBNull) == false)
                {
                    List<StatusItem> statusItems = new List<StatusItem>();
                    WorkstationId workstationId = new WorkstationId((String)r["MachineId"]);
                    String splitCol;
                    Int32 index = -1;
                    foreach (DataColumn col in table.Columns)
                    {
                        ++index;
                        ProductId prodId = null;
                        // prodIdMap caches each column's result, null included, so the forward
                        // scan in GetProductId runs at most once per column.
                        if (prodIdMap.ContainsKey(index))
                        {
                            prodId = prodIdMap[index];
                        }
                        else
                        {
                            prodId = GetProductId(table.Columns, index);
                            prodIdMap[index] = prodId;
                        }

                        String colName = col.ColumnName;
                        if (colName == "TmpStmp")
                            continue;

                        // Columns for which no product could be found produce no status item.
                        if (prodId == null)
                            continue;

                        // Long names drop their first 47 characters to give the item name, while
                        // MachineId and short columns keep their full name.
                        if (!colName.Equals("MachineId") && colName.Length > 47)
                            splitCol = colName.Remove(0, 47);
                        else
                            splitCol = colName;

                        // Since we are using the same ProductId, create only a new
                        // StatusItemID on a new column. This helps us save on the
                        // Gc costs involved in crating a new id and the compareTo
                        // functions required when using a dictionary.
                        if (idMap.ContainsKey(index))
                            itemId = idMap[index];
                        else
                        {
                            itemId = new StatusItemId(prodId, splitCol, true);
                            idMap[index] = itemId;
                        }

                        // A DBNull cell becomes an item with a null value that still carries the
                        // column's DataType.
                        if (r[colName] is DBNull)
                            item = new StatusItem(itemId, col.DataType, null);
                        else
                            item = new StatusItem(itemId, col.DataType, r[colName]);
                        statusItems.Add(item);
                    }

                    // A machine appearing in two rows keeps only the later row's items.
                    m_data[workstationId] = new WorkstationStatus(workstationId, statusItems);
                }
            }
        }

        /// <summary>
        /// Scans forward from the given column. If a MachineId column is reached first, it yields
        /// the core product id, so MachineId itself and short columns before it belong to the core
        /// product. Otherwise the first long column supplies the Guid, so short columns take the
        /// product of the next long column. Returns null if neither is found.
        /// </summary>
        private ProductId GetProductId(DataColumnCollection cols, Int32 index)
        {
            ProductId prodId = null;
            for (Int32 i = index; i < cols.Count; ++i)
            {
                String colName = cols[i].ColumnName;
                if (colName == "MachineId")
                {
                    return ObvilixCoreConstants.CoreLoadinProductId;
                }
                if (colName != "TmpStmp" && colName.Length > 47)
                {
                    // Keeping the first 39 characters and then dropping the first 3 leaves 36, the
                    // length of a hyphenated Guid. Underscores become hyphens and braces are
                    // added. Example: a 60-character name gives a Guid from characters 3 to 38 and
                    // a 13-character item name.
                    StringBuilder sb = new StringBuilder(colName, 64);
                    sb.Remove(39, sb.Length - 39);
                    sb.Remove(0, 3);
                    sb.Replace("_", "-");
                    prodId = new ProductId(new Guid("{" + sb + "}"));
                    return prodId;
                }
            }
            return prodId;
        }
    }
}
