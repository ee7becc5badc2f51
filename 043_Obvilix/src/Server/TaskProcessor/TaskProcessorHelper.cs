/*
 * Gives the console's task processor a local per-task cache of status and workstation lists, plus
 * the user dialogs for enqueuing and rescheduling tasks. Reads go through the cache and fall back
 * to the remote base class when an entry is missing or dirty. Writes and server events mark
 * entries dirty first, so the next read fetches fresh data. Enqueuing may first ask the user to
 * choose immediate or scheduled, and it retries with new unique names when a scheduled name is
 * taken. Dialogs are marshalled to the console's GUI thread, and every access to the shared
 * dictionary goes through one lock object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using TaskDisplayOptions = Obvilix.Console.SDK.EDisplayOptions;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Overrides several remote calls of the proxy client so that they read or invalidate the local
    /// cache before or after calling the base implementation.
    /// </summary>
    public class TaskProcessorHelper : TaskProcessorProxyClient, ITaskProcessor
    {
        #region task processing code

        /// <summary>
        /// Keyed by task id. An entry can exist with a null taskStatus, because MarkCacheDirty and
        /// GetTaskWorkstationsStatus create empty placeholders. Readers of the status list must
        /// skip those.
        /// </summary>
        private readonly Dictionary<TaskId, TaskStatusCacheEntry> m_TaskStatusCache = new Dictionary<TaskId, TaskStatusCacheEntry>();
        /// <summary>
        /// Guards every read and write of m_TaskStatusCache. Remote calls are made outside it, so a
        /// slow server never blocks other cache users.
        /// </summary>
        private object m_lockTaskStatusCache = new object();

        /// <summary>
        /// Mirrors the signature of GetScheduleOrImmediateDialogResult, so that method can pass
        /// itself to the console's Invoke when it is called off the GUI thread.
        /// </summary>
        private delegate bool DelegateGetScheduleOrImmediateDialogResult(string taskName, bool bCanbeScheduledSingleTime, bool bDoesCurrentUserHavePrivilegeEditActionBehaviour, out bool bIsScheduled, out TaskSchedule taskSchedule, ref ActionBehaviour actionBehaviour, bool bCanEditSchdedulable = false, TaskStatus taskStatus = null, bool bNowOnlyAction = false);

        /// <summary>
        /// Holds the cached status and workstations of one task. bDirty tells readers whether
        /// taskStatus can be trusted or must be fetched again.
        /// </summary>
        private class TaskStatusCacheEntry
        {
            public TaskStatus taskStatus;
            public TaskWorkstations taskWorkstations;
            public bool bDirty;

            /// <summary>
            /// Placeholder entry. Being dirty, it makes the next GetTaskStatus go to the server
            /// instead of returning its null status.
            /// </summary>
            public TaskStatusCacheEntry()
            {
                this.bDirty = true;
            }

            /// <summary>
            /// Wraps the status in a ConsoleTaskStatus bound to this processor and marks it clean.
            /// taskWorkstations stays null, so a later workstation query still goes to the server.
            /// </summary>
            public TaskStatusCacheEntry(TaskStatus ts, ITaskProcessor taskProcessor)
            {
                this.taskStatus = new ConsoleTaskStatus(ts, taskProcessor);
                this.bDirty = false;
            }
        }

        protected TaskFactoryBase RealTaskFactory { get; set; }

        /// <summary>
        /// Exposes the TaskFactoryBase created in the constructor through the TaskFactory-typed
        /// property.
        /// </summary>
        public virtual TaskFactory Factory { get { return this.RealTaskFactory; } }

        /// <summary>
        /// Lets the user change the schedule of an existing scheduled task. It requires a cached or
        /// fetched status that is Scheduled and has a schedule, and it holds a task lock for the
        /// whole dialog.
        /// </summary>
        public void EditScheduledTask(Task task, ActionInfo actionInfo)
        {
            m_tracer.Assert(task != null, "Task to edit schedule is null");
            if (task == null) return;
            TaskStatus status = GetTaskStatus(task.Id);
            if (status == null)
            {
                m_tracer.Error("Attempted to edit a task that doesn't exist");
                return;
            }
            // Immediate or completed tasks cannot be rescheduled here, so they are rejected before
            // a lock is taken.
            if (status.Tense != ETaskTense.Scheduled)
            {
                m_tracer.Error("Task is not scheduled");
                return;
            }

            if (status.Schedule == null)
            {
                m_tracer.Error("Scheduled task has a null schedule");
                return;
            }

            // lock task, to prevent editing by multiple users at the same time            
            LockId lockid = Lock(task.Id);
            try
            {
                // A null lock id means another user holds the task. The user gets an in-use
                // message and nothing is changed; the finally block skips Unlock because there is
                // no lock to release.
                if (lockid == null)
                {
                    string msg = String.Format(ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessage"), status.Name);
                    string title = ConsoleResourceMgr.GetString("tag_tn_TaskInUseMessageTitle");
                    m_OwnerConsole.ShowMessageBox(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    m_tracer.Warning("Cannot edit scheduled task with id: " + task.Id + " because someone else is already editing that task");
                    return;
                }
                bool IsAgentInstallActionScheduled = false;
                if (actionInfo != null)
                {
                    // The single-instance timed flag becomes the dialog's
                    // bCanbeScheduledSingleTime argument, which the dialog uses to limit its
                    // schedule options.
                    IsAgentInstallActionScheduled = ((actionInfo.Attributes & ActionAttributes.IsSingleInstanceTimedAction) == ActionAttributes.IsSingleInstanceTimedAction);
                }


                bool bIsScheduled = false;
                TaskSchedule taskSchedule = null;
                ActionBehaviour actionBehaviour = task.Behaviour;
                if (GetScheduleOrImmediateDialogResult(task.Name, IsAgentInstallActionScheduled, DoesCurrentUserHavePrivilegeEditActionBehaviour, out bIsScheduled, out taskSchedule, ref actionBehaviour, bCanEditSchdedulable: true, taskStatus: status))
                {
                    // taskSchedule comes back non-null only when the user confirmed the dialog
                    // with a schedule chosen. Choosing "now" or cancelling leaves the stored task
                    // as it was.
                    if (taskSchedule != null)
                    {
                        task.Schedule = taskSchedule;
                        // The update is sent under the lock id obtained above, and the finally
                        // block releases it only after this call returns.
                        UpdateTask(lockid, task);
                    }
                }
                return;
            }
            catch (Exception e)
            {
                m_tracer.Error("In TaskProcessorHelper.EnqueueTask(): Editing scheduled task", e);
            }
            finally
            {
                // release lock on task
                if (lockid != null)
                {
                    Unlock(lockid, task.Id);
                }
            }
        }

        /// <summary>
        /// Returns true for four core actions: push agent, uninstall core, upgrade core and remote
        /// launch. EnqueueTask uses it to skip the schedule-or-now prompt for them.
        /// </summary>
        private bool IsCoreActionToSkipScheduling(ActionId action)
        {
            bool bIsCoreActionToSkipScheduling = false;
            if (CoreLoadinConstants.pushAgentActionId.Equals(action) ||
                CoreLoadinConstants.uninstallCoreActionId.Equals(action) ||
                CoreLoadinConstants.upgradeCoreActionId.Equals(action) ||
                CoreLoadinConstants.remoteLaunchActionId.Equals(action))
            {
                bIsCoreActionToSkipScheduling = true;
            }
            return bIsCoreActionToSkipScheduling;
        }

        /// <summary>
        /// Shows the schedule-or-immediate dialog and returns true when the user confirmed.
        /// bIsScheduled and taskSchedule are set only when a schedule was chosen. With
        /// bNowOnlyAction the dialog only asks for confirmation and never yields a schedule.
        /// </summary>
        private bool GetScheduleOrImmediateDialogResult(string taskName, bool bCanbeScheduledSingleTime, bool bDoesCurrentUserHavePrivilegeEditActionBehaviour, out bool bIsScheduled, out TaskSchedule taskSchedule, ref ActionBehaviour actionBehaviour, bool bCanEditSchdedulable = false, TaskStatus taskStatus = null, bool bNowOnlyAction = false)
        {
            bool bResult = false;
            bIsScheduled = false;
            taskSchedule = null;

            // Creating and showing a form must happen on the thread that owns the console window.
            // A call from a worker thread therefore re-enters this same method through Invoke.
            if ((m_OwnerConsole != null) && (m_OwnerConsole.InvokeRequired))
            {
                // this method has been invoked from a non-GUI thread
                // re-invoke it this time on the GUI thread:
                DelegateGetScheduleOrImmediateDialogResult d = (DelegateGetScheduleOrImmediateDialogResult)GetScheduleOrImmediateDialogResult;
                // The out and ref arguments travel in this boxed array, and the invoked call's
                // results are read back from it afterwards. The by-value entries are copied back
                // as well, although only bIsScheduled, taskSchedule and actionBehaviour reach the
                // caller.
                object[] args = new object[] { taskName, bCanbeScheduledSingleTime, bDoesCurrentUserHavePrivilegeEditActionBehaviour, bIsScheduled, taskSchedule, actionBehaviour, bCanEditSchdedulable, taskStatus, bNowOnlyAction };
                bResult = (bool)m_OwnerConsole.Invoke(d, args);

                taskName = args[0] as string;
                bCanbeScheduledSingleTime = (bool)args[1];
                bDoesCurrentUserHavePrivilegeEditActionBehaviour = (bool)args[2];
                bIsScheduled = (bool)args[3];
                taskSchedule = args[4] as TaskSchedule;
                actionBehaviour = args[5] as ActionBehaviour;
                bCanEditSchdedulable = (bool)args[6];
                taskStatus = args[7] as TaskStatus;
                bNowOnlyAction = (bool)args[8];

                return bResult;
            }

            // actionBehaviour is passed by ref to the dialog constructor and later used for the
            // default-setting branch. The using block disposes the form on every path out.
            using (ScheduledOrImmediateTaskDlg dlg = new ScheduledOrImmediateTaskDlg(this.m_OwnerConsole, taskName, this, this.m_coreHelpContexts, ref actionBehaviour, taskStatus, bCanbeScheduledSingleTime, bNowOnlyAction))
            {
                dlg.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent; // move the dialog location at the center of parent  
                dlg.DoesCurrentUserHavePrivilegeEditActionBehaviour = bDoesCurrentUserHavePrivilegeEditActionBehaviour;
                // Shown modally through the console when one exists, so it is parented to the
                // console window. Otherwise it runs as a standalone dialog.
                DialogResult schedTaskMessageBoxResult = (this.m_OwnerConsole != null) ? m_OwnerConsole.ShowDialog(dlg) : dlg.ShowDialog();
                // The test reads the dialog's own DialogResult, so the value returned by
                // ShowDialog is only kept for reuse below.
                if (dlg.DialogResult == DialogResult.OK)
                {
                    // A now-only confirmation needs nothing beyond OK, so bIsScheduled stays false
                    // and taskSchedule stays null.
                    if (bNowOnlyAction)
                    {
                        bResult = true;

                    }
                    else
                    {
                        //For some non scheduled commands like Shutdown and Restart system shows a cautionary notice prior to process the task.
                        if (dlg.GetSchedule() == null)
                        {

                            // Only an immediate run of shutdown or restart asks again; every other
                            // action gets OK back. This relies on taskStatus carrying
                            // TaskActionParams, so callers pass the task's status.
                            schedTaskMessageBoxResult = GetConfirmationToProcessTaskIfRequired(taskStatus.TaskActionParams.ActionId);
                        }
                        // When a schedule was chosen the extra confirmation is skipped, and the
                        // variable still holds the dialog's OK, so this test passes.
                        if (schedTaskMessageBoxResult == System.Windows.Forms.DialogResult.OK)
                        {
                            bResult = true;
                            if (dlg.IsScheduled)
                            {
                                bIsScheduled = true;
                                taskSchedule = dlg.GetSchedule();
                            }
                        }
                    }
                }
                // if user decides to set actionbehaviour as default
                if (dlg.IsSetWOLDefault)
                {
                    SetActionBehaviour(taskStatus.TaskActionParams.ActionId, actionBehaviour);
                }


            }
            return bResult;
        }

        /// <summary>
        /// Checks the required task for an cautionary message and obtains confirmation from user if the task could be Issued.
        /// </summary>
        private DialogResult GetConfirmationToProcessTaskIfRequired(ActionId currentActionId)
        {
            // Starts at OK so that actions needing no caution fall straight through to the caller
            // as confirmed.
            DialogResult schedTaskMessageBoxResult = DialogResult.OK;
            string message = string.Empty;
            string messageTitle = string.Empty;
            bool isTaskRequireConfirmation = false;

            if (currentActionId.Equals(CoreLoadinConstants.shutdownActionId))
            {
                message = ConsoleResourceMgr.GetString("tag_wlv_ShutdownWorkstationsQuery");
                messageTitle = ConsoleResourceMgr.GetString("tag_wlv_ShutdownWorkstationsQueryTitle");
                isTaskRequireConfirmation = true;

            }
            else if (currentActionId.Equals(CoreLoadinConstants.restartActionId))
            {
                message = ConsoleResourceMgr.GetString("tag_wlv_RestartWorkstationsQuery");
                messageTitle = ConsoleResourceMgr.GetString("tag_wlv_RestartWorkstationsQueryTitle");
                isTaskRequireConfirmation = true;
            }

            if (isTaskRequireConfirmation)
            {
                // Cancel is returned as-is. The caller then leaves bResult false, so the task is
                // neither scheduled nor run.
                schedTaskMessageBoxResult = this.m_OwnerConsole.ShowMessageBox(message, messageTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
            }

            return schedTaskMessageBoxResult;
        }

        /// <summary>
        /// Decides whether a new task runs immediately, gets scheduled through a dialog, or is
        /// dropped because the user cancelled. The task goes to the server through EnqueueNewTask,
        /// which also seeds the cache.
        /// </summary>
        public virtual void EnqueueTask(Task task)
        {
            m_tracer.Assert(task != null, "Task to enqueue is null");
            if (task == null) return;

            bool IsReportCoreAction = false;
            bool IsAgentInstallActionScheduled = false;
            // Defaults to immediate, so tasks that match none of the prompting branches below are
            // enqueued straight away.
            bool bMakeImmediateTask = true;
            bool isCoreActionScheduleSkipped = false;
            bool isDeploy = false;
            if (task.Configuration.ActionInfo != null)
            {
                IsReportCoreAction = ((task.Configuration.ActionInfo.Attributes & ActionAttributes.ReportCoreAction) == ActionAttributes.ReportCoreAction);
                IsAgentInstallActionScheduled = ((task.Configuration.ActionInfo.Attributes & ActionAttributes.IsSingleInstanceTimedAction) == ActionAttributes.IsSingleInstanceTimedAction);
                // Actions from the ManageProducts menu count as deployments, which are never asked
                // schedule-or-now.
                isDeploy = (task.Configuration.ActionInfo.ActionMenu == ActionMenu.ManageProducts);
            }

            // For the four core actions in IsCoreActionToSkipScheduling, the now-only prompt in
            // the second branch is skipped.
            isCoreActionScheduleSkipped = IsCoreActionToSkipScheduling(task.Configuration.ActionId);
            

            // Tasks whose owner is named "Obvilix Web WOL" bypass every prompt and are enqueued
            // immediately, because bMakeImmediateTask is still true.
            if (!(task.Owner.Name == "Obvilix Web WOL"))
            {
                // Report actions and single-instance timed actions that are not already scheduled
                // get the full schedule-or-now dialog. bMakeImmediateTask drops to false, so a
                // cancelled dialog enqueues nothing.
                if ((IsReportCoreAction || IsAgentInstallActionScheduled) && !task.IsScheduled)
                {
                    // only report actions can be scheduled
                    bMakeImmediateTask = false;
                    bool bIsScheduled = false;
                    TaskSchedule taskSchedule = null;
                    ActionBehaviour actionBehaviour = task.Behaviour;
                    if (GetScheduleOrImmediateDialogResult(task.Configuration.TaskName, IsAgentInstallActionScheduled, DoesCurrentUserHavePrivilegeEditActionBehaviour, out bIsScheduled, out taskSchedule, ref actionBehaviour, taskStatus: task.Status))
                    {
                        if (bIsScheduled && (taskSchedule != null))
                        {
                            // The original name is kept so that each retry asks GetUniqueTaskName
                            // for a fresh variant of the same base name rather than of the last
                            // candidate.
                            string taskName = task.Configuration.TaskName;
                            string uniqueTaskName = task.Configuration.TaskName;
                            task.Tense = ETaskTense.Scheduled;
                            uniqueTaskName = GetUniqueTaskName(task.Configuration.TaskName);
                            task.Schedule = taskSchedule;
                            task.Configuration.TaskName = uniqueTaskName;
                            // Loop until we can get a unique name and enqueue is successful
                            while (!EnqueueNewTask(task))
                            {
                                // It is posible that the possible name we got from GetUniqueTaskName was taken by
                                // someone else before we actually managed to get the name.
                                // In this case, we should Loop again with the next possible unique task name until
                                // we can get a name that works.
                                string newUniqueName = GetUniqueTaskName(taskName);
                                // When GetUniqueTaskName returns the name already tried, there is
                                // no further candidate. The user is told that scheduling failed
                                // and the task is not enqueued.
                                if (newUniqueName == task.Name)
                                {
                                    // No further unique name can be obtained, so the task cannot be created.
                                    m_OwnerConsole.ShowMessageBox(ConsoleResourceMgr.GetString("tag_tph_scheduledTaskFailed"), ConsoleResourceMgr.GetString("tag_tph_scheduledTaskFailedTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    break;
                                }
                                // Ask the user if he wants to use the new default name as name for this task
                                string msg = String.Format(ConsoleResourceMgr.GetString("tag_tph_ScheduledTaskNameConflictPrompt"), task.Name, newUniqueName);
                                string title = ConsoleResourceMgr.GetString("tag_tph_ScheduledTaskNameConflictTitle");
                                // Each rename is confirmed by the user. Answering No leaves the
                                // loop without enqueuing the task.
                                if (m_OwnerConsole.ShowMessageBox(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
                                    break;
                                task.Configuration.TaskName = newUniqueName;
                            }
                        }
                        else
                        {
                            // The user confirmed but chose "now", so the task falls through to the
                            // immediate enqueue below with its original name.
                            bMakeImmediateTask = true;
                        }
                    }
                }
                else if (!(IsReportCoreAction) && !(IsAgentInstallActionScheduled) && !task.IsScheduled && !isCoreActionScheduleSkipped)
                {
                    // Don't prompt schedule or immediate for check online status action id and get status id
                    bool check_workstation_Onlinestatus = CoreLoadinConstants.checkWksOnlineStatusActionId.Equals(task.Configuration.ActionId);
                    bool get_status = CoreLoadinConstants.getStatusActionId.Equals(task.Configuration.ActionId);
                    bool bIsNowOnlyAction = ((task.DisplayOptions & TaskDisplayOptions.NowOnly) == TaskDisplayOptions.NowOnly);
                    // Online-status checks, get-status, tasks flagged NowOnly and deployments are
                    // enqueued without asking. Everything else gets a now-only confirmation.
                    if (!check_workstation_Onlinestatus && !get_status && !bIsNowOnlyAction && !isDeploy)
                    {
                        //Get Schedule or Now only Message
                        bool bIsScheduled = false;
                        TaskSchedule taskSchedule = null;
                        ActionBehaviour actionBehaviour = task.Behaviour;
                        // The dialog's return value directly decides whether the task is enqueued,
                        // so cancelling drops it.
                        bMakeImmediateTask = GetScheduleOrImmediateDialogResult(task.Configuration.TaskName, IsAgentInstallActionScheduled, DoesCurrentUserHavePrivilegeEditActionBehaviour, out bIsScheduled, out taskSchedule, ref actionBehaviour, taskStatus: task.Status, bNowOnlyAction: true);
                    }

                }


            }

            if (bMakeImmediateTask)
            {
                // The return value is ignored here; a failed immediate enqueue still leaves the
                // cache entry created by EnqueueNewTask.
                EnqueueNewTask(task);
                return;
            }

            //do release resource sfor remote launch action once it has been distributed.
            if (CoreLoadinConstants.remoteLaunchActionId.Equals(task.Configuration.ActionId) && (!task.IsScheduled))
            {
                RemoteLaunchActionParams rmParams = task.Status.TaskActionParams as RemoteLaunchActionParams;

                if (rmParams != null)
                {
                    m_OwnerConsole.FileManager.RemoveFile(rmParams.FileId);
                }
            }
        }

        /// <summary>
        /// Returns a cached ConsoleTaskStatus when the entry is clean. Otherwise it fetches from
        /// the server, caches a new clean entry and returns its wrapper. A null server answer
        /// leaves the cache unchanged and returns null.
        /// </summary>
        public override TaskStatus GetTaskStatus(TaskId tid)
        {
            //get the tasks from core and verify them with our cache
            TaskStatus serverStatus = null;
            TaskStatusCacheEntry cacheStatus = null;

            lock (this.m_lockTaskStatusCache)
            {
                // Only the lookup is locked. The entry can be marked dirty right afterwards, and
                // this call may then still return its older status.
                this.m_TaskStatusCache.TryGetValue(tid, out cacheStatus);
            }

            if (cacheStatus == null || cacheStatus.bDirty)
            {
                this.m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is not valid, retrieving status remotely");
                serverStatus = base.GetTaskStatus(tid);
                if (serverStatus != null)
                {
                    // The new entry replaces any existing one, which drops a cached workstation
                    // list for this task. The next GetTaskWorkstationsStatus therefore fetches
                    // again.
                    TaskStatusCacheEntry entry = new TaskStatusCacheEntry(serverStatus, this);

                    lock (this.m_lockTaskStatusCache)
                    {
                        this.m_TaskStatusCache[tid] = entry;
                    }

                    // Callers get the ConsoleTaskStatus wrapper stored in the cache, not the raw
                    // object from the server.
                    serverStatus = entry.taskStatus;
                }
            }
            else
            {
                this.m_tracer.Trace("in TaskProcessorHelper::GetTaskStatus: cache is valid, retrieving local status");
                serverStatus = cacheStatus.taskStatus;
            }

            return serverStatus;
        }

        /// <summary>
        /// Serves the workstation list from a clean cache entry. Otherwise it asks the server and
        /// stores the answer on the existing entry, or on a new dirty placeholder.
        /// </summary>
        public override TaskWorkstations GetTaskWorkstationsStatus(TaskId tid)
        {
            TaskWorkstations serverWorkstations = null;
            TaskStatusCacheEntry cacheStatus = null;

            lock (this.m_lockTaskStatusCache)
            {
                if (this.m_TaskStatusCache.TryGetValue(tid, out cacheStatus))
                {
                    // A dirty entry, or a clean one with a null list, is treated as a miss, so
                    // serverWorkstations stays null and the server is asked.
                    if (!cacheStatus.bDirty)
                    {
                        this.m_tracer.Trace("Found task workstations in the cache");
                        serverWorkstations = cacheStatus.taskWorkstations;
                    }
                }
            }

            if (serverWorkstations == null)
            {
                this.m_tracer.Trace("Could not find task workstations in the cache, retrieving them from the server");
                serverWorkstations = base.GetTaskWorkstationsStatus(tid);
                if (serverWorkstations != null)
                {
                    lock (this.m_lockTaskStatusCache)
                    {
                        // A new entry is created dirty, so its missing taskStatus is still fetched
                        // by the next GetTaskStatus. Storing the list does not clear bDirty, so a
                        // dirty entry keeps going to the server until GetTaskStatus refreshes it.
                        if (cacheStatus == null)
                        {
                            cacheStatus = new TaskStatusCacheEntry();
                            this.m_TaskStatusCache[tid] = cacheStatus;
                        }

                        cacheStatus.taskWorkstations = serverWorkstations;
                    }
                }
            }
            return serverWorkstations;
        }

        /// <summary>
        /// Returns a snapshot list built under the lock, so callers can enumerate it while the
        /// cache changes. Placeholder entries without a status are left out.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus()
        {
            lock (this.m_lockTaskStatusCache)
            {
                return this.m_TaskStatusCache.Values.Where(t => t.taskStatus != null).Select(t => t.taskStatus).ToList();
            }
        }

        /// <summary>
        /// An iterator: GetTaskStatusList is called only when enumeration starts, and each status
        /// is resolved through the cache as the caller advances.
        /// </summary>
        public virtual IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation)
        {
            var taskIds = this.GetTaskStatusList(workstation);

            foreach (var taskId in taskIds)
            {
                yield return this.GetTaskStatus(taskId);
            }
        }

        public virtual IEnumerable<TaskStatus> GetTaskStatus(ActionId action)
        {
            // Unlike the workstation overload, the id list is fetched at once, while each status
            // lookup is deferred until the result is enumerated.
            var taskIds = this.GetTaskStatusList(action);
            return taskIds.Select((taskId) => this.GetTaskStatus(taskId));
        }

        #endregion


        #region task logging

        Tracing m_tracer = new Tracing("CoreConsole", "TProcHelper");
        ICoreConsole m_OwnerConsole = null;
        HelpContexts m_coreHelpContexts = null;

        /// <summary>
        /// The same factory given to the base class. It is kept here so the privilege check can
        /// probe it by reflection.
        /// </summary>
        WcfObjectFactory m_CoreClient = null;

        protected TaskProcessorHelper(WcfObjectFactory wcfServiceFactory, ICoreConsole console)
            : base(wcfServiceFactory)
        {
            this.m_CoreClient = wcfServiceFactory;
            this.m_OwnerConsole = console;
            this.RealTaskFactory = new TaskFactoryBase();
        }

        /// <summary>
        /// Looks up DoesCurrentUserHaveCorePrivilege by name on the factory's runtime type and asks
        /// for "canEditPropertiesServer". A missing method, a failed invoke or a non-bool result
        /// all end in true.
        /// </summary>
        bool DoesCurrentUserHavePrivilegeEditActionBehaviour
        {
            get
            {
                try
                {
                    MethodInfo mi = this.m_CoreClient.GetType().GetMethod("DoesCurrentUserHaveCorePrivilege");
                    if (mi != null)
                    {
                        var ret = mi.Invoke(this.m_CoreClient, new object[] { "canEditPropertiesServer" });
                        return (bool)ret;
                    }
                }
                catch (Exception)
                {
                }

                return true; // we are not sure, so return true because in some cases the method is not supported
            }
        }

        public IEnumerable<TaskActionLogEntry> GetTaskActivityLog(TaskId task, WorkstationId workstation)
        {
            // An empty list is supplied as the error fallback, so callers get an empty log instead
            // of handling a failed remote call.
            return this.RemoteCall(
                    service => service.GetTaskActionLog(task, workstation))
                .OnError(() => new List<TaskActionLogEntry>())
                .Execute();
        }

        /// <summary>
        /// Passed to every schedule dialog created afterwards. Until this is called the dialogs
        /// receive null.
        /// </summary>
        public void SetHelpContexts(HelpContexts coreHelpContexts)
        {
            m_coreHelpContexts = coreHelpContexts;
        }

        #endregion

        #region MachineTime: ITaskProcessor extensions

        public ActionBehaviour GetTaskActionBehaviour(ActionId action, ETaskTense tense)
        {
            // Calls the private overload with no upper limit on the active time.
            return this.GetTaskActionBehaviour(action, tense, TimeSpan.MaxValue);
        }

        public override List<TaskStatus> GetTasksAssociatedWithGroup(Obvilix.Console.SDK.Groups.GroupId groupId)
        {
            return base.GetTasksAssociatedWithGroup(groupId);
        }

        #endregion MachineTime: ITaskProcessor extensions

        #region EdgeCache: ITaskProcessor extensions

        /// <summary>
        /// Resolves the id to a task and edits it without action info. The task is then treated as
        /// not single-instance timed.
        /// </summary>
        public void EditScheduledTask(TaskId taskId)
        {
            Task existingTask = this.GetTask(taskId);
            if (existingTask == null)
            {
                this.m_tracer.Error("In TaskProcessorHerlp.EditScheduledTask(): There is no task associated with task Id: " + taskId + ".");
                return;
            }
            EditScheduledTask(existingTask, null);
        }

        /// <summary>
        /// Same lookup as above, but forwards actionInfo so the dialog knows whether the action is
        /// single-instance timed.
        /// </summary>
        public void EditScheduledTask(TaskId taskId, ActionInfo actionInfo)
        {
            Task existingTask = this.GetTask(taskId);
            if (existingTask == null)
            {
                this.m_tracer.Error("In TaskProcessorHerlp.EditScheduledTask(): There is no task associated with task Id: " + taskId + ".");
                return;
            }
            EditScheduledTask(existingTask, actionInfo);
        }

        #endregion EdgeCache: Methods to EditTask and close the EditTask window if there is no task associated with the task Id.

        #region Cache maintenance

        public override void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList)
        {
            // Marked before the remote change, so any read after this call goes back to the
            // server.
            MarkCacheDirty(taskId);
            base.AddWorkstationsToTask(taskId, newWksInfoList);
        }

        public override void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList)
        {
            MarkCacheDirty(taskId);
            base.RemoveWorkstationsFromTask(taskId, removeWksInfoList);
        }

        /// <summary>
        /// Invalidates and immediately re-reads the task, so listeners of the forwarded event find
        /// a fresh cached status. MarkCacheDirty takes the same lock again, which works because C#
        /// locks are re-entrant on one thread.
        /// </summary>
        protected override void SendTaskEvent(TaskId tid, ETaskEventType type)
        {
            lock (this.m_lockTaskStatusCache)
            {
                this.MarkCacheDirty(tid);
            }

            this.GetTaskStatus(tid);

            base.SendTaskEvent(tid, type);
        }

        /// <summary>
        /// Rebuilds the cache from the server task list and sends one event per task, sleeping
        /// delayBetweenNotifications milliseconds between them when it is positive. Cache reads and
        /// writes here are done under m_lockTaskStatusCache.
        /// </summary>
        protected virtual void SynchronizeTaskCache(int delayBetweenNotifications)
        {
            try
            {
                // Each status is fetched from the server outside the lock; only the comparison and
                // the cache write are locked.
                List<TaskId> tids = GetCurrentTasks();
                base.Tracer.Trace(String.Format("in SynchronizeTaskList(), there are {0} existing tasks", tids.Count));

                foreach (TaskId tid in tids)
                {
                    TaskStatus ts = base.GetTaskStatus(tid);
                    TaskStatusCacheEntry entry;
                    // Starts with no flags and is built up as a bit combination of ETaskEventType
                    // values.
                    ETaskEventType eventType = 0;

                    lock (this.m_lockTaskStatusCache)
                    {

                    // A task that has vanished, or is hidden for its tense, is reported as
                    // Removed. Its cache entry is left as it was.
                    if ((ts == null) || !ShouldNotifyTask(ts))
                    {
                        eventType = ETaskEventType.Removed;
                    }
                    else if (this.m_TaskStatusCache.TryGetValue(tid, out entry))
                    {
                        // For a known task the event combines Modified, New and any changed
                        // fields. For example, a cached Scheduled task that now reads Immediate
                        // yields Modified, Tense and New.
                        eventType |= ETaskEventType.Modified;

                        // A placeholder entry has no status to compare, so only Modified and New
                        // are set.
                        if (entry.taskStatus != null)
                        {
                            if (ts.ProcessFinishTime != entry.taskStatus.ProcessFinishTime)
                            {
                                eventType |= ETaskEventType.ProcessFinishTime;
                            }

                            if (ts.Tense != entry.taskStatus.Tense)
                            {
                                eventType |= ETaskEventType.Tense;
                            }
                        }

                        // The entry is replaced with a clean one holding the server's status,
                        // which also drops any cached workstation list.
                        this.m_TaskStatusCache[tid] = new TaskStatusCacheEntry(ts, this);
                        eventType |= ETaskEventType.New;
                    }
                    else
                    {
                        m_TaskStatusCache[tid] = new TaskStatusCacheEntry(ts, this);
                        eventType = ETaskEventType.New;
                    }
                    }

                    base.Tracer.Trace("SynchronizeTaskList() Notifying " + tid + ": " + eventType.ToString());
                    // Calls the base method directly, because the override would mark the entry
                    // dirty again and fetch the status a second time.
                    base.SendTaskEvent(tid, eventType);

                    // Spaces out notifications so that many tasks do not reach listeners in one
                    // burst; zero or a negative value sends them back to back.
                    if (delayBetweenNotifications > 0)
                    {
                        System.Threading.Thread.Sleep(delayBetweenNotifications);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                base.Tracer.Trace("Task synchronization thread was aborted");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A task is shown only if its display options lack the hide flag for its current tense.
        /// Null statuses and tenses other than Immediate, Completed and Scheduled are never shown.
        /// </summary>
        protected virtual bool ShouldNotifyTask(TaskStatus status)
        {
            if (status == null)
            {
                return false;
            }

            switch (status.Tense)
            {
                case ETaskTense.Immediate:
                    return (status.DisplayOptions & TaskDisplayOptions.HideInImmediateMode) == 0;
                case ETaskTense.Completed:
                    return (status.DisplayOptions & TaskDisplayOptions.HideInCompletedMode) == 0;
                case ETaskTense.Scheduled:
                    return (status.DisplayOptions & TaskDisplayOptions.HideInScheduledMode) == 0;
            }

            return false;
        }

        /// <summary>
        /// Creates a dirty placeholder when the task is unknown, so a later read of any id that was
        /// marked always goes to the server.
        /// </summary>
        public void MarkCacheDirty(TaskId taskId)
        {
            lock (this.m_lockTaskStatusCache)
            {
                if (!m_TaskStatusCache.ContainsKey(taskId))
                {
                    m_TaskStatusCache[taskId] = new TaskStatusCacheEntry();
                }

                m_TaskStatusCache[taskId].bDirty = true;
            }
        }

        /// <summary>
        /// The cache gets a clean entry before the server call, so the task is visible locally at
        /// once. The entry stays even when Enqueue returns false, and the retry loop overwrites it
        /// under the same id.
        /// </summary>
        private bool EnqueueNewTask(Task task)
        {
            lock (this.m_lockTaskStatusCache)
            {
                this.m_TaskStatusCache[task.Id] = new TaskStatusCacheEntry(task.Status, this);
            }

            return this.Enqueue(task);
        }

        /// <summary>
        /// A recurrent schedule limits the active time to its shortest recurrence interval. A
        /// one-off schedule has no limit and returns TimeSpan.MaxValue.
        /// </summary>
        private TimeSpan ComputeMaxActiveTime(TaskSchedule schedule)
        {
            TimeSpan result = TimeSpan.MaxValue;

            if (schedule.Recurrent)
            {
                result = schedule.MinimumRecurrenceInterval;
            }

            return result;
        }

        /// <summary>
        /// Returns a copy of the product's behaviour for the action, or null when active time is
        /// disabled or the action has no entry.
        /// </summary>
        internal ActionBehaviour GetTaskActionBehaviourIfExists(ActionId action)
        {
            ActionBehaviour score = null;
            if (ConsoleConstants.EnableActiveTime)
            {
                ProductActionBehaviourCollection abInfo = this.GetProductActionBehaviours();
                if (abInfo.ActionBehaviour.ContainsKey(action))
                {
                    var actionInfo = abInfo.ActionInfo[action];
                    score = new ActionBehaviour(abInfo[action]);

                }
            }
            return score;
        }

        /// <summary>
        /// With active time enabled, this returns a copy of the product behaviour, or a fresh one
        /// with custom behaviour off when none exists. With active time disabled it always returns
        /// the fresh one.
        /// </summary>
        private ActionBehaviour GetTaskActionBehaviour(ActionId action, ETaskTense tense, TimeSpan maxActiveTime)
        {
            if (ConsoleConstants.EnableActiveTime)
            {
                ProductActionBehaviourCollection abInfo = this.GetProductActionBehaviours();
                ActionBehaviour actionBehaviour;
                if (abInfo.ActionBehaviour.ContainsKey(action))
                {
                    var actionInfo = abInfo.ActionInfo[action];
                    actionBehaviour = new ActionBehaviour(abInfo[action]);
                }
                else
                {
                    actionBehaviour = new ActionBehaviour();
                    actionBehaviour.EnableCustomActionBehaviour = false;
                }

                // A behaviour whose active time is turned off gets a zero ActiveTime, so a stale
                // value is not carried forward.
                if ((actionBehaviour != null) && !actionBehaviour.EnableActiveTime)
                {
                    actionBehaviour.ActiveTime = new TimeSpan();
                }

                return actionBehaviour;
            }
            else
            {
                ActionBehaviour actionBehaviour = new ActionBehaviour();
                actionBehaviour.EnableCustomActionBehaviour = false;
                return actionBehaviour;
            }
        }

        /// <summary>
        /// Uses the product default when the task's behaviour configuration is enabled or active
        /// time is globally off. Otherwise it keeps the behaviour already stored on the task.
        /// </summary>
        private ActionBehaviour GetTaskActionBehaviour(ActionId action, Task task, TimeSpan maxActiveTime)
        {
            return (task.Behaviour.EnableBehaviourConfiguration || !ConsoleConstants.EnableActiveTime)
                ? this.GetTaskActionBehaviour(action, task.Tense, maxActiveTime)
                : task.Behaviour;
        }

        #endregion
        /// <summary>
        /// Returns a lock id for the task, or null when the task is already locked or the lock call
        /// throws. A null result means the caller must not edit.
        /// </summary>
        public LockId LockTask(TaskId taskId)
        {
            // lock task, to prevent editing by multiple users at the same time
            LockId lockid = null;
            try
            {
                if (IsLocked(taskId))
                {
                    this.m_tracer.Warning("Cannot edit scheduled task with id: " + taskId + " because someone else is already editing that task");
                    return null;
                }
                lockid = Lock(taskId);


            }
            catch (Exception)
            {
            }
            return lockid;
        }
        /// <summary>
        /// Releases a lock from LockTask and swallows any failure, so callers can call it from
        /// cleanup code without their own handler.
        /// </summary>
        public void UnlockTask(LockId lockId, TaskId taskId)
        {
            // release lock on task
            try
            {
                Unlock(lockId, taskId);
            }
            catch (Exception)
            {
            }
        }

    }
}
