/*
 * Keeps an in-memory registry of workstation groups and public rules, each dictionary keyed by id
 * and used as its own lock object, and stores the persistent non-product groups plus every rule in
 * a binary file. The constructor wires the helpers and event managers and then restores from disk,
 * which also re-creates the two fixed groups. Initialize later supplies the loadins and adds one
 * product group per loadin under the managed workstations group. Remove, update and rename calls
 * check a lock key supplied by the subclass, change the dictionaries under the lock and raise
 * events after releasing it. Events whose mask overlaps a save mask queue a delayed background
 * save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Common.Groups.ContentManager;
using ServiceConstants = Obvilix.Console.Common.ConsoleConstants;
using CoreConstants = Obvilix.Console.SDK.ObvilixCoreConstants;

namespace Obvilix.Common.Groups
{
    public abstract class WorkstationGroupsManagerBase
    {
        /// <summary>
        /// One tracer is shared by every instance, because the property it is stored in is static.
        /// </summary>
        static WorkstationGroupsManagerBase()
        {
            Tracer = new Tracing("CoreServer", "WksGrpManServer");
        }

        /// <summary>
        /// The order of the steps matters. The dictionaries, the factory and the two fixed group
        /// ids must exist before RestoreFromDisk runs, because the restore fills Groups and Rules
        /// and then calls AddStandardGroups, which uses Factory and both ids.
        /// </summary>
        public WorkstationGroupsManagerBase(ICoreServer coreServer, GetDisplayStringDelegate displayStringHandler)
        {
            Groups = new Dictionary<GroupId, Group>();
            LockedGroups = new Dictionary<GroupId, LockId>();
            Rules = new Dictionary<RuleId, PublicRule>();
            LockedRules = new Dictionary<RuleId, LockId>();
            DataStore = coreServer.CreateDataStoreAccessHelper(false);
            FilterFactory = new GroupManagerFactoryBase(displayStringHandler, coreServer.TaskProcessor, DataStore);
            DisplayStringHandler = displayStringHandler;
            NetGroupHelper = new NetworkGroupsHelper(FilterFactory, DataStore);

            GroupEvents = new GroupEventManager<GroupEventArgs, GroupEventHandler>();
            GroupEvents.Notify += OnGroupCallback;

            RuleEvents = new GroupEventManager<RuleEventArgs, RuleEventHandler>();
            RuleEvents.Notify += OnRuleCallback;

            // These two groups are always rebuilt at startup by AddStandardGroups and are never
            // read back from the file, because both are created with Persistent set to false.
            ManagedWorkstationsGroupId = new GroupId(ServiceConstants.ManagedWorkstationsGroupId);
            CustomWorkstationsGroupId = new GroupId(ServiceConstants.CustomWorkstationsGroupId);

            RestoreFromDisk();

            // The save masks are assigned only after RestoreFromDisk. The masks are still zero
            // while the restore and the standard groups raise events, so those events do not queue
            // a save of the data that was just loaded.
            GroupSaveEventMask = EWorkstationGroupsEvents.GroupAdded |
                                 EWorkstationGroupsEvents.GroupRemoved |
                                 EWorkstationGroupsEvents.GroupFilterChanged |
                                 EWorkstationGroupsEvents.GroupNameChanged;

            RuleSaveEventMask = EWorkstationGroupsEvents.RuleAdded |
                                EWorkstationGroupsEvents.RuleRemoved |
                                EWorkstationGroupsEvents.RuleChanged |
                                EWorkstationGroupsEvents.GroupNameChanged;

            // LastPersisted starts at the construction time, so the first background save waits
            // one full persistence interval after startup.
            LastPersisted = DateTime.Now;
            PersistingData = false;

            ContentManager = new GroupContentManager(coreServer, this);
            // This replaces the clause that AddStandardGroups created during the restore. From
            // this point, product-group rules are checked against this new instance.
            CoreInstalledClause = Factory.CreateProductClause(CoreConstants.CoreLoadinProductId, EClauseOperations.EqualTo);
        }

        /// <summary>
        /// Runs after construction, once the loadins are known. AddStandardGroups runs a second
        /// time: the two fixed groups are overwritten by id, and the product groups are added
        /// through the GroupInfo overload. That overload skips ids that already exist.
        /// </summary>
        public virtual void Initialize(List<Loadin> loadins)
        {
            Loadins = loadins;

            AddStandardGroups();
        }

        public void StartContentManager()
        {
            // The group lock is held while the content manager receives the key collection, so no
            // group is added or removed during that call.
            lock (GroupLock)
            {
                ContentManager.StartContentManager(Groups.Keys);
            }
        }

        public void StopContentManager()
        {
            ContentManager.StopContentManager();
        }

        /// <summary>
        /// The content manager is shut down first, and then the data is saved synchronously. This
        /// skips the delay that event-driven saves wait through.
        /// </summary>
        public virtual void Shutdown()
        {
            ContentManager.Shutdown();
            SaveToDisk();
        }

        public virtual GroupManagerFactory Factory
        {
            get
            {
                return FilterFactory;
            }
        }

        /// <summary>
        /// Returns true only when the id is new and no sibling under the same parent has the same
        /// name. A name clash returns false and raises no event. The id check and the insertion run
        /// under separate lock sections.
        /// </summary>
        public virtual bool AddGroup(GroupInfo groupInfo)
        {
            var exists = false;

            // check if the group already exists
            lock (GroupLock)
            {
                exists = Groups.ContainsKey(groupInfo.Id);
            }

            if (exists)
            {
                Tracer.Trace("Cannot add group: " + groupInfo.Id + " because a group with the same id already exists");
            }
            else
            {
                // A null parent is replaced with the custom workstations group before the Group is
                // built. This changes the caller's GroupInfo.
                ValidateGroupParent(groupInfo);

                var group = new Group(groupInfo);

                if (AddGroup(group, groupInfo.Filter))
                {
                    Tracer.Trace("Added group " + groupInfo.Name + " with id:" + groupInfo.Id);
                    // GroupAdded is in the group save mask, so this also queues a background save.
                    GenerateGroupEvent(groupInfo.Id, EWorkstationGroupsEvents.GroupAdded);
                }
                else
                {
                    exists = true;
                }
            }

            return !exists;
        }

        /// <summary>
        /// Removes the group and all of its descendants. For example, if A has child B and B has
        /// child C, removing A collects A, B and C, deletes all three, and then raises three
        /// GroupRemoved events. Those events are raised after the lock is released, so handlers can
        /// call back into this class.
        /// </summary>
        public virtual bool RemoveGroup(LockId key, GroupId group)
        {
            var found = false;
            var groupsToRemove = new List<GroupId>();

            lock (GroupLock)
            {
                // make sure the key is valid
                if (!IsLocked(group, key))
                {
                    Tracer.Error(string.Format("Cannot remove group {0} because the key {1} does not match the lock",
                                               group, key));
                    return false;
                }

                if (Groups.TryGetValue(group, out _))
                {
                    Tracer.Trace("Removing group: " + group);
                    // The ids are collected first and removed afterwards, because Groups is
                    // enumerated inside the recursive walk and cannot be changed during it.
                    RemoveGroupAndChildren(group, groupsToRemove);

                    foreach (var g in groupsToRemove)
                    {
                        Groups.Remove(g);
                    }

                    found = true;
                }
                else
                {
                    Tracer.Trace("Cannot delete group: " + group + " because it does not exist");
                }
            }

            foreach (var g in groupsToRemove)
            {
                GenerateGroupEvent(g, EWorkstationGroupsEvents.GroupRemoved);
            }

            return found;
        }

        public virtual List<GroupId> GetAllGroups()
        {
            // get a snapshot of all the groups
            List<Group> groups;

            lock (GroupLock)
            {
                groups = Groups.Values.ToList();
            }

            // sort the list in order parent-> child
            var productIdsGroup = new GroupId(CoreConstants.CoreLoadinProductId.Guid);
            var sortedList = new HashSet<GroupId>();

            // The list is scanned repeatedly until every group has been placed or a pass places no
            // new group. For example, if a
            // child is listed before its parent, the first pass adds only the parent and the
            // second pass adds the child. The HashSet makes repeated additions harmless.
            while (sortedList.Count < groups.Count)
            {
                var placedBefore = sortedList.Count;
                foreach (var group in groups)
                {
                    if (group.Info.Parent == null ||
                        group.Info.Parent == productIdsGroup ||
                        sortedList.Contains(group.Info.Parent))
                    {
                        sortedList.Add(group.Id);
                    }
                }

                // A group whose parent is never placed stays out of the result. This covers a
                // parent that is missing from the dictionary and a cycle of parents, and it stops
                // the loop from spinning.
                if (sortedList.Count == placedBefore)
                {
                    break;
                }
            }

            Tracer.Trace("Returning all groups (" + sortedList.Count + " total)");
            return sortedList.ToList();
        }

        /// <summary>
        /// Status data is fetched for this one workstation. If the data store returns nothing for
        /// it, no group is collected and the result is empty. Each collected group is tested
        /// against its current contents and that workstation's status.
        /// </summary>
        public virtual List<GroupId> GetAllGroups(WorkstationId workstation)
        {
            var workstations = new List<WorkstationId> { workstation };
            var result = DataStore.GetStatusData(workstations);
            var groups = new List<Group>();

            lock (GroupLock)
            {
                foreach (var item in Groups)
                {
                    if (result.Data.ContainsKey(workstation))
                    {
                        groups.Add(item.Value);
                    }
                }
            }

            var groupList = new List<GroupId>();

            foreach (var g in groups)
            {
                var contents = GetGroupContents(g.Id);

                // A group whose contents the content manager does not return (null) is skipped
                // instead of tested.
                if (contents != null && g.Contains(contents, result.Data[workstation]))
                {
                    groupList.Add(g.Id);
                }
            }

            Tracer.Trace("Found " + groupList.Count + " groups for workstation " + workstation);

            return groupList;
        }

        /// <summary>
        /// Works like the single-workstation overload, but every group is tested with
        /// ContainsSubset against the status data of all requested workstations together.
        /// </summary>
        public virtual List<GroupId> GetAllGroups(List<WorkstationId> workstations)
        {
            var results = DataStore.GetStatusData(workstations);
            List<Group> groups;

            lock (GroupLock)
            {
                groups = new List<Group>(Groups.Values);
            }

            var groupList = new List<GroupId>();

            foreach (var g in groups)
            {
                var contents = GetGroupContents(g.Id);

                if (contents != null && g.ContainsSubset(contents, results.Data.Values))
                {
                    groupList.Add(g.Id);
                }
            }

            Tracer.Trace("Found " + groupList.Count + " groups from the set of " + workstations.Count + " workstations");

            return groupList;
        }

        /// <summary>
        /// Returns only the direct children. Deeper descendants need repeated calls, or the
        /// recursive walk that RemoveGroup uses.
        /// </summary>
        public virtual List<GroupId> GetGroupChildren(GroupId parent)
        {
            var children = new List<GroupId>();

            lock (GroupLock)
            {
                foreach (var item in Groups)
                {
                    if (item.Value.Info.Parent == parent)
                    {
                        children.Add(item.Key);
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Local groups are searched first and network discovery groups second. The GroupInfo
        /// returned is the object stored in the group, not a copy, so changes to it change the
        /// registry.
        /// </summary>
        public virtual GroupInfo GetGroupInfo(GroupId group)
        {
            Group g;

            lock (GroupLock)
            {
                if (Groups.TryGetValue(group, out g))
                {
                    Tracer.Trace("Returning filter for group " + group);
                    return g.Info;
                }
            }

            if (NetGroupHelper.FindNetworkGroup(group, out g))
            {
                Tracer.Trace("Found network discovery group " + group);
                return g.Info;
            }

            Tracer.Trace("Cannot find filter for group " + group + " because the group does not exist");
            return null;
        }

        /// <summary>
        /// The key, the existence of the group and, when the name changes, name uniqueness among
        /// siblings of the new parent are all checked under the group lock. The changes themselves
        /// are applied after the lock is released. Each changed aspect raises its own event.
        /// </summary>
        public virtual bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo)
        {
            if (groupInfo != null && string.IsNullOrEmpty(groupInfo.Name))
            {
                Tracer.Trace("User tried to set group info with null or empty name for group " + group);
                return false;
            }

            Group g = null;
            lock (GroupLock)
            {
                if (IsLocked(group, key))
                {
                    if (!Groups.TryGetValue(group, out g))
                    {
                        Tracer.Error("Cannot set info for group " + group + " because it does not exist");
                        return false;
                    }

                    // Uniqueness is checked only when the name changes, so keeping the same name
                    // never collides with the group itself.
                    if (!groupInfo.Name.Equals(g.Info.Name))
                    {
                        // if name changing check its uniqueness.
                        if (IsGroupNameExists(groupInfo))
                        {
                            Tracer.Error($"Cannot set info for group {group} because group name {groupInfo.Name} already exists");
                            return false;
                        }
                    }
                }
                else
                {
                    Tracer.Error("Cannot set info for group:" + group + ", invalid key:" + key);
                    return false;
                }
            }

            Tracer.Trace("Setting group info for group " + group);
            // A null parent becomes the custom workstations group before it is compared with the
            // current parent below.
            ValidateGroupParent(groupInfo);
            if (!g.Filter.Equals(groupInfo.Filter))
            {
                g.Filter = groupInfo.Filter;
                // A new filter may bring public rules and clauses that are not known yet. These
                // calls register the rules and attach the display-string handler, the task
                // processor and the data store to the clauses.
                AddAllPublicRules(g.Filter);
                UpdateLocalVariables(g.Filter);
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }

            if (!g.Info.Name.Equals(groupInfo.Name))
            {
                g.Info.Name = groupInfo.Name;
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupNameChanged);
            }

            if (g.Info.Visible != groupInfo.Visible)
            {
                g.Info.Visible = groupInfo.Visible;
                // GroupVisibilityChanged is not in the group save mask, so a change that affects
                // only visibility does not queue a save.
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupVisibilityChanged);
            }

            if (!g.Info.Parent.Equals(groupInfo.Parent))
            {
                g.Info.Parent = groupInfo.Parent;
                // A change of parent is reported as a removal followed by an addition, so
                // subscribers can move the group in their trees.
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupRemoved);
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupAdded);
            }

            return true;
        }

        public virtual GroupContents GetGroupContents(GroupId group)
        {
            return ContentManager.GetGroupContents(group);
        }

        /// <summary>
        /// The rule is rejected when its id already exists. When GenerateName is false, it is also
        /// rejected when any rule already has the same name, compared case-insensitively under the
        /// current culture. For example, an existing "Servers" blocks a new "servers".
        /// </summary>
        public virtual bool AddPublicRule(PublicRule rule)
        {
            var exists = false;

            lock (RuleLock)
            {
                exists = Rules.ContainsKey(rule.Id);
            }

            if (!exists)
            {
                if (!rule.GenerateName && RuleNamesAlreadyExist(rule.Name))
                    return false;

                AddNewRule(rule);

                GenerateRuleEvent(rule.Id, EWorkstationGroupsEvents.RuleAdded);

                Tracer.Trace("Adding new rule: " + rule.Id);
                return true;
            }

           
            Tracer.Trace("Cannot add new rule: " + rule.Id + " because it already exists");
            return false;
        }

        /// <summary>
        /// Returns a snapshot of the ids taken under the rule lock. Later changes to the registry
        /// do not affect the list returned.
        /// </summary>
        public virtual List<RuleId> GetAllPublicRules()
        {
            var rules = new List<RuleId>();

            lock (RuleLock)
            {
                foreach (var item in Rules)
                {
                    rules.Add(item.Key);
                }
            }

            return rules;
        }

        /// <summary>
        /// Returns the stored rule instance itself, or null when the id is unknown.
        /// </summary>
        public virtual PublicRule GetPublicRule(RuleId rule)
        {
            PublicRule publicRule = null;

            lock (RuleLock)
            {
                if (Rules.TryGetValue(rule, out publicRule))
                {
                    Tracer.Trace("Returning rule: " + rule);
                    return publicRule;
                }

                Tracer.Trace("Cannot find rule: " + rule);
                return null;
            }
        }

        /// <summary>
        /// Only a rule that already exists can be replaced. After the lock is released, RuleChanged
        /// is raised and the new rule is pushed into every group filter that holds it, as a rule or
        /// as a precondition.
        /// </summary>
        public virtual bool UpdatePublicRule(LockId key, PublicRule newRule)
        {
            var found = false;

            if (IsLocked(newRule.Id, key))
            {
                lock (RuleLock)
                {
                    // only update this if the rule already exists
                    if (Rules.ContainsKey(newRule.Id))
                    {
                        Tracer.Trace("Updated rule: " + newRule.Id);
                        AddNewRule(newRule);
                        found = true;
                    }
                    else
                    {
                        Tracer.Error("In UpdateRule: could not find rule to udpate: " + newRule.Id);
                    }
                }
            }
            else
            {
                Tracer.Error(string.Format("Cannot set rule because the lock is invalid: lock:{0}, rule:{1}",
                                           key, newRule.Id));
            }

            if (found)
            {
                GenerateRuleEvent(newRule.Id, EWorkstationGroupsEvents.RuleChanged);
                UpdateFilters(newRule);
            }

            return found;
        }

        /// <summary>
        /// The rule is deleted under the rule lock before its event is raised. As a result,
        /// GenerateRuleEvent no longer finds it and sends a placeholder that carries only the id.
        /// After that, the rule is removed from every group filter.
        /// </summary>
        public virtual bool RemovePublicRule(LockId key, RuleId ruleId)
        {
            PublicRule rule = null;
            var found = false;

            lock (RuleLock)
            {
                if (!IsLocked(ruleId, key))
                {
                    Tracer.Error(string.Format("Cannot remove rule {0} because they key {1} is invalid", ruleId, key));
                    return false;
                }

                if (Rules.TryGetValue(ruleId, out rule))
                {
                    Tracer.Trace("Removed rule: " + ruleId);
                    Rules.Remove(ruleId);
                    found = true;
                }
                else
                {
                    Tracer.Error("In RemoveRule: Could not find rule to remove: " + ruleId);
                    return false;
                }
            }

            if (found && rule != null)
            {
                GenerateRuleEvent(rule.Id, EWorkstationGroupsEvents.RuleRemoved);
                RemoveRuleFromFilters(rule);
            }

            return found;
        }

        /// <summary>
        /// Which events reach a handler is decided by the group event manager from the mask given
        /// here.
        /// </summary>
        public virtual void SubscribeGroupEvents(EWorkstationGroupsEvents eventMask, GroupEventHandler handler)
        {
            GroupEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeGroupEvents(GroupEventHandler handler)
        {
            GroupEvents.UnsubscribeFromEvents(handler);
        }

        public virtual void SubscribeRuleEvents(EWorkstationGroupsEvents eventMask, RuleEventHandler handler)
        {
            RuleEvents.SubscribeToEvents(eventMask, handler);
        }

        public virtual void UnsubscribeRuleEvents(RuleEventHandler handler)
        {
            RuleEvents.UnsubscribeFromEvents(handler);
        }

        /// <summary>
        /// Subscribers are notified first. A save is queued only when the event mask shares a bit
        /// with GroupSaveEventMask.
        /// </summary>
        internal void GenerateGroupEvent(GroupEventArgs args)
        {
            PerformGroupEventNotification(args);

            if ((args.EventMask & GroupSaveEventMask) != 0)
            {
                SaveData();
            }
        }

        /// <summary>
        /// The subclass decides whether the key matches the lock currently held on the group or
        /// rule. Every removal or update in this class is refused when this returns false.
        /// </summary>
        protected abstract bool IsLocked(GroupId group, LockId key);
        protected abstract bool IsLocked(RuleId rule, LockId key);

        /// <summary>
        /// Inserts the group, or overwrites it by id, unless a sibling under the same parent
        /// already has the same name. Groups that descend from a product group get the
        /// core-installed clause added to each filter rule. The clause is added once, because rules
        /// that already contain it are skipped.
        /// </summary>
        protected bool AddGroup(Group group, WorkstationFilter filter)
        {
            if (IsGroupNameExists(group.Info))
            {
                return false;
            }
            lock (GroupLock)
            {
                Groups[group.Id] = group;
            }

            if (IsProductGroup(group))
            {
                if (filter != null && filter.Rules != null)
                {
                    foreach (var rule in filter.Rules)
                    {
                        // need to make sure not to add the same clause twice
                        if (!rule.Contains(CoreInstalledClause))
                        {
                            rule.Add(CoreInstalledClause);
                        }
                    }
                }
            }

            UpdateLocalVariables(filter);
            AddAllPublicRules(filter);
            return true;
        }

        protected static Tracing Tracer { get; set; }

        /// <summary>
        /// An empty hook, wired to GroupEvents.Notify in the constructor, so that subclasses can
        /// act when group handlers are notified.
        /// </summary>
        protected virtual void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
        }

        protected virtual void OnRuleCallback(IEnumerable<RuleEventHandler> handlers, RuleEventArgs args)
        {
        }

        /// <summary>
        /// Virtual, so that a subclass can change how group events are delivered. The save check in
        /// GenerateGroupEvent still runs afterwards.
        /// </summary>
        protected virtual void PerformGroupEventNotification(GroupEventArgs args)
        {
            GroupEvents.PerformNotification(args);
        }

        protected virtual void PerformRuleEventNotification(RuleEventArgs args)
        {
            RuleEvents.PerformNotification(args);
        }

        protected void GenerateGroupEvent(GroupId group, EWorkstationGroupsEvents eventMask)
        {
            var args = new GroupEventArgs(group, eventMask);
            GenerateGroupEvent(args);
        }

        /// <summary>
        /// If the rule is no longer registered, as after RemovePublicRule, the factory builds a
        /// blank public rule with the same id, so that handlers still receive a rule object.
        /// </summary>
        protected void GenerateRuleEvent(RuleId rule, EWorkstationGroupsEvents eventMask)
        {
            var publicRule = GetPublicRule(rule);
            if (publicRule == null)
            {
                publicRule = Factory.CreatePublicRule();
                ((PublicRuleBase)publicRule).SetRuleId(rule);
            }

            var args = new RuleEventArgs(publicRule, eventMask);

            PerformRuleEventNotification(args);

            if ((args.EventMask & RuleSaveEventMask) != 0)
            {
                SaveData();
            }
        }

        /// <summary>
        /// Combines several saves into one: while a save is queued or running, further requests are
        /// ignored. The queued save reads the state only when SaveToDisk runs, so the earlier
        /// changes are included in that save.
        /// </summary>
        private void SaveData()
        {
            if (!PersistingData)
            {
                PersistingData = true;

                ThreadPool.QueueUserWorkItem(SaveDataThreadHandler);
            }
        }

        /// <summary>
        /// Waits until PersistenceInterval has passed since the last save and then writes. For
        /// example, with a 30-second interval and the last save 10 seconds ago, it sleeps 20
        /// seconds. The finally block clears the flag even after a failure, so later events can
        /// queue a new save.
        /// </summary>
        private void SaveDataThreadHandler(object ignored)
        {
            try
            {
                var timeFromNow = LastPersisted + ServerConfig.Instance.GroupsManager.PersistenceInterval - DateTime.Now;
                if (timeFromNow.Ticks > 0)
                {
                    Thread.Sleep(timeFromNow);
                }

                SaveToDisk();
                LastPersisted = DateTime.Now;
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Handled ThreadAbortException while saving task data.");
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception while saving task data.", e);
            }
            finally
            {
                PersistingData = false;
            }
        }

        private bool SaveToDisk()
        {
            var success = false;
            // RestoreFromDisk uses the same path, so both sides must build the file name the same
            // way.
            var file = ServerConstants.ServerConfigPath + "UserGroups.bin";

            try
            {
                var fileInfo = new FileInfo(file);
                var tempFile = file + ".tmp";

                var persistentGroups = new List<Group>();
                // This loop reads Groups under the group lock.
                lock (GroupLock)
                {
                    foreach (var group in Groups.Values)
                    {
                        if (group.Info.Persistent &&
                            !IsProductGroup(group))
                        {
                            persistentGroups.Add(group);
                        }
                    }
                }

                Dictionary<RuleId, PublicRule> rules;
                lock (RuleLock)
                {
                    rules = new Dictionary<RuleId, PublicRule>(Rules);
                }

                Tracer.Trace("Saving user group data");
                // The rules dictionary is written first and the group list second. RestoreFromDisk
                // reads them back in this order.
                using (var stream = File.Create(tempFile))
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, rules);
                    formatter.Serialize(stream, persistentGroups);
                }

                // The data is written to a temporary file first, and then that file replaces the
                // existing one, or is moved into place when none exists. A failed write therefore
                // leaves the previous file unchanged.
                fileInfo.Refresh();
                if (fileInfo.Exists)
                {
                    File.Replace(tempFile, file, null);
                }
                else
                {
                    File.Move(tempFile, file);
                }

                Tracer.Trace(string.Format("Finished saving user group data, {0} group(s), {1} rule(s)", Groups.Count, Rules.Count));

                success = true;
            }
            catch (Exception e)
            {
                Tracer.Error("Error serializing user group data, data is not saved.", e);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// The file may be missing or unreadable. In both cases the finally block still adds the
        /// standard groups and attaches the runtime helpers to every clause. An unreadable file
        /// resets both registries to empty and is deleted.
        /// </summary>
        protected void RestoreFromDisk()
        {
            var file = ServerConstants.ServerConfigPath + "UserGroups.bin";

            try
            {
                var fileInfo = new FileInfo(file);
                if (!fileInfo.Exists)
                {
                    Tracer.Trace("No user group data is saved, aborting restore");
                    return;
                }

                Tracer.Trace("Restoring user group data");
                using (var stream = fileInfo.OpenRead())
                {
                    var formatter = new BinaryFormatter();
                    // Rules is replaced by the deserialized dictionary. RuleLock returns that
                    // dictionary, so from here on the lock object is the new instance.
                    Rules = (Dictionary<RuleId, PublicRule>)formatter.Deserialize(stream);
                    var restoredGroups = (List<Group>)formatter.Deserialize(stream);
                    Groups.Clear();

                    foreach (var group in restoredGroups)
                    {
                        // all persistent groups restored from disk are persistent
                        group.Info.Persistent = true;
                        // A duplicate id in the file makes Add throw. The catch block then
                        // discards everything that was restored.
                        Groups.Add(group.Id, group);
                    }
                }

                Tracer.Trace(string.Format("Finished restoring user group data, {0} group(s), {1} rule(s)", Groups.Count, Rules.Count));
            }
            catch (Exception e)
            {
                Tracer.Error("Error de-serializing user group data, file will be deleted.", e);
                Rules = new Dictionary<RuleId, PublicRule>();
                Groups = new Dictionary<GroupId, Group>();
                File.Delete(file);
            }
            finally
            {
                AddStandardGroups();
                UpdateAllStringHandlers();
            }
        }

        /// <summary>
        /// Walks up the chain of ancestors and returns true as soon as an ancestor's id text equals
        /// a loadin's product id. For example, a group under a product group X, whose id is that
        /// product's guid, is a product group. X itself has the managed workstations group as its
        /// parent, so X is not.
        /// </summary>
        private bool IsProductGroup(Group group)
        {
            var parent = group.Info.Parent;
            var visited = new HashSet<GroupId>();
            // The walk stops at a missing parent or at a parent met before.
            while (parent != null && visited.Add(parent))
            {
                foreach (var product in Loadins)
                {
                    if (product.ProductInfo.ProductId.ToString().Equals(parent.ToString()))
                    {
                        return true;
                    }
                }
                // GetGroupInfo also searches network discovery groups, so the walk can continue
                // through them.
                var parentInfo = GetGroupInfo(parent);
                parent = parentInfo == null ? null : parentInfo.Parent;
            }

            return false;
        }

        /// <summary>
        /// A group without a parent never clashes. Otherwise the name is compared exactly, with
        /// case, against the groups that have the same parent.
        /// </summary>
        private bool IsGroupNameExists(GroupInfo groupInfo)
        {
            var parentGroupId = groupInfo.Parent;
            if (parentGroupId == null)
            {
                return false;
            }

            var groupName = groupInfo.Name;
            var nameList = Groups.Values.Where(groups => groups.Info.Parent != null && groups.Info.Parent.Equals(parentGroupId) && groups.Info.Name.Equals(groupName)).Select(groups => groups.Info.Name).ToList();

            return nameList.Any();
        }

        /// <summary>
        /// Builds the managed workstations group, whose filter requires the core product, and the
        /// custom workstations group, which has an empty name and an empty filter. Then, for each
        /// loadin other than the core one, it builds a group whose id is the product's guid and
        /// whose filter requires both that product and the core product.
        /// </summary>
        private void AddStandardGroups()
        {
            CoreInstalledClause = Factory.CreateProductClause(CoreConstants.CoreLoadinProductId, EClauseOperations.EqualTo);
            var filter = Factory.CreateFilter();
            var rule = Factory.CreateRule();
            rule.Add(CoreInstalledClause);
            filter.AddRule(rule);

            var managedWksGroupName = ConsoleResourceMgr.GetString("tag_wn_ManagedWorkstationsNodeName");

            var groupInfo = FilterFactory.CreateGroup(ManagedWorkstationsGroupId, null, managedWksGroupName, filter);
            groupInfo.Persistent = false;
            var group = new Group(groupInfo);
            AddGroup(group, filter);

            filter = Factory.CreateFilter();
            groupInfo = FilterFactory.CreateGroup(CustomWorkstationsGroupId, null, string.Empty, filter);
            groupInfo.Persistent = false;
            group = new Group(groupInfo);
            AddGroup(group, filter);

            // Loadins is null during the constructor's restore, so only the two fixed groups are
            // created until Initialize supplies the loadins.
            if (Loadins == null)
            {
                return;
            }

            foreach (var product in Loadins)
            {
                if (product.ProductInfo.ProductId == CoreConstants.CoreLoadinProductId)
                {
                    continue;
                }

                // create and add the standard product group
                var productGroupName = product.ProductInfo.DisplayName;

                ProductId pid = product.ProductInfo.ProductId;
                var productGroupId = new GroupId(pid.Guid);

                // add this product to the managed group
                filter = Factory.CreateFilter();
                rule = Factory.CreateRule();
                var productClause = Factory.CreateProductClause(product.ProductInfo.ProductId, EClauseOperations.EqualTo);
                rule.Add(productClause);
                rule.Add(CoreInstalledClause);
                filter.AddRule(rule);

                groupInfo = FilterFactory.CreateGroup(productGroupId, ManagedWorkstationsGroupId, productGroupName, filter);
                groupInfo.Persistent = false;
                // Product groups go through the GroupInfo overload. On a later run, ids that
                // already exist are skipped, and newly added groups raise GroupAdded.
                AddGroup(groupInfo);
            }
        }

        /// <summary>
        /// Compares case-insensitively under the current culture and stops at the first match.
        /// </summary>
        private bool RuleNamesAlreadyExist(string sRuleName)
        {
            var bRuleNameExists = false;

            foreach (var rule in Rules.Values)
            {
                if (rule.Name.Equals(sRuleName, StringComparison.CurrentCultureIgnoreCase))
                {
                    bRuleNameExists = true;
                    break;
                }
            }

            return bRuleNameExists;
        }

        /// <summary>
        /// Walks the tree depth-first, adding each parent before its children, so the list runs
        /// from parent to child. The caller must hold the group lock, because Groups is enumerated
        /// here.
        /// </summary>
        private void RemoveGroupAndChildren(GroupId parent, List<GroupId> groupsToRemove)
        {
            groupsToRemove.Add(parent);

            foreach (var item in Groups.Values)
            {
                if (item.Info.Parent == parent)
                {
                    RemoveGroupAndChildren(item.Id, groupsToRemove);
                }
            }
        }

        /// <summary>
        /// Each group is checked for the rule twice, once among its preconditions and once among
        /// its rules. The HashSet gives a group one GroupFilterChanged event even when both checks
        /// match. The events are raised only after the group lock is released.
        /// </summary>
        private void RemoveRuleFromFilters(Rule rule)
        {
            var affectedGroupIds = new HashSet<GroupId>();

            lock (GroupLock)
            {
                foreach (var group in Groups.Values)
                {
                    if (group.Filter.ContainsPrecondition(rule))
                    {
                        group.Filter.RemovePrecondition(rule);
                        affectedGroupIds.Add(group.Id);
                    }

                    if (group.Filter.ContainsRule(rule))
                    {
                        group.Filter.RemoveRule(rule);
                        affectedGroupIds.Add(group.Id);
                    }
                }
            }

            foreach (var group in affectedGroupIds)
            {
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }
        }

        /// <summary>
        /// Works like RemoveRuleFromFilters, but each stored copy is replaced with the updated rule
        /// instead of removed, and each group that changes gets one GroupFilterChanged event.
        /// </summary>
        private void UpdateFilters(Rule rule)
        {
            var affectedGroupIds = new HashSet<GroupId>();

            lock (GroupLock)
            {
                foreach (var group in Groups.Values)
                {
                    if (group.Filter.ContainsPrecondition(rule))
                    {
                        group.Filter.UpdatePrecondition(rule);
                        affectedGroupIds.Add(group.Id);
                    }

                    if (group.Filter.ContainsRule(rule))
                    {
                        group.Filter.UpdateRule(rule);
                        affectedGroupIds.Add(group.Id);
                    }
                }
            }

            foreach (var group in affectedGroupIds)
            {
                GenerateGroupEvent(group, EWorkstationGroupsEvents.GroupFilterChanged);
            }
        }

        /// <summary>
        /// Gives every restored filter clause and every restored rule clause the current
        /// display-string handler, task processor and data store.
        /// </summary>
        private void UpdateAllStringHandlers()
        {
            foreach (var item in Groups.Values)
            {
                UpdateLocalVariables(item.Filter);
            }

            foreach (var item in Rules.Values)
            {
                UpdateLocalVariables(item);
            }
        }

        private void UpdateLocalVariables(WorkstationFilter filter)
        {
            foreach (var item in filter.Rules)
            {
                UpdateLocalVariables(item);
            }

            foreach (var item in filter.Preconditions)
            {
                UpdateLocalVariables(item);
            }
        }

        private void UpdateLocalVariables(Rule rule)
        {
            foreach (var item in rule)
            {
                UpdateLocalVariables(item);
            }
        }

        /// <summary>
        /// Only the first branch whose type matches is applied. If the clause compares against
        /// another clause, the call recurses into it, so nested clause chains are wired as well.
        /// </summary>
        private void UpdateLocalVariables(Clause clause)
        {
            if (clause is StringClause clauseString)
            {
                clauseString.DisplayStringHandler = DisplayStringHandler;
            }
            else if (clause is TaskProcessorClause taskClause)
            {
                taskClause.TaskProcessor = FilterFactory.TaskProcessor;
            }
            else if (clause is LogEventClause logClause)
            {
                logClause.DataStore = FilterFactory.DataStore;
            }

            var c = clause.CompareValue as Clause;
            if (c != null)
            {
                UpdateLocalVariables(c);
            }
        }

        /// <summary>
        /// Registers every public rule found among the filter's rules and preconditions.
        /// AddPublicRule rejects ids that are already registered, so an existing registry entry is
        /// kept over the filter's copy. Each rule that is added raises RuleAdded.
        /// </summary>
        private void AddAllPublicRules(WorkstationFilter filter)
        {
            Tracer.Trace("Automatically filter public rules");
            foreach (var item in filter.Rules)
            {
                var r = item as PublicRule;
                if (r != null)
                {
                    AddPublicRule(r);
                }
            }

            foreach (var item in filter.Preconditions)
            {
                var r = item as PublicRule;
                if (r != null)
                {
                    AddPublicRule(r);
                }
            }

            Tracer.Trace("Finished automatically filter public rules");
        }

        /// <summary>
        /// Inserts the rule or overwrites it by id, and attaches the runtime helpers to its clauses
        /// while the rule lock is still held.
        /// </summary>
        private void AddNewRule(PublicRule rule)
        {
            lock (RuleLock)
            {
                Rules[rule.Id] = rule;
                UpdateLocalVariables(rule);
            }
        }

        /// <summary>
        /// Sets the parent of a group with no parent to the custom workstations group. The
        /// GroupInfo passed in is changed in place.
        /// </summary>
        private void ValidateGroupParent(GroupInfo groupInfo)
        {
            if (groupInfo.Parent == null)
            {
                groupInfo.Parent = CustomWorkstationsGroupId;
            }
        }

        /// <summary>
        /// Factory returns this same object unless a subclass overrides Factory.
        /// </summary>
        public GroupManagerFactoryBase FilterFactory
        {
            get;
            protected set;
        }

        /// <summary>
        /// The save handler uses this time to work out how long to wait before the next write.
        /// </summary>
        private DateTime LastPersisted
        {
            get;
            set;
        }

        /// <summary>
        /// True from the moment a save is queued until its handler finishes.
        /// </summary>
        private bool PersistingData
        {
            get;
            set;
        }

        /// <summary>
        /// Events matching this mask queue a save. Visibility changes are not in it.
        /// </summary>
        private EWorkstationGroupsEvents GroupSaveEventMask
        {
            get;
            set;
        }

        /// <summary>
        /// GroupNameChanged is also included here, so a rule event carrying that bit queues a save
        /// as well.
        /// </summary>
        private EWorkstationGroupsEvents RuleSaveEventMask
        {
            get;
            set;
        }

        private GetDisplayStringDelegate DisplayStringHandler
        {
            get;
            set;
        }

        private NetworkGroupsHelper NetGroupHelper
        {
            get;
            set;
        }

        private GroupContentManager ContentManager
        {
            get;
            set;
        }

        public DataStoreAccessHelper DataStore
        {
            get; set;
        }

        /// <summary>
        /// The lock object is whichever dictionary Groups holds when the lock is taken. Replacing
        /// Groups, as RestoreFromDisk does, changes which object is locked.
        /// </summary>
        protected object GroupLock
        {
            get { return Groups; }
        }

        protected Dictionary<GroupId, Group> Groups
        {
            get;
            set;
        }

        protected Dictionary<GroupId, LockId> LockedGroups
        {
            get;
            set;
        }

        protected GroupEventManager<GroupEventArgs, GroupEventHandler> GroupEvents
        {
            get;
            set;
        }

        /// <summary>
        /// Like GroupLock, this follows the current Rules dictionary, so assigning a new dictionary
        /// changes the lock object.
        /// </summary>
        protected object RuleLock
        {
            get { return Rules; }
        }

        protected Dictionary<RuleId, PublicRule> Rules
        {
            get;
            set;
        }

        protected Dictionary<RuleId, LockId> LockedRules
        {
            get;
            set;
        }

        protected GroupEventManager<RuleEventArgs, RuleEventHandler> RuleEvents
        {
            get;
            set;
        }

        protected GroupId ManagedWorkstationsGroupId
        {
            get;
            set;
        }

        protected GroupId CustomWorkstationsGroupId
        {
            get;
            set;
        }

        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        private List<Loadin> Loadins { get; set; }
        /// <summary>
        /// AddGroup appends this clause to the rules of product-descendant groups, and product
        /// group filters pair it with the product clause.
        /// </summary>
        private Clause CoreInstalledClause { get; set; }
    }
}
