using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Security;
using Obvilix.Console.Common.Logging;
using Obvilix.Console.SDK.TaskManagement;
using Obvilix.Common.CommunicationServices;
using Obvilix.Common.NetworkDiscovery;
using Obvilix.Console.Common.Settings;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// This class contains the actual guts of the client side RPC functionality for managing groups.
    /// It makes calls to the server side, and receives event callbacks from the server.
    /// 
    /// The class extends WcfDuplexClient in order to ensure the channel remains open
    /// and the server connection remains alive. Communication between the WorkstationGroupsManagerClient
    /// and the server side occurs over this channel. It is also here that duplex
    /// communication occurs from the server back to the client.
    /// </summary>
    internal class WorkstationGroupsManagerClient : WcfDuplexClient<IGroupsManagerContract>, IRemoteLock
    {
        /// <summary>
        /// The object that monitors the locks that this client is interested in 
        /// (i.e. has made a Lock call for) and sends keep-alive messages regularly.
        /// </summary>
        private RemoteLockClient LockClient { get; set; }

        /// <summary>
        /// A handle back to the WorkstationGroupsManagerProxy class.  This lets us handle callbacks
        /// and forward them to the correct object.
        /// </summary>
        private WorkstationGroupsManagerProxy GroupsManager { get; set; }

        /// <summary>
        /// A way of identifying a callback to the correct object.
        /// </summary>
        internal class CallbackInfoParam
        {
            /// <summary>
            /// True for group and membership events, which carry GroupEventArgs; false for rule
            /// events, which carry only a rule id and mask.
            /// </summary>
            public bool IsGroupCallback { get; private set; }
            public RuleId Rule { get; private set; }
            /// <summary>
            /// Only meaningful for group callbacks; on a rule callback Args is null and reading
            /// Group throws.
            /// </summary>
            public GroupId Group { get { return Args.AffectedGroup; } }
            public EWorkstationGroupsEvents Mask { get; private set; }
            public GroupEventArgs Args { get; private set; }
            public CallbackInfoParam(GroupEventArgs args)
            {
                IsGroupCallback = true;
                Args = args;
                Mask = args.EventMask;
            }
            public CallbackInfoParam(RuleId rule, EWorkstationGroupsEvents mask)
            {
                IsGroupCallback = false;
                Rule = rule;
                Mask = mask;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="groupsManager">The manager on the front end that we need to make callbacks to.</param>
        /// <param name="wcfFactory">WcfObjectFactory</param>
        /// <param name="objectName">The name of the remote object we intend to call methods on.</param>
        public WorkstationGroupsManagerClient(WorkstationGroupsManagerProxy groupsManager, WcfObjectFactory wcfFactory, string objectName)
            : base(wcfFactory, objectName)
        {
            // The lock client is handed this object as its IRemoteLock, so keep-alives for
            // monitored keys come back through RefreshLock.
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);
            GroupsManager = groupsManager;
            // Create an event to subscribe to and wait for event from the server.
            wcfFactory.ServiceEvents.Subscribe("GroupManager/GroupMembership", HandleGroupMembershipEvent);
            // The three topic names must match the strings the server publishes under; an
            // unmatched name subscribes without error and simply never fires.
            wcfFactory.ServiceEvents.Subscribe("GroupManager/Group", HandleGroupEvent);
            wcfFactory.ServiceEvents.Subscribe("GroupManager/Rule", HandleRuleEvent);
        }

        /// <summary>
        /// Helper function for reading the gruop id from the published event.
        /// </summary>
        private GroupId ReadGroupId(PublishedEventArgs args)
        {
            string groupKey = args.Details.Get<string>("group");
            try
            {
                // The key is first read with the flag set to true; if that form throws
                // FormatException it is read again with the flag set to false, so both key forms
                // are accepted.
                return new GroupId(groupKey, true);
            }
            catch (FormatException)
            {
                return new GroupId(groupKey, false);
            }
        }

        /// <summary>
        /// This function is called by the client callback object in response to being given an event
        /// by the server.  It is the core handler function for "Group Membership" event,
        /// raising appropriate local call back functions in response to the type.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">The deserialized event object.</param>
        private void HandleGroupMembershipEvent(object sender, PublishedEventArgs args)
        {
            GroupId group = ReadGroupId(args);
            EWorkstationGroupsEvents mask = args.Details.Get<EWorkstationGroupsEvents>("type");
            // A membership event carries both joining and leaving workstation Guids; each list is
            // turned into WorkstationIds and both are passed along in one GroupEventArgs.
            List<Guid> joiningWs = args.Details.GetList<Guid>("joining");
            List<Guid> leavingWs = args.Details.GetList<Guid>("leaving");
            var e = new GroupEventArgs(group, mask,
                                       joiningWs.Select(w => new WorkstationId(w)),
                                       leavingWs.Select(w => new WorkstationId(w)));
            OnGroupEvent(e);
        }

        /// <summary>
        /// This function is called by the client callback object in response to being given an event
        /// by the server.  It is the core handler function for "Group" event,
        /// raising appropriate local call back functions in response to the type.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">The deserialized event object.</param>
        private void HandleGroupEvent(object sender, PublishedEventArgs args)
        {
            GroupId groupId = ReadGroupId(args);
            EWorkstationGroupsEvents mask = args.Details.Get<EWorkstationGroupsEvents>("type");
            GroupEventArgs e = new GroupEventArgs(groupId, mask);
            OnGroupEvent(e);          
        }

        /// <summary>
        /// This function is called by the client callback object in response to being given an event
        /// by the server.  It is the core handler function for "Rule" event,
        /// raising appropriate local call back functions in response to the type.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">The deserialized event object.</param>
        private void HandleRuleEvent(object sender, PublishedEventArgs args)
        {
            string ruleStr = args.Details.Get<string>("rule");
            // The "rule" detail must hold a Guid string; new Guid throws on null or a bad format,
            // so one malformed rule event stops this handler before any notice reaches the
            // console.
            Guid val = new Guid(ruleStr);
            RuleId ruleId = new RuleId();
            // RuleId is built empty and its Guid is written straight into the private m_Guid field
            // of the UniqueId base by reflection. Renaming or moving that field makes GetField
            // return null and every rule event then throws here.
            typeof (UniqueId).GetField("m_Guid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ruleId, val);

            // Rule events carry their event type under "mask", while group and membership events
            // use "type"; the keys must match what the server publishes.
            EWorkstationGroupsEvents mask = args.Details.Get<EWorkstationGroupsEvents>("mask");
            // Server events arrive on a communication thread; SynchronizedInvoke hands the notice
            // to the proxy through the synchronized path rather than calling it directly from that
            // thread.
            SynchronizedInvoke(() => GroupsManager.RuleNotification(ruleId, mask));
        }

        /// <summary>
        /// This function is a callback function, sent to the GroupsManagerProxy.
        /// </summary>
        /// <param name="groupArgs">A GroupEventArgs containing information about the 
        /// specific event that triggered this callback. Includes the event type, the group affected
        /// and if any workstations joined or left the group the ids of those workstations.</param>
        public virtual void OnGroupEvent(GroupEventArgs groupArgs)
        {
            // Server events arrive on a communication thread; SynchronizedInvoke hands the notice
            // to the proxy through the synchronized path rather than calling it directly from that
            // thread.
            SynchronizedInvoke(() => GroupsManager.GroupNotification(groupArgs));
        }

        #region Methods to expose Server functionality

        #region Methods which call the server to access/modify a group.

        /// <summary>
        /// Returns a list of GroupId representing all sub-groups of the group
        /// specified.
        /// </summary>
        /// <param name="parent">The group to retrieve the children of.</param>
        /// <returns>A list of GroupId representing all sub-groups of the group specified.</returns>
        public virtual List<GroupId> GetGroupChildren(GroupId parent)
        {
            // List queries return an empty list on error, so a failed call cannot be told apart
            // from a group with no children.
            return RemoteCall<List<GroupId>>(service => service.GetGroupChildren(parent)).OnError(() => new List<GroupId>()).Execute();
        }

        /// <summary>
        /// Adds a new group to the system.
        /// </summary>
        /// <param name="groupInfo">A GroupInfo object containing information about the group to add.
        /// This includes the id of the parent group. </param>
        /// <returns>True on success, false otherwise.</returns>
        public virtual bool AddGroup(GroupInfo groupInfo)
        {
            // A false result covers both a refusal by the server and a failed call.
            return RemoteCall<bool>(service => service.AddGroup(groupInfo)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Removes a group from the system.
        /// Returns false if the lock is no longer held (or if it isn't your lock)
        /// </summary>
        /// <param name="key">The lock for the group to remove</param>
        /// <param name="group">The group id of the group to remove.</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool RemoveGroup(LockId key, GroupId group)
        {
            return RemoteCall<bool>(service => service.RemoveGroup(key, group)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Gets a list of all groups in the system.  
        /// Includes the 'root' group of the system, returned by GroupId.Root.
        /// </summary>
        /// <returns>A list of groups.</returns>
        public virtual List<GroupId> GetAllGroups()
        {
            return RemoteCall<List<GroupId>>(service => service.GetAllGroups()).OnError(() => new List<GroupId>()).Execute();
        }

        /// <summary>
        /// Gets a list of all groups in the system which contain the given
        /// workstation.
        /// Includes the 'root' group of the system, returned by GroupId.Root.
        /// </summary>
        /// <param name="workstation">The workstation in question</param>
        /// <returns>A list of groups.</returns>
        public virtual List<GroupId> GetAllGroups(WorkstationId workstation)
        {
            return RemoteCall<List<GroupId>>(service => service.GetAllGroups(workstation)).OnError(() => new List<GroupId>()).Execute();
        }

        /// <summary>
        /// Gets a list of all groups in the system which contain the
        /// given workstations, or any workstations matched by a filter in the group.
        /// Includes the 'root' group of the system, returned by GroupId.Root.
        /// </summary>
        /// <param name="workstations">The list of workstations to match against.</param>
        /// <returns>A list of groups.</returns>
        public virtual List<GroupId> GetAllGroups(List<WorkstationId> workstations)
        {
            return RemoteCall<List<GroupId>>(service => service.GetAllGroups(workstations)).OnError(() => new List<GroupId>()).Execute();
        }

        /// <summary>
        /// Gets information about a group.
        /// </summary>
        /// <param name="group">The group to get information about.</param>
        /// <returns>An object containing the information.</returns>
        public virtual GroupInfo GetGroupInfo(GroupId group)
        {
            // Unlike the other getters there is no OnError fallback, so an empty result cannot
            // pass for a real group; a null reply is turned into an exception below.
            GroupInfo gi = RemoteCall(service => service.GetGroupInfo(group)).Execute();
            if (gi == null)
            {
                throw new InvalidOperationException(String.Format("The given group ({0}) cannot be found on the server.", group));
            }
            // Rules that arrive from the server do not carry their local helpers, so the display
            // handler, task processor and data store are attached before the caller uses the
            // filter.
            UpdateLocalVariables(gi.Filter);
            return gi;
        }

        /// <summary>
        /// Sets the information about a specific group.
        /// </summary>
        /// <param name="key">The lock key for the group to be modified.</param>
        /// <param name="group">The group to be modified.</param>
        /// <param name="groupInfo">A GroupInfo object containing information about the group to modify.</param>
        /// <returns>True on success, false otherwise.</returns>
        public virtual bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo)
        {
            return RemoteCall<bool>(service => service.SetGroupInfo(key,group,groupInfo)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Gets the workstations matching the group's filter. This also includes the workstations in any sub-groups.
        /// In addition it also returns the reasons each given workstation was included.
        /// </summary>
        /// <param name="group">The group to get the workstations from</param>
        /// <returns>A list of workstations matching the group's filter ordered such that workstations which matched
        /// 'already in a group' rules are at the end of the list.</returns>
        public virtual GroupContents GetGroupContents(GroupId group)
        {
            return
                RemoteCall(service => service.GetWcfGroupContents(group))
                    .OnError(() => new WcfGroupContents(new List<WorkstationId>(), new Dictionary<WorkstationId, FilterMatchReason>()))
                    .Execute();
        }

        #endregion

        #region Methods to deal with locking a group.

        public virtual LockId Lock(GroupId group)
        {
            return RemoteCall(service =>
            {
                // The key is only monitored once the server has granted it, inside the remote
                // call. No OnError is set here, so a failure is left to the remote call's default
                // handling and no key is monitored for it.
                LockId key = service.Lock(group);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public virtual bool IsLocked(GroupId group)
        {
            // On error the group is reported as locked, so the console treats an unreachable
            // server as "someone else is editing" rather than offering to edit.
            return RemoteCall(service => service.IsLocked(group)).OnError(() => true).Execute();
        }

        public virtual bool Unlock(LockId key, GroupId group)
        {
            // The keep-alive monitor is dropped before the null check and before the server call,
            // so refreshing stops even when the unlock then fails or the server is unreachable.
            LockClient.RemoveMonitor(key);
            if (key == null)
            {
                return false;
            }
            return RemoteCall(service => service.Unlock(key,group)).OnError(() => false).Execute();
        }
        #endregion
        #endregion

        #region Methods to expose Server functionality

        #region Methods which call the server to access/modify a rule.

        /// <summary>
        /// Adds a new publicly visible rule to the system.
        /// </summary>
        /// <param name="rule">The rule to add</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool AddPublicRule(PublicRule rule)
        {
            return RemoteCall<bool>(service => service.AddPublicRule(rule)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Gets a list of all public rules in the system.
        /// It is important to note that all other rules can only
        /// be retrieved through:
        /// 1) The client object that created them or
        /// 2) The group filter which contains the rule.
        /// This is because no ID number is given to rules which
        /// are private.
        /// </summary>
        /// <returns>A list of the ids of all public rules.</returns>
        public virtual List<RuleId> GetAllPublicRules()
        {
            return RemoteCall<List<RuleId>>(service => service.GetAllPublicRules()).OnError(() => new List<RuleId>()).Execute();
         }

        /// <summary>
        /// Sets a public rule's value.
        /// Note that the system automatically updates all filters which
        /// are using the changed rule.
        /// </summary>
        /// <param name="key">The lock for the rule to be changed.</param>
        /// <param name="rule">The public rule, with information it now contains.</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool UpdatePublicRule(LockId key, PublicRule rule)
        {
            return RemoteCall<bool>(service => service.UpdatePublicRule(key,rule)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Removes a public rule.
        /// Returns false if the lock is no longer held (or if it isn't your lock)
        /// </summary>
        /// <param name="key">The lock for the rule to be removed.</param>
        /// <param name="rule">The rule to remove.</param>
        /// <returns>True on success, false otherwise.</returns>
        public virtual bool RemovePublicRule(LockId key, RuleId rule)
        {
            return RemoteCall<bool>(service => service.RemovePublicRule(key, rule)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Gets the rule specified by the ruleId.
        /// </summary>
        /// <param name="rule">The ruleId</param>
        /// <returns>The rule</returns>
        public virtual PublicRule GetPublicRule(RuleId rule)
        {
            return
                RemoteCall(service =>
                {
                    PublicRule obj = service.GetPublicRule(rule);
                    if (obj != null)
                    {
                        // The rule gets its local helpers attached before it is returned; a null
                        // reply is returned unchanged.
                        UpdateStringHandler(obj);
                    }
                    return obj;
                }).OnError(() => GroupsManager.Factory.CreatePublicRule()).Execute();
        }

        #endregion

        #region Methods to deal with locking a rule.

        public virtual LockId Lock(RuleId rule)
        {
            return RemoteCall(service =>
            {
                // The key is only monitored once the server has granted it, inside the remote
                // call. No OnError is set here, so a failure is left to the remote call's default
                // handling and no key is monitored for it.
                LockId key = service.Lock(rule);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public virtual bool IsLocked(RuleId rule)
        {
            // On error the rule is reported as locked, so the console treats an unreachable server
            // as "someone else is editing" rather than offering to edit.
            return RemoteCall(service => service.IsLocked(rule)).OnError(() => true).Execute();
        }

        public virtual bool Unlock(LockId key, RuleId rule)
        {
            // The keep-alive monitor is dropped before the null check and before the server call,
            // so refreshing stops even when the unlock then fails or the server is unreachable.
            LockClient.RemoveMonitor(key);
            if (key == null)
            {
                return false;
            }
            return RemoteCall(service => service.Unlock(key,rule)).OnError(() => false).Execute();
        }
        #endregion
        #endregion

        #region IRemoteLock Members

        public bool RefreshLock(LockId key)
        {
            // Returns the server's answer, so a key that was not renewed is reported.
            return RemoteCall(service => service.RefreshLock(key)).Execute();
        }

        #endregion

        /// <summary>
        /// Updates the local variable inside any clauses in filter.
        /// </summary>
        /// <param name="filter">The filter to update.</param>
        private void UpdateLocalVariables(WorkstationFilter filter)
        {
            // Preconditions need their helpers attached as well as the rules, or clauses that run
            // from them have none.
            foreach (Rule curr in filter.Rules)
            {
                UpdateStringHandler(curr);
            }
            foreach (Rule curr in filter.Preconditions)
            {
                UpdateStringHandler(curr);
            }
        }

        /// <summary>
        /// Updates the local variable inside any clauses in the rule.
        /// </summary>
        /// <param name="rule">The rule to update.</param>
        private void UpdateStringHandler(Rule rule)
        {
            foreach (Clause clause in rule)
            {
                UpdateLocalVariables(clause);
            }
        }

        /// <summary>
        /// Updates the local variable inside the clause.
        /// </summary>
        /// <param name="clause">The clause to update.</param>
        private void UpdateLocalVariables(Clause clause)
        {
            // Only these three clause kinds need a local helper; any other kind is left as it is.
            if (clause is StringClause)
            {
                ((StringClause) clause).DisplayStringHandler = GroupsManager.DisplayStringHandler;
            }
            else if (clause is TaskProcessorClause)
            {
                ((TaskProcessorClause)clause).TaskProcessor = GroupsManager.GroupFactory.TaskProcessor;
            }
            else if (clause is LogEventClause)
            {
                ((LogEventClause)clause).DataStore = GroupsManager.GroupFactory.DataStore;
            }

            if (clause.CompareValue is Clause)
            {
                // A clause whose compare value is itself a clause is walked recursively, so nested
                // clauses at any depth get their helpers too.
                UpdateLocalVariables((Clause) clause.CompareValue);
            }
        }
    }
}
