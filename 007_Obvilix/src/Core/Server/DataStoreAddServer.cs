/*
 * Wraps a computed status store and tags every row of its recent status tables with this server's
 * identifier, then rewraps the table as a new result. Both recent status overrides fetch from the
 * wrapped store first and then call AddServerId, which edits the fetched table in place.
 */
using System;
using System.Data;
using System.Linq;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server
{
    internal class DataStoreAddServer : DataStoreAccessDecorator
    {
        public DataStoreAddServer(ComputedStatusDataStoreAccess dsa)
            : base(dsa)
        {
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            DataTable table = base.GetStatusDataRecent().DataTable;
            AddServerId(table);
            return new DSAHStatusDataResult(table);
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            DataTable table = base.GetStatusDataRecent2(prm).DataTable;
            AddServerId(table);
            return new DSAHStatusDataResult(table);
        }

        private void AddServerId(DataTable table)
        {
            string serverIdColumnName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId";

            // The column is added and filled only when it is absent, so a table that already has
            // it keeps its values and a second pass adds nothing.
            if (!table.Columns.Contains(serverIdColumnName))
            {
                table.Columns.Add(serverIdColumnName, typeof(String));

                foreach (DataRow row in table.Rows)
                {
                    row[serverIdColumnName] = ServerConfig.Instance.ServerId.ToString();
                }
            }
        }
    }
}
