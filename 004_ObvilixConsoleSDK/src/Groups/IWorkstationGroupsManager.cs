/*
 * Loadins read and change workstation groups through this interface. GetAllGroups and
 * GetGroupChildren give ids, and GetGroupInfo and GetGroupContents then read one group.
 * SetGroupInfo and RemoveGroup need the LockId that Lock returned for that group, and the same key
 * goes back to Unlock.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The workstation groups: their definitions, children, contents and change events. A group is
    /// locked before it is changed or removed.
    /// </summary>
    public interface IWorkstationGroupsManager
    {
        GroupManagerFactory Factory { get; }

        bool AddGroup(GroupInfo groupInfo);

        bool RemoveGroup(LockId key, GroupId group);

        List<GroupId> GetAllGroups();

        List<GroupId> GetAllGroups(WorkstationId workstation);

        List<GroupId> GetGroupChildren(GroupId parent);

        GroupInfo GetGroupInfo(GroupId group);

        bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo);

        GroupContents GetGroupContents(GroupId group);

        LockId Lock(GroupId group);

        bool Unlock(LockId key, GroupId group);

        /// <summary>
        /// eventMask is a bitwise combination of EWorkstationGroupsEvents; for example, Added |
        /// Deleted is 0x003.
        /// </summary>
        void SubscribeGroupEvents(EWorkstationGroupsEvents eventMask, GroupEventHandler handler);

        void UnsubscribeGroupEvents(GroupEventHandler handler);
    }

    public delegate void GroupEventHandler(object sender, GroupEventArgs args);

    public delegate void RuleEventHandler(object sender, RuleEventArgs args);
}
