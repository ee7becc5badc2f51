/*
 * Stands in for the core service host that a WorkstationGroupsManagerServer needs. It implements
 * ICoreServer and ITaskProcessor itself, keeps workstation status in memory in a shared
 * WorkstationStatusProvider, and gives out a fresh in-memory data store on each request. Start
 * prepares the resources and the configuration folder, clears the old groups file unless asked to
 * keep it, builds the server with a status display formatter, and initializes it with no loadins.
 * Callers must call Server.Shutdown themselves. Task queries return empty results, and task
 * subscriptions are only recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

namespace Obvilix.Tests.GroupsManager
{
    /// <summary>
    /// The host a groups manager server runs in: workstation status kept in memory by the data
    /// store's own providers, a task processor with no tasks. Members the groups manager does not
    /// use throw.
    /// </summary>
    internal class TestCoreServer : ICoreServer, ITaskProcessor
    {
        /// <summary>
        /// Every workstation added through AddWorkstation gets this item.
        /// </summary>
        public static readonly StatusItemId StatusFlags = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags", true);

        /// <summary>
        /// Returned both as WorkstationStatus and as AdvancedWorkstationStatus, so status added
        /// through AddWorkstation is what the server sees.
        /// </summary>
        public WorkstationStatusProvider Status = new WorkstationStatusProvider(new ComputedStatusProvider());

        public WorkstationGroupsManagerServer Server { get; private set; }

        /// <summary>
        /// Filled and emptied only by the subscription methods below; Remove drops the first
        /// matching entry.
        /// </summary>
        public List<ITaskEventSubscriber> TaskSubscribers = new List<ITaskEventSubscriber>();

        public static string UserGroupsFile
        {
            // Built by plain concatenation of the configuration path and the file name. Start
            // deletes this file unless keepFile is set.
            get { return ServerConstants.ServerConfigPath + ServerConstants.UserGroupsFileName; }
        }

        /// <summary>
        /// A server as the core service host makes it, starting from the groups file left by
        /// earlier servers (none unless keepFile).
        /// </summary>
        public static TestCoreServer Start(bool keepFile = false)
        {
            // The resource manager is process-wide, so only the first Start in a test run
            // initializes it.
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            // CreateDirectory does nothing when the folder exists, and it lets the delete below
            // run without a missing-folder error.
            Directory.CreateDirectory(ServerConstants.ServerConfigPath);
            if (!keepFile)
            {
                File.Delete(UserGroupsFile);
            }

            var core = new TestCoreServer();
            // The display formatter returns null when the status has no entry for the item, and
            // otherwise "display:" plus the value; a value of 64 gives "display:64".
            core.Server = new WorkstationGroupsManagerServer(core, (item, status) => status[item] == null ? null : "display:" + status[item].Value);
            // Initialized with an empty loadin list, so no loadin groups are added.
            core.Server.Initialize(new List<Loadin>());
            return core;
        }

        /// <summary>
        /// A workstation with the core installed and the given items.
        /// </summary>
        public WorkstationId AddWorkstation(params StatusItem[] items)
        {
            var workstation = new WorkstationId(Guid.NewGuid());
            // The StatusFlags item with value 64 is added after the caller's items.
            var status = new List<StatusItem>(items) { new StatusItem(StatusFlags, typeof(int), 64) };
            Status.Update(new[] { new WorkstationStatus(workstation, status) });
            return workstation;
        }

        #region ICoreServer Members

        /// <summary>
        /// The server reaches itself through its host as the groups manager.
        /// </summary>
        public IWorkstationGroupsManager GroupsManager { get { return Server; } }
        public ITaskProcessor TaskProcessor { get { return this; } }
        public IWorkstationStatusProvider WorkstationStatus { get { return Status; } }
        public DataStoreAccessHelper CreateDataStoreAccessHelper() { return CreateDataStoreAccessHelper(false); }
        /// <summary>
        /// Each call gets a new store; withNotification is ignored.
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification) { return new TestDataStore(); }

        public VersionNumber ObvilixCoreVersion { get { throw new NotImplementedException(); } }
        public Capability[] ObvilixCoreCapabilities { get { throw new NotImplementedException(); } }
        public IAlertsManager AlertsManager { get { throw new NotImplementedException(); } }
        public IFileManager FileManager { get { throw new NotImplementedException(); } }
        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus { get { return Status; } }
        public bool HasLoadin(ProductId id) { throw new NotImplementedException(); }
        public bool SaveConfiguration(LoadinConfiguration configuration) { throw new NotImplementedException(); }
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration) { throw new NotImplementedException(); }
        public LockId Lock(LoadinConfiguration configuration) { throw new NotImplementedException(); }
        public bool IsLocked(LoadinConfiguration configuration) { throw new NotImplementedException(); }
        public bool Unlock(LockId key, LoadinConfiguration configuration) { throw new NotImplementedException(); }
        public string RDBConnectionString { get { throw new NotImplementedException(); } }
        public IEventFilterFactory EventFilterManager { get { throw new NotImplementedException(); } }
        public IEventFilterSubscriptionManager EventNotificationManager { get { throw new NotImplementedException(); } }

        #endregion

        #region ITaskProcessor Members

        public TaskFactory Factory { get { throw new NotImplementedException(); } }
        public void EnqueueTask(Task task) { throw new NotImplementedException(); }
        public void DeleteTask(TaskId tid) { throw new NotImplementedException(); }
        /// <summary>
        /// No tasks exist, so every status query returns an empty list or null.
        /// </summary>
        public IEnumerable<TaskStatus> GetTaskStatus() { return new List<TaskStatus>(); }
        public IEnumerable<TaskStatus> GetTaskStatus(WorkstationId workstation) { return new List<TaskStatus>(); }
        public IEnumerable<TaskStatus> GetTaskStatus(ActionId action) { return new List<TaskStatus>(); }
        public TaskStatus GetTaskStatus(TaskId tid) { return null; }
        public TaskWorkstations GetTaskWorkstationsStatus(TaskId tid) { throw new NotImplementedException(); }
        /// <summary>
        /// The task id and event type are ignored; the subscriber is only recorded.
        /// </summary>
        public void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber) { TaskSubscribers.Add(subscriber); }
        public void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber) { TaskSubscribers.Remove(subscriber); }

        #endregion

        /// <summary>
        /// The in-memory data store, taking subscriptions to workstation deletions too (none happen).
        /// </summary>
        private class TestDataStore : ComputedStatusDataStoreAccess
        {
            /// <summary>
            /// Calls the base constructor with false.
            /// </summary>
            public TestDataStore() : base(false) { }
            /// <summary>
            /// Subscriptions are accepted and dropped, since no workstation deletions happen.
            /// </summary>
            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType) { }
            public override void UnsubscribeFromNotifications(DBChanged delegateChanged) { }
        }
    }
}
