/*
 * Declares the WCF operations that consoles call on the task processor. The interface also
 * inherits the task lock operations of ILockableContract<TaskId> and IRemoteLock. An edit
 * therefore follows this order: lock the task to get a LockId, keep that key refreshed, pass it to
 * UpdateTask, then unlock.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// TaskProcessor.svc: consoles create, schedule, edit, lock and follow the server's tasks.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.TaskProcessor")]
    public interface ITaskProcessorServiceContract : ILockableContract<TaskId>, IRemoteLock
    {
        /// <summary>
        /// Only members marked OperationContract are exposed by the service. The Namespace in the
        /// ServiceContract attribute is part of the contract on the wire, so clients must use the
        /// same one.
        /// </summary>
        [OperationContract]
        Boolean Enqueue(Task task);

        /// <summary>
        /// The LockId must come from the lock operations this interface inherits.
        /// </summary>
        [OperationContract]
        Boolean UpdateTask(LockId key, Task task);

        [OperationContract]
        Task GetTask(TaskId taskId);

        [OperationContract]
        TaskStatus GetTaskStatus(TaskId tid);

        [OperationContract]
        TaskWorkstations GetTaskWorkstationsStatus(TaskId tid);

        /// <summary>
        /// These list operations return task ids only; the console fetches details with GetTask or
        /// GetTaskStatus.
        /// </summary>
        [OperationContract]
        List<TaskId> GetTaskStatusList();

        [OperationContract]
        List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation);

        [OperationContract]
        List<TaskId> GetTaskStatusListByActionId(ActionId action);

        [OperationContract]
        List<TaskId> GetCurrentTasks();

        /// <summary>
        /// Unlike the list operations above, this one returns full statuses rather than ids.
        /// </summary>
        [OperationContract]
        List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId);

        [OperationContract]
        List<TaskActionLogEntry> GetTaskActionLog(TaskId tid, WorkstationId workstation);

        [OperationContract]
        void CancelTask(TaskId tid);

        [OperationContract]
        void DeleteTask(TaskId tid);

        [OperationContract]
        Boolean RenameTask(TaskId tid, String newName);

        [OperationContract]
        String GetUniqueTaskName(String suggestedName);

        [OperationContract]
        void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList);

        [OperationContract]
        void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList);

        /// <summary>
        /// The collection sent here is WcfActionBehaviourCollection, the data-contract form of
        /// ProductActionBehaviourCollection.
        /// </summary>
        [OperationContract]
        WcfActionBehaviourCollection GetProductActionBehaviours();

        [OperationContract]
        Boolean SetProductActionBehaviours(WcfActionBehaviourCollection behaviourCollection);

        [OperationContract]
        Boolean SetActionBehaviour(ActionId action, ActionBehaviour behaviour);
    }
}
