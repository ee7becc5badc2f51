/*
 * Wraps a recent-switches DataTable and, on the first read of Data, builds a map from each NewId
 * workstation to the list of OldId workstations recorded with it. The built map is kept and reused
 * on later reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    [Serializable]
    public class DSAHRecentSwitchesResult : RecentSwitchesIdResult
    {
        private DataTable m_dataTable;
        private Dictionary<WorkstationId, List<WorkstationId>> m_data;


        public DSAHRecentSwitchesResult(DataTable table)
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

        public override Dictionary<WorkstationId, List<WorkstationId>> Data
        {
            get
            {
                // Built once on first access, so later changes to the table are not reflected in
                // Data.
                if (m_data == null)
                    TableToDictionary(m_dataTable);
                return m_data;
            }
        }

        private void TableToDictionary(DataTable table)
        {
            m_data = new Dictionary<WorkstationId, List<WorkstationId>>();
            if (table.Rows.Count <= 0)
                return;

            char[] splitter = new char[] { ',' };
            foreach (DataRow temp in table.Rows)
            {
                List<WorkstationId> oldIds = new List<WorkstationId>();
                WorkstationId newId = new WorkstationId((String)temp["NewId"]);

                // A DBNull OldId gives an empty list. Otherwise OldId is comma-separated, so "a,b"
                // yields two ids.
                if (temp["OldId"] != System.DBNull.Value)
                {
                    foreach (String key in ((String)temp["OldId"]).Split(splitter))
                    {
                        WorkstationId wId = new WorkstationId(key);
                        oldIds.Add(wId);
                    }
                }
                // Indexer assignment means a repeated NewId keeps only the last row's list.
                m_data[newId] = oldIds;
            }
        }
    }
}
