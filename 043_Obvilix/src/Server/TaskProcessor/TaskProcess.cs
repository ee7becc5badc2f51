/*
 * Runs one task across its workstations on its own background thread. StartProcessing creates the
 * thread, then either resumes or starts fresh: it refreshes the workstation list, checks
 * preconditions and queues this process on per-workstation queues that the task processor shares
 * between tasks. Main then loops. ProcessActions passes each pending workstation to ExecuteAction,
 * which starts a WorkstationTaskThread, records a failure result or re-queues the workstation.
 * WaitForWorkstationSignal blocks on one shared AutoResetEvent, and HandleWorkstationSignal
 * records results and applies backoff. Cancel, Pause, Delete, active-time expiry and other queued
 * processes set that same event to wake the loop early. Done waits for remaining workers, cleans
 * up and notifies clients.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using System.Threading;
using System.Linq;
using Obvilix.Server.Common;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Core.Datastore;
using Obvilix.Console.MMC;

namespace Obvilix.Server.TaskProcessor
{

    /// <summary>
    /// Marked serializable. Of the explicit fields only m_task lacks NonSerialized. The wait
    /// handle, the backoff table and the tracer are created on first use by their accessor
    /// properties.
    /// </summary>
    [Serializable]
    public class TaskProcess
    {
        /// <summary>
        /// Shared by every instance and created by the Tracer property on first access.
        /// </summary>
        [NonSerialized]
        static Obvilix.Console.Common.Tracing m_tracer;
        
        /// <summary>
        /// Guards creation of m_thread in StartProcessing and the read in Running, so the thread
        /// reference is not read half-assigned.
        /// </summary>
        [NonSerialized]
        private object m_SyncObject;
        /// <summary>
        /// The task whose workstations this process drives. Fire may hand out a clone of it instead
        /// of the object itself.
        /// </summary>
        private Obvilix.Console.SDK.Task m_task;
        /// <summary>
        /// Runs Main. It is non-null from StartProcessing until Done clears it, either on pause or
        /// through CleanupState, and Running and Active both depend on it.
        /// </summary>
        [NonSerialized]
        private Thread m_thread;
        /// <summary>
        /// Owning processor. It supplies the status provider, thread manager, scheduler, client
        /// notifications and the workstation queues shared by all task processes.
        /// </summary>
        [NonSerialized]
        private TaskProcessorBase m_taskProcessor;
        /// <summary>
        /// One auto-reset event shared by this process, its worker threads and its backoff entries.
        /// Each Set releases one WaitOne in WaitForWorkstationSignal, so any of them can wake the
        /// main loop.
        /// </summary>
        [NonSerialized]
        private AutoResetEvent m_waitHandle;
        /// <summary>
        /// Makes the completion path in Done run at most once, even though Done is reachable from
        /// both Main and ActiveTimeExpired.
        /// </summary>
        [NonSerialized]
        private bool m_taskFinished;
        /// <summary>
        /// When true, the Main loop exits at its next check and Done takes the paused path instead
        /// of completing the task.
        /// </summary>
        [NonSerialized]
        private bool m_paused;
        /// <summary>
        /// Set by CheckPreconditions when activation came too long after the trigger. Every later
        /// ExecuteAction then fails its workstation with taskTooLate.
        /// </summary>
        [NonSerialized]
        private bool m_ScheduledTaskTooLate;

        /// <summary>
        /// Starts from configuration and is replaced in the constructor only when the task
        /// recommends a positive number of parallel workstations.
        /// </summary>
        [NonSerialized]
        internal int MaxThreads = ServerConfig.Instance.TaskProcessor.MaxThreadsPerTask;

        /// <summary>
        /// Workstations held back after an offline or not-yet-ready result. Its entries count as
        /// attempted in AllWorkstationsAttempted and ProcessActions, and a workstation in it starts
        /// again only when its entry is Ready.
        /// </summary>
        [NonSerialized]
        private Dictionary<WorkstationId, BackoffInfo> m_backOffTable;
        /// <summary>
        /// Maps each workstation to the worker currently handling it. ExecuteAction skips
        /// workstations present here, and GetSignaledWorkstation removes finished entries.
        /// </summary>
        [NonSerialized]
        private Dictionary<WorkstationId, WorkstationTaskThread> m_threadPool;

        /// <summary>
        /// Upper bound for the delay that DefaultBackOffAlgorithm returns.
        /// </summary>
        [NonSerialized]
        private static readonly TimeSpan MaxBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.MaxNonResponseDelay;
        /// <summary>
        /// Delay that DefaultBackOffAlgorithm returns for the first failure.
        /// </summary>
        [NonSerialized]
        private static readonly TimeSpan InitialBackoffTimeSpan = ServerConfig.Instance.TaskProcessor.InitialNonResponseDelay;

        /// <summary>
        /// Retry-delay function handed to each new BackoffInfo by GetBackoffEntry.
        /// </summary>
        [NonSerialized]
        private BackoffInfo.ComputeBackoff m_backoffAlgorithm;

        /// <summary>
        /// Ensures the ETE_TASK_COMPLETED_ALL_ONLINE_WORKSTATIONS event is sent only once per run.
        /// </summary>
        [NonSerialized]
        private bool m_completedOnlineWorkstationsNotification;
        /// <summary>
        /// Ensures the all-available-workstations completion event is sent only once, whether
        /// ProcessActions or Done detects it first.
        /// </summary>
        [NonSerialized]
        private bool m_completedAvailableWorkstationsNotification;
        /// <summary>
        /// Exists only while an active-time window is counting down. Active requires it to be
        /// non-null, and ActiveTimeExpired and CleanupState dispose it.
        /// </summary>
        [NonSerialized]
        private LongTimer m_activationTimer = null;

        /// <summary>
        /// The delay doubles for each failure after the first and is capped at the maximum. With a
        /// 10 s initial delay and a 60 s cap, failCount 1 gives 10 s, failCount 3 gives 10, then
        /// 20, then 40 s, and failCount 4 reaches 80 s, which is capped to 60 s. A failCount of
        /// zero or less skips the loop and returns the initial delay.
        /// </summary>
        private static TimeSpan DefaultBackOffAlgorithm(int failCount)
        {
            TimeSpan result = InitialBackoffTimeSpan;
            // The first failure uses the initial delay unchanged, so the loop doubles only
            // failCount minus one times.
            failCount--;

            for (int i = 0; i < failCount; i++)
            {
                result = result.Add(result);
                // Stopping at the cap also keeps repeated doubling from overflowing the TimeSpan
                // for large fail counts.
                if (result.CompareTo(MaxBackoffTimeSpan) > 0)
                {
                    result = MaxBackoffTimeSpan;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Column manager that shows, for each workstation, which task currently holds it in the
        /// active-tasks column.
        /// </summary>
        private TaskColumnManager TaskColumn { get; set; }

        /// <summary>
        /// False only when DISPLAY_IN_TASKS_TAB_ONLY is set. UpdateWorkstationsList sets that flag
        /// when a task's workstation list becomes empty, and from then on every column update is
        /// skipped.
        /// </summary>
        private bool VisibleInActive
        {
            get
            {
                return !Task.DisplayOptions.HasFlag(EDisplayOptions.DISPLAY_IN_TASKS_TAB_ONLY);
            }
        }

        /// <summary>
        /// Uses DefaultBackOffAlgorithm for retry delays.
        /// </summary>
        public TaskProcess(Obvilix.Console.SDK.Task task, TaskProcessorBase taskProcessor, 
            Obvilix.Console.MMC.TaskColumnManager taskColumnManager)
            : this(task, taskProcessor, taskColumnManager, DefaultBackOffAlgorithm)
        {
        }

        /// <summary>
        /// Accepts a backoff function so the retry-delay policy can be replaced.
        /// PendingWorkstations is not created here. SetupTaskQueues creates it, so ExecuteAction
        /// and MakePending need StartFresh or Resume to have run first.
        /// </summary>
        internal TaskProcess(Obvilix.Console.SDK.Task task, TaskProcessorBase taskProcessor,
            Obvilix.Console.MMC.TaskColumnManager taskColumnManager, BackoffInfo.ComputeBackoff backoff)
        {
            TaskColumn = taskColumnManager;
            m_SyncObject = new object();
            m_thread = null;
            m_task = task;
            m_taskProcessor = taskProcessor;
            m_threadPool = new Dictionary<WorkstationId, WorkstationTaskThread>();
            m_ScheduledTaskTooLate = false;
            m_taskFinished = false;
            m_paused = false;
            m_completedOnlineWorkstationsNotification = false;
            m_completedAvailableWorkstationsNotification = false;
            m_backoffAlgorithm = backoff;

            // A zero or negative recommendation keeps the configured per-task thread limit.
            if (task.Behaviour.RecommendedParallelWorkstations > 0)
            {
                this.MaxThreads = task.Behaviour.RecommendedParallelWorkstations;
            }

            Tracer.Trace($"{this}: Task created with ActiveTime: {task.Behaviour.ActiveTime.ToString()}");
        }

        /// <summary>
        /// Like Complete, but it also counts workstations waiting in the backoff table. For
        /// example, with 5 total, 2 succeeded, 1 failed, 0 not attempted and 2 in backoff, 2+1+0+2
        /// equals 5, so the result is true. In-progress and remaining counts are ignored.
        /// </summary>
        internal bool AllWorkstationsAttempted
        {
            get
            {
                int totalWorkstations = 0;
                int inProgressWorkstations = 0;
                int remainingWorkstations = 0;
                int successWorkstations = 0;
                int failedWorkstations = 0;
                int notAttemptedWorkstations = 0;
                Task.Workstations.GetSummary(out totalWorkstations, out inProgressWorkstations, 
                    out remainingWorkstations, out successWorkstations, out failedWorkstations, 
                    out notAttemptedWorkstations);
                return totalWorkstations ==
                       successWorkstations + failedWorkstations + notAttemptedWorkstations + backOffTable.Count;
            }
        }

        /// <summary>
        /// Created on demand. CleanupState sets the field to null, so the next access after a run
        /// starts with an empty table.
        /// </summary>
        private Dictionary<WorkstationId, BackoffInfo> backOffTable
        {
            get
            {
                if (m_backOffTable == null)
                    m_backOffTable = new Dictionary<WorkstationId, BackoffInfo>();
                return m_backOffTable;
            }
        }

        /// <summary>
        /// Belongs to the task processor and is shared by all task processes. Each workstation has
        /// a FIFO whose head is the process allowed to act on it. Callers lock the dictionary
        /// itself, not the individual queues.
        /// </summary>
        private Dictionary<WorkstationId, Queue<TaskProcess>> workstationTasks
        {
            get
            {
                return tp.WorkstationSynchronizationQueues;
            }
        }

        private static Obvilix.Console.Common.Tracing Tracer
        {
            get
            {
                if (m_tracer == null)
                    m_tracer = new Obvilix.Console.Common.Tracing("CoreServer", "TaskProcess");
                return m_tracer;
            }
        }

        /// <summary>
        /// Short accessor for the owning processor.
        /// </summary>
        private TaskProcessorBase tp
        {
            get
            {
                return m_taskProcessor;
            }
            set
            {
                m_taskProcessor = value;
            }
        }

        /// <summary>
        /// Created on demand, so a new event appears after CleanupState has set the field to null.
        /// </summary>
        private AutoResetEvent waitHandle
        {
            get
            {
                if (m_waitHandle == null)
                    m_waitHandle = new AutoResetEvent(false);
                return m_waitHandle;
            }
        }

        private Dictionary<WorkstationId, WorkstationTaskThread> threadPool
        {
            get
            {
                return m_threadPool;
            }
        }

        /// <summary>
        /// Workstations waiting for ExecuteAction. SetupTaskQueues seeds it from the task's pending
        /// states. Each ProcessActions pass drains it, and ExecuteAction or MakePending refill it.
        /// It is null after CleanupState.
        /// </summary>
        private Queue<WorkstationId> PendingWorkstations { get; set; }

        internal Obvilix.Console.SDK.Task Task
        {
            get
            {
                return m_task;
            }
        }

        internal bool CompletedAvailableWorkstations
        {
            get
            {
                return m_completedAvailableWorkstationsNotification;
            }
            set
            {
                m_completedAvailableWorkstationsNotification = value;
            }
        }
        /// <summary>
        /// True once every workstation has reached succeeded, failed or not attempted. This is one
        /// of the conditions that end Main's loop.
        /// </summary>
        internal bool Complete
        {
            get
            {
                int total = 0;
                int inProgress = 0;
                int remaining = 0;
                int success = 0;
                int failed = 0;
                int notAttempted = 0;
                m_task.Workstations.GetSummary(out total, out inProgress, out remaining, out success, out failed, out notAttempted);
                return (total == success + failed + notAttempted);
            }
        }
        /// <summary>
        /// The activation timer exists only when custom action behaviour and active time are both
        /// enabled, so a task without an active-time window is never Active.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_thread != null && m_task.TaskCancelled == false
                    && m_activationTimer != null && m_task.Tense == ETaskTense.ETT_PRESENT;
            }
        }
        public bool Paused
        {
            get
            {
                return m_paused;
            }
            private set
            {
                m_paused = value;
            }
        }
        /// <summary>
        /// Locked so it sees the thread reference that StartProcessing assigns under the same lock.
        /// </summary>
        public bool Running
        {
            get
            {
                lock (m_SyncObject)
                {
                    return m_thread != null;
                }
            }
        }
        public string Name
        {
            get
            {
                return m_task.Name;
            }
        }
        public ETaskTense Tense
        {
            get
            {
                return m_task.Tense;
            }
        }

        /// <summary>
        /// The task id, used as the prefix of every trace line from this class.
        /// </summary>
        public override string ToString()
        {
            return Task.Id.ToString();
        }

        /// <summary>
        /// Ignored unless the task is in the present tense. After the cancel flag is set, waking
        /// the loop lets ExecuteAction give every still-pending workstation a taskCancelled result,
        /// and the running workers are told to cancel.
        /// </summary>
        public void Cancel()
        {
            if (Task.Tense != ETaskTense.ETT_PRESENT)
            {
                Tracer.Trace(this.ToString() + ": Tried to cancel a task whose tense is not 'present'. Ignoring the cancel request");
                return;
            }
            m_task.CancelTask();

            Tracer.Trace($"In TaskProcess::Cancel() this.TaskId {this.ToString()}: this.Active: {this.Active}");

            waitHandle.Set();

            CancelActiveWorkstations();

            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_CANCELLED);
        }

        /// <summary>
        /// Takes the status before notifying so that clients receive the state as it was before
        /// deletion. Setting the event wakes the main loop.
        /// </summary>
        public void Delete()
        {
            TaskStatus oldStatus = GetTaskStatusClone();
            waitHandle.Set();
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_DELETED, oldStatus);
        }

        /// <summary>
        /// For scheduled tasks the scheduler entry is renamed first. If that fails, the task keeps
        /// its old name and no notification is sent.
        /// </summary>
        public bool Rename(string newName)
        {
            Tracer.Assert(newName != null, "Task rename failed.  Received null for a new name.");
            if (newName == null)
                return false;

            if (Task.IsScheduled && tp.CoreScheduler.RenameEvent(Task.Id, newName, true) == false)
                return false;

            Task.Configuration.TaskName = newName;
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_NAME);
            return true;
        }

        /// <summary>
        /// Returns whatever Task.Status yields. No separate copy is made here.
        /// </summary>
        public TaskStatus GetTaskStatusClone()
        {
            return Task.Status;
        }

        /// <summary>
        /// Setting Paused ends Main's loop at its next check. Waking the event makes that happen
        /// without waiting for a timeout. Running workers are told to cancel. When the task was
        /// also cancelled, workstations still active are recorded as interrupted at once rather
        /// than waiting for Done.
        /// </summary>
        public void Pause()
        {
            Tracer.Trace(this + ": PAUSE");
            Paused = true;
            waitHandle.Set();
            CancelActiveWorkstations();
            
            if (Task.TaskCancelled)
                HandleRemainingWorkstations();
        }

        /// <summary>
        /// Group-based tasks get their workstation list rebuilt from the current group contents.
        /// Tasks owned by a LoadinUser lose their offline workstations. Any exception is logged and
        /// swallowed, so StartFresh continues with whatever list results.
        /// </summary>
        public void UpdateWorkstationsList()
        {
            try
            {
                var workstations = Task.Workstations.WorkstationIds;
                if (Task.Workstations.GroupId != null)
                {
                    var contents = tp.GroupsManager.GetGroupContents(Task.Workstations.GroupId);
                    // A null result means the group no longer exists, so the task is left with no
                    // workstations.
                    if (contents == null)
                    {
                        m_tracer.Trace($"{Task.Id}: Updated workstation list to an empty list because the group {Task.Workstations.GroupId} doesn't exist anymore");
                        Task.Workstations.removeWorkstations(Task.Workstations.WorkstationIds);
                    }
                    else
                    {
                        var workstationIds = Task.Workstations.WorkstationIds;
                        m_tracer.Trace($"{Task.Id}: Removing {workstationIds.Count} workstations from task");
                        // Every existing workstation is removed before the group members are added
                        // back, so workstations that have left the group disappear from the task.
                        Task.Workstations.removeWorkstations(workstationIds);
                        if (contents.Workstations.Any())
                        {
                            Dictionary<WorkstationId, String> wksId2Name = null;
                            using (DataStoreAccessHelper helper = tp.CreateDataStoreAccessHelper(false))
                            {
                                wksId2Name = helper.GetAllWksNames();
                            }
                            // Group members with no name entry in the datastore are dropped,
                            // because each WorkstationInfo needs a name.
                            var newWorkstations = contents.Workstations.Where((workstation) => wksId2Name.ContainsKey(workstation)).Select(
                                (workstation) => new WorkstationInfo(workstation, wksId2Name[workstation])).ToList();
                            m_tracer.Trace($"{Task.Id}: Adding {newWorkstations.Count} workstations to task based on group contents");
                            Task.Workstations.addWorkstations(newWorkstations);
                        }
                    }
                }
                if (Task.Owner is LoadinUser)
                {
                    var id = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;
                    var statusIds = new List<StatusItemId>(){id};
                    // Only an explicit Offline status removes a workstation. A missing or Unknown
                    // status keeps it.
                    IEnumerable<WorkstationId> offline = tp.StatusProvider.GetStatus(workstations, statusIds).Values.Where((status) => status.SafeGetValue(id, StatusColumnValues.Unknown) == StatusColumnValues.Offline).Select((status) => status.WorkstationId);
                    Task.Workstations.removeWorkstations(offline.ToList());

                    // With nothing left to run, both display flags are set.
                    // DISPLAY_IN_TASKS_TAB_ONLY makes VisibleInActive false, which stops every
                    // later column update for this task.
                    if (Task.Workstations.Count == 0)
                    {
                        Task.DisplayOptions |= EDisplayOptions.DISPLAY_IN_WORKSTATIONS_TAB_ONLY;
                        Task.DisplayOptions |= EDisplayOptions.DISPLAY_IN_TASKS_TAB_ONLY;
                    }
                }
            }
            catch (Exception e)
            {
                m_tracer.Error($"Error in TaskProcess.UpdateWorkstationsList for task having TaskId: {Task.Id}, Task Name: {Task.Name} ", e);
            }
        }

        /// <summary>
        /// Only sets the shared event. Main wakes and the next ProcessActions pass looks at waiting
        /// workstations again.
        /// </summary>
        internal void HandleThreadFree()
        {
            waitHandle.Set();
        }

        /// <summary>
        /// Returns the task instance that should run for this firing, or null when the task has no
        /// schedule. A non-recurrent task is returned and changed in place.
        /// </summary>
        internal Obvilix.Console.SDK.Task Fire(DateTime fireTime)
        {
            Obvilix.Console.SDK.Task fireTask = Task;
            if (!fireTask.IsScheduled)
            {
                Tracer.Error("Error in Task.Fire: cannot fire a task with no schedule, task id: " + fireTask.Id);
                return null;
            }

            // For a recurrent task a clone runs while the original keeps its schedule. The
            // original records this firing as its finish time. The clone's start time is zeroed so
            // that StartActiveTime treats it as a fresh start.
            if (Task.Schedule.Recurrent)
            {
                fireTask = Task.Clone();
                Task.TaskProcessFinishTime = fireTime;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_UPDATED_FIRED);
                fireTask.TaskProcessStartTime = new DateTime(0);
            }

            fireTask.TaskTriggerTime = fireTime;

            //Behaviour controls
            fireTask.Behaviour.EnableBehaviourConfiguration = false;

            return fireTask;
        }

        /// <summary>
        /// In both branches the task moves to the present tense. A recurrent instance is handed to
        /// the processor's queue. A one-off task is announced as scheduled and run by id.
        /// </summary>
        internal void UnlockAndFire(Obvilix.Console.SDK.Task task)
        {
            if (!task.IsScheduled)
            {
                Tracer.Error("Error unlocking and firing a task with a null schedule, task id: " + task.Id);
                return;
            }

            if (task.Schedule.Recurrent)
            {
                task.Tense = ETaskTense.ETT_PRESENT;
                tp.EnqueueTask(task);
            }
            else
            {
                task.Tense = ETaskTense.ETT_PRESENT;
                tp.NotifyClientsOfTaskStatus(task, ETaskEventType.ETE_TASK_SCHEDULED);
                tp.RunTask(task.Id);
            }
        }

        /// <summary>
        /// Creates the thread under the sync lock and prepares the task state before starting the
        /// thread. Any exception is logged, and in that case the thread is never started.
        /// </summary>
        internal void StartProcessing()
        {
            try
            {
                lock (m_SyncObject)
                {
                    Tracer.Assert(m_thread == null, "Attempted to start a running task");
                    m_thread = new Thread(this.Main);
                    m_thread.IsBackground = true;
                }

                // StartActiveTime sets Paused on a restart, so a task that already had a start
                // time takes the Resume path and skips the too-late check.
                if (this.Paused)
                    this.Resume();
                else
                    this.StartFresh();

                // Workstations the task still reports as active, for example from an earlier
                // interrupted run, are recorded as interrupted before the loop starts. Main
                // therefore does not wait on a run that no longer exists.
                IEnumerable<WorkstationId> workstationsInProgress = Task.Workstations.Active.Select(workstationState => workstationState.WorkstationId);
                TaskManagerActionResult result = new TaskManagerActionResult(ETaskManagerActionFailureCode.taskInterrupted);
                FailWorkstations(workstationsInProgress, result);

                m_thread.Start();
            }
            catch (Exception e)
            {
                Tracer.Error("Error in StartProcessing(): " + Task.Id, e);
            }
        }

        /// <summary>
        /// On a first start the start time is stamped and the whole ActiveTime window is used. On a
        /// restart only the remaining part of the window is used. For example, if the task started
        /// at 10:00 with 30 minutes of ActiveTime and it is now 10:20, the timer is set for 10
        /// minutes.
        /// </summary>
        internal void StartActiveTime()
        {
            TimeSpan timeABeforeTaskCanStart;

            if (Task.TaskProcessStartTime.Ticks == 0)
            {
                Task.TaskProcessStartTime = DateTime.Now;
                Tracer.Trace($"{this}: TaskProcess started at {Task.TaskProcessStartTime}");

                timeABeforeTaskCanStart = Task.Behaviour.ActiveTime;
            }
            else
            {
                // Marks the restart so StartProcessing resumes instead of starting fresh.
                Paused = true;

                //If this is a restart, but the timeout is done, cut the losses and treat as if the task is done.
                if ((Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime)) > DateTime.Now)
                {
                    timeABeforeTaskCanStart = (Task.TaskProcessStartTime.Add(Task.Behaviour.ActiveTime)) - DateTime.Now;
                }
                else
                {
                    timeABeforeTaskCanStart = new TimeSpan(0);
                }
            }

            if (Task.Behaviour.EnableCustomActionBehaviour && Task.Behaviour.EnableActiveTime)
            {
                // The timer is created only when both behaviour flags are set. ActiveTimeExpired
                // disposes it on its first call, so the period argument does not lead to repeated
                // expiry.
                m_activationTimer = new LongTimer(ActiveTimeExpired, null, timeABeforeTaskCanStart, timeABeforeTaskCanStart);
            }
        }

        /// <summary>
        /// The caller must hold the lock on workstationTasks. This process is added at most once
        /// per workstation, and only while that workstation is ASSIGNED.
        /// </summary>
        private void EnqueueWorkstationTask(WorkstationId workstation)
        {
            if (!workstationTasks.ContainsKey(workstation))
            {
                workstationTasks.Add(workstation, new Queue<TaskProcess>());
            }
            Queue<TaskProcess> tasks = workstationTasks[workstation];
            if (!tasks.Contains(this) && Task.Workstations[workstation].WksState == EWksState.ASSIGNED)
            {
                tasks.Enqueue(this);
            }
        }

        /// <summary>
        /// If this process heads a queue that others share, it is popped and the new head is woken
        /// so it can act. If this process is elsewhere in the queue, or alone in it, the queue is
        /// rebuilt without it and dropped when empty. For example, with queue [this, B], B becomes
        /// head and its column shows ASSIGNED. With queue [this], the queue is removed and the
        /// column is cleared.
        /// </summary>
        private void DequeueWorkstationTask(WorkstationId workstation)
        {
            TaskProcess taskToUpdate = null;
            bool isRunning = false;

            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }

                Queue<TaskProcess> tasks = workstationTasks[workstation];
                isRunning = this == tasks.FirstOrDefault();
                if (tasks.Count > 1 && isRunning)
                {
                    // this task was executing, clean
                    isRunning = true;
                    tasks.Dequeue();
                    taskToUpdate = tasks.Peek();
                    taskToUpdate.NotifyActionFinished(workstation);
                }
                else if (tasks.Contains(this))
                {
                    // workstation not executing, clean
                    TaskProcess[] taskArray = tasks.ToArray();
                    tasks.Clear();
                    foreach (TaskProcess t in taskArray)
                    {
                        if (t != this)
                        {
                            tasks.Enqueue(t);
                        }
                    }
                    if (tasks.Count == 0)
                    {
                        workstationTasks.Remove(workstation);
                    }
                }
            }

            // Column updates happen after the lock is released, so the column manager is never
            // called while the shared queues are locked.
            if (taskToUpdate != null && taskToUpdate.VisibleInActive)
            {
                taskToUpdate.UpdateActiveTaskColumn(new List<WorkstationId>() { workstation }, EWksState.ASSIGNED);
            }
            else if (isRunning && this.VisibleInActive)
            {
                TaskColumn.ClearActiveTaskColumn(new List<WorkstationId>() { workstation });
            }
        }

        /// <summary>
        /// Wakes every process queued on the workstation. It copies the queue under the lock and
        /// signals outside it.
        /// </summary>
        private void NotifyTaskQueue(WorkstationId workstation)
        {
            TaskProcess[] tasks;
            lock (workstationTasks)
            {
                if (!workstationTasks.ContainsKey(workstation))
                {
                    return;
                }
                tasks = workstationTasks[workstation].ToArray();
            }

            foreach (TaskProcess task in tasks)
            {
                task.NotifyActionFinished(workstation);
            }
        }

        /// <summary>
        /// SkipWorkstationQueue bypasses the per-workstation queues entirely. PeekWorkstationQueue
        /// then always returns this process, so other tasks never block it.
        /// </summary>
        private void SetupTaskQueues()
        {
            PendingWorkstations = new Queue<WorkstationId>(Task.Workstations.Pending.Select(i => i.WorkstationId));
            
            if (Task.Behaviour.SkipWorkstationQueue)
            {
                Tracer.Trace($"{this} Skipping task queues for {Task.Workstations.Count} workstation(s) due to ActionBehaviour");
                return;
            }

            IEnumerable<WorkstationId> itemsToUpdate;
            lock (workstationTasks)
            {
                Tracer.Trace($"{this} Setting up task queues for {Task.Workstations.Count} workstation(s)");
                foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
                {
                    EnqueueWorkstationTask(workstation);
                }
                // Only workstations where this process is already at the head are shown in the
                // column. The others wait behind another task.
                itemsToUpdate = workstationTasks.Where(pair => this == pair.Value.FirstOrDefault()).Select(pair => pair.Key).ToList();
            }
            UpdateActiveTaskColumn(itemsToUpdate, EWksState.ASSIGNED);
        }

        /// <summary>
        /// Each DequeueWorkstationTask call takes the shared lock on its own.
        /// </summary>
        private void CleanupTaskQueues()
        {
            Tracer.Trace($"{this} Clean up task queues");
            foreach (WorkstationId workstation in Task.Workstations.WorkstationIds)
            {
                DequeueWorkstationTask(workstation);
            }
        }

        /// <summary>
        /// The returned process is the one currently allowed to act on the workstation. When no
        /// queue exists, this process is treated as holding the lock.
        /// </summary>
        private TaskProcess PeekWorkstationQueue(WorkstationId workstation)
        {
            if (Task.Behaviour.SkipWorkstationQueue)
                return this;

            lock (workstationTasks)
            {
                Queue<TaskProcess> tasks = null;
                if (workstationTasks.ContainsKey(workstation))
                {
                    tasks = workstationTasks[workstation];
                }
                if (tasks != null)
                {
                    return tasks.Peek();
                }
                else
                {
                    return this;
                }
            }
        }

        /// <summary>
        /// Called while the backOffTable lock is held, so the lock order here is backOffTable
        /// first, then workstationTasks. It wakes only the head of the queue.
        /// </summary>
        private void WorkstationIsResponding(WorkstationId workstation)
        {
            lock (workstationTasks)
            {
                if (workstationTasks.ContainsKey(workstation))
                {
                    TaskProcess task = workstationTasks[workstation].Peek();
                    task.NotifyActionFinished(workstation);
                }
            }
        }

        private void UpdateActiveTaskColumn(IEnumerable<WorkstationId> workstations, EWksState state)
        {
            if (VisibleInActive)
            {
                TaskColumn.UpdateActiveTaskColumn(workstations, Task.Id, state, Task.TaskProcessStartTime);
            }
        }

        /// <summary>
        /// Called on other task processes. It only sets that process's event so it re-evaluates its
        /// waiting workstations.
        /// </summary>
        private void NotifyActionFinished(WorkstationId workstation)
        {
            // this task has been waiting for another task to exit to start, but the other task has finished on one workstation already, wake up
            Tracer.Trace(string.Format("Workstation:{0}, notifying task {1} that an action completed", workstation.guid, this.ToString()));
            waitHandle.Set();
        }

        /// <summary>
        /// Entries stay in the pool after Cancel. They leave only once GetSignaledWorkstation sees
        /// them finished.
        /// </summary>
        private void CancelActiveWorkstations()
        {
            lock (threadPool)
            {
                foreach (WorkstationTaskThread info in threadPool.Values)
                {
                    info.Cancel();
                }
            }
        }

        /// <summary>
        /// The activation time is stamped before CheckPreconditions because the too-late check
        /// compares it with the trigger time. If the privilege check fails, every workstation
        /// becomes NOT_ATTEMPTED and no queues are set up. Complete is then true, so Main's loop
        /// never runs ProcessActions.
        /// </summary>
        private void StartFresh()
        {
            Tracer.Assert(Paused == false, "Cannot start a paused thread, please call Resume() instead");
            Task.TaskActivationTime = DateTime.Now;
            UpdateWorkstationsList();
            if (CheckPreconditions(false))
            {
                SetupTaskQueues();
                Paused = false;
            }
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_ACTIVATED);
        }

        /// <summary>
        /// Passing true skips the too-late check. The privilege check can still mark workstations
        /// NOT_ATTEMPTED, but the queues are set up whatever it returns.
        /// </summary>
        private void Resume()
        {
            Tracer.Trace(this + ": RESUME");
            CheckPreconditions(true);
            SetupTaskQueues();
            Paused = false;
        }

        /// <summary>
        /// Timer callback. Disposing the timer makes Active false. If no thread is running, the
        /// task is finished directly. Otherwise the woken loop reaches the EnableActiveTime branch
        /// of ExecuteAction, which fails the waiting workstations.
        /// </summary>
        void ActiveTimeExpired(object nullValue)
        {
            Tracer.Trace($"{this}: Active time expired");
            if (m_activationTimer != null)
            {
                m_activationTimer.Dispose();
                m_activationTimer = null;
            }

            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_READY);

            if (!Running)
            {
                Done();
            }
            waitHandle.Set();
        }

        /// <summary>
        /// Reached from Main's finally block and from ActiveTimeExpired. Backoff timers are
        /// cancelled and active workstations are failed if the task is paused. Then all workers are
        /// awaited before the finished flag is checked. A paused run only clears m_thread so that
        /// StartProcessing can create a new thread later.
        /// </summary>
        private void Done()
        {
            CleanupBackoffTable();
            HandleRemainingWorkstations();
            WaitForTasksToFinish();

            if (m_taskFinished)
                return;

            if (Paused)
            {
                m_thread = null;
                return;
            }

            m_taskFinished = true;
            CleanupTaskQueues();
            Task.Tense = ETaskTense.ETT_PAST;
            Task.TaskProcessFinishTime = DateTime.Now;

            ETaskEventType notification = ETaskEventType.ETE_TASK_COMPLETED_ALL_AVAILABLE_WORKSTATIONS;

            // We don't want to notify that a task is moved if it's client-side adds another occurrence
            if (!Task.IsScheduled || !Task.Schedule.Recurrent)
            {
                notification |= ETaskEventType.ETE_TASK_MOVED;
            }

            if (CompletedAvailableWorkstations == false)
            {
                CompletedAvailableWorkstations = true;
                notification |= ETaskEventType.ETE_TASK_COMPLETED_ALL_AVAILABLE_WORKSTATIONS;

                int total, inProgress, remaining, success, failed, notAttempted;
                Task.Workstations.GetSummary(out total, out inProgress, out remaining, out success, out failed, out notAttempted);
                // All workstations succeeded only when nothing failed, was not attempted or
                // remains.
                if (failed + notAttempted + remaining == 0)
                {
                    notification |= ETaskEventType.ETE_TASK_COMPLETED_ALL_WORKSTATIONS;
                }
            }

            // State is cleared before the final notifications. Those notifications use only the
            // task object, which CleanupState does not touch.
            CleanupState();

            tp.NotifyClientsOfTaskStatus(Task, notification);

            tp.HandleTaskProcessFinish(Task.Id);
            Tracer.Trace(Task.Id + ": Task Process finished");
        }

        /// <summary>
        /// Decides whether a workstation blocked behind another task should fail now or keep
        /// waiting. Wakeup actions always keep waiting. Other actions fail with endpointNotFound
        /// only when the queue head has already put the workstation in backoff and its status is
        /// Offline. In every other case the result is null, which means wait.
        /// </summary>
        private TaskActionResult GetNoLockFailureReason(WorkstationId workstation, TaskProcess queueTip)
        {
            StatusItemId id = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;
            StatusColumnValues onlineStatus = tp.StatusProvider.GetStatus(new List<WorkstationId>() { workstation }, new List<StatusItemId>() { id }).SafeGet(workstation, id, StatusColumnValues.Unknown);

            // Looks in the queue head's backoff table, not this process's table.
            bool wasTriedBefore = queueTip.backOffTable.ContainsKey(workstation);
            bool offline = onlineStatus == StatusColumnValues.Offline;
            return Task.Configuration is Obvilix.Console.MMC.WakeupActionParams ? null :
                                (wasTriedBefore && offline) ? new TaskProcessorActionResult(ETaskProcessorActionFailureCode.endpointNotFound) : null;
        }

        /// <summary>
        /// Decides for one pending workstation whether to run the action, record a failure through
        /// a worker, or put it back in the pending queue.
        /// </summary>
        private void ExecuteAction(WorkstationId workstation, TaskProcess queueTip)
        {
            bool haveTheLock = (queueTip == this);
            bool haveThread = tp.ThreadManager.CanCreateThread(this, workstation);
            // The non-short-circuit & means CanCreateThread is called even when another task holds
            // the queue lock.
            bool canStartTask = haveTheLock & haveThread;
            // The workstation is not re-queued here. It comes back through HandleWorkstationSignal
            // when its current worker finishes.
            if (threadPool.ContainsKey(workstation))
            {
                Tracer.Trace($"{this}: Already executing on workstation: {workstation}; skipping TASK EXECUTE.");
                return;
            }
            if (canStartTask)
            {
                lock (backOffTable)
                {
                    // A workstation in backoff may start only after its entry reports Ready.
                    canStartTask &= !backOffTable.ContainsKey(workstation) || backOffTable[workstation].Ready;
                }
            }

            TaskActionResult failureReason = null;
            // Failure reasons are checked in this order: too late, cancelled, blocked by another
            // task without an active-time window, active-time window over, and then workstation
            // status, which is checked only when the action could otherwise start.
            if (m_ScheduledTaskTooLate)
            {
                failureReason = new TaskManagerActionResult(ETaskManagerActionFailureCode.taskTooLate);
            }
            else if (Task.TaskCancelled)
            {
                failureReason = new TaskManagerActionResult(ETaskManagerActionFailureCode.taskCancelled);
            }
            else if (!haveTheLock && !Task.Behaviour.EnableActiveTime)
            {
                //The calling task was not ready for execution because other task holds the queue-lock
                failureReason = GetNoLockFailureReason(workstation, queueTip);
            }
            else if (Task.Behaviour.EnableActiveTime && Active == false)
            {
                // An already recorded result is kept. Failing that, the blocked-workstation reason
                // applies, and customTimeNotElapsed is the fallback.
                failureReason = Task.Workstations[workstation].ActionResult ?? GetNoLockFailureReason(workstation, queueTip) ?? new TaskManagerActionResult(ETaskManagerActionFailureCode.customTimeNotElapsed);
            }
            else if (canStartTask)
            {
                failureReason = CheckWorkstationStatusPreconditions(workstation);
            }

            if (failureReason != null)
            {
                Tracer.Trace($"{this}: precondition failed on workstation {workstation} with reason {failureReason.FailureMessage}");
                // A failure still goes through StartAction, so it is recorded by the same signal
                // path as a real run.
                StartAction(workstation, failureReason);
                return;
            }

            if (canStartTask)
            {
                Tracer.Trace($"{this}: TASK EXECUTE on Workstation: {workstation}");
                StartAction(workstation, failureReason);
            }
            else
            {
                Tracer.Trace($"{this}: TASK WAIT on Workstation: {workstation}.  have lock: {haveTheLock}, have thread: {haveThread}");
                // Blocked by the queue lock, the thread limit or backoff, so it is evaluated again
                // on the next pass.
                PendingWorkstations.Enqueue(workstation);
            }
        }

        /// <summary>
        /// A null precondition result starts the real action and marks the column RUNNING. A
        /// non-null one creates a worker that carries that result. In both cases the workstation is
        /// marked RUNNING and its pool entry replaces any earlier one.
        /// </summary>
        private void StartAction(WorkstationId workstation, TaskActionResult preconditionResult)
        {
            WorkstationTaskThread info;
            if (preconditionResult == null)
            {
                UpdateActiveTaskColumn(new List<WorkstationId>() { workstation }, EWksState.RUNNING);
                info = new WorkstationTaskThread(waitHandle, tp, Task, workstation);
            }
            else
            {
                info = new WorkstationTaskThread(waitHandle, tp, Task, workstation, preconditionResult);
            }
            Task.Workstations.UpdateStatus(workstation, EWksState.RUNNING);
            tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_UPDATED_PROGRESS);

            lock (threadPool)
            {
                threadPool[workstation] = info;
            }
        }

        /// <summary>
        /// Returning the workstation to ASSIGNED makes HandleWorkstationSignal treat it as still
        /// waiting instead of finishing it.
        /// </summary>
        private void MakePending(WorkstationId workstation)
        {
            Task.Workstations.UpdateStatus(workstation, EWksState.ASSIGNED);
            UpdateActiveTaskColumn(new List<WorkstationId>() { workstation }, EWksState.ASSIGNED);
            PendingWorkstations.Enqueue(workstation);
        }


        /// <summary>
        /// Runs one evaluation pass and sends progress, plus the completion events when they are
        /// reached.
        /// </summary>
        private void ProcessActions()
        {
            int queuedTasks = 0;

            //Pending waiting for evaluation
            {
                // The count is taken before the loop because ExecuteAction can re-enqueue
                // workstations. Each workstation is therefore evaluated at most once per pass.
                int count = PendingWorkstations.Count;
                for (int i = 0; i < count; i++)
                {
                    WorkstationId workstation = PendingWorkstations.Dequeue();                    
                    TaskProcess queueTip = PeekWorkstationQueue(workstation);
                    // Counts workstations held by another task's queue. These count as handled for
                    // the all-available check.
                    if (queueTip != this)
                        queuedTasks++;
                    ExecuteAction(workstation, queueTip);
                }
            }

           
            ETaskEventType notification = ETaskEventType.ETE_TASK_UPDATED_PROGRESS;
            if (CompletedAvailableWorkstations == false)
            {
                int total, inProgress, remaining, success, failed, notAttempted;
                Task.Workstations.GetSummary(out total, out inProgress, out remaining, out success, out failed, out notAttempted);
                // For example, with 10 total, 4 succeeded, 1 failed, 0 not attempted, 2 in backoff
                // and 3 queued behind other tasks, the sum is 10, so all available workstations
                // count as done.
                if (total == success + failed + notAttempted + backOffTable.Count + queuedTasks)
                {
                    CompletedAvailableWorkstations = true;
                    notification |= ETaskEventType.ETE_TASK_COMPLETED_ALL_AVAILABLE_WORKSTATIONS;
                    if (failed + notAttempted + remaining == 0)
                    {
                        notification |= ETaskEventType.ETE_TASK_COMPLETED_ALL_WORKSTATIONS;
                    }
                }
            }

            tp.NotifyClientsOfTaskStatus(Task, notification);
        }

        /// <summary>
        /// Removes finished workers from the pool while holding its lock, freeing those
        /// workstations for their next evaluation.
        /// </summary>
        private IEnumerable<WorkstationTaskThread> GetSignaledWorkstation()
        {
            lock (threadPool)
            {
                List<WorkstationTaskThread> infos = threadPool.Where(pair => pair.Value.Finished).Select(pair => pair.Value).ToList();
                foreach (WorkstationTaskThread info in infos)
                {
                    // free the thread pool entries for waiting threads to run
                    threadPool.Remove(info.ThreadProcInfo.WorkstationId);
                }
                return infos;
            }
        }

        /// <summary>
        /// Returns at once if a worker has already finished. Otherwise it waits up to the
        /// configured timeout and checks again, so the result can be empty after a timeout.
        /// </summary>
        private IEnumerable<WorkstationTaskThread> WaitForWorkstationSignal()
        {
            IEnumerable<WorkstationTaskThread> ret = GetSignaledWorkstation();
            if (ret.Any())
                return ret;

            waitHandle.WaitOne(ServerConfig.Instance.TaskProcessor.TaskThreadWaitTimeout);

            ret = GetSignaledWorkstation();
            return ret;
        }

        /// <summary>
        /// Thread body. It loops while the task is not paused, not complete and the processor is
        /// still processing. If an exception occurs, pending workstations receive exception
        /// results. The finally block always unsubscribes and runs Done. If finishing fails, the
        /// task is moved to the past tense and reported as failed.
        /// </summary>
        private void Main()
        {
            try
            {
                //Setup the workstation state monitoring.
                tp.StatusProvider.PersistedStatusChanged += new Action<Obvilix.Console.SDK.IAdvancedWorkstationStatusProvider, StatusChangedArgs>(HandleWorkstationOnlineNotification);

                //Notify the thread manager we are starting
                tp.ThreadManager.TaskStarted(this);

                while (!Paused && !Complete && tp.ProcessingTasks)
                {
                    ProcessActions();
                    IEnumerable<WorkstationTaskThread> infos = WaitForWorkstationSignal();

                    Tracer.Trace($"{this}: has tasks pending: {PendingWorkstations.Count}");

                    foreach (WorkstationTaskThread info in infos)
                    {
                        HandleWorkstationSignal(info, true);
                    }
                    tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_UPDATED_PROGRESS);
                }
            }
            catch (ThreadAbortException)
            {
                m_tracer.Trace("Aborting Task Processor for task: " + Task.Id);
            }
            catch (Exception e)
            {
                m_tracer.Error("Error while processing task " + Task.Id, e);
                foreach (WorkstationTaskStatus workstationTaskStatus in Task.Workstations.Pending)
                {
                    // Exception-result workers let Done's WaitForTasksToFinish record these
                    // workstations as failed.
                    StartAction(workstationTaskStatus.WorkstationId, new WorkstationTaskThread.ExceptionResult());
                }
            }
            finally
            {
                try
                {
                    //Remove event registration
                    tp.StatusProvider.PersistedStatusChanged -= HandleWorkstationOnlineNotification;

                    //Notify the thread manager we are done
                    tp.ThreadManager.TaskFinished(this);

                    Done();
                }
                catch (Exception e)
                {
                    m_tracer.Error("Error finishing task " + Task.Id, e);
                    Task.Tense = ETaskTense.ETT_PAST;
                    tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_FAILED);
                }
            }
        }

        /// <summary>
        /// Loops until the pool is empty. Passing false means offline or not-ready results become
        /// final instead of being re-pended. The loop ends only after every worker reports
        /// Finished.
        /// </summary>
        private void WaitForTasksToFinish()
        {
            Tracer.Trace($"{this} waiting for {threadPool.Count} tasks to complete");
            while (threadPool.Any())
            {
                IEnumerable<WorkstationTaskThread> infos = WaitForWorkstationSignal();

                foreach (WorkstationTaskThread info in infos)
                {
                    HandleWorkstationSignal(info, false);
                }
            }

            Tracer.Trace($"{this} done waiting");
        }


        /// <summary>
        /// StartAction replaces each disposed pool entry with a worker that carries the given
        /// result.
        /// </summary>
        private void FailWorkstations(IEnumerable<WorkstationId> workstations, TaskActionResult result)
        {
            foreach (WorkstationId workstation in workstations)
            {
                WorkstationTaskThread info = null;
                //Because it holds strong references, we need to release the thread handles... If the thread is no
                //longer in our records because it has been aborted, this won't do anything
                if (threadPool.TryGetValue(workstation, out info))
                {
                    info.Dispose();
                }
                //Here we notify the fact that the workstation has failed so we are free to move on with other things
                StartAction(workstation, result);
            }
        }

        /// <summary>
        /// Acts only when the task is paused. A normal completion leaves active workstations to
        /// WaitForTasksToFinish.
        /// </summary>
        private void HandleRemainingWorkstations()
        {
            if (Paused)
            {
                IEnumerable<WorkstationId> workstationsInProgress = Task.Workstations.Active.Select(workstationState => workstationState.WorkstationId);
                TaskManagerActionResult result = new TaskManagerActionResult(ETaskManagerActionFailureCode.taskInterrupted);
                FailWorkstations(workstationsInProgress, result);
            }
        }

        /// <summary>
        /// The too-late check applies only to fresh runs of scheduled tasks where both the trigger
        /// time and the activation time are set. For example, with a 5-minute window, a trigger at
        /// 08:00 and activation at 08:07, the gap of 7 minutes exceeds the window, so the task is
        /// too late.
        /// </summary>
        private bool CheckPreconditions(bool resume)
        {
            if (resume == false && Task.IsScheduled)
            {
                if (Task.TaskTriggerTime.Ticks > 0)
                {
                    //Added this check because of a problem with startup tasks. Startup tasks were assigned a value in Task.TaskTriggerTime, so they were being scheduled too late.
                    if (Task.TaskActivationTime.Ticks > 0 && (Task.TaskActivationTime - Task.TaskTriggerTime > Obvilix.Server.Common.ServerConfig.Instance.TaskProcessor.ScheduledTaskActivationWindow))
                    {
                        Tracer.Trace($"{this}: Scheduled task too late!");
                        m_ScheduledTaskTooLate = true;
                    }
                }
            }

            // If the creator lacks the privilege, every workstation gets that failure and becomes
            // NOT_ATTEMPTED, and the method returns false.
            TaskProcessorActionResult result = this.m_taskProcessor.CheckCreatorPrivilegeToRunTask(this.Task);
            if (result.Failed)
            {
                foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> pair in Task.Workstations)
                {
                    pair.Value.ActionResult = new TaskProcessorActionResult(result);
                    pair.Value.WksState = EWksState.NOT_ATTEMPTED;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the action may run. An empty server id, which is also the default when
        /// status is missing, gives endpointNotResponding. When permission is required, the
        /// processor decides. Exceptions become an exception result.
        /// </summary>
        private TaskActionResult CheckWorkstationStatusPreconditions(WorkstationId workstation)
        {
            TaskActionResult result = null;

            try
            {
                Dictionary<WorkstationId, WorkstationStatus> values = this.tp.StatusProvider.GetStatus(new List<WorkstationId>() { workstation });

                string serverSid = values.SafeGet(workstation, WorkstationStatusExtensions.StatusItems.ServerId, string.Empty);

                if (serverSid == string.Empty)
                {
                    result = new TaskManagerActionResult(ETaskManagerActionFailureCode.endpointNotResponding);
                }
                else if (Task.Behaviour.RequireLoadinPermission)
                {
                    Tracer.Trace($"{Task} Testing Loadin OK to Process for {workstation}");
                    if (values.ContainsKey(workstation))
                    {
                        result = this.tp.OkToProcessAction(Task, workstation, values[workstation]);
                    }
                }
                else
                {
                    Tracer.Trace($"{Task} Workstation preconditions passed for {workstation}");
                }
            }
            catch (Exception e)
            {
                m_tracer.Error("Exception in CheckWorkstationStatusPreconditions()", e);
                result = new WorkstationTaskThread.ExceptionResult();
            }
            return result;
        }

        /// <summary>
        /// Classifies a finished worker and records its result. Endpoint-not-found results go to
        /// backoff only when backoff is allowed and the task has active time. Not-ready codes go to
        /// backoff whenever backoff is allowed. Either path returns the workstation to ASSIGNED.
        /// Otherwise the result is final.
        /// </summary>
        private void HandleWorkstationSignal(WorkstationTaskThread info, bool allowBackoff)
        {
            WorkstationId workstation = info.ThreadProcInfo.WorkstationId;
            TaskActionResult result = info.ThreadProcInfo.ThreadProcResult;

            if (info.ThreadExpiredError)
            {
                Tracer.Trace($"{this}: ABORT !  Workstation {workstation} has not responded within {info.TaskExpiryTime}.");
            }
            else if (IsEndpointNotFoundError(result) & allowBackoff & Task.Behaviour.EnableActiveTime)
            {
                HandleWorkstationOffline(workstation);
            }
            else
            {
                if (IsWorkstationComingOnline(result.ResultCode) & allowBackoff)
                {
                    HandleWorkstationComingOnline(workstation, result);
                }
                else
                {
                    Tracer.Trace($"{this}: A thread has finished! Workstation = {workstation}");
                }
            }

            //Cleanup the thread's reference
            info.Dispose();
            Task.Workstations[workstation].ActionResult = result;
            // ASSIGNED here means the workstation was re-pended for a retry, so queued tasks are
            // woken while this task keeps its place. Any other state finishes the workstation: it
            // is marked succeeded or failed, this task leaves its queue and the backoff entry is
            // dropped.
            if (Task.Workstations[workstation].WksState == EWksState.ASSIGNED)
            {
                NotifyTaskQueue(workstation);
            }
            else
            {
                Task.Workstations.UpdateStatus(workstation, result.Succeeded ? EWksState.SUCCEEDED : EWksState.FAILED);
                DequeueWorkstationTask(workstation);
                lock (backOffTable)
                {
                    backOffTable.Remove(workstation);
                }
            }

            // Sent once, as soon as every workstation is finished or waiting in backoff.
            if (m_completedOnlineWorkstationsNotification == false && AllWorkstationsAttempted == true)
            {
                Tracer.Trace(this + ": sending AllOnlineWorkstations notification");
                m_completedOnlineWorkstationsNotification = true;
                tp.NotifyClientsOfTaskStatus(Task, ETaskEventType.ETE_TASK_COMPLETED_ALL_ONLINE_WORKSTATIONS);
            }
        }

        /// <summary>
        /// Finds or creates the backoff entry under the table lock. New entries share the main wait
        /// handle and the backoff function.
        /// </summary>
        private BackoffInfo GetBackoffEntry(WorkstationId workstation)
        {
            lock (backOffTable)
            {
                BackoffInfo bInfo = null;
                if (!backOffTable.TryGetValue(workstation, out bInfo))
                {
                    bInfo = new BackoffInfo(waitHandle, m_backoffAlgorithm);
                    backOffTable[workstation] = bInfo;
                }
                return bInfo;
            }
        }

        /// <summary>
        /// The workstation is re-pended only while the task is Active or Paused. Otherwise it keeps
        /// the RUNNING state from StartAction, so HandleWorkstationSignal marks it FAILED.
        /// </summary>
        private void HandleWorkstationOffline(WorkstationId workstation)
        {
            BackoffInfo bInfo = GetBackoffEntry(workstation);

            bInfo.WorkstationOffline();

            if (Active || Paused)
            {
                // set a timer to trigger the call to try again
                Tracer.Trace($"{this}: NON-RESPONSIVE: Setting timer on non-responsive workstation {workstation} with delay: {bInfo.RetryDelay}");
                MakePending(workstation);
            }
            else
            {
                Tracer.Trace($"{this}: Task is not Paused nor Active, failing workstation {workstation}");
            }
        }

        /// <summary>
        /// When the backoff entry refuses another not-ready result, the workstation is not
        /// re-pended, and HandleWorkstationSignal records it as final.
        /// </summary>
        private void HandleWorkstationComingOnline(WorkstationId workstation, TaskActionResult actionResult)
        {
            BackoffInfo bInfo = GetBackoffEntry(workstation);

            if (!bInfo.ServiceNotStarted(actionResult.ResultCode))
            {
                Tracer.Trace(string.Format("{0}: Received too many SERVICE-NOT-STARTED, failing workstation {1}", this, workstation));
                return;
            }

            // Set a timer to trigger the call to try again
            Tracer.Trace($"{this}: SERVICE-NOT-STARTED: Got result {actionResult.ResultCode}, setting timer on non-responsive workstation {workstation} with delay: {bInfo.RetryDelay}");
            MakePending(workstation);
        }

        /// <summary>
        /// Status-provider event. Any workstation in backoff that is not flagged as coming online
        /// has its retry cancelled and is handed straight to its queue head. Workstations flagged
        /// as coming online keep their scheduled retry.
        /// </summary>
        private void HandleWorkstationOnlineNotification(object sender, StatusChangedArgs args)
        {
            List<WorkstationId> workstations = args.Workstations.ToList();

            m_tracer.Trace($"{this}: Received DataStore events, processing data for {workstations.Count} workstations");

            lock (backOffTable)
            {
                foreach (WorkstationId workstation in workstations)
                {
                    BackoffInfo info;
                    if (backOffTable.TryGetValue(workstation, out info))
                    {
                        if (info.IsComingOnline == true)
                        {
                            m_tracer.Trace($"{this}: ignoring workstation {workstation} notification because it may not be the status we're looking for");
                        }
                        else
                        {
                            backOffTable[workstation].Cancel();
                            backOffTable.Remove(workstation);
                            WorkstationIsResponding(workstation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the field directly so that a missing table is not created just to be cleared.
        /// </summary>
        private void CleanupBackoffTable()
        {
            if (m_backOffTable != null)
            {
                foreach (BackoffInfo bInfo in backOffTable.Values)
                {
                    bInfo.Cancel();
                }
            }
        }

        /// <summary>
        /// Resets the per-run state. Running then reports false, and the wait handle and backoff
        /// table are created again on next use.
        /// </summary>
        private void CleanupState()
        {
            if (m_activationTimer != null)
            {
                m_activationTimer.Dispose();
                m_activationTimer = null;
            }
            if (m_thread != null)
                m_thread = null;
            if (m_waitHandle != null)
                m_waitHandle = null;
            m_backOffTable = null;
            m_threadPool.Clear();
            PendingWorkstations = null;
        }

        /// <summary>
        /// Deletes the named entry through the ComSchWrapper scheduler wrapper and disposes the
        /// wrapper afterwards.
        /// </summary>
        private void HandleDeleteTaskFile(string name)
        {
            ComSchWrapper.TaskScheduler.ScheduledTasks scheduling = new ComSchWrapper.TaskScheduler.ScheduledTasks();
            scheduling.DeleteTask(name);
            scheduling.Dispose();
        }

        /// <summary>
        /// Only a TaskProcessorActionResult can carry endpointNotFound. Other types, and null, give
        /// false.
        /// </summary>
        private bool IsEndpointNotFoundError(TaskActionResult result)
        {
            TaskProcessorActionResult parsedError = result as TaskProcessorActionResult;
            if (parsedError == null)
                return false;
            return parsedError.ResultCode == (int)ETaskProcessorActionFailureCode.endpointNotFound;
        }

        /// <summary>
        /// A fixed set of result codes is treated as a workstation that was reached but is not
        /// ready yet. A match sends the workstation down the backoff-and-retry path instead of
        /// failing it.
        /// </summary>
        private bool IsWorkstationComingOnline(int error)
        {
            bool result = false;

            if (error == 28 ||
                error == 6 ||
                error == 7 ||
                error == 1019 ||
                error == 1021 ||
                error == 1036 ||
                error == 1035 ||
                error == 1038 ||
                error == 1026 ||
                error == 4 ||
                error == 1027 ||
                error == 32 ||
                error == 33 ||
                error == 34 ||
                error == 39 ||
                error == 40 ||
                error == 41)
            {
                result = true;
            }

            return result;
        }


    }

}
