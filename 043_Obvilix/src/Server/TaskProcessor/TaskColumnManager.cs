/*
 * Sets three core status items on each workstation: the active task id as a string, its state as
 * an int and its start time. The values are sent through the core server's
 * AdvancedWorkstationStatus in one batched Update call. Clearing sends the same three items with
 * null values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Keeps the active task columns of the workstations' core status: which task holds a workstation,
    /// in which state, and since when.
    /// </summary>
    public class TaskColumnManager
    {
        /// <summary>
        /// All three ids sit under the core loadin's product id, so they share its columns on every
        /// workstation.
        /// </summary>
        public static readonly StatusItemId ActiveTask = Core("ActiveTask");
        public static readonly StatusItemId ActiveTaskState = Core("ActiveTaskState");
        public static readonly StatusItemId ActiveTaskStartTime = Core("ActiveTaskStartTime");

        private ICoreBase CoreServer { get; set; }

        public TaskColumnManager(ICoreBase coreServer)
        {
            CoreServer = coreServer;
        }

        public void UpdateActiveTaskColumn(IEnumerable<WorkstationId> workstations, TaskId task, EWksState state, DateTime startTime)
        {
            // The state enum is cast to int to match the Int type of its status item.
            Update(workstations, task.ToString(), (int)state, startTime);
        }

        public void ClearActiveTaskColumn(IEnumerable<WorkstationId> workstations)
        {
            Update(workstations, null, null, null);
        }

        private void Update(IEnumerable<WorkstationId> workstations, object task, object state, object startTime)
        {
            // ToList enumerates the workstations only once and builds a separate item list for
            // each workstation.
            List<WorkstationStatus> update = workstations.Select(workstation => new WorkstationStatus(workstation, new List<StatusItem>()
            {
                new StatusItem(ActiveTask, StatusItemType.String, task),
                new StatusItem(ActiveTaskState, StatusItemType.Int, state),
                new StatusItem(ActiveTaskStartTime, StatusItemType.DateTime, startTime)
            })).ToList();
            // An empty set of workstations makes no call to the core server.
            if (update.Count > 0)
            {
                CoreServer.AdvancedWorkstationStatus.Update(update);
            }
        }

        private static StatusItemId Core(string id)
        {
            return new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, id);
        }
    }
}
