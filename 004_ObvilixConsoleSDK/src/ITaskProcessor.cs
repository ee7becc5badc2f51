using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Runs and schedules tasks (actions on workstations) and reports their status.
    /// </summary>
    public interface ITaskProcessor
    {
        TaskFactory Factory { get; }

        void EnqueueTask(Task task);

        void DeleteTask(TaskId tid);

        IEnumerable<TaskStatus> GetTaskStatus();

        IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation);

        IEnumerable<TaskStatus> GetTaskStatus(ActionId action);

        TaskStatus GetTaskStatus(TaskId tid);

        TaskWorkstations GetTaskWorkstationsStatus(TaskId tid);

        /// <summary>
        /// A null task id subscribes to the events of every task.
        /// </summary>
        void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber);

        void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber);
    }

    /// <summary>
    /// Receives the task events it subscribed to with ITaskProcessor.SubscribeToTaskEvents.
    /// </summary>
    public interface ITaskEventSubscriber
    {
        void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType);
    }
}
