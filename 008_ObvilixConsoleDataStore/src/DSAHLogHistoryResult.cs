/*
 * Turns a log-history DataTable into a map from each workstation to its product events, on top of
 * the base LogHistoryResult that holds the workstations and the table. The constructors only pass
 * workstations and table through to the base. InitDataMap overrides the base hook that fills Map
 * from the table, and the two properties expose the base data under other names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    public class DSAHLogHistoryResult : LogHistoryResult
    {
        public DSAHLogHistoryResult(WorkstationId workstation, DataTable table)
            : base(workstation, table)
        {
        }

        public DSAHLogHistoryResult(List<WorkstationId> workstations, DataTable table)
            : base(workstations, table)
        {
        }

        public DSAHLogHistoryResult(WcfLogHistoryResult data)
            : base(data.Workstations, data.DataTable)
        {
        }

        public DSAHLogHistoryResult(DSAHLogHistoryResult data)
            : base(data.Workstations, data.DataTable)
        {
        }

        public List<WorkstationId> WorkstationIds { get { return Workstations; } }
        public DataTable DataTable { get { return Table; } }

        protected override void InitDataMap(DataTable table)
        {
            // Map is replaced rather than cleared, so an empty table leaves an empty map and no
            // stale entries.
            Map = new Dictionary<WorkstationId, List<ProductEvent>>();
            int totalRows = table.Rows.Count;
            if (totalRows <= 0)
                return;

            Boolean notDone = false;
            List<ProductEvent> productEvents = new List<ProductEvent>();
            DataRowCollection rows = table.Rows;

            // Rows must arrive grouped by MachineId, because a group is closed each time the id
            // changes. A machine whose rows are split apart would be added twice, and
            // Dictionary.Add would throw. Example: rows for machines A, A, B give A with two
            // events and B with one.
            Guid currentMachineId = (Guid)rows[0]["MachineId"];
            for (Int32 i = 0; i < totalRows; i++)
            {
                notDone = true;
                Guid machineId = (Guid) rows[i]["MachineId"];
                if (!machineId.Equals(currentMachineId))
                {
                    WorkstationId ws = new WorkstationId(currentMachineId);
                    Map.Add(ws, productEvents);
                    productEvents = new List<ProductEvent>();
                    currentMachineId = machineId;
                }

                ProductEvent productEvent = null;

                // ProductId is stored as text and parsed as a Guid. ProductSequenceNumber goes
                // through Convert.ToInt32, so any numeric column type works there, while
                // ActionEventId must already be Int32.
                ProductId productId = new ProductId(new Guid((String)rows[i]["ProductId"]));

                ProductEventId id = new ProductEventId(productId, (Int32)rows[i]["ActionEventId"]);


                DateTime logTime = (DateTime)rows[i]["LogTime"];
                Int32 productSeqNo = Convert.ToInt32(rows[i]["ProductSequenceNumber"]);
                if (rows[i]["XMLData"] != null)
                    productEvent = new ProductEvent(id, logTime, productSeqNo, rows[i]["XMLData"] as String);
                else
                    productEvent = new ProductEvent(id, logTime, productSeqNo);
                productEvents.Add(productEvent);
            }
            // The last group never meets an id change inside the loop, so it is added here.
            if (notDone)
                Map.Add(new WorkstationId(currentMachineId), productEvents);
        }
    }
}
