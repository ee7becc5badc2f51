using System;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public static class PolicyGroupManager
    {
        /// <summary>
        /// Policy Group with name Policy will be created or will be renamed based on what are the criteriea given for this group in case of duplicate name
        /// and  Policy Id.
        /// 1) If neither policy name nor Id exist:
        /// 	 Group under policy name will be added
        /// 2) If both Policy name and id exist:
        /// 	Do nothing
        ///	3) If policy id exist but Policy name do not exist:
        /// 	 Rename exising policy Group to new Group name (policy name)
        /// 4) Id policy name exist but policy Id do not exist:
        /// 	 Rename existing policy group to UnknownPolicy[X]
        /// 5) If both policy name and policy ids are different but sequenceid are same:
        /// 	Delete existiing Policy Group and then add new policy group
        /// </summary>
        /// <param name="groupManager">Group Manager of Console</param>
        /// <param name="policy">Policy which is to created</param>
        public static void CreatePolicyGroupIfRequired(IWorkstationGroupsManager groupManager, Policy policy)
        {
            GroupId grpId;
            // The lookup is by name only. When the visible group exists, this returns early and
            // the hidden group is not checked or created either.
            if (IsGroupExist(groupManager, policy.Name, out grpId))
            {
                return;
            }
            WorkstationFilter filter = groupManager.Factory.CreateFilter();

            Rule rule = groupManager.Factory.CreateRule();
            // The visible group holds workstations whose policy id equals this policy's id and
            // which have bit 6 set in their status flags.
            rule.Add(groupManager.Factory.CreateIntClause(PowerSaveConstants.sidPsPolicyId, EClauseOperations.Equals, policy.Id));
            rule.Add(new BitClause(PowerSaveConstants.sidPsStatusFlags, EBitClauseOperations.Set, 6));
            filter.AddRule(rule);

            GroupInfo groupInfo = null;

            // Create subgroup under PS licensed group.
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId, policy.Name, filter);
            groupInfo.GroupIconTag = "Policy";
            groupManager.AddGroup(groupInfo);

            CreateHiddenPolicyGroupIfRequired(groupManager, policy);
        }

        /// <summary>
        /// The hidden group "PSHPPG-&lt;id&gt;" holds online workstations (status 2) on this policy
        /// whose recorded timestamp differs from the policy's, i.e. the ones needing a resync.
        /// </summary>
        private static void CreateHiddenPolicyGroupIfRequired(IWorkstationGroupsManager groupManager, Policy policy)
        {
            GroupId grpId;
            if (IsGroupExist(groupManager, "PSHPPG-" + policy.Id.ToString(), out grpId))
            {
                return;
            }
            WorkstationFilter filter = groupManager.Factory.CreateFilter();

            Rule rule = groupManager.Factory.CreateRule();
            rule.Add(groupManager.Factory.CreateIntClause(PowerSaveConstants.sidPsPolicyId, EClauseOperations.Equals, policy.Id));
            // The filter captures the policy timestamp at creation time, so the group must be
            // rebuilt whenever the timestamp changes.
            rule.Add(groupManager.Factory.CreateIntClause(PowerSaveConstants.sidPsPolicyTimeStamp, EClauseOperations.NotEqual, policy.Timestamp));
            rule.Add(groupManager.Factory.CreateIntClause(PowerSaveConstants.sidOnlineOfflineStatus, EClauseOperations.Equals, 2));
            rule.Add(new BitClause(PowerSaveConstants.sidPsStatusFlags, EBitClauseOperations.Set, 6));
            filter.AddRule(rule);

            GroupInfo groupInfo = null;

            // Create subgroup under PS licensed group.
            groupInfo = groupManager.Factory.CreateProductGroup(PowerSaveConstants.ProductId, "PSHPPG-" + policy.Id.ToString(), filter);
            groupInfo.Name = "PSHPPG-" + policy.Id.ToString();
            groupInfo.Visible = false;
            groupManager.AddGroup(groupInfo);
        }

        /// <summary>
        /// Only direct children of the PowerSave group are searched, using a case-sensitive name
        /// comparison; the first match wins. With no match, groupId stays null.
        /// </summary>
        public static bool IsGroupExist(IWorkstationGroupsManager groupManager, string groupName, out GroupId groupId)
        {
            groupId = null;
            bool retVal = false;
            foreach (GroupId grpId in groupManager.GetGroupChildren(PowerSaveConstants.powerSaveGroupId))
            {
                GroupInfo grpInfo = groupManager.GetGroupInfo(grpId);
                if (grpInfo.Name.Equals(groupName))
                {
                    groupId = grpId;
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Rebuilding is done by removing and then re-creating the group, which picks up the new
        /// timestamp in the filter.
        /// </summary>
        public static void UpdateHiddenPolicyGroupFilter(IWorkstationGroupsManager groupManager, Policy policy)
        {
            RemoveHiddenPolicyGroup(groupManager, policy);
            CreateHiddenPolicyGroupIfRequired(groupManager, policy);
        }

        /// <summary>
        /// Fully Remove PolicyGroup
        /// </summary>
        /// <param name="lckid"></param>
        /// <param name="groupManager"></param>
        /// <param name="policy"></param>
        public static void RemovePolicyGroup(LockId lckid, IWorkstationGroupsManager groupManager, Policy policy)
        {
            GroupId grpId;
            // If the visible group is missing, the hidden group is left in place as well.
            if (false == IsGroupExist(groupManager, policy.Name, out grpId))
            {
                return;
            }
            groupManager.RemoveGroup(lckid, grpId);
            RemoveHiddenPolicyGroup(groupManager, policy);
        }

        public static void RemoveHiddenPolicyGroup(IWorkstationGroupsManager groupManager, Policy policy)
        {
            GroupId grpId;
            if (false == IsGroupExist(groupManager, "PSHPPG-" + policy.Id.ToString(), out grpId))
            {
                return;
            }
            LockId lockid = groupManager.Lock(grpId);
            groupManager.RemoveGroup(lockid, grpId);
            groupManager.Unlock(lockid, grpId);
        }
    }
}
