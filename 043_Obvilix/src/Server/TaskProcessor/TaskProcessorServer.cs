/*
 * Exposes the task processor as a single-instance WCF service that accepts concurrent calls, and
 * republishes task events to OnEvent handlers. The constructor creates a delayed event observer
 * and subscribes this server to it for every task and event type, so the observer is in place
 * before tasks are restored. NotifyClientsOfTaskStatus feeds the observer, which calls back
 * OnTaskEvent. OnTaskEvent packs the task id and event type into a ServerEventInfo and raises it
 * to the handlers.
 */
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Loadins;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// One instance serves all calls, and ConcurrencyMode.Multiple lets them run at once, so
    /// members may be entered from several threads.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TaskProcessorServer : TaskProcessorBase, ITaskProcessorServiceContract, ILockableContract<TaskId>, IRemoteLock, IEventPublisher, ITaskEventSubscriber
    {
        private TaskEventObserver m_taskEventManager;

        // Event publisher implementation

        public event Action<object, PublishedEventArgs> OnEvent;
        
        private void RaiseEvent(string name, ServerEventInfo info)
        {
            // Copying the delegate means that a handler removed on another thread after the null
            // check cannot make the call fail on null.
            var onEvent = OnEvent;
            if (onEvent != null) 
            {
                var args = new PublishedEventArgs("TaskProcessor", info);
                onEvent(this, args);
            }
        }

        public TaskProcessorServer(ICoreServer coreServer, LoadinManagerServer loadinManager)
            : base(coreServer, loadinManager)
        {
            ETaskEventType subscriptionMask = ETaskEventType.Success | ETaskEventType.Failure | ETaskEventType.TaskDone;
            TimeSpan delay = ServerConfig.Instance.TaskProcessor.TaskStatusUpdatePeriod;
            m_taskEventManager = new DelayedTaskEventObserver(delay, m_tracer, subscriptionMask);
            // A null task id subscribes this server to all tasks.
            m_taskEventManager.AddSubscription(null, ETaskEventType.All, this);

            RestoreTasks();
        }

        public override TaskStatus GetTaskStatus(TaskId tid)
        {
            TaskStatus taskStatus = base.GetTaskStatus(tid);
            // Only calls arriving through a WCF operation get the ConsoleTaskStatus wrapper with
            // Workstations cleared; calls made inside the server get the base status unchanged.
            if (taskStatus != null && OperationContext.Current != null)
            {
                taskStatus = new ConsoleTaskStatus(taskStatus, this);
                taskStatus.Workstations = null;
            }
            return taskStatus;
        }

        public WcfActionBehaviourCollection GetProductActionBehaviours()
        {
            return ProductActionBehaviours.ToWcfCollection();
        }

        // changes ProductActionBehaviours on the server memory and writes it to file
        public bool SetProductActionBehaviours(WcfActionBehaviourCollection behaviourCollection)
        {
            ProductActionBehaviours = new ProductActionBehaviourCollection(behaviourCollection);
            // The configured wake-up thread limit is applied after the replacement and before
            // saving, so the file holds the adjusted collection.
            ProductActionBehaviours.UpdateWolParallelWorkstations(
                ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads);
            ProductActionBehaviours.ToFile();

            return true;
        }

        public List<TaskActionLogEntry> GetTaskActionLog(TaskId tid, WorkstationId workstation)
        {
            return GetTaskActivityLog(tid, workstation).ToList();
        }

        public List<TaskId> GetTaskStatusList()
        {
            return new List<TaskId>(GetTaskStatus().Select(taskStatus => taskStatus.Id));
        }

        public List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation)
        {
            return new List<TaskId>(GetTaskStatus(workstation).Select(taskStatus => taskStatus.Id));
        }

        public List<TaskId> GetTaskStatusListByActionId(ActionId action)
        {
            return new List<TaskId>(GetTaskStatus(action).Select(taskStatus => taskStatus.Id));
        }

        public bool RefreshLock(LockId key)
        {
            TaskLockManager.RefreshLock(key);
            return true;
        }

        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            ServerEventInfo info = new ServerEventInfo();
            // Handlers receive only the task guid and the event type as an integer; the Task
            // object is not forwarded.
            info["task"] = taskId.guid;
            info["type"] = (int)taskEventType;
            RaiseEvent(string.Empty, info);
        }

        internal override void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus)
        {
            // The observer is notified before the base class handles the same status.
            m_taskEventManager.NotifySubscribers(task.Id, eEventType, includedStatus, task);
            base.NotifyClientsOfTaskStatus(task, eEventType, includedStatus);
        }
    }
}
