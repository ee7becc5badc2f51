/*
 * Bit flags for task events, one bit per event from 0x1 to 0x8000, combined with OR to report or
 * select several events at once. Many aliases share a value: Failure, TaskDone and ETE_TASK_FAILED
 * all equal taskFinished, for example, so these names cannot be told apart once stored.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Flags]
    public enum ETaskEventType : int
    {
        /// <summary>
        /// invalid (also None) is zero, so a mask test against it is true for any value; it means
        /// "no event" only when compared by equality.
        /// </summary>
        invalid                         = 0x00,
        /// <summary>
        /// Example: newTask | taskDeleted gives 0x41, and masking that with all (0xFFFF) keeps both
        /// bits.
        /// </summary>
        newTask                         = 0x01,
        statusChange                    = 0x02,
        tenseChange                     = 0x04,
        taskStarted                     = 0x08,
        taskInProgress                  = 0x10,
        taskFinished                    = 0x20,
        taskDeleted                     = 0x40,
        taskCancelled                   = 0x80,
        taskRenamed                     = 0x100,
        taskExpired                     = 0x200,
        taskScheduleChanged             = 0x400,
        taskWorkstationListChanged      = 0x800,
        completedAvailableWorkstations  = 0x1000,
        allOnlineWorkstationsCompleted  = 0x2000,
        noAvailableWorkstations         = 0x4000,
        allWorkstationsSucceeded        = 0x8000,

        // Other names the task processor and its console give the same events.
        None = invalid, All = all,
        /// <summary>
        /// Because aliases share numbers, Enum.ToString or Enum.GetName on a shared value may
        /// return any one of its names, so compare values rather than printed names.
        /// </summary>
        CreatedTask = newTask, New = newTask,
        DeletedTask = taskDeleted, ETE_TASK_DELETED = taskDeleted, Removed = taskDeleted,
        Modified = statusChange, ProcessFinishTime = statusChange,
        Tense = tenseChange, ETE_TASK_SCHEDULED = tenseChange,
        ETE_TASK_ACTIVATED = taskStarted,
        ETE_TASK_UPDATED_PROGRESS = taskInProgress,
        CompletedTask = taskFinished, TaskDone = taskFinished, ETE_TASK_MOVED = taskFinished, Failure = taskFinished, ETE_TASK_FAILED = taskFinished,
        ETE_TASK_CANCELLED = taskCancelled,
        ETE_NAME = taskRenamed,
        ETE_TASK_READY = taskExpired,
        EditedTask = taskScheduleChanged, ETE_TASK_UPDATED_FIRED = taskScheduleChanged,
        EditedWorkstations = taskWorkstationListChanged,
        ETE_TASK_COMPLETED_ALL_AVAILABLE_WORKSTATIONS = completedAvailableWorkstations,
        ETE_TASK_COMPLETED_ALL_ONLINE_WORKSTATIONS = allOnlineWorkstationsCompleted,
        ETE_TASK_COMPLETED_ALL_WORKSTATIONS = allWorkstationsSucceeded, Success = allWorkstationsSucceeded,
        /// <summary>
        /// All is 0xFFFF, covering the named bits 0x1 to 0x8000.
        /// </summary>
        all                             = 0xFFFF,

        // Other names callers give the values above.
        TaskEventType_Created           = newTask,
        TaskEventType_Changed           = statusChange,
        TaskEventType_Active            = taskStarted,
        TaskEventType_WorkstationsChanged = taskWorkstationListChanged,
        TaskEventType_Deleted           = taskDeleted,
        Option_TaskCompleted_DoNotRepeat = taskFinished,
        WorkstationRetriesExhaustedTask = completedAvailableWorkstations,
        WorkstationTimeoutTask          = noAvailableWorkstations
    }
}
