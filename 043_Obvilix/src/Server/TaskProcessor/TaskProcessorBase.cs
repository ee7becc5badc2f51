/*
 * Keeps every server task as a TaskProcess in one dictionary keyed by TaskId, and drives each task
 * through creation, scheduling, running, persistence and deletion. New or restored tasks enter
 * through Enqueue, RestoreTasks or the database migration and are stored by
 * AddOrUpdateTaskProcess, which also attaches the action's ActionInfo. RUNNING tasks go through
 * RunTask into an ordered run list, and RunTasks starts them on the thread pool up to the
 * configured thread limit. A finishing process calls HandleTaskProcessFinish, which frees its slot
 * and calls RunTasks again. SCHEDULED tasks get a Scheduler event, and its firing creates a new
 * task instance through FireScheduledTask; that instance is held back while the scheduled task is
 * locked. Nothing runs until StartProcessingTasks sets ProcessingTasks. Create, delete, complete
 * and edit events also trigger a throttled background save to disk.
 */
namespace Obvilix.Server.TaskProcessor {
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics;
    using System.Data;
    using System.Threading;
    using System.Reflection;
    using System.ServiceModel;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;
    using Obvilix.Console.Common;
    using Obvilix.Console.MMC;
    using Obvilix.Common.Services;
    using Obvilix.Core.Server;
    using Obvilix.Core.Server.Communication;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Server.Scheduler;
    using Obvilix.Server.Common;
    using Obvilix.Common.Loadins;

    /// <summary>
    /// Base implementation of ITaskProcessor. The constructor builds every collaborator and loads
    /// the action behaviours, but no task starts until StartProcessingTasks is called, because
    /// RunTasks returns early while ProcessingTasks is false.
    /// </summary>
    public class TaskProcessorBase : ITaskProcessor {
        #region private semaphore object
        //use this semaphore object to sync m_taskProcess dictionary
        private object m_taskSync = new object();

        //use this semaphore object to sync m_currentTasksList
        private LinkedList<TaskId> m_currentTasksList = new LinkedList<TaskId>();
        #endregion
        #region basic member vars
        protected Tracing m_tracer;
        /// <summary>
        /// Client locks on tasks, with a keep-alive period taken from configuration. While any part
        /// of a task is locked, RunTasks skips it and a scheduled firing for it is held in
        /// m_linkedTasks instead of starting.
        /// </summary>
        protected RemoteLockManager<TaskId> TaskLockManager { get; set; }
        /// <summary>
        /// Default behaviour per action, loaded from the loadins in Initialize and written back to
        /// file only in Shutdown, so changes made through SetActionBehaviour are saved at that
        /// point.
        /// </summary>
        public ProductActionBehaviourCollection ProductActionBehaviours { get; protected set; }
        /// <summary>
        /// Set by the first Shutdown call so later calls do nothing; once it is set,
        /// NotifyClientsOfTaskStatus no longer notifies subscribers.
        /// </summary>
        private bool m_bHaveShutdown;
        /// <summary>
        /// Number of tasks counted as started. RunTasks increments it when it picks a task and
        /// stops picking when it equals the configured MaxThreads. HandleTaskProcessFinish
        /// recomputes it from the run list.
        /// </summary>
        private int m_activeTaskCount;
        /// <summary>
        /// Task instances created by a scheduled firing while the scheduled task was locked, keyed
        /// by the scheduled task's id. Unlock removes the entry and fires it once the lock is
        /// released.
        /// </summary>
        private Dictionary<TaskId, Task> m_linkedTasks;
        /// <summary>
        /// Subscriber registry for task events. The constructor creates it with a delay period, and
        /// only the event types it passes as immediate skip that delay.
        /// </summary>
        private TaskEventObserver m_taskEventManager;
        /// <summary>
        /// Communication provider given to every action handler during initialization and disposed
        /// first in Shutdown.
        /// </summary>
        private CommunicationProvider m_netComm;
        private DataStoreAccessHelper m_CommunicationDataStore;
        /// <summary>
        /// Source of installed loadins, action handlers and loadin info for product lookups
        /// throughout this class.
        /// </summary>
        internal LoadinManagerServer LoadinManager { get; private set; }
        /// <summary>
        /// Task factory wired in Initialize with callbacks into this class for the current user,
        /// action behaviours and datastore helpers.
        /// </summary>
        private TaskFactoryBase RealTaskFactory { get; set; }
        /// <summary>
        /// Every known task (scheduled, running or no longer active) by id. Access it only under
        /// m_taskSync.
        /// </summary>
        private Dictionary<TaskId, TaskProcess> m_taskProcess = new Dictionary<TaskId, TaskProcess>();
        #endregion
        #region ServerSide member vars & functions
        /// <summary>
        /// False until StartProcessingTasks and false again after StopProcessingTasks. While false,
        /// RunTasks returns at once, but RunTask still appends ids to the run list, so they start
        /// later.
        /// </summary>
        internal bool ProcessingTasks { get; private set; }
        /// <summary>
        /// Time of the last completed disk save; PersistData waits until this plus the configured
        /// PersistenceInterval before saving again.
        /// </summary>
        private DateTime LastPersisted { get; set; }
        /// <summary>
        /// Event types that trigger a disk save: created, deleted, completed and edited.
        /// </summary>
        private ETaskEventType PersistDataEventMask { get; set; }
        /// <summary>
        /// True while a background save is queued or running; PersistData returns without queuing
        /// another save while it is set.
        /// </summary>
        private bool PersistingData { get; set; }

        //need a semaphore object to sync this, or avoid potential problems, whoever uses this need to sync
        internal Dictionary<WorkstationId, Queue<TaskProcess>> WorkstationSynchronizationQueues {
            // Returns the same dictionary as m_workstationTasks. Callers lock the dictionary
            // object itself before reading or changing it.
            get { return m_workstationTasks; }
        }
        /// <summary>
        /// Forwards to the core's groups manager, so it depends on Core being set in Initialize.
        /// </summary>
        internal IWorkstationGroupsManager GroupsManager {
            get { 
                return Core.GroupsManager; 
            }
        }
        /// <summary>
        /// Exposes the provider that action handlers were initialized with.
        /// </summary>
        internal CommunicationProvider CommunicationProvider {
            get {
                return m_netComm;
            }
        }
        /// <summary>
        /// Column manager passed to every TaskProcess this class creates.
        /// </summary>
        private TaskColumnManager TaskColumnManager { get; set; }
        private ICoreBase Core { get; set; }
        /// <summary>
        /// Factory taken from CoreScheduler in the constructor; ConfigureScheduledTaskLauncher uses
        /// it to build events and actions.
        /// </summary>
        private SchedulerFactory m_SchedulerFactory { get; set; }
        /// <summary>
        /// Scheduler whose OnFireEvent is wired to Scheduler_EventFired; it holds one event per
        /// scheduled task id.
        /// </summary>
        internal Scheduler CoreScheduler { get; set; }
        /// <summary>
        /// Datastore helper created in StartProcessingTasks for workstation-id change notifications
        /// and disposed in StopProcessingTasks.
        /// </summary>
        private DataStoreAccessHelper DataStore { get; set; }
        /// <summary>
        /// Thread manager created in the constructor and shut down in Shutdown after task
        /// processing stops.
        /// </summary>
        internal TaskProcessThreadManager ThreadManager { get; private set; }
        #endregion

        #region Public Interface
        public Tracing Tracer {
            get { return m_tracer; }
        }

        public virtual TaskFactory Factory {
            get { return RealTaskFactory; }
        }

        /// <summary>
        /// Returns null when the task id is unknown, and otherwise whatever key the lock manager
        /// returns for the task.
        /// </summary>
        public LockId Lock(TaskId tid) {
            LockId result = null;
            TaskProcess toLock;

            if (RetrieveTaskProcess(tid, out toLock)) {
                result = TaskLockManager.Lock(tid);
            }
            else {
                m_tracer.Warning("Task Lock failed because task " + tid + " does not exist");
            }
            return result;
        }

        /// <summary>
        /// Asks only the lock manager, so it does not check whether the task exists.
        /// </summary>
        public bool IsLocked(TaskId task) {
            return TaskLockManager.IsAnyPartLocked(task);
        }

        /// <summary>
        /// Returns true only when the task exists and the lock manager accepts the key. A firing
        /// that FireScheduledTask held back in m_linkedTasks is released here through
        /// UnlockAndFire.
        /// </summary>
        public bool Unlock(LockId key, TaskId tid) {
            bool result = false;
            TaskProcess toUnlock;
            Task linkedTask;
            if (RetrieveTaskProcess(tid, out toUnlock)) {
                bool bUnlocked = TaskLockManager.Unlock(key, tid);
                if (bUnlocked && m_linkedTasks.TryGetValue(tid, out linkedTask)) {
                    m_linkedTasks.Remove(tid);
                    toUnlock.UnlockAndFire(linkedTask);
                }
                result = bUnlocked;
            }
            else {
                m_tracer.Trace("Task Unlock failed because task " + tid + " does not exist");
            }
            // A locked task was skipped by RunTasks, so after a successful unlock the run list is
            // scanned again to start it if a slot is free.
            if (result) {
                RunTasks();
            }
            return result;
        }

        /// <summary>
        /// Checks run in this order: null task, missing behaviour, then name and workstations. Each
        /// failure returns false without storing anything. The owner is filled in before the name
        /// check.
        /// </summary>
        public bool Enqueue(Task t) {
            m_tracer.Assert(t != null, "Attempted to enqueue a null task");
            if (t == null) {
                m_tracer.Trace("Cannot enqueue a null task (obviously)");
                return false;
            }
            m_tracer.Assert(t.Behaviour != null, "Attempted to enqueue a task with null ActionBehaviour");
            if (t.Behaviour == null) {
                m_tracer.Trace("Cannot enqueue a task with no action behaviour");
                return false;
            }
            // Fills the owner from the calling service user, or from the action's loadin when
            // there is no WCF operation context; see GetCurrentUserName.
            if (t.Owner == null) {
                t.Owner = GetCurrentUserName(t.Configuration.ActionId);
            }
            m_tracer.Trace("In EnqueueTask()");
            m_tracer.Assert(t.Name != null, "Enqueue 1");
            m_tracer.Assert(t.Workstations != null, "Enqueue 2");
            if (t.Name == null || t.Workstations == null) {
                m_tracer.Trace("Cannot enqueue a task with no workstations or no name");
                return false;
            }
            // A scheduled task's name must already be unique and free of the stripped characters.
            // For example, "Backup" while another task is named "Backup" gives "Backup 1", the
            // names differ, and the enqueue fails.
            if (t.Tense == ETaskTense.SCHEDULED) {
                if(GetUniqueTaskName(t.Name) != t.Name) {
                    return false;
                }
                m_tracer.Assert( t.IsScheduled, "Invalid task schedule, the schedule is either null or empty." );
                if( t.IsScheduled ) {
                    // Only the first trigger of the schedule is registered with the scheduler.
                    ConfigureScheduledTaskLauncher( t, t.Configuration.ActionId.ProductId, t.Schedule[ 0 ] );
                }
            }
            
            // schedule a task to run
            TaskProcess process = new TaskProcess(t, this, TaskColumnManager);
            // Stores the new process, which also converts the configuration and attaches
            // ActionInfo, before any notification or run request can look it up.
            AddOrUpdateTaskProcess(t.Id, process);
            //  this is to prevent duplicate entrees into the task associated workstation
            //  sql table when a scheduled table is created with past execution time.
            if ( t.TaskTriggerTime.Ticks <= 0 ) {
                // Only a trigger time of zero ticks, the default DateTime, updates the workstation
                // list here.
                process.UpdateWorkstationsList();
            }
              
            // CreatedTask is in PersistDataEventMask, so this also queues a disk save.
            NotifyClientsOfTaskStatus(t, ETaskEventType.CreatedTask);

            // Only RUNNING tasks are queued to run now; SCHEDULED ones wait until the scheduler
            // fires.
            if (t.Tense == ETaskTense.RUNNING) {
                RunTask(t.Id);
            }
            return true;
        }

        /// <summary>
        /// Marks the process cancelled. Unknown ids are only logged as a warning.
        /// </summary>
        public void CancelTask(TaskId tidToCancel) {
            m_tracer.Trace("In TaskProcessorBase::CancelTask() for task id: " + tidToCancel.ToString());
            m_tracer.Assert(tidToCancel != null, "Task to cancel can't be null");
            if (tidToCancel == null) {
                return;
            }
            TaskProcess toCancel;

            if (RetrieveTaskProcess(tidToCancel, out toCancel)) {
                toCancel.Cancel();
                // If the process is not running, StartProcessing is called right here on the
                // calling thread, not through RunTasks and its thread limit.
                if (!toCancel.Running) {
                    toCancel.StartProcessing();
                }
            }
            else {
                m_tracer.Warning("In TaskProcessorBase::CancelTask() could not find task id: " + tidToCancel.ToString());
            }
        }

        /// <summary>
        /// Unknown or null ids are ignored.
        /// </summary>
        public void DeleteTask(TaskId tid) {
            m_tracer.Assert(tid != null, "Task to delete can't be null");
            if (tid == null) {
                return;
            }
            m_tracer.Trace("In DeleteTask. taskId = " + tid.ToString());
            TaskProcess toDelete;
            if (RetrieveTaskProcess(tid, out toDelete)) {
                // A scheduled task's scheduler event is removed first, so it cannot fire for a
                // task that is being deleted.
                if (toDelete.Tense == ETaskTense.SCHEDULED) { 
                    DeleteThisTask( tid );
                }
                // The process leaves the dictionary before Delete runs, so lookups no longer find
                // it while it deletes itself.
                RemoveTaskProcess(tid);

                toDelete.Delete();
            }
        }

        /// <summary>
        /// Returns false for null arguments or an unknown id; otherwise returns the process's own
        /// Rename result.
        /// </summary>
        public bool RenameTask(TaskId taskIdToRename, string newTaskName) {
            m_tracer.Assert(taskIdToRename != null, "Task to rename can't be null");
            if (taskIdToRename == null) {
                return false;
            }
            Tracer.Assert(newTaskName != null, "Task rename failed.  Received null for a new name.");
            if (newTaskName == null) {
                return false;
            }
            bool result = false;
            TaskProcess toRename;
            if (RetrieveTaskProcess(taskIdToRename, out toRename)) {
                result = toRename.Rename(newTaskName);
            }
            else {
                m_tracer.Assert(false, "Task " + taskIdToRename + " not found; rename operation not successful.");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Newest start time first. The Select is lazy, so each enumeration calls GetTaskStatus by
        /// id again; a task removed after the snapshot yields a null entry.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus() {
            IEnumerable<TaskProcess> tasks = GetTaskProcessList().OrderByDescending(taskProcess => taskProcess.Task.TaskProcessStartTime);
            return tasks.Select(taskProcess => this.GetTaskStatus(taskProcess.Task.Id));
        }

        /// <summary>
        /// Same as the unfiltered overload, restricted to tasks whose workstation set contains the
        /// given workstation.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation) {
            IEnumerable<TaskProcess> tasks = from taskProcess in GetTaskProcessList()
                                             where taskProcess.Task.Workstations.ContainsWorkstation(workstation)
                                             orderby taskProcess.Task.TaskProcessStartTime descending
                                             select taskProcess;
            return tasks.Select(taskProcess => this.GetTaskStatus(taskProcess.Task.Id));
        }

        /// <summary>
        /// Same as the unfiltered overload, restricted to tasks whose configured action equals the
        /// given action.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action) {
            IEnumerable<TaskProcess> tasks = from taskProcess in GetTaskProcessList()
                                             where taskProcess.Task.Configuration.ActionId.Equals(action)
                                             orderby taskProcess.Task.TaskProcessStartTime descending
                                             select taskProcess;
            return tasks.Select(taskProcess => this.GetTaskStatus(taskProcess.Task.Id));
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise returns the process's status clone with
        /// NextRunTime filled in from the scheduler and with ProcessStatus computed by
        /// GetTaskProcessStatus.
        /// </summary>
        public virtual TaskStatus GetTaskStatus(TaskId tid) {
            TaskStatus result = null;
            TaskProcess taskProcess;
            if (RetrieveTaskProcess(tid, out taskProcess)) {
                result = taskProcess.GetTaskStatusClone();

                // A scheduled task whose schedule is not a WindowsSchedulerTaskSchedule is only
                // logged as an error; its status is still returned.
                if (taskProcess.Task.IsScheduled) {
                    if (result.Schedule is WindowsSchedulerTaskSchedule) {
                        // NextRunTime is refreshed only for tasks still in SCHEDULED tense, not
                        // for instances already fired.
                        if (taskProcess.Task.Tense == ETaskTense.SCHEDULED) {
                            ((WindowsSchedulerTaskSchedule)result.Schedule).NextRunTime = GetScheduledTaskNextRunTime(taskProcess.Task);
                        }
                    }
                    else {
                        m_tracer.Error("Invalid schedule type for task: " + tid);
                    }
                }
                result.ProcessStatus = this.GetTaskProcessStatus(tid);
            }
            else {
                m_tracer.Trace("in GetTaskStatus(): status not found for tid: " + tid);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the task is unknown; otherwise returns the Workstations value held by
        /// the task.
        /// </summary>
        public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid) {
            TaskWorkstations result = null;
            TaskProcess taskProcess;
            if (RetrieveTaskProcess(tid, out taskProcess)) {
                result = taskProcess.Task.Workstations;
            }
            else {
                m_tracer.Trace("In GetTaskWorkstationsStatus(): cannot retrieve workstations for task, no task found with id: " + tid);
            }
            return result;
        }

        /// <summary>
        /// Calls GetTaskStatus while holding m_taskSync; GetTaskStatus takes the same lock again,
        /// which works because Monitor locks are reentrant.
        /// </summary>
        public List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId) {
            List<TaskStatus> assocTasksStatusList = new List<TaskStatus>();
            lock (m_taskSync) {
                foreach (TaskProcess taskProcess in m_taskProcess.Values) {
                    // groupId must not be null, because Equals is called on it.
                    if (groupId.Equals(taskProcess.Task.Workstations.GroupId)) {
                        assocTasksStatusList.Add(this.GetTaskStatus(taskProcess.Task.Id));
                    }
                }
            }
            return assocTasksStatusList;
        }

        public IEnumerable<TaskActionLogEntry> GetTaskActivityLog(TaskId task, WorkstationId workstation) {
            // Always returns an empty list, whatever the arguments.
            return new List<TaskActionLogEntry>();
        }

        /// <summary>
        /// Adds workstations to a task while it's still in QUEUED state.
        /// This is typically called during a task edit operation.
        /// </summary>
        public void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList) {
            // Both arguments are checked for null first. An empty list returns without touching
            // the task or notifying. GetTask returns null for an unknown id.
            if (newWksInfoList == null) throw new ArgumentNullException("In TaskProcessor.AddWorkstationsToTask(): newWksInfoList cannot be null.");
            if (taskId == null) throw new ArgumentNullException("In TaskProcessor.AddWorkstationsToTask(): taskId cannot be null.");
            if (newWksInfoList.Count == 0) {
                return; 
            }
            Task task = GetTask(taskId);
            task.addWorkstations(newWksInfoList);
            // EditedWorkstations is not in PersistDataEventMask, so this notifies subscribers
            // without queuing a disk save.
            NotifyClientsOfTaskStatus(task, ETaskEventType.EditedWorkstations);
        }

        /// <summary>
        /// Same rules as AddWorkstationsToTask: null arguments throw, an empty list does nothing,
        /// and the notification does not queue a save.
        /// </summary>
        public void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList) {
            if (removeWksInfoList == null) throw new ArgumentNullException("In TaskProcessor.removeWorkstationsFromTask(): removeWksInfoList cannot be null.");
            if (taskId == null) throw new ArgumentNullException("In TaskProcessor.removeWorkstationsFromTask(): taskId cannot be null.");
            if (removeWksInfoList.Count == 0) {
                return;
            }
            Task task = GetTask(taskId);
            task.RemoveWorkstation(removeWksInfoList);
            NotifyClientsOfTaskStatus(task, ETaskEventType.EditedWorkstations);
        }

        public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber) {
            // Delegates to the event observer.
            m_taskEventManager.AddSubscription(taskId, eventType, subscriber);
        }

        public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber) {
            // Removes the subscriber's subscription for this task id.
            m_taskEventManager.RemoveSubscription(taskId, subscriber);
        }

        /// <summary>
        /// Returns the suggested name without characters that can't be used in a file name,
        /// with a number appended when another task already uses that name.
        /// </summary>
        public string GetUniqueTaskName(string suggestedName) {
            // suggestedName must not be null, because Replace is called on it.
            string result = suggestedName;
            string oldName = result;
            bool bOldNameFound;
            int enumerate = 0;
            
            // remove the special characters that can't be used in filename
            oldName = oldName.Replace(":","");
            // The characters removed are the ones Windows forbids in file names. For example,
            // "a/b:c" becomes "abc".
            oldName = oldName.Replace(@"\","");
            oldName = oldName.Replace("/", "");
            oldName = oldName.Replace("*", "");
            oldName = oldName.Replace("?", "");
            oldName = oldName.Replace("\"", "");
            oldName = oldName.Replace("<", "");
            oldName = oldName.Replace(">", "");
            oldName = oldName.Replace("|", "");
            result = oldName;

            // Each pass scans every task name under the lock. On a match the suffix is increased
            // and the scan starts over, because a new candidate may collide with a task already
            // passed. With "abc" and "abc 1" taken, the passes try "abc", then "abc 1", and return
            // "abc 2".
            do {
                bOldNameFound = true;
                lock (m_taskSync) {
                    foreach (TaskProcess taskProcess in m_taskProcess.Values) {
                        if (taskProcess.Name == oldName) {
                            enumerate++;
                            // The suffix is always added to the stripped base name in result, so
                            // numbers replace each other instead of piling up ("abc 2", not "abc 1
                            // 2").
                            oldName = string.Format("{0} {1}", result, enumerate);
                            bOldNameFound = false;
                            break;
                        }
                    }
                }
            } while (!bOldNameFound);

            return oldName;
        }

        /// <summary>
        /// Returns scheduled tasks, then running tasks, then finished tasks with the most recently finished first
        /// </summary>
        public List<TaskId> GetCurrentTasks() {
            // Only these three tenses are collected; a task in any other tense is left out.
            // Scheduled and running tasks keep dictionary order.
            List<TaskId> result = new List<TaskId>();
            lock (m_taskSync) {
                result.AddRange(m_taskProcess.Where(item => item.Value.Tense == ETaskTense.SCHEDULED).Select(item => item.Key));
                result.AddRange(m_taskProcess.Where(item => item.Value.Tense == ETaskTense.RUNNING).Select(item => item.Key));
                result.AddRange(m_taskProcess.Where(item => item.Value.Tense == ETaskTense.NO_LONGER_ACTIVE)
                                             .OrderByDescending(item => item.Value.Task.TaskProcessFinishTime)
                                             .Select(item => item.Key));
            }
            return result;
        }
        #endregion

        #region TP Shutdown and Startup
        /// <summary>
        /// Builds collaborators in dependency order: the tracer, the workstation queues and the
        /// persistence settings come first, then the event observer and communication provider. The
        /// scheduler is hooked to Scheduler_EventFired before Initialize loads loadins and
        /// handlers.
        /// </summary>
        public TaskProcessorBase(ICoreServer coreServer, LoadinManagerServer loadinManager) {
            m_tracer = new Tracing("CoreServer", "TaskProcessor");
            m_tracer.Trace("in TaskProcessorService() ctor");
            ThreadManager = new TaskProcessThreadManager();
            TaskColumnManager = new TaskColumnManager(coreServer);
            ProcessingTasks = false;
            m_workstationTasks = new Dictionary<WorkstationId, Queue<TaskProcess>>();
            // EditedTask is persisted but is not among the immediate events, so edits are saved to
            // disk while their notifications may be delayed.
            PersistDataEventMask = ETaskEventType.CreatedTask | ETaskEventType.DeletedTask | ETaskEventType.CompletedTask | ETaskEventType.EditedTask;
            LastPersisted = DateTime.Now;
            PersistingData = false;

            // These event types reach subscribers without the status-update delay; the observer
            // batches the other types over statusUpdatePeriod.
            ETaskEventType immediateEvents = ETaskEventType.CreatedTask | ETaskEventType.DeletedTask | ETaskEventType.CompletedTask;
            TimeSpan statusUpdatePeriod = ServerConfig.Instance.TaskProcessor.TaskStatusUpdatePeriod;
            m_taskEventManager = new DelayedTaskEventObserver(statusUpdatePeriod, m_tracer, immediateEvents);
            m_netComm = new TaskCommunicationProvider(new CommunicationProviderState(coreServer));
            m_ActionProcessors = new Dictionary<string, ActionProcessor>();
            m_activeTaskCount = 0;
            m_linkedTasks = new Dictionary<TaskId, Task>();
            TaskLockManager = new RemoteLockManager<TaskId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);

            CoreScheduler = new Scheduler(m_tracer);
            CoreScheduler.OnFireEvent += Scheduler_EventFired;
            m_SchedulerFactory = CoreScheduler.GetSchedulerFactory();
            // Must run after m_netComm is created, because handler initialization passes it to
            // each handler.
            Initialize(coreServer, loadinManager);
        }

        /// <summary>
        /// SpecialInitialize runs first because GetActionInfo, used for every task stored later,
        /// relies on the product and action ids it sets.
        /// </summary>
        private void Initialize(ICoreBase console, LoadinManagerServer loadinManager) {
            Core = console;
            LoadinManager = loadinManager;
            SpecialInitialize();
            RealTaskFactory = new TaskFactoryBase();
            // The factory calls back into this class, so its tasks get owners and behaviours by
            // the same rules as Enqueue.
            RealTaskFactory.SetImprovedGetCurrentUser(GetCurrentUserName);
            RealTaskFactory.SetTaskActionBehaviourGetter(GetActionBehaviour);
            RealTaskFactory.SetDataStoreAccessCreator(console.CreateDataStoreAccessHelper);

            ProductActionBehaviours = new ProductActionBehaviourCollection();
            ProductActionBehaviours.FromFile(LoadinManager.Loadins);
            // Caps the number of workstations handled at once by the wake-up action, using the
            // configured maximum of wake-up threads.
            ProductActionBehaviours.UpdateWolParallelWorkstations(ServerConfig.Instance.TaskProcessor.MaxSimultWakeupTaskThreads);
            InitializeProductActionHandlers();
        }

        /// <summary>
        /// Fills the handler map only when it is empty. This lets StartProcessingTasks rebuild it
        /// after StopProcessingTasks cleared it, and makes a second call while it is filled do
        /// nothing.
        /// </summary>
        private void InitializeProductActionHandlers() {
            if (m_ProductActionHandlers == null) {
                m_ProductActionHandlers = new Dictionary<ProductId, IActionHandler>();
            }
            if (m_ProductActionHandlers.Count == 0) {
                foreach (Loadin l in LoadinManager.Loadins) {
                    IActionHandler handler = LoadinManager.GetActionHandler(l);
                    // One handler per product id; a later loadin with the same product id replaces
                    // the earlier handler.
                    m_ProductActionHandlers[l.ProductInfo.ProductId] = handler;
                    handler.Initialize(ConsoleResourceMgr.CurrCulture, m_netComm);
                }
            }
        }

        /// <summary>
        /// Without a WCF operation context the call is internal and the task is attributed to the
        /// action's loadin. Throws InvalidOperationException when no loadin matches the product.
        /// </summary>
        private User GetCurrentUserName(ActionId action) {
            if (OperationContext.Current == null) {
                Loadin loadin = LoadinManager.FindLoadin(action.ProductId);
                if (loadin == null) {
                    throw new InvalidOperationException("Cannot GetCurrentUser for " + action + " because the product " + action.ProductId + " does not exist");
                }
                return new LoadinUser(loadin.ProductInfo);
            }
#pragma warning disable 0618
            // Warning 0618 is the obsolete-member warning; it is suppressed only around this
            // MembershipManager use.
            MembershipManager mgr = new MembershipManager();
            return new User(mgr.GetLoggedInServiceUserName());
#pragma warning restore 0618
        }

        /// <summary>
        /// Returns a new ActionBehaviour built from the stored default, so changes to the result do
        /// not replace the stored entry. Actions without a default get a plain behaviour with
        /// custom behaviour disabled. The tense argument is not used.
        /// </summary>
        private ActionBehaviour GetActionBehaviour(ActionId action, ETaskTense tense) {
            ActionBehaviour defaultBehaviour;
            ActionBehaviour result;
            if (ProductActionBehaviours.ActionBehaviour.TryGetValue(action, out defaultBehaviour)) {
                result = new ActionBehaviour(defaultBehaviour);
            }
            else {
                result = new ActionBehaviour();
                result.EnableCustomActionBehaviour = false;
            }
            return result;
        }

        private DateTime GetScheduledTaskNextRunTime( Task task ) {
            Task scheduledTask = null;

            // if its not a scheduled task then iterate through all the scheduled tasks
            // and find the one that has the same name.
             if (task.Tense != ETaskTense.SCHEDULED) {
                // For a fired instance, finds the SCHEDULED task with the same name. Single throws
                // when there is no match or more than one; the empty catch then leaves
                // scheduledTask null, and the task itself is used instead.
                try {
                    scheduledTask = m_taskProcess.Single(
                            t => t.Value.Task.Tense == ETaskTense.SCHEDULED && t.Value.Task.Name == task.Name).Value.Task;
                }
                catch {
                }
            }

            // if there are no scheduled tasks with the same name then
            // this is itself a scheduled task.            
            if (scheduledTask == null) {
                // Falls back to the task passed in, which is the normal case when it is itself the
                // scheduled task.
                scheduledTask = task;
            }
 
            if (scheduledTask == null) {
                m_tracer.Error("GetScheduledTaskNextRunTime: there is no task with id: " + task.Id );
                return DateTime.MinValue;
            }
            // The scheduler keys events by the scheduled task's id; a missing event gives
            // DateTime.MinValue.
            EventDefinition scheduledEvent = CoreScheduler.GetEventDefinition(scheduledTask.Id);

            if (scheduledEvent == null) {
                string dbgInfo = "In TaskProcessor.GetScheduledTaskNextRunTime(): There is no event associated to the task ID (taskID = "
                    + task.Id.ToString() + " )";
                m_tracer.Trace(dbgInfo);
                return DateTime.MinValue;
            }

            return scheduledEvent.TriggerInfo.NextRunTime;
        }

        /// <summary>
        /// Retries the disk save every 250 ms until it succeeds or the next wait would reach 25 s.
        /// Attempt n starts after 250×(n−1) ms of sleeping, and the break fires at n = 100. So
        /// there are at most 100 attempts and 24.75 s of sleep, all blocking the caller.
        /// </summary>
        private bool SaveTasks() {
            PersistentStore store = new PersistentStore();
            bool bSavedSuccessfully = false;
            //
            // try to save again in case of failure until save delay expires:
            //
            int totalDelayUntilGiveUp = 25000; // 25 seconds
            int delayBtwAttemptsToSave = 250; // 0.25 seconds
            int totalDelay = 0;
            int attempt = 1;
            while (true) {
                // Each attempt takes a fresh snapshot of all tasks, so changes made between
                // retries are included.
                bSavedSuccessfully = store.SaveTasksToDisk(LoadinManager.Loadins, GetAllTasks());
                m_tracer.Trace("In TaskProcessorBase.SaveTasks(), attempt: " + attempt + ", bSavedSuccessfully: " + bSavedSuccessfully);
                if ((bSavedSuccessfully) || (totalDelay + delayBtwAttemptsToSave >= totalDelayUntilGiveUp)) {
                    // success, or no chance to save within the allocated timeline;
                    break;
                }
                else {
                    // failed to save, try again after sleeping for a while:
                    Thread.Sleep(delayBtwAttemptsToSave);
                    totalDelay += delayBtwAttemptsToSave;
                    attempt++;
                }
            }
            return bSavedSuccessfully;
        }

        /// <summary>
        /// Returns a new dictionary built under the lock, so the save is not affected by later
        /// changes to m_taskProcess.
        /// </summary>
        private Dictionary<TaskId, Task> GetAllTasks() {
            lock (m_taskSync) {
                return m_taskProcess.Select(ps => ps).ToDictionary(kv => kv.Key, kv => kv.Value.Task);
            }
        }

        /// <summary>
        /// Throttled background save. Only one is queued while PersistingData is set, and the
        /// worker waits until PersistenceInterval has passed since the last save. Example: interval
        /// 30 s, last save 10 s ago, so the worker sleeps 20 s.
        /// </summary>
        private void PersistData() {
            if (PersistingData) {
                return;
            }

            PersistingData = true; // Prevent a burst of writes at once

            ThreadPool.QueueUserWorkItem(
                delegate(Object ignored) {

                    try {
                        Tracer.Trace("Saving task data, last saved at: " + LastPersisted);

                        TimeSpan delay = LastPersisted + ServerConfig.Instance.TaskProcessor.PersistenceInterval - DateTime.Now;
                        if (delay.Ticks > 0) {
                            Tracer.Trace("Saving task data too soon, waiting " + delay + " before writing to disk");
                            Thread.Sleep(delay); // We will need a new thread later
                        }

                        Tracer.Trace("Saving data now");

                        // The snapshot is taken after the wait, so changes that arrive during the
                        // sleep are included in this save.
                        SaveTasks();
                        LastPersisted = DateTime.Now;
                        
                    }
                    catch (Exception e) {
                        m_tracer.Error("Unhandled exception while saving task data.", e);
                    }
                    finally { 
                        PersistingData = false;
                    }
                });
        }

        /// <summary>
        /// Wraps each installed loadin's product id in single quotes; RestoreDBTasks joins them
        /// with commas, for example 'A','B'. Returns an empty list when no loadins are installed.
        /// </summary>
        private List<string> GetInstalledProducts() {
            List<String> installedProducts = new List<String>();

            // grab only the installed loadins' ids
            List<LoadinDescription> products = LoadinManager.GetInstalledLoadins();
            if (products != null && products.Any()) {
                installedProducts = products.Select(
                    loadin => "'" + loadin.ProductId + "'"
                ).ToList();
            }

            return installedProducts;
        }

        /// <summary>
        /// Migrates tasks kept in the database into the in-memory and on-disk store. First it
        /// deletes rows for uninstalled products and server-created remote launch tasks, then
        /// converts the remaining rows. The database is cleared only after the converted tasks were
        /// saved to disk successfully.
        /// </summary>
        private void RestoreDBTasks() {
            DatabaseStorage dbstore = new DatabaseStorage();
            string loadinIdStrList = string.Empty;

            // get all installed loadins
            List<string> installedProducts =  GetInstalledProducts();
            if (installedProducts != null && installedProducts.Any()) {
                // With no installed products, loadinIdStrList stays the empty string when it is
                // passed to DeleteOldDBTasks.
                loadinIdStrList = string.Join( ",", installedProducts.ToArray() );
            }

            // delete all the db tasks of non-installed Loadins
            dbstore.DeleteOldDBTasks( loadinIdStrList );

            // delete all Remote Launch tasks created by server
            dbstore.DeleteRemoteLaunchTasks( Core );

            // Rows whose conversion returns null are skipped and are still deleted with the others
            // if the save succeeds.
            List<DBTask> DBTasksList = dbstore.GetDBTasks();
            bool deleteRestoredDBTasks = false;
            if (DBTasksList != null && DBTasksList.Count > 0) {
                List<Task> legacyTasksList = new List<Task>();
                foreach (DBTask t in DBTasksList) {
                    Task legacyTask = t.ConvertToLegacyTask( this );
                    if (legacyTask != null) {
                        legacyTasksList.Add( legacyTask );
                    }
                }
                if (legacyTasksList.Count > 0) {
                    RestoreLegacyTasks(legacyTasksList);
                    m_tracer.Trace(string.Format("In TaskProcessorBase.RestoreDBTasks(), restored {0} database tasks.", legacyTasksList.Count));
                    deleteRestoredDBTasks = SaveTasks();
                }
            }
            // If the disk save failed, the database rows are kept, so the next start can retry the
            // migration.
            if (deleteRestoredDBTasks) {
                dbstore.DeleteAllTasksFromDB();
            }
        }

        /// <summary>
        /// Restores tasks converted from the database without clearing existing tasks or
        /// registering scheduler events. Tasks that were RUNNING are queued again, oldest start
        /// time first.
        /// </summary>
        private void RestoreLegacyTasks(List<Task> legacyTaskList) {
            m_tracer.Assert(legacyTaskList != null);
            // Holding the run-list lock while RunTask locks it again works because Monitor locks
            // are reentrant.
            lock (m_currentTasksList) {
                List<Task> need_to_run = new List<Task>();

                foreach (var task in legacyTaskList) {
                    TaskProcess restored = new TaskProcess(task, this, TaskColumnManager);
                    AddOrUpdateTaskProcess(task.Id, restored);

                    if (restored.Tense == ETaskTense.RUNNING) {
                        need_to_run.Add(task);
                    }
                }

                // Ordering by start time keeps the previous run order in the run list.
                foreach (var preRunningTask in need_to_run.OrderBy(t => t.TaskProcessStartTime)) {
                    RunTask(preRunningTask.Id);
                }
            }
        }

        /// <summary>
        /// Replaces every in-memory task with the saved set. RUNNING tasks are queued again, oldest
        /// first, and SCHEDULED tasks get scheduler events. Tasks listed as loadin-owned are given
        /// their loadin as owner.
        /// </summary>
        protected void RestoreTasks() {
            PersistentStore store = new PersistentStore();
            Dictionary<TaskId, Task> savedTasks = store.LoadTasksFromDisk();
            List<TaskId> loadinOwnedTasks = store.LoadinOwnedTasks;
            m_tracer.Assert(savedTasks != null);
            lock (m_currentTasksList) {
                lock (m_taskSync) {
                    // The dictionary is cleared under its own lock while the run-list lock is
                    // held, so this method always takes the locks in the order run list, then
                    // dictionary.
                    m_taskProcess.Clear();
                }
                List<Task> need_to_run = new List<Task>();

                foreach (KeyValuePair<TaskId, Task> saved in savedTasks) {
                    TaskProcess restored = new TaskProcess(saved.Value, this, TaskColumnManager);
                    AddOrUpdateTaskProcess(saved.Key, restored);

                    if (restored.Tense == ETaskTense.RUNNING) {
                        need_to_run.Add(saved.Value);
                    }
                    else if (restored.Tense == ETaskTense.SCHEDULED && restored.Task.IsScheduled) {
                        // Adds nothing when the scheduler already has an event for the task id.
                        ConfigureScheduledTaskLauncher(restored.Task, restored.Task.Configuration.ActionId.ProductId, restored.Task.Schedule[0]);
                    }

                    // Tasks recorded as owned by a loadin get a LoadinUser for their product as
                    // owner, which CheckCreatorPrivilegeToRunTask later compares against the
                    // action's product.
                    if (loadinOwnedTasks.Contains(saved.Key)) {
                        ProductId productId = restored.Task.Configuration.ActionId.ProductId;
                        Loadin loadin = LoadinManager.FindLoadin(productId);
                        saved.Value.Owner = new LoadinUser(loadin.ProductInfo);
                    }
                }

                foreach (var preRunningTask in need_to_run.OrderBy(t => t.TaskProcessStartTime)) {
                    RunTask(preRunningTask.Id);
                }
            }
        }

        /// <summary>
        /// Order matters here. Handlers are rebuilt because StopProcessingTasks cleared them, and
        /// database tasks are restored while ProcessingTasks is still false, so their RunTask calls
        /// only queue ids. Setting the flag and calling RunTasks then starts the queued tasks.
        /// </summary>
        public void StartProcessingTasks() {
            InitializeProductActionHandlers();

            RestoreDBTasks();
            DataStore = Core.CreateDataStoreAccessHelper(true);
            // Subscribes to removals so task queues follow workstations whose ids change; see
            // HandleWorkstationIdChange.
            DataStore.SubscribeToLksNotifications(new DataStoreAccessHelper.DBChanged(HandleWorkstationIdChange), EnterpiseNotification.Removed);
            
            m_tracer.Trace("Starting present tasks");
            ProcessingTasks = true;
            RunTasks();
            m_tracer.Trace("Finished starting present tasks");
        }

        /// <summary>
        /// Clears ProcessingTasks so no new tasks start, then pauses the RUNNING ones. It waits for
        /// them by polling every 500 ms, at most 20 times (10 s). Afterwards it clears the
        /// workstation queues, handlers and action processors whether or not every task stopped.
        /// </summary>
        public void StopProcessingTasks() {
            if (DataStore != null) {
                DataStore.UnsubscribeFromNotifications(HandleWorkstationIdChange);
                DataStore.Dispose();
            }

            m_tracer.Trace("Starting present tasks");
            ProcessingTasks = false;
            
            List<TaskProcess> toCancel = new List<TaskProcess>();
            lock (m_taskSync) {
                foreach (TaskProcess tp in m_taskProcess.Values) {
                    if (tp.Tense == ETaskTense.RUNNING) {
                        toCancel.Add(tp);
                        // Pause is requested while m_taskSync is held; the wait happens outside
                        // the lock.
                        tp.Pause();
                    }
                }
            }

            m_tracer.Trace("Waiting for tasks to complete...");
            DateTime started = DateTime.Now;
            // Tasks still running after about 10 s are left running and are not waited for.
            for (int i = 0; i < 20; i++) {
                if (!toCancel.Any(task => task.Running)) {
                    break;
                }
                Thread.Sleep(500);
            }
            m_tracer.Trace(string.Format("Waited {0} for active tasks to complete",(DateTime.Now-started)));

            lock (WorkstationSynchronizationQueues) {
                WorkstationSynchronizationQueues.Clear();
            }
            m_ProductActionHandlers.Clear();
            m_ActionProcessors.Clear();
            m_tracer.Trace("Finished starting present tasks");
        }

        /// <summary>
        /// Attempt to shutdown the task processor as cleanly as possible
        /// </summary>
        public void Shutdown() {
            // Shutdown order: communication is closed, behaviours are written to file, locks are
            // dropped, processing stops, threads and the scheduler are disposed. Last comes a
            // synchronous save that may retry for up to about 25 s.
            m_tracer.Trace("In TaskProcessor.Shutdown(), m_bHaveShutdown is: " + m_bHaveShutdown);
            if (!m_bHaveShutdown) {
                m_bHaveShutdown = true;
                m_netComm.Dispose();
                ProductActionBehaviours.ToFile();
                TaskLockManager.Dispose();
                StopProcessingTasks();
                ThreadManager.Shutdown();
                CoreScheduler.Dispose();
                SaveTasks();
            }
        }

        /// <summary>
        /// Returns all tasks except the running ones
        /// </summary>
        public Dictionary<TaskId, Task> GetAllTasksExcludingActive() {
            // The dictionary is built under the lock; it maps ids to the tasks held by their
            // processes.
            lock (m_taskSync) {
                return m_taskProcess.Where(ps => ps.Value.Tense != ETaskTense.RUNNING).ToDictionary(kv => kv.Key, kv => kv.Value.Task);
            }
        }

        #endregion
        #region Non-Task interface
        /// <summary>
        /// Returns null for an unknown id, so callers such as AddWorkstationsToTask get null back
        /// for a missing task.
        /// </summary>
        public Task GetTask(TaskId tid) {
            TaskProcess process;
            if (RetrieveTaskProcess(tid, out process)) {
                return process.Task;
            }
            else {
                return null;
            }
        }
        
        /// <summary>
        /// Only replaces a behaviour that a loadin already defined; unknown actions return false.
        /// The change is written to file in Shutdown.
        /// </summary>
        public bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour) {
            if (ProductActionBehaviours.ActionBehaviour.ContainsKey(action)) {
                m_tracer.Trace("Setting action behaviour for " + action);
                ProductActionBehaviours.ActionBehaviour[action] = behaviour;
                return true;
            }
            else {
                m_tracer.Error("Can not set action behaviour for " + action + " because the loadin that defines the action has not provided a default behaviour.");
                return false;
            }
        }
        
        /// <summary>
        /// Same as Enqueue, but the success flag is discarded.
        /// </summary>
        public void EnqueueTask(Task t) {
            Enqueue(t);
        }

        /// <summary>
        /// Preconditions: the caller holds the task's lock with this key, the task exists, and it
        /// is neither in the run list nor running. A SCHEDULED update must also have a schedule.
        /// Any failure returns false before anything changes.
        /// </summary>
        public bool UpdateTask(LockId key, Task task) {
            if (!TaskLockManager.IsLocked(key, task.Id)) {
                m_tracer.Error(string.Format("Cannot update task {0} with lock {1}", task.Id, key));
                return false;
            }
            TaskProcess existingTask;
            if (!RetrieveTaskProcess(task.Id, out existingTask)) {
                m_tracer.Error("Cannot find task to update, task id: " + task.Id);
                return false;
            }
            if (m_currentTasksList.Contains(task.Id) || existingTask.Running) {
                m_tracer.Error("Invalid attempt to update a task: the task with id:" + task.Id + " is already running!");
                return false;
            }
            if (task.Tense == ETaskTense.SCHEDULED) {
                if (!task.IsScheduled) {
                    m_tracer.Error("Error in task schedule: schedule is either empty or invalid during edit for task with id:" + task.Id);
                    return false;
                }
                // The old event is removed first, because ConfigureScheduledTaskLauncher does
                // nothing while an event for the id still exists.
                RemoveTaskEventFromScheduler(task.Id);
                ConfigureScheduledTaskLauncher(task, task.Configuration.ActionId.ProductId, task.Schedule[0]);
                // Copies the new first trigger to other tasks with the same name and notifies
                // subscribers, which also queues a disk save.
                UpdateScheduleOfRelatedTasksAndNotifyClients(task);
            }
            // The existing process is replaced by a new one built from the edited task rather than
            // being changed in place.
            TaskProcess restored = new TaskProcess(task, this, TaskColumnManager);
            AddOrUpdateTaskProcess(task.Id, restored);
            // The rename is applied only when the name differs from the previous process's name.
            if (existingTask.Name != task.Name) {
                this.RenameTask(task.Id, task.Name);
            }
            return true;
        }

        /// <summary>
        /// Copies the values under the lock, so callers can filter and sort without holding
        /// m_taskSync.
        /// </summary>
        protected List<TaskProcess> GetTaskProcessList() {
            List<TaskProcess> result;
            lock (m_taskSync) {
                result = new List<TaskProcess>(m_taskProcess.Values);
            }
            return result;
        }

        /// <summary>
        /// Converts the configuration and attaches ActionInfo outside the lock, then inserts or
        /// replaces the entry for the id.
        /// </summary>
        protected void AddOrUpdateTaskProcess(TaskId taskId, TaskProcess process) {
            UpdateTaskConfigurationActionInfo(process);
            lock (m_taskSync) {
                if (m_taskProcess.ContainsKey(taskId)) {
                    m_taskProcess[taskId] = process;
                }
                else {
                    m_taskProcess.Add(taskId, process);
                }
            }
        }

        protected void RemoveTaskProcess(TaskId task) {
            lock (m_taskSync) {
                m_taskProcess.Remove(task);
            }
        }

        /// <summary>
        /// Returns false with a null result when the id is unknown.
        /// </summary>
        protected bool RetrieveTaskProcess(TaskId task, out TaskProcess result) {
            lock (m_taskSync) {
                if (m_taskProcess.TryGetValue(task, out result)) {
                    return true;
                }
                else {
                    result = null;
                    return false;
                }
            }
        }
        #endregion

        #region Task Start/Stop
        /// <summary>
        /// Called when a process finishes. It removes the id and recounts active tasks as the
        /// remaining entries whose process is Running, then tries to fill the freed slot. Example:
        /// list [A, B, C], A finishes, B running, C waiting; the count becomes 1 and RunTasks may
        /// start C.
        /// </summary>
        internal void HandleTaskProcessFinish(TaskId task) {
            lock (m_currentTasksList) {
                // A second finish call for the same id only trips the assert; nothing is removed,
                // but RunTasks still runs.
                m_tracer.Assert(m_currentTasksList.Contains(task), "Task finish called twice!");
                if (m_currentTasksList.Contains(task)) {
                    m_currentTasksList.Remove(task);

                    //we need to keep active thread count updated.
                    m_activeTaskCount = 0;
                    foreach (TaskId tid in m_currentTasksList) {
                        TaskProcess tp;
                        if (RetrieveTaskProcess(tid, out tp) && tp.Running) {
                            m_activeTaskCount++;
                        }
                    }
                }
                RunTasks();
            }
        }

        /// <summary>
        /// The task is expected to be RUNNING; its active time starts before it is queued. The id
        /// is appended even when no process is found, and RunTasks then skips it because the lookup
        /// fails.
        /// </summary>
        internal void RunTask(TaskId tid) {
            m_tracer.Trace("In RunTask()");
            TaskProcess toRun;
            if (RetrieveTaskProcess(tid, out toRun)) {
                m_tracer.Assert(toRun.Tense == ETaskTense.RUNNING);
                toRun.StartActiveTime();
            }
            else {
                m_tracer.Error("Cannot find task to run with id: " + tid);
            }

            lock (m_currentTasksList) {
                // An id may appear in the run list only once, as the assert checks.
                m_tracer.Assert(!m_currentTasksList.Contains(tid));
                m_currentTasksList.AddLast(tid);
                RunTasks();
            }
        }
        #endregion
        #region ActionProcessor Creation Functions
        /// <summary>
        /// Action processors cached by the action's string form, created on first request from the
        /// product's handler and cleared by StopProcessingTasks.
        /// </summary>
        Dictionary<string, ActionProcessor> m_ActionProcessors;

        /// <summary>
        /// Action handler per product id, filled by InitializeProductActionHandlers.
        /// </summary>
        Dictionary<ProductId, IActionHandler> m_ProductActionHandlers;
        /// <summary>
        /// Creates the processor on first use for each action key. The handler lookup throws
        /// KeyNotFoundException when the action's product has no handler.
        /// </summary>
        internal ActionProcessor GetActionProcessor(ActionId action) {
            string key = action.ToString(true);
            lock (m_ActionProcessors) {
                if (!m_ActionProcessors.ContainsKey(key)) {
                    IActionHandler handler = m_ProductActionHandlers[action.ProductId];
                    m_ActionProcessors[key] = m_ProductActionHandlers[action.ProductId].GetActionProcessor(action);
                }
            }
            return m_ActionProcessors[key];
        }
        #endregion

        #region ServerSideFunctions
        /// <summary>
        /// The AE, DF and WS checks run first, then every product handler; the first refusal
        /// returns its result. If all pass, the result is whatever the last handler wrote to
        /// toReturn. A handler exception is logged and rethrown.
        /// </summary>
        internal TaskActionResult OkToProcessAction(Task task, WorkstationId workstation, WorkstationStatus workstationLKS) {
            TaskActionResult toReturn = null;
            if(!SpecailAEOkToProcess(task.Configuration, workstation, workstationLKS, out toReturn)) {
                return toReturn;
            }
            if (!SpecialDFOkToProcess(task.Configuration, workstation, workstationLKS, out toReturn)) {
                return toReturn;
            }
            if (!SpecailWSOkToProcess(task.Configuration, workstation, workstationLKS, out toReturn)) {
                return toReturn;
            }
            foreach (IActionHandler handler in m_ProductActionHandlers.Values) {
                try {
                    if (!handler.OkToProcessAction(task.Configuration, workstation, workstationLKS, out toReturn)) {
                        return toReturn;
                    }
                }
                catch(Exception e) {
                    m_tracer.Error("in OkToProcessAction(), handler.OkToProcessAction() threw an exception", e);
                    throw;
                }
            }
            return toReturn;
        }

        internal void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType) {
            NotifyClientsOfTaskStatus(task, eEventType, null);
        }

        /// <summary>
        /// Persistence depends only on the event mask and still runs after shutdown; subscribers
        /// are notified only before shutdown.
        /// </summary>
        internal virtual void NotifyClientsOfTaskStatus(Task task, ETaskEventType eEventType, TaskStatus includedStatus) {
            if ((eEventType & PersistDataEventMask) != 0) {
                PersistData();
            }

            if (!m_bHaveShutdown) {
                m_tracer.Trace("About to NotifyClientsOfTaskStatusUpdate()");
                m_taskEventManager.NotifySubscribers(task.Id, eEventType, includedStatus, task);
            }

            m_tracer.Trace("Done NotifyClientsOfTaskStatusUpdate()");
        }

        /// <summary>
        /// Decision order: a LoadinUser may run only its own product's actions. The fixed web
        /// wake-up user may run the wake-up action. Other users must be active members and must
        /// hold, as a role, a default privilege group of the action's loadin that contains a
        /// privilege the action requires. Any exception gives failed, not access denied.
        /// </summary>
        internal TaskProcessorActionResult CheckCreatorPrivilegeToRunTask(Task task) {
            //maybe we don't need to check transferred tasks.
            //only components can transfer tasks and components are suppose to be allowed to relaunch tasks at will
      
            try {
                User user = task.Owner;

                #region Check product privilege first
                // A loadin owner gets no membership or role check; only the product match decides.
                if (user is LoadinUser) {
                    LoadinUser loadinUser = (LoadinUser)user;
                    if (task.Configuration.ActionId.ProductId == loadinUser.ProductId) {
                        m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + user.Name);
                        return new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                    } else {
                        m_tracer.Trace(string.Format("Access Denied - Product {0} cannot execute a task from product {1}", loadinUser.ProductId, task.Configuration.ActionId.ProductId));
                        return new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                    }
                }
                #endregion

                string FreezeRestoreWolTaskName = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_wlv_TaskNameWakeup");
                // The exact owner name and the wake-up action id must both match; the user is then
                // allowed without a membership check.
                if (user.Name == "Obvilix Web WOL" && task.Configuration.ActionId == CoreLoadinConstants.wakeupActionId) {
                    TaskProcessorActionResult toReturn = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                    m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + user.Name);
                    return toReturn;
                }
                else {
                    MembershipManager mgr = new MembershipManager();
                    // Inactive users are refused before their roles are read.
                    if (!mgr.IsActive(user.Name)) {
                        TaskProcessorActionResult toReturn = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                        m_tracer.Trace("Access Denied - user is not active: " + user.Name);
                        return toReturn;
                    }
                }
                
                RoleManager roleMgr = new RoleManager();
                string[] roles = roleMgr.GetRolesForUser(user.Name);

                ActionId actionId = task.Configuration.ActionId;
                Loadin loadin = LoadinManager.FindLoadin(actionId.ProductId);
                if (loadin != null) {
                    ActionInfo actionInfo = GetActionInfo(task.Configuration);
                    if (actionInfo != null) {
                        List<Privilege> requiredPrivilege = actionInfo.RequiredPrivileges;
                        IEnumerable<string> requiredPrivilegeNames = requiredPrivilege.Select(tmp => tmp.Name);
                        if (requiredPrivilege != null) {
                            // Roles are matched against the privilege group's Identifier. The
                            // first group that is both held as a role and contains a required
                            // privilege grants access.
                            foreach (PrivilegeGroup pg in loadin.DefaultPrivilegeGroups) {
                                foreach (Privilege privilege in pg.Privileges) {
                                    if (requiredPrivilegeNames.Contains(privilege.Name) && roles.Contains(pg.Identifier)) {
                                        TaskProcessorActionResult toReturn = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.no_failure);
                                        m_tracer.Trace("OK to process task: " + task.Configuration.TaskName + " User name: " + user.Name);
                                        return toReturn;
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached when no privilege match exists, including when the loadin or its
                // ActionInfo is not found.
                TaskProcessorActionResult toReturnValue = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.taskExecuteAccessDenied);
                m_tracer.Trace("Access Denied - no privilege: " + task.Configuration.TaskName + " User name: " + user.Name);
                return toReturnValue;
            }
            catch (Exception e) {
                m_tracer.Error("Exception in CheckCreatorPrivilegeToRunTask()", e);
                // Errors report failed, so callers can tell an error from a refusal.
                return new TaskProcessorActionResult(ETaskProcessorActionFailureCode.failed); ;
            }
        }

        #region supporting methods used in TP
        internal DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification) {
            // Forwards to the core's helper factory; withNotification is passed on unchanged.
            return Core.CreateDataStoreAccessHelper(withNotification);
        }
        internal IAdvancedWorkstationStatusProvider StatusProvider {
            get {
                // Forwards to the core's workstation status provider.
                return Core.AdvancedWorkstationStatus;
            }
        }
        #endregion

        #endregion

        #region Helper Functions
        /// <summary>
        /// Returns null when the action's product has no loadin. Otherwise it returns the loadin's
        /// ActionInfo after PerformSpecialModifications, which may change its attribute flags by
        /// reflection each time it is called.
        /// </summary>
        private ActionInfo GetActionInfo(TaskActionParams actionParams) {
            ActionInfo actionInfo = null;
            ActionId actionId = actionParams.ActionId;
            Loadin loadin = LoadinManager.FindLoadin(actionId.ProductId);

            if (loadin == null) {
                m_tracer.Error(string.Format("Cannot find loadin {0} for actionId {1}", actionId, actionId.ProductId));
            }
            else {
                actionInfo = loadin.GetActionInfo(actionId);
                PerformSpecialModifications(actionParams, actionInfo);
            }

            return actionInfo;
        }

        /// <summary>
        /// Converts an old configuration first, then writes the ActionInfo into the configuration's
        /// private field. When no ActionInfo is found, the error is logged and the configuration
        /// keeps whatever it had.
        /// </summary>
        private void UpdateTaskConfigurationActionInfo(TaskProcess process) {
            UpgradeTaskConfiguration(process.Task);
            TaskActionParams config = process.Task.Configuration;
            ActionId actionId = config.ActionId;
            ActionInfo actionInfo = GetActionInfo(config);
            if (actionInfo == null) {
                m_tracer.Error("Failed to set TaskActionParams ActionInfo because I cannot find ActionInfo for action: " + actionId);
                return;
            }
            // typeof(T) is TaskActionParams here, so the field must be declared on
            // TaskActionParams itself; GetField with NonPublic does not return private fields
            // declared in base classes.
            ReflectionSetPrivateField(config, "m_ActionInfo", actionInfo);
        }

        /// <summary>
        /// Configurations that implement IActionParametersConverter are replaced by their converted
        /// form, keeping the task name. Any exception is traced, and the assignment is skipped when
        /// Convert throws.
        /// </summary>
        private void UpgradeTaskConfiguration(Task task) {
            try {
                IActionParametersConverter converter = task.Configuration as IActionParametersConverter;
                if (converter == null) {
                    Tracer.Trace(string.Format("Conversion not supported for action parameters of type {0} for task {1}", task.Configuration.GetType(), task.Id));
                    return;
                }
                Tracer.Trace(string.Format("Converting action parameters of type {0} for task {1}", task.Configuration.GetType(), task.Id));
                string oldName = task.Configuration.TaskName;
                task.Configuration = converter.Convert();
                task.Configuration.TaskName = oldName;
            }
            catch(Exception e) {
                m_tracer.Trace("Unhandled exception while converting task data, conversion aborted", e);
            }
        }

        /// <summary>
        /// Looks the field up on the static type T, not the runtime type of the instance. It throws
        /// InvalidOperationException when that type has no such non-public instance field.
        /// </summary>
        private void ReflectionSetPrivateField<T>(T instance, string fieldName, object value) {
            Type type = typeof(T);
            const BindingFlags removeFlags = BindingFlags.NonPublic | BindingFlags.Instance;

            //actionInfo's m_actionAttrs is defined in ActionInfo itself not in a derrived type
            FieldInfo field = type.GetField(fieldName, removeFlags);
            if (field == null) {
                throw new InvalidOperationException(string.Format("Cannot set field {0} in {1}: the field does not exist!",fieldName,type));
            }
            field.SetValue(instance, value);
        }

        #region WorkstationId to Queue mapping
        /// <summary>
        /// Queue of task processes per workstation; reached through
        /// WorkstationSynchronizationQueues and guarded by locking the dictionary.
        /// </summary>
        private Dictionary<WorkstationId, Queue<TaskProcess>> m_workstationTasks;

        /// <summary>
        /// Builds new queues of the Task objects, so callers can read them without holding the
        /// dictionary lock.
        /// </summary>
        private Dictionary<WorkstationId, Queue<Task>> GetWorkstationTasks() {
            Dictionary<WorkstationId, Queue<Task>> result = new Dictionary<WorkstationId, Queue<Task>>();
            lock(WorkstationSynchronizationQueues) {
                foreach(KeyValuePair < WorkstationId, Queue<TaskProcess> > ws in WorkstationSynchronizationQueues) {
                    Queue<Task> newQueue = new Queue<Task>();
                    foreach(TaskProcess tp in ws.Value) {
                        newQueue.Enqueue(tp.Task);
                    }
                    result.Add(ws.Key,newQueue);
                }
            }
            return result;
        }
        /// <summary>
        /// Unknown workstations get an empty queue. For known ones the queue is copied with
        /// ToArray, so the result does not share the live queue.
        /// </summary>
        private Queue<Task> GetTasksForWorkstation(WorkstationId workstation) {
            lock(WorkstationSynchronizationQueues) {
                if (!WorkstationSynchronizationQueues.ContainsKey(workstation)) {
                    return new Queue<Task>();
                }
                Queue<Task> result = new Queue<Task>();
                foreach (TaskProcess tp in m_workstationTasks[workstation].ToArray()) {
                    result.Enqueue(tp.Task);
                }
                return result;    
            }
        }

        /// <summary>
        /// For each new id, the first old id that has a queue registers that same queue under the
        /// new id as well. The old key is not removed, and later old ids for the same new id are
        /// ignored.
        /// </summary>
        private void HandleWorkstationIdChange(object sender, ChangeEventArgs args) {
            RecentSwitchesIdResult recentWorkstations = DataStore.GetRecentSwitchesId();
            lock (WorkstationSynchronizationQueues) {
                foreach (var idmap in recentWorkstations.Data) {
                    Queue<TaskProcess> queue;
                    foreach (WorkstationId oldId in idmap.Value) {
                        if (WorkstationSynchronizationQueues.TryGetValue(oldId, out queue)) {
                            m_tracer.Trace(string.Format("Mapping task queue from old workstation id {0} to new workstation id {1}", oldId, idmap.Key));
                            WorkstationSynchronizationQueues[idmap.Key] = queue;
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns false when the id is unknown, when the task is no longer SCHEDULED, or when Fire
        /// produced no instance. The warning for a missing id is written only when bIsFirstAttempt
        /// is true.
        /// </summary>
        private bool FireScheduledTask(TaskId tid, DateTime triggerTime, bool bIsFirstAttempt = true) {
            bool bFiredSuccessfully = true;
            m_tracer.Trace("Entered FireScheduledTask()");
            bool bCanFire = false;
            TaskProcess existingTask = null;

            TaskProcess scheduledTask;
            if (RetrieveTaskProcess(tid, out scheduledTask)) {
                if (scheduledTask.Tense != ETaskTense.SCHEDULED) {
                    bFiredSuccessfully = false;
                }
                else {
                    m_tracer.Trace("In FireScheduledTask(), about to run task:" + tid);
                    existingTask = scheduledTask;
                    bCanFire = true;
                }
            }
            else {
                if (bIsFirstAttempt) {
                    m_tracer.Warning("Unable to find and launch scheduled task with id: " + tid);     //important: don't change this tracing message format, because we use this to find and parse the tracing messages in the future!
                }
                bFiredSuccessfully = false;
            }

            if (bCanFire) {
                // Fire creates a new task instance for this trigger time; the scheduled task
                // itself stays SCHEDULED.
                Task newTask = existingTask.Fire(triggerTime);
                if (newTask == null) {
                    bFiredSuccessfully = false;
                }
                else if (TaskLockManager.IsAnyPartLocked(existingTask.Task.Id)) {
                    // While the scheduled task is locked, the instance is held back; Unlock later
                    // removes it and calls UnlockAndFire.
                    m_linkedTasks.Add(tid, newTask);
                }
                else {
                    existingTask.UnlockAndFire(newTask);
                }
            }

            return bFiredSuccessfully;
        }

        /// <summary>
        /// Does nothing when the scheduler is missing or already has an event for the task id.
        /// Otherwise it creates an event on the default calendar, owned by the product id string,
        /// with one action that starts with the event. Finally it deletes any Windows Task
        /// Scheduler job of the same name.
        /// </summary>
        private void ConfigureScheduledTaskLauncher(Task task, ProductId taskOwner, Obvilix.Console.SDK.Trigger trigger) {
            if (m_SchedulerFactory == null || CoreScheduler == null) {
                return;
            }

            EventDefinition curEvent = null;
            // nothing to do if an event already exists for this task
            curEvent = CoreScheduler.GetEventDefinition(task.Id);
            if (curEvent != null) {
                return;
            }
            // Trigger types not handled by BuildScheduledTriggerInfo give null, which is passed to
            // CreateEvent as is.
            ScheduledTriggerInfo trgInfo = BuildScheduledTriggerInfo(trigger);

            Obvilix.Server.Scheduler.Calendar cal = CoreScheduler.GetDefaultCalendar();

            curEvent = m_SchedulerFactory.CreateEvent(task.Name, cal, trgInfo, taskOwner.ToString(), task.Id);
            TimeSpan disableInterval = new TimeSpan(0, 0, 0);
            ActionDefinition newAction = m_SchedulerFactory.CreateAction(task.Name,
                                                                         curEvent,
                                                                         disableInterval,
                                                                         string.Empty,
                                                                         RelativeTimeType.FromEventStart);
            curEvent.AddAction(newAction);

            int cntConflicts = 0;
            CoreScheduler.ScheduleEvent(curEvent, ref cntConflicts);

            // Clean up any Platinum Windows Task Scheduler jobs for the given task if exists
            ComSchWrapper.TaskScheduler.ScheduledTasks tasks = new ComSchWrapper.TaskScheduler.ScheduledTasks();
            // A failed delete is only traced; the new scheduler event stays in place.
            if (tasks.OpenTask(task.Name) != null) {
                if (!tasks.DeleteTask(task.Name)) {
                    string dbgInfo = string.Format("Failed to delete task {0} from Windows Task Scheduler.", task.Name);
                    m_tracer.Trace(dbgInfo);
                }
            }

            // Conflicts are counted by ScheduleEvent but only traced; the event remains scheduled.
            if (cntConflicts > 0) {
                m_tracer.Trace("Conflicts found while scheduling task " + task.Name);
            }
        }

        /// <summary>
        /// Removes the event from the calendar that owns it; no event means nothing to do.
        /// </summary>
        private void RemoveTaskEventFromScheduler(TaskId taskId) {
            EventDefinition curEvent = null;
            // remove the event of this task if there is one
            curEvent = CoreScheduler.GetEventDefinition(taskId);
            if (curEvent != null) {
                CoreScheduler.RemoveEvent(curEvent, curEvent.OwnerCalendar);
            }
        }

        /// <summary>
        /// Maps each SDK trigger type to scheduler trigger info. Monthly triggers use only the
        /// first entry of Days, and any other trigger type returns null.
        /// </summary>
        private ScheduledTriggerInfo BuildScheduledTriggerInfo(Obvilix.Console.SDK.Trigger trigger) {
            ScheduledTriggerInfo info = null;
            if (trigger is OneTimeTrigger) {
                info = new FixedTimeTriggerInfo(((OneTimeTrigger)(trigger as OneTimeTrigger)).FireTime, null, 0);
            }
            else if (trigger is DailyTrigger) {
                DailyTrigger dTrigger = trigger as DailyTrigger;
                info = new DailyTriggerInfo((int)dTrigger.DaysInterval, dTrigger.FireTime, null, 0);
            }
            else if (trigger is WeeklyTrigger) {
                WeeklyTrigger wTrigger = trigger as WeeklyTrigger;
                info = new WeeklyTriggerInfo(wTrigger.WeekDays, (int)wTrigger.WeeklyInterval, wTrigger.FireTime, null, 0);
            }
            else if (trigger is MonthlyTrigger) {
                MonthlyTrigger mTrigger = trigger as MonthlyTrigger;
                info = new MonthlyTriggerInfo(mTrigger.Days[0], mTrigger.Months, mTrigger.FireTime, null, 0);
            }
            else if (trigger is MonthlyDayOfTheWeekTrigger) {
                MonthlyDayOfTheWeekTrigger mTrigger = trigger as MonthlyDayOfTheWeekTrigger;
                info = new MonthlyTriggerInfo(mTrigger.WhichWeeks, mTrigger.WeekDays, mTrigger.Months, mTrigger.FireTime, null, 0);
            }
            return info;
        }

        private bool Scheduler_EventFired(string productId, SchedulerEventArgs eventArgs) {
            //No longer need to check productId since it's assured to be handled by evenDesc in Task Processor
            FireScheduledTask(eventArgs.ActionDefinition.TaskId, eventArgs.ActionInstance.ExpectedFireTime);
            // FireScheduledTask's result is not used; the scheduler is then asked to delete the
            // event, and whether it does so is decided by DeleteThisEventIfPossible.
            CoreScheduler.DeleteThisEventIfPossible(eventArgs.ActionInstance, eventArgs.ActionDefinition.OwnerEvent);
            return true;
        }

        /// <summary>
        /// True only when the scheduler exists and has no event for the id; with no scheduler it
        /// returns false.
        /// </summary>
        public bool CanDeleteThisTask(TaskId taskId) {
            bool result = false;

            if (CoreScheduler != null) {
                if (CoreScheduler.GetEventDefinition(taskId) == null) {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike RemoveTaskEventFromScheduler, this passes a null calendar to RemoveEvent.
        /// </summary>
        private void DeleteThisTask(TaskId taskId) {
            if (CoreScheduler != null) {
                EventDefinition eventDef = CoreScheduler.GetEventDefinition(taskId);
                if (eventDef != null) {
                    CoreScheduler.RemoveEvent(eventDef, null);
                }
            }
        }

        /// <summary>
        /// Notifies for the edited task, then copies its first trigger to every other task with the
        /// same name that has a schedule, notifying each one. EditedTask is persisted, so each call
        /// also queues a save.
        /// </summary>
        private void UpdateScheduleOfRelatedTasksAndNotifyClients(Task task) {
            NotifyClientsOfTaskStatus(task, ETaskEventType.EditedTask, null);

            foreach (Task tk in (from t in GetTaskProcessList()
                        where null != t.Task.Schedule
                        && t.Task.Name == task.Name
                        && !t.Task.Id.Equals(task.Id)
                        select t.Task).ToList()) {
                tk.Schedule[0] = task.Schedule[0];                

                // update status on whole taskList
                NotifyClientsOfTaskStatus(tk, ETaskEventType.EditedTask, null);
            }
        }

        /// <summary>
        /// Picks tasks under the run-list lock and starts them on one thread-pool work item outside
        /// it. The active count is raised when a task is picked, so calls racing with a start see
        /// the slot as taken. Example: MaxThreads 2, count 1, list [A running, B, C]; B is picked,
        /// the count reaches 2, and the scan stops before C.
        /// </summary>
        private void RunTasks() {
            if (!ProcessingTasks) {//not ready to process task, because the product service is not ready.
                m_tracer.Trace("RunTasks() aborted because the task processor is not ready to process tasks");
                return;
            }

            List<TaskProcess> toStart = new List<TaskProcess>();

            TaskProcessorConfig config = ServerConfig.Instance.TaskProcessor;

            lock (m_currentTasksList) {
                foreach (TaskId tid in m_currentTasksList) {
                    if (m_activeTaskCount == config.MaxThreads) {
                        break;
                    }

                    TaskProcess task;
                    if (RetrieveTaskProcess(tid, out task)) {
                        // Running tasks and tasks with any locked part are left in the list for a
                        // later pass.
                        if (!task.Running && !TaskLockManager.IsAnyPartLocked(task.Task.Id)) {
                            toStart.Add(task);
                            m_activeTaskCount++;
                        }
                    }
                }
            }

            // The work item checks Running again before each start; an exception stops the
            // remaining starts of this batch and is only logged.
            ThreadPool.QueueUserWorkItem(delegate(Object state) {
                try {
                    foreach (TaskProcess task in toStart) {
                        if (!task.Running) {
                            task.StartProcessing();
                        }
                    }
                }
                catch (Exception e) {
                    m_tracer.Error("Unhandled exception starting tasks will try again later.", e);
                }
            });

            m_tracer.Trace("TaskProcessor.RunTasks: " + m_activeTaskCount + " active tasks");
        }

        /// <summary>
        /// Status order: an id that is not in the run list or not running is QUEUED. If not every
        /// workstation was attempted but the available ones are done, the status is PENDING. When
        /// all were attempted it is COMPLETED, otherwise RUNNING; unknown ids give NOT_FOUND.
        /// </summary>
        private ETaskProcessStatus GetTaskProcessStatus(TaskId taskId) {
            TaskProcess taskProcess;
            if (RetrieveTaskProcess(taskId, out taskProcess)) {
                if (!m_currentTasksList.Contains(taskId) || !taskProcess.Running) {
                    return ETaskProcessStatus.QUEUED;
                }
                if (!taskProcess.AllWorkstationsAttempted && taskProcess.CompletedAvailableWorkstations) {
                    return ETaskProcessStatus.PENDING;
                }
                if (taskProcess.AllWorkstationsAttempted) {
                    return ETaskProcessStatus.COMPLETED;
                }
                return ETaskProcessStatus.RUNNING;
            }
            else {
                return ETaskProcessStatus.NOT_FOUND;
            }
        }

        #region Platinum changes Specific
        /// <summary>
        /// AE product, protection status item, disable-protection action and the version below
        /// which the special AE handling applies; set in SpecialInitialize.
        /// </summary>
        private ProductId m_AEProductId;
        private StatusItemId m_AEProtectionStatusItem;
        private ActionId m_AEDisableProtectionActionId;
        private VersionNumber m_SpecialAEHandlingCutoffVersion;

        /// <summary>
        /// DF product, frozen status item, thaw-and-reboot action and version cutoff for the DF
        /// checks.
        /// </summary>
        private ProductId m_DFProductId;
        private StatusItemId m_DFFrozenStatusItem;
        private ActionId m_DFThawWorkstationActionId;
        private VersionNumber m_SpecialDFHandlingCutoffVersion;

        /// <summary>
        /// WS product, protection status item and version cutoff for the WS check.
        /// </summary>
        private ProductId m_WSProductId;
        private StatusItemId m_WSProtectionStatusItem;
        private VersionNumber m_SpecialWSHandlingCutoffVersion;

        private void SpecialInitialize() {
            //Initialize productIds for AE, DF and WS
            m_AEProductId = new ProductId("{064abc97-e328-46c6-aae1-55cd191408b0}");
            // Status items and actions are built from the product id and a fixed item or action
            // name.
            m_AEProtectionStatusItem = new StatusItemId(m_AEProductId, "Protection");
            m_AEDisableProtectionActionId = new ActionId(m_AEProductId, "DisableProtection");
            m_SpecialAEHandlingCutoffVersion = new VersionNumber(3, 6, 0, 0, 0);

            m_DFProductId = new ProductId("{24638aae-78e1-4e8f-97a2-e3d81a8768aa}");
            m_DFFrozenStatusItem = new StatusItemId(m_DFProductId, "DFStatus");
            m_DFThawWorkstationActionId = new ActionId(m_DFProductId, "RebootThawed");
            m_SpecialDFHandlingCutoffVersion = new VersionNumber(7, 2, 0, 0, 0);

            m_WSProductId = new ProductId("{77f82ee4-c4aa-4015-a452-d7fa667f5e40}");
            m_WSProtectionStatusItem = new StatusItemId(m_WSProductId, "Protection");
            m_SpecialWSHandlingCutoffVersion = new VersionNumber(7, 6, 0, 0, 0);
        }

        /// <summary>
        /// True only when the product's loadin info exists and its version is below the cutoff. For
        /// example, with a cutoff of 3.6.0.0.0 an installed 3.5 is old, and a product that is not
        /// installed is not.
        /// </summary>
        private bool IsOldLoadinInstalled(ProductId product, VersionNumber oldLoadinVersion) {
            LoadinInfo li = LoadinManager.FindLoadinInfo(product);
            if(li == null) {
                return false;
            }
            return li.Version < oldLoadinVersion;
        }

        /// <summary>
        /// Changes the ActionInfo's attribute flags by reflection. Remote launch gets
        /// SUPPORTS_WAKEUP set or cleared depending on the file it runs. Old AE or DF installs add
        /// ACTION_REQUIRES_AE_UNLOCKED to their two special actions.
        /// </summary>
        private void PerformSpecialModifications(TaskActionParams actionParams, ActionInfo actionInfo) {
            if (actionInfo != null) {
                //Special case - wake-up agents and the remote launch DownloadAndLaunch action are one in the same
                //so if we are processing a remote launch action that is going to launch a command we will change
                //it to be a wakeup action so that agents will come back up after the reboot
                if (actionInfo.ActionId == CoreLoadinConstants.remoteLaunchActionId) {
                    bool launchCommand = false;

                    // The file to run is read from the action data under "fileToRun"; a missing or
                    // empty value leaves launchCommand false.
                    string filePathToRun = (actionParams as TaskActionData).Get<string>( "fileToRun" );
                    if (!string.IsNullOrEmpty(filePathToRun)) {
                        string extension = Path.GetExtension(filePathToRun).ToLower();
                        // The extension is lower-cased first, so "setup.BAT" counts as a command;
                        // any other extension, for example ".exe", counts as not launching a
                        // command.
                        launchCommand = extension.Equals(".bat") || extension.Equals(".vbs") || extension.Equals(".ps1");
                    }

                    if (launchCommand) {
                        ActionAttributes attrs = actionInfo.Attributes & (~ActionAttributes.SUPPORTS_WAKEUP); //turn OFF SUPPORTS_WAKEUP
                        ReflectionSetPrivateField(actionInfo, "m_actionAttrs", attrs);
                    }
                    else {
                        ActionAttributes attrs = actionInfo.Attributes | ActionAttributes.SUPPORTS_WAKEUP; //Turn ON SUPPORTS_WAKEUP
                        ReflectionSetPrivateField(actionInfo, "m_actionAttrs", attrs);
                    }
                }

                if (((IsOldLoadinInstalled(m_AEProductId, m_SpecialAEHandlingCutoffVersion) && actionInfo.ActionId == m_AEDisableProtectionActionId) ||
                                         (IsOldLoadinInstalled(m_DFProductId, m_SpecialDFHandlingCutoffVersion) && actionInfo.ActionId == m_DFThawWorkstationActionId))) {
                    //During upgrades the action info will be null because AE is not installed, but products up for upgrade will look new and have no action attributes.
                    //Instead of checking if is installed we simply use an else to check the case where the product is installed and the protection is
                    //disabled to avoid unnecessary queuing of actions

                    //This special hack is needed because at the time AE and DF were shipped we didn't provide a way to specify when an action can be processed
                    //in the future we are not TP is configurable to allow application specific handling when an action can be processed and we will provide
                    //a default that provides the requested behaviour
                    ActionAttributes newAttrs = actionInfo.Attributes;
                    // The flag is added with OR, so applying this again leaves the attributes
                    // unchanged.
                    newAttrs |= ActionAttributes.ACTION_REQUIRES_AE_UNLOCKED;
                    ReflectionSetPrivateField(actionInfo, "m_actionAttrs",newAttrs);
                }
            }
        }

        /// <summary>
        /// Refuses only when the ActionInfo is null or has SUPPORTS_WAKEUP or
        /// ACTION_REQUIRES_PROTECTION_DISABLED, an old AE install is present, and the workstation's
        /// AE protection value is 1100. A missing or null status item allows processing.
        /// </summary>
        private bool SpecailAEOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult) {
            bool bIsOkToProcess = true;
            actionResult = null;

            ActionInfo curActionInfo = actionParams.ActionInfo;
            bool bIsActionFromOldInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.SUPPORTS_WAKEUP) == ActionAttributes.SUPPORTS_WAKEUP);
            bool bIsActionFromNewInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED) == ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED);

            if ((bIsActionFromOldInstall || bIsActionFromNewInstall) && IsOldLoadinInstalled(m_AEProductId, m_SpecialAEHandlingCutoffVersion)) {
                StatusItem curStateStatusItem = workstationStatus[m_AEProtectionStatusItem];
                if ((curStateStatusItem != null) && (!curStateStatusItem.IsNull())) {
                    // The status value is cast to int, so the item must hold an int when it is not
                    // null.
                    if (((int)curStateStatusItem.Value) == 1100) {
                        actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.AEProtectionMustBeDisabled);
                        bIsOkToProcess = false;
                    }
                }
            }
            return bIsOkToProcess;
        }

        /// <summary>
        /// Same gate as the AE check, for the DF product. It refuses when the lowest bit of the
        /// frozen status is set: a value of 3 gives 3 &amp; 1 = 1 and is refused, while 2 is
        /// allowed.
        /// </summary>
        private bool SpecialDFOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult) {
            bool bIsOkToProcess = true;
            actionResult = null;
            ActionInfo curActionInfo = actionParams.ActionInfo;
            bool bIsActionFromOldInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.SUPPORTS_WAKEUP) == ActionAttributes.SUPPORTS_WAKEUP);
            bool bIsActionFromNewInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED) == ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED);

            if ((bIsActionFromOldInstall || bIsActionFromNewInstall) && IsOldLoadinInstalled(m_DFProductId, m_SpecialDFHandlingCutoffVersion)) {
                StatusItem curStateStatusItem = workstationStatus[m_DFFrozenStatusItem];
                if ((curStateStatusItem != null) && (!curStateStatusItem.IsNull())) {
                    if (((long)curStateStatusItem.Value & 1L) == 1L) {
                        actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.DFWorkstationMustBeThawed);
                        bIsOkToProcess = false;
                    }
                }
            }
            return bIsOkToProcess;
        }

        /// <summary>
        /// Same rule as the AE check, applied to the WS product's protection status with its own
        /// cutoff and failure code.
        /// </summary>
        private bool SpecailWSOkToProcess(TaskActionParams actionParams, WorkstationId workstation, WorkstationStatus workstationStatus, out TaskActionResult actionResult) {
            bool bIsOkToProcess = true;
            actionResult = null;
            ActionInfo curActionInfo = actionParams.ActionInfo;
            bool bIsActionFromOldInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.SUPPORTS_WAKEUP) == ActionAttributes.SUPPORTS_WAKEUP);
            bool bIsActionFromNewInstall = (curActionInfo == null) || ((curActionInfo.Attributes & ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED) == ActionAttributes.ACTION_REQUIRES_PROTECTION_DISABLED);

            if ((bIsActionFromOldInstall || bIsActionFromNewInstall) && IsOldLoadinInstalled(m_WSProductId, m_SpecialWSHandlingCutoffVersion)) {
                StatusItem curStateStatusItem = workstationStatus[m_WSProtectionStatusItem];
                if ((curStateStatusItem != null) && (!curStateStatusItem.IsNull())) {
                    if (((int)curStateStatusItem.Value) == 1100) {
                        actionResult = new TaskProcessorActionResult(ETaskProcessorActionFailureCode.WSProtectionMustBeDisabled);
                        bIsOkToProcess = false;
                    }
                }
            }
            return bIsOkToProcess;
        }
        #endregion
        #endregion
    }
}
