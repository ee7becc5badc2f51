namespace Obvilix.Common.Groups.ContentManager
{
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Groups;
    using Obvilix.Server.Common;
    using Obvilix.Server.Common.WorkstationGroups;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Manages groups whose memberships are generated dynamically.
    /// </summary>
    internal class GroupContentManager
    {
        /// <summary>
        /// Gets or sets the tracer used for this instance.
        /// </summary>
        private Tracing Tracer { get; set; }

        /// <summary>
        /// Gets the core server
        /// </summary>
        public ICoreServer CoreServer { get; private set; }

        /// <summary>
        /// Gets the active data store.
        /// </summary>
        public GroupContentManagerDataStore DataStore { get; private set; }

        // Synchronizes access to the list of groups that are being managed.
        private object GroupContentsLock { get { return GroupContents; } }

        // Synchronizes access to the list of pending groups that need to be managed.
        private object PendingGroupsLock { get { return PendingGroups; } }

        // The list of group contents that are actively being managed.
        private Dictionary<GroupId, GroupContentsManager> GroupContents { get; set; }

        // The workstation group manager
        private WorkstationGroupsManagerBase GroupManager { get; set; }

        // Arguments:
        //   True if the content manager thread is supposed to run.
        private bool RunContentManagerThread { get; set; }

        // Arguments:
        //   Signaled to make the content manager thread evaluate the groups it manages.
        private AutoResetEvent ContentManagerEvent { get; set; }

        // Arguments:
        //   The actual content manager thread that processes all of the groups to be able.
        private Thread ContentManagerThread { get; set; }

        // Arguments:
        //   A list of groups that have been added, but are not yet being managed.
        private HashSet<GroupId> PendingGroups { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupContentManager"/> class.
        /// </summary>
        /// <param name="groupManager">The group manager that will register this manager.</param>
        /// <param name="coreServer">The core server that provides the group and status data.</param>
        public GroupContentManager(ICoreServer coreServer, WorkstationGroupsManagerBase groupManager)
        {
            Tracer = new Tracing("CoreServer", "GroupContentManager");
            GroupManager = groupManager;
            CoreServer = coreServer;
            PendingGroups = new HashSet<GroupId>();
            GroupContents = new Dictionary<GroupId, GroupContentsManager>();
            ContentManagerEvent = new AutoResetEvent(initialState: false);

            GroupManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_ADDED, HandleGroupAddedEvent);
            GroupManager.SubscribeGroupEvents(EWorkstationGroupsEvents.GROUP_DELETED, HandleGroupDeletedEvent);
        }

        /// <summary>
        /// Starts the group content manager with a preexisting group list.
        /// </summary>
        /// <param name="groups">A list of groups that should be managed by this manager when it is started.</param>
        public void StartContentManager(IEnumerable<GroupId> groups)
        {
            DataStore = new GroupContentManagerDataStore(this, this.Tracer);

            foreach (GroupId group in groups)
            {
                AddGroup(group);
            }

            RunContentManagerThread = true;
            StartThread();
        }

        /// <summary>
        /// Stops the content manager and frees resources used internally.
        /// </summary>
        public void StopContentManager()
        {
            List<GroupId> groups;
            lock (GroupContentsLock)
            {
                groups = new List<GroupId>(GroupContents.Keys);
            }

            foreach (GroupId group in groups)
            {
                RemoveGroupManager(group);
            }

            RunContentManagerThread = false;
            ContentManagerEvent.Set();

            if (DataStore != null)
            {
                DataStore.Shutdown();
                DataStore = null;
            }
        }

        public void Shutdown()
        {
            StopContentManager();

            if (GroupManager != null)
            {
                GroupManager.UnsubscribeGroupEvents(HandleGroupAddedEvent);
                GroupManager.UnsubscribeGroupEvents(HandleGroupDeletedEvent);
            }
        }

        /// <summary>
        /// Gets the member workstations and the exclusions for a given group.
        /// </summary>
        /// <param name="group">The group that the group contents are needed for.</param>
        /// <returns>The group's member workstations and any hard constraints (exclusions) applied to the group.</returns>
        public GroupContents GetGroupContents(GroupId group)
        {
            GroupContentsManager manager = GetGroupManager(group);
            if (manager != null)
            {
                GroupContents contents = (GroupContents)manager.GetGroupContents();
                Tracer.Trace(string.Format("Retrieved group contents for {0}, {1} workstation(s)", group, contents.Workstations.Count()));
                return contents;
            }

            Tracer.Trace(string.Format("Cannot retrieve contents for {0} because the group does not exist", group));
            return null;
        }

        /// <summary>
        /// Signals the group content manager thread to refresh its contents.
        /// </summary>
        /// <param name="group">The group that is applicable to the signalling (informational).</param>
        public void SignalThread(GroupId group)
        {
            Tracer.Trace(string.Format("Group {0} just signalled that it needs refreshing", group));
            ContentManagerEvent.Set();
        }

        /// <summary>
        /// Adds a group to the group/rule content manager manager.
        /// </summary>
        /// <param name="group">The group that is to be added to the list of managed groups.</param>
        private void AddGroup(GroupId group)
        {
            lock (PendingGroupsLock)
            {
                Tracer.Trace("Added pending group to GroupContentManager: " + group);
                this.PendingGroups.Add(group);
            }

            ContentManagerEvent.Set();
        }

        /// <summary>
        /// Removes a group from the group/rule content manager.
        /// </summary>
        /// <param name="group">The group that no longer exists to be added to the list of managed groups.</param>
        private void RemoveGroup(GroupId group)
        {
            lock (PendingGroupsLock)
            {
                Tracer.Trace("Removing pending group from GroupContentManager: " + group);
                PendingGroups.Remove(group);
            }

            ContentManagerEvent.Set();
        }

        /// <summary>
        /// Finds a pre-existing group content manager and returns it, or creates one automatically
        /// as-needed.
        /// </summary>
        /// <param name="group">The group that we need a manager for.</param>
        /// <returns>A group content manager instance.</returns>
        private GroupContentsManager GetGroupManager(GroupId group)
        {
            GroupContentsManager manager = null;
            GroupInfo info = CoreServer.GroupsManager.GetGroupInfo(group);

            lock (GroupContentsLock)
            {
                if (!GroupContents.TryGetValue(group, out manager) && info != null)
                {
                    Tracer.Trace("Adding group to GroupContentManager: " + group);

                    TimeSpan changeNotificationPeriod = ServerConfig.Instance.GroupsManager.DefaultGroupChangeNotificationPeriod;
                    if(this.DataStore != null)
                    {
                        // ... create one automatically.
                        GroupContentsManager newManager = new GroupContentsManager(this, group, changeNotificationPeriod);
                        newManager.MembershipChanged += new FilterResultsChangedDelegate(HandleGroupMembershipChanged);

                        // ... and cache it for later reference.
                        manager = newManager;

                        //notifications for network discovery groups are handled in NetworkGroupsManager - do not cache lists of workstations populated from network discovery
                        if (!NetworkGroupsHelper.IsNetworkDiscoveryGroup(group))
                        {
                            GroupContents[group] = manager;
                        }
                    }
                }
            }
            
            return manager;
        }

        /// <summary>
        /// Removes and disposes of a group content manager.
        /// </summary>
        /// <param name="group">The group whose content manager should be destroyed.</param>
        private void RemoveGroupManager(GroupId group)
        {
            lock (GroupContentsLock)
            {
                GroupContentsManager contentManager;

                if (GroupContents.TryGetValue(group, out contentManager))
                {
                    Tracer.Trace("Removing group from GroupContentManager: " + group);

                    // Unsubscribe from change notifications.
                    contentManager.MembershipChanged -= new FilterResultsChangedDelegate(HandleGroupMembershipChanged);

                    // Destroy the manager itself.
                    contentManager.Dispose();
                }

                // Remove the group immediately.
                GroupContents.Remove(group);
            }
        }

        /// <summary>
        /// Starts the content management thread.
        /// </summary>
        private void StartThread()
        {
            ContentManagerThread = new Thread(ContentManagerThreadHandler);
            ContentManagerThread.Name = "GroupContentManager";
            ContentManagerThread.IsBackground = true;
            ContentManagerThread.Start();
        }

        /// <summary>
        /// This feature provides the ability for the group content manager to build membership lists for groups
        /// that are first added after the content manager is running, or for groups that already exist.
        /// </summary>
        private void PopulateContentManagers()
        {
            List<GroupId> groups;

            lock (PendingGroupsLock)
            {
                groups = new List<GroupId>(PendingGroups);
                PendingGroups.Clear();

                Tracer.Trace(string.Format("Populating group content managers: {0} new, {1} existing", groups.Count, GroupContents.Keys.Count));
            }

            foreach (GroupId group in groups)
            {
                if (!RunContentManagerThread) // check if thread shutting down
                {
                    return;
                }

                //GetGroupManager manages the addition of the manager to GroupContents
                WcfGroupContents contents = (WcfGroupContents)GetGroupManager(group).GetGroupContents();

                Tracer.Trace(string.Format("Added group {0} with {1} workstation(s)", group, contents.Workstations.Count()));
            }
        }

        /// <summary>
        /// Evaluates the contents of all applicable managers, and where differences are found, informs the Group Manager. 
        /// </summary>
        private void EvaluateGroupContents()
        {
            List<GroupId> groups;

            lock (GroupContentsLock)
            {
                groups = new List<GroupId>(GroupContents.Keys);
            }

            EvaluateGroupContents(groups);
        }

        /// <summary>
        /// Evaluates each of the given groups.
        /// </summary>
        /// <param name="groups">The groups that should be refreshed.</param>
        private void EvaluateGroupContents(List<GroupId> groups)
        {
            foreach (GroupId group in groups)
            {
                EvaluateGroupContents(group);
            }
        }

        /// <summary>
        /// Evaluates a particular group.
        /// </summary>
        /// <param name="group">The group that should be refreshed.</param>
        private void EvaluateGroupContents(GroupId group)
        {
            GroupContentsManager manager;

            lock (GroupContentsLock)
            {
                if (!GroupContents.TryGetValue(group, out manager))
                {
                    manager = null;
                }
            }

            if (manager != null && manager.NeedsRefresh)
            {
                Tracer.Trace("Re-evaluating group contents for group: " + group);
                manager.RefreshContents();

                GroupEventArgs msg = new GroupEventArgs(group, EWorkstationGroupsEvents.GROUP_MODIFIED);
                GroupManager.GenerateGroupEvent(msg);
            }
        }

        /// <summary>
        /// Instantiates the data store if it has not already been created.
        /// </summary>
        private void InstantiateDataStoreIfRequired()
        {
            if (DataStore == null)
            {
                DataStore = new GroupContentManagerDataStore(this, Tracer);
            }
        }

        /// <summary>
        /// Processes requests relating to the content/filter managers and thread control.
        /// </summary>
        private void ContentManagerThreadHandler()
        {
            Tracer.Trace("Entering GroupContentManager.ThreadMain()");

            try
            {
                do
                {
                    Tracer.Trace("ThreadMain: loop");

                    PopulateContentManagers();
                    EvaluateGroupContents();

                    Tracer.Trace("ThreadMain: wait");
                    ContentManagerEvent.WaitOne();
                }
                while (RunContentManagerThread);
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Handled thread abort exception in GroupContentManager thread");
            }
            catch (Exception ex)
            {
                Tracer.Trace("Unhandled exception in GroupContentManager.ThreadMain, content manager thread will now die and restart itself.", ex);
                InstantiateDataStoreIfRequired();
                StartThread();
            }

            Tracer.Trace("Leaving GroupContentManager.ThreadMain()");
        }

        /// <summary>
        /// Handles events that are sent to this object when a group is deleted in the system.
        /// </summary>
        /// <param name="sender">Object sending the event (not used).</param>
        /// <param name="args">Arguments pertaining to the event.</param>
        private void HandleGroupDeletedEvent(object sender, GroupEventArgs args)
        {
            RemoveGroupManager(args.AffectedGroup);
            RemoveGroup(args.AffectedGroup);
        }

        /// <summary>
        /// Handles events that are sent to this object when a group is added to the system.
        /// </summary>
        /// <param name="sender">Object sending the event (not used).</param>
        /// <param name="args">Arguments pertaining to the event.</param>
        private void HandleGroupAddedEvent(object sender, GroupEventArgs args)
        {
            AddGroup(args.AffectedGroup);
        }

        /// <summary>
        /// Handles events that are sent when group membership changes.
        /// </summary>
        /// <param name="sender">The object that caused the group membership change event; namely, a GroupContentsManager instance.</param>
        /// <param name="args">Arguments providing additional information about the event.</param>
        private void HandleGroupMembershipChanged(object sender, FilterResultChangeEventArgs args)
        {
            GroupContentsManager source = sender as GroupContentsManager;
            GroupEventArgs msg = new GroupEventArgs(source.TargetGroup, EWorkstationGroupsEvents.GROUP_MEMBERSHIP, new List<WorkstationId>(args.WorkstationsAdded), new List<WorkstationId>(args.WorkstationRemoved));

            WcfGroupContents contents = source.GetGroupContents();
            Tracer.Trace(string.Format("Notifying GroupManager: Group {0} MembershipChanged: added {1}, removed {2}, group contains: {3} workstation(s)", msg.AffectedGroup, msg.WorkstationsJoining.Count, msg.WorkstationsLeaving.Count, contents.Workstations.Count()));
            
            GroupManager.GenerateGroupEvent(msg);
        }
    }
}
