/*
 * Processing state of a task, valued 0 to 4 and marked Serializable. Each state carries a
 * Description tag string, and the aliases at the end map the task processor's own names onto these
 * states.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public enum ETaskProcessStatus
    {
        /// <summary>
        /// The Description holds a tag, not display text; code that reads the attribute by
        /// reflection gets this tag string.
        /// </summary>
        [System.ComponentModel.Description("tag_tps_invalid")]
        invalid,

        [System.ComponentModel.Description("tag_tps_queued")]
        queued,

        [System.ComponentModel.Description("tag_tps_processing")]
        processing,

        [System.ComponentModel.Description("tag_tps_waitingForOffline")]
        waitingForOfflineWorkstations,

        [System.ComponentModel.Description("tag_tps_waitingForAvailbleWorkstations")]
        waitingForWorkstationsToBecomeAvailable,

        // Other names the task processor gives the same states.
        NOT_FOUND = invalid, QUEUED = queued, RUNNING = processing,
        PENDING = waitingForWorkstationsToBecomeAvailable, COMPLETED = waitingForOfflineWorkstations
    }
}
