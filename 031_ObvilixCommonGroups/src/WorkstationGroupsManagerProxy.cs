/*
 * Gives the console the groups-manager interface by forwarding each group and rule call to the
 * WorkstationGroupsManagerClient it owns. The constructor builds that client last, after both
 * event managers are wired. Events from the server enter through GroupNotification and
 * RuleNotification and go to the event managers. The managers hand the chosen handlers to
 * OnGroupCallback or OnRuleCallback through Notify, and those call each handler with this proxy as
 * sender. Subclasses can raise group events of their own with GenerateGroupEvent and build
 * console-only groups with CreateCustomGroupInfo. Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// The console's groups manager: calls go to the server's groups manager through a
    /// WorkstationGroupsManagerClient, and the server's group and rule events come back to the
    /// local subscribers whose mask matches.
    /// </summary>
    public class WorkstationGroupsManagerProxy : IWorkstationGroupsManager, IDisposable
    {
        /// <summary>
        /// Set at the end of the constructor and disposed by Dispose; every forwarded call and each
        /// rule lookup in RuleNotification goes through it.
        /// </summary>
        private WorkstationGroupsManagerClient Client { get; set; }

        protected Tracing Tracer { get; private set; }

        /// <summary>
        /// Builds the clauses with the console's display strings, task processor and data store.
        /// </summary>
        public GroupManagerFactoryBase GroupFactory { get; private set; }

        /// <summary>
        /// Kept as given; the same delegate also goes into GroupFactory, which builds the clauses.
        /// </summary>
        internal GetDisplayStringDelegate DisplayStringHandler { get; private set; }

        protected GroupEventManager<GroupEventArgs, GroupEventHandler> GroupEvents { get; private set; }

        protected GroupEventManager<RuleEventArgs, RuleEventHandler> RuleEvents { get; private set; }

        public WorkstationGroupsManagerProxy(WcfObjectFactory wcfFactory, string objectName, ITaskProcessor taskProcessor, DataStoreAccessHelper dataStore, GetDisplayStringDelegate displayStringHandler, Tracing tracer)
        {
            Tracer = tracer;
            DisplayStringHandler = displayStringHandler;
            GroupFactory = new GroupManagerFactoryBase(displayStringHandler, taskProcessor, dataStore);

            GroupEvents = new GroupEventManager<GroupEventArgs, GroupEventHandler>();
            // Notify hands over the handlers chosen for an event; OnGroupCallback calls each of
            // them.
            GroupEvents.Notify += OnGroupCallback;
            RuleEvents = new GroupEventManager<RuleEventArgs, RuleEventHandler>();
            RuleEvents.Notify += OnRuleCallback;

            // The client is given this proxy, and it is built only after both event managers exist
            // and are wired, so the proxy it receives is fully set up.
            Client = new WorkstationGroupsManagerClient(this, wcfFactory, objectName);
        }

        /// <summary>
        /// Only the client is disposed; handlers that were subscribed stay registered in the event
        /// managers.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
        }

        #region IWorkstationGroupsManager Members

        /// <summary>
        /// The same object as GroupFactory, exposed through the interface's GroupManagerFactory
        /// type.
        /// </summary>
        public GroupManagerFactory Factory
        {
            get { return GroupFactory; }
        }

        /// <summary>
        /// Each interface member forwards straight to the client and returns its result unchanged;
        /// they are virtual, so a subclass can override them.
        /// </summary>
        public virtual bool AddGroup(GroupInfo groupInfo)
        {
            return Client.AddGroup(groupInfo);
        }

        public virtual bool RemoveGroup(LockId key, GroupId group)
        {
            return Client.RemoveGroup(key, group);
        }

        public virtual List<GroupId> GetAllGroups()
        {
            return Client.GetAllGroups();
        }

        public virtual List<GroupId> GetAllGroups(WorkstationId workstation)
        {
            return Client.GetAllGroups(workstation);
        }

        public virtual List<GroupId> GetGroupChildren(GroupId parent)
        {
            return Client.GetGroupChildren(parent);
        }

        public virtual GroupInfo GetGroupInfo(GroupId group)
        {
            return Client.GetGroupInfo(group);
        }

        public virtual bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo)
        {
            return Client.SetGroupInfo(key, group, groupInfo);
        }

        public virtual GroupContents GetGroupContents(GroupId group)
        {
            return Client.GetGroupContents(group);
        }

        public virtual LockId Lock(GroupId group)
        {
            return Client.Lock(group);
        }

        public virtual bool Unlock(LockId key, GroupId group)
        {
            return Client.Unlock(key, group);
        }

        /// <summary>
        /// Subscribing registers the mask and handler only with the local event manager; no call
        /// goes to the server.
        /// </summary>
        public virtual void SubscribeGroupEvents(EWorkstationGroupsEvents eventMask, GroupEventHandler handler)
        {
            GroupEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeGroupEvents(GroupEventHandler handler)
        {
            GroupEvents.UnsubscribeFromEvents(handler);
        }

        #endregion

        /// <summary>
        /// Rule subscriptions sit outside the interface region but work like group subscriptions,
        /// through the separate RuleEvents manager.
        /// </summary>
        public virtual void SubscribeRuleEvents(EWorkstationGroupsEvents eventMask, RuleEventHandler handler)
        {
            RuleEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeRuleEvents(RuleEventHandler handler)
        {
            RuleEvents.UnsubscribeFromEvents(handler);
        }

        /// <summary>
        /// A group event from the server.
        /// </summary>
        internal void GroupNotification(GroupEventArgs args)
        {
            // Reaches subscribers through the manager's Notify, which is wired to OnGroupCallback;
            // GenerateGroupEvent comes through here as well.
            GroupEvents.PerformNotification(args);
        }

        /// <summary>
        /// A rule event from the server; a rule the server no longer has is reported by its id only,
        /// as the server does.
        /// </summary>
        internal void RuleNotification(RuleId rule, EWorkstationGroupsEvents mask)
        {
            // The event carries only an id, so the rule is fetched from the server. A removed rule
            // comes back null, and subscribers then get a new rule from Factory that carries the
            // event's id and only the contents CreatePublicRule gives it.
            PublicRule publicRule = Client.GetPublicRule(rule);
            if (publicRule == null || publicRule.Id != rule)
            {
                // The cast requires Factory to create a PublicRuleBase; any other PublicRule type
                // throws InvalidCastException here.
                publicRule = Factory.CreatePublicRule();
                ((PublicRuleBase)publicRule).SetRuleId(rule);
            }
            RuleEvents.PerformNotification(new RuleEventArgs(publicRule, mask));
        }

        /// <summary>
        /// Lets a subclass raise a group event without a server call; it reaches the same
        /// subscribers as events from the server.
        /// </summary>
        protected void GenerateGroupEvent(GroupId group, EWorkstationGroupsEvents eventMask)
        {
            GroupNotification(new GroupEventArgs(group, eventMask));
        }

        /// <summary>
        /// A group that lives only on this console, e.g. one built from network discovery.
        /// </summary>
        protected GroupInfo CreateCustomGroupInfo(GroupId group, GroupId parent, string name, WorkstationFilter filter)
        {
            // Builds the GroupInfo with GroupFactory only; nothing is sent to the server.
            return GroupFactory.CreateGroup(group, parent, name, filter);
        }

        /// <summary>
        /// Runs the handlers in order on the notifying thread; an exception in one skips the
        /// handlers after it and leaves this method.
        /// </summary>
        protected virtual void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            foreach (GroupEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Same as OnGroupCallback, for rule handlers and RuleEventArgs.
        /// </summary>
        protected virtual void OnRuleCallback(IEnumerable<RuleEventHandler> handlers, RuleEventArgs args)
        {
            foreach (RuleEventHandler handler in handlers)
            {
                handler(this, args);
            }
        }
    }
}
