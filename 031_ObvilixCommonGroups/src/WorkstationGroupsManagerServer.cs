/*
 * Serves groups and rules to consoles over WCF on top of the base manager. It adds three things:
 * locks taken by consoles, a one-time import of an older console's groups file, and publishing of
 * change events. One instance serves every call, and calls may run at the same time. Groups and
 * rules have separate lock managers. A console takes a key from Lock, keeps it alive with
 * RefreshLock and returns it with Unlock, while the protected IsLocked overloads say whether one
 * given key holds an item. Change callbacks from the base class reach local handlers first and
 * then go out through OnEvent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Groups.Upgrade;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// The server's groups manager, hosted as GroupsManager.svc. Group and rule events go to local
    /// subscribers and are published to the consoles; locks taken by consoles expire unless they
    /// are kept alive.
    /// </summary>
    [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class WorkstationGroupsManagerServer : WorkstationGroupsManagerBase, IGroupsManagerContract, IWorkstationGroupsManager, IEventPublisher
    {
        /// <summary>
        /// The user groups file of an older console, as the upgrade tool leaves it in the server's
        /// upgrade folder.
        /// </summary>
        private static string OldUserGroupsFile
        {
            // Plain concatenation adds no separator between the config path and the upgrade folder
            // name, so any separator there comes from the constants themselves.
            get { return ServerConstants.ServerConfigPath + ServerConstants.UpgradeDirName + "\\UserDefinedGroups.bin2"; }
        }

        private RemoteLockManager<GroupId> GroupLockManager { get; set; }

        private RemoteLockManager<RuleId> RuleLockManager { get; set; }

        public WorkstationGroupsManagerServer(ICoreServer coreServer, GetDisplayStringDelegate displayStringHandler)
            : base(coreServer, displayStringHandler)
        {
            // Both managers take the same configured keep-alive period, so group and rule locks
            // held by one console expire on the same schedule.
            GroupLockManager = new RemoteLockManager<GroupId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
            RuleLockManager = new RemoteLockManager<RuleId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
        }

        /// <summary>
        /// After the product groups are added, the groups of an older console's file are taken
        /// over once, and the file is deleted.
        /// </summary>
        public override void Initialize(List<Loadin> loadins)
        {
            base.Initialize(loadins);

            // The import runs only while the old file exists, and UpgradeUserGroups deletes it, so
            // a later start skips the import.
            if (File.Exists(OldUserGroupsFile))
            {
                UpgradeUserGroups();
            }
        }

        /// <summary>
        /// Reads the groups file again, e.g. after another process changed it.
        /// </summary>
        public void ReloadGroups()
        {
            RestoreFromDisk();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            GroupLockManager.Dispose();
            RuleLockManager.Dispose();
        }

        private void UpgradeUserGroups()
        {
            try
            {
                UserGroupsUpgrade upgrade;
                using (var stream = File.OpenRead(OldUserGroupsFile))
                {
                    List<PublicRule> existingRules;
                    // The rules are copied under RuleLock because calls run concurrently on the
                    // single instance, so the upgrade reads a fixed copy rather than the live map.
                    lock (RuleLock)
                    {
                        existingRules = Rules.Values.ToList();
                    }
                    // The file stream is closed as soon as the upgrade object has been built,
                    // before any rule or group is added.
                    upgrade = new UserGroupsUpgrade(stream, FilterFactory, existingRules);
                }

                foreach (PublicRule rule in upgrade.Rules)
                {
                    AddPublicRule(rule);
                }

                foreach (Group group in upgrade.Groups)
                {
                    AddGroup(group.Info);
                }

                // A partial upgrade keeps whatever was restored and only logs a warning; the file
                // is still deleted below.
                if (!upgrade.DidRestoreAll)
                {
                    Tracer.Warning("Not every group or rule of the old user groups file could be upgraded");
                }
                Tracer.Trace(string.Format("Upgraded {0} group(s) and {1} rule(s) from {2}", upgrade.Groups.Count, upgrade.Rules.Count, OldUserGroupsFile));
            }
            catch (Exception e)
            {
                // Any failure while reading the file or adding its rules and groups is logged and
                // swallowed, so Initialize carries on.
                Tracer.Error("Error upgrading the old user groups file", e);
            }

            // The file is deleted whether or not the upgrade succeeded, so a file that failed once
            // is not tried again.
            File.Delete(OldUserGroupsFile);
        }

        #region IGroupsManagerContract Members

        public WcfGroupContents GetWcfGroupContents(GroupId group)
        {
            // The base's contents are returned only when they are a WcfGroupContents; any other
            // kind reaches the caller as null.
            return GetGroupContents(group) as WcfGroupContents;
        }

        public LockId Lock(GroupId group)
        {
            return GroupLockManager.Lock(group);
        }

        public bool IsLocked(GroupId group)
        {
            // Reports whether any lock touches the group, whoever holds it; the protected overload
            // further down checks one key instead.
            return GroupLockManager.IsAnyPartLocked(group);
        }

        public bool Unlock(LockId key, GroupId group)
        {
            return GroupLockManager.Unlock(key, group);
        }

        public LockId Lock(RuleId rule)
        {
            return RuleLockManager.Lock(rule);
        }

        public bool IsLocked(RuleId rule)
        {
            return RuleLockManager.IsAnyPartLocked(rule);
        }

        public bool Unlock(LockId key, RuleId rule)
        {
            return RuleLockManager.Unlock(key, rule);
        }

        /// <summary>
        /// A key of either kind is kept alive.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            // A key does not say whether it locks a group or a rule, so both managers are asked to
            // refresh it. The result is true even when neither manager knows the key.
            GroupLockManager.RefreshLock(key);
            RuleLockManager.RefreshLock(key);
            return true;
        }

        #endregion

        protected override bool IsLocked(GroupId group, LockId key)
        {
            // Unlike the public IsLocked, this answers whether this particular key holds the
            // group.
            return GroupLockManager.IsLocked(key, group);
        }

        protected override bool IsLocked(RuleId rule, LockId key)
        {
            return RuleLockManager.IsLocked(key, rule);
        }

        #region Events

        public event Action<object, PublishedEventArgs> OnEvent;

        /// <summary>
        /// Local subscribers whose mask matches are called first; then the event is published to
        /// the consoles, membership changes with the joining and leaving workstations.
        /// </summary>
        protected override void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            // Local handlers run synchronously before publishing, so an exception from one of them
            // propagates and the consoles get no event.
            foreach (GroupEventHandler handler in handlers)
            {
                handler(this, args);
            }

            // Copying the delegate first means a subscriber that leaves between the null check and
            // the call cannot cause a NullReferenceException.
            Action<object, PublishedEventArgs> onEvent = OnEvent;
            if (onEvent != null)
            {
                var info = new ServerEventInfo();
                info["group"] = args.AffectedGroup.ToString();
                // The mask is sent as its integer value under the key type; rule events send
                // theirs under the key mask instead.
                info["type"] = (int)args.EventMask;

                string name = "GroupManager/Group";
                // For example, a membership change with two workstations joining and none leaving
                // goes out as GroupManager/GroupMembership, with their two guids under joining and
                // an empty leaving list.
                if (args.IsMembershipChangedEvent)
                {
                    info.Put(args.WorkstationsJoining.Select(w => w.guid), "joining");
                    info.Put(args.WorkstationsLeaving.Select(w => w.guid), "leaving");
                    name = "GroupManager/GroupMembership";
                }
                onEvent(this, new PublishedEventArgs(name, info));
            }
        }

        protected override void OnRuleCallback(IEnumerable<RuleEventHandler> handlers, RuleEventArgs args)
        {
            foreach (RuleEventHandler handler in handlers)
            {
                handler(this, args);
            }

            Action<object, PublishedEventArgs> onEvent = OnEvent;
            if (onEvent != null)
            {
                var info = new ServerEventInfo();
                // The rule is named by its Id as a string, whereas the group above is named by the
                // whole id's ToString.
                info["rule"] = args.AffectedRule.Id.ToString();
                info["mask"] = (int)args.EventMask;
                onEvent(this, new PublishedEventArgs("GroupManager/Rule", info));
            }
        }

        #endregion
    }
}
