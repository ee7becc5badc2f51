/*
 * State of one workstation within a task, valued 0 to 5, each with a Description tag. Aliases such
 * as Queued and WaitingForApproval both equal pending (1), so a stored 1 cannot show which name
 * was meant.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum EWksState
    {
        [System.ComponentModel.Description("tag_ts_invalid")]
        invalid,

        [System.ComponentModel.Description("tag_ts_pending")]
        pending,

        [System.ComponentModel.Description("tag_ts_active")]
        active,

        [System.ComponentModel.Description("tag_ts_succeeded")]
        succeeded,

        [System.ComponentModel.Description("tag_ts_failed")]
        failed,

        [System.ComponentModel.Description("tag_ts_cannotRun")]
        cannotRun,

        // Other names the task processor gives the same states.
        ASSIGNED = pending, Queued = pending, WaitingForApproval = pending,
        RUNNING = active,
        SUCCEEDED = succeeded, ActionCompleted = succeeded,
        FAILED = failed, ActionFailed = failed,
        NOT_ATTEMPTED = cannotRun
    }
}
