/*
 * Extends the workstation groups proxy with a per-group cache of GroupInfo and with locally built
 * network-discovery groups. GetGroupInfo reads the cache, OnGroupCallback invalidates entries as
 * group events arrive, and SyncListCallback replays the whole group list as synthetic events on a
 * thread-pool thread. The cache is shared by these paths and is touched only under cacheLock,
 * while remote fetches and event generation run outside the lock.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Groups;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;
using System.Threading;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class GroupsManager : WorkstationGroupsManagerProxy
    {
        protected CoreServiceClient CoreClient
        {
            get;
            set;
        }

        /// <summary>
        /// An absent key means the group was never seen or was deleted. A null value means the
        /// group is known but must be fetched again. A non-null value holds usable details.
        /// </summary>
        protected Dictionary<GroupId, GroupInfo> GroupCache
        {
            get;
            set;
        }

        private readonly object cacheLock = new object();

        internal GroupsManager(CoreServiceClient coreClient, GetDisplayStringDelegate displayStringHandler)
          : base(coreClient, "GroupsManager.svc", coreClient.TaskProcessor, coreClient.CreateDataStoreAccessHelper(false), displayStringHandler, new Tracing("CoreServiceClient", "GroupsManager"))
        {
            CoreClient = coreClient;
            GroupCache = new Dictionary<GroupId, GroupInfo>();
        }

        public GroupInfo CreateGroup(GroupId parent, string groupName, WorkstationFilter filter)
        {
            return GroupFactory.CreateGroup(parent, groupName, filter);
        }

        public override GroupInfo GetGroupInfo(GroupId group)
        {
            // Names starting with LDAP or Network are rebuilt locally on every call and never
            // enter the cache.
            if (IsNetworkDiscoveryGroup(group))
            {
                return BuildDiscoveryGroup(group);
            }

            GroupInfo cachedGroup;
            bool isCached;
            lock (cacheLock)
            {
                isCached = GroupCache.TryGetValue(group, out cachedGroup);
            }
            // A null entry forces a refetch, as a missing key does. The fetch runs without the
            // lock, so two threads may both fetch, and the later store wins.
            if (isCached)
            {
                if (cachedGroup == null)
                {
                    cachedGroup = base.GetGroupInfo(group);
                    lock (cacheLock)
                    {
                        GroupCache[group] = cachedGroup;
                    }
                    return cachedGroup;
                }
                return cachedGroup;
            }
            
            // A null result is stored as well, which leaves the entry stale so the next call
            // fetches again.
            cachedGroup = base.GetGroupInfo(group);
            lock (cacheLock)
            {
                GroupCache[group] = cachedGroup;
            }
            return cachedGroup;
        }

        public void SendFakeGroupEvents()
        {
            // Returns at once. The configured delay is boxed as the work item state and must be an
            // int for the cast in SyncListCallback.
            ThreadPool.QueueUserWorkItem(new WaitCallback(SyncListCallback), ConsoleConfig.DelayBetweenSynchronizeNotification);
        }

        protected override void OnGroupCallback(IEnumerable<GroupEventHandler> handlers, GroupEventArgs args)
        {
            GroupId groupId = args.AffectedGroup;
            var eventType = args.EventMask;

            // The cache is updated before the base callback runs. The checks apply in order, so
            // with GroupDeleted|GroupRenamed the entry is first removed and then set back to null,
            // leaving the key present.
            lock (cacheLock)
            {
                // if a group gets added, flush the cache for that group
                if ((eventType & EWorkstationGroupsEvents.GroupAdded) != 0)
                {
                    // Setting null instead of removing keeps the key, so SyncListCallback later
                    // reports ContentChanged for it rather than GroupAdded.
                    GroupCache[groupId] = null;
                }

                // if a group gets deleted, remove it from the cache
                if ((eventType & EWorkstationGroupsEvents.GroupDeleted) != 0)
                {
                    GroupCache.Remove(groupId);
                }

                // if group details change, flush the cache
                if (((eventType & EWorkstationGroupsEvents.GroupContentChanged) != 0)
                    || ((eventType & EWorkstationGroupsEvents.GroupRenamed) != 0)
                    || ((eventType & EWorkstationGroupsEvents.WorkstationChanged) != 0))
                {
                    GroupCache[groupId] = null;
                }
            }

            base.OnGroupCallback(handlers, args);
        }

        /// <summary>
        /// Each group from GetAllGroups is reported as ContentChanged if its key is cached (even
        /// when null) and as GroupAdded otherwise. GroupDeleted is then reported for each cached
        /// key not in that list, except discovery groups. The method sleeps after every group and
        /// every cached key, skipped keys included: 10 groups and 12 keys at 50 ms take about 1.1
        /// s.
        /// </summary>
        private void SyncListCallback(object delay)
        {
            try
            {
                List<GroupId> fakedGroups = new List<GroupId>();
                // A non-int state throws InvalidCastException here, which the general catch
                // traces.
                int sleepFor = (int) delay;

                foreach (GroupId groupId in GetAllGroups())
                {
                    bool isCached;
                    lock (cacheLock)
                    {
                        isCached = GroupCache.ContainsKey(groupId);
                    }
                    if (isCached)
                    {
                        GenerateGroupEvent(groupId, EWorkstationGroupsEvents.GroupContentChanged);
                        fakedGroups.Add(groupId);
                    }
                    else
                    {
                        GenerateGroupEvent(groupId, EWorkstationGroupsEvents.GroupAdded);
                        fakedGroups.Add(groupId);
                    }

                    Thread.Sleep(sleepFor);
                }

                List<GroupId> cachedIds;
                lock (cacheLock)
                {
                    // Keys are copied under the lock so the dictionary is not enumerated while
                    // callbacks change it.
                    cachedIds = new List<GroupId>(GroupCache.Keys);
                }
                foreach (GroupId oldGroupId in cachedIds)
                {
                    if (!fakedGroups.Contains(oldGroupId) && !IsNetworkDiscoveryGroup(oldGroupId))
                    {
                        GenerateGroupEvent(oldGroupId, EWorkstationGroupsEvents.GroupDeleted);
                    }
                    Thread.Sleep(sleepFor);
                }
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Group synchronization thread is being aborted");
            }
            catch (Exception ex)
            {
                Tracer.Error("Unhandled exception while synchronizing groups list, groups may not be in sync", ex);
            }
        }

        /// <summary>
        /// Decides by the GroupId's string form, matching either prefix case-insensitively under
        /// the current culture.
        /// </summary>
        private bool IsNetworkDiscoveryGroup(GroupId group)
        {
            string groupName = group.ToString();
            return groupName.StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase) 
                || groupName.StartsWith("Network", StringComparison.CurrentCultureIgnoreCase);
        }

        private GroupInfo BuildDiscoveryGroup(GroupId group)
        {
            WorkstationFilter filter = Factory.CreateFilter();

            string groupName = group.ToString();
            string displayName = string.Empty;

            // The name needs a '/' after the prefix, or indexing [1] throws. Only the second
            // segment is used, so "Network/corp/x" gives CORP.
            if (groupName.StartsWith("Network", StringComparison.CurrentCultureIgnoreCase))
            {
                displayName = groupName.Split('/')[1].ToUpper();

                // The same display name is tested twice, once against the DomainDns status item
                // and once against WorkgroupNetBios, ignoring case both times.
                StatusItemId networkDomainItemId = new StatusItemId(
                    ObvilixCoreConstants.CoreLoadinProductId,
                    "DomainDns");
                Rule networkDomainRule = CoreClient.GroupsManager.Factory.CreateRule();
                networkDomainRule.Add(
                    CoreClient.GroupsManager.Factory.CreateStringClause(
                        networkDomainItemId,
                        EClauseOperations.Equals,
                        displayName,
                        EStringCompareOptions.IgnoreCaseString));
                filter.AddRule(networkDomainRule);


                networkDomainItemId = new StatusItemId(
                    ObvilixCoreConstants.CoreLoadinProductId,
                    "WorkgroupNetBios");
                networkDomainRule = CoreClient.GroupsManager.Factory.CreateRule();
                networkDomainRule.Add(
                    CoreClient.GroupsManager.Factory.CreateStringClause(
                        networkDomainItemId,
                        EClauseOperations.Equals,
                        displayName,
                        EStringCompareOptions.IgnoreCaseString));
                filter.AddRule(networkDomainRule);
            }

            // Selects workstations whose IsDiscovered item is true. A name shorter than five
            // characters makes the Substring below throw, while "LDAP/OU=Sales" displays as
            // OU=Sales.
            if (groupName.StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase))
            {
                StatusItemId discoveredItemId = new StatusItemId(
                    ObvilixCoreConstants.CoreLoadinProductId,
                    "IsDiscovered");

                Rule discoveredRule = CoreClient.GroupsManager.Factory.CreateRule();
                discoveredRule.Add(
                    CoreClient.GroupsManager.Factory.CreateBoolClause(
                    discoveredItemId,
                    EClauseOperations.Equals,
                    true));
                filter.AddRule(discoveredRule);

                displayName = groupName.Substring(5); //strip out leading "LDAP/" part
            }

            return CreateCustomGroupInfo(group, null, displayName, filter);
        }
    }
}
