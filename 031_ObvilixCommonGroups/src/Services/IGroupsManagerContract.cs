/*
 * Defines the WCF operations through which groups and public rules are listed, read, created,
 * changed and removed. The LockId that Lock returns for a group or a rule is the key that the
 * changing operations take, along with Unlock and RefreshLock. The known-type attributes let the
 * data contract serializer accept the filter, rule and clause subtypes that group and rule data
 * carry in place of their base types. A new subtype sent through this contract needs its own
 * attribute here.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// GroupsManager.svc: consoles read and change the server's workstation groups and public
    /// rules, lock them while they edit, and read a group's contents. Operations of one name take
    /// a Name of their own, since a contract holds each name once. Groups carry filters, rules and
    /// clauses of the types listed as known types.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Groups")]
    [ServiceKnownType(typeof(WorkstationListFilter))]
    [ServiceKnownType(typeof(RuleDefinition))]
    [ServiceKnownType(typeof(PublicRuleBase))]
    [ServiceKnownType(typeof(StaticRule))]
    [ServiceKnownType(typeof(BoolClause))]
    [ServiceKnownType(typeof(IntClause))]
    [ServiceKnownType(typeof(DecimalClause))]
    [ServiceKnownType(typeof(StringClause))]
    [ServiceKnownType(typeof(RegExpClause))]
    [ServiceKnownType(typeof(VersionClause))]
    [ServiceKnownType(typeof(DateTimeClause))]
    [ServiceKnownType(typeof(ProductClause))]
    [ServiceKnownType(typeof(CoreProductClause))]
    [ServiceKnownType(typeof(PowerSaveProductClause))]
    [ServiceKnownType(typeof(NotClause))]
    [ServiceKnownType(typeof(LogEventClause))]
    [ServiceKnownType(typeof(TaskIdClause))]
    [ServiceKnownType(typeof(ActionIdClause))]
    [ServiceKnownType(typeof(WorkstationTaskStateClause))]
    [ServiceKnownType(typeof(DiscoveredWorkstationsClause))]
    public interface IGroupsManagerContract
    {
        /// <summary>
        /// Returns ids only; GetGroupInfo returns the details of one group.
        /// </summary>
        [OperationContract]
        List<GroupId> GetGroupChildren(GroupId parent);

        [OperationContract]
        bool AddGroup(GroupInfo groupInfo);

        /// <summary>
        /// The key must be the LockId that LockGroup returned for this group.
        /// </summary>
        [OperationContract]
        bool RemoveGroup(LockId key, GroupId group);

        [OperationContract]
        List<GroupId> GetAllGroups();

        /// <summary>
        /// Clients call this overload by its wire name, GetAllGroupsOfWorkstation, so renaming it
        /// breaks clients built against the old name.
        /// </summary>
        [OperationContract(Name = "GetAllGroupsOfWorkstation")]
        List<GroupId> GetAllGroups(WorkstationId workstation);

        [OperationContract(Name = "GetAllGroupsOfWorkstations")]
        List<GroupId> GetAllGroups(List<WorkstationId> workstations);

        [OperationContract]
        GroupInfo GetGroupInfo(GroupId group);

        [OperationContract]
        bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo);

        /// <summary>
        /// Declared as the concrete data contract type, which the serializer can rebuild on the
        /// client; the abstract GroupContents cannot be rebuilt there.
        /// </summary>
        [OperationContract]
        WcfGroupContents GetWcfGroupContents(GroupId group);

        /// <summary>
        /// Returns the key that RemoveGroup, SetGroupInfo and UnlockGroup take for this group.
        /// </summary>
        [OperationContract(Name = "LockGroup")]
        LockId Lock(GroupId group);

        [OperationContract(Name = "IsGroupLocked")]
        bool IsLocked(GroupId group);

        [OperationContract(Name = "UnlockGroup")]
        bool Unlock(LockId key, GroupId group);

        /// <summary>
        /// Adding takes no key; later updates and removal of the rule do.
        /// </summary>
        [OperationContract]
        bool AddPublicRule(PublicRule rule);

        [OperationContract]
        List<RuleId> GetAllPublicRules();

        [OperationContract]
        bool UpdatePublicRule(LockId key, PublicRule rule);

        [OperationContract]
        bool RemovePublicRule(LockId key, RuleId rule);

        [OperationContract]
        PublicRule GetPublicRule(RuleId rule);

        /// <summary>
        /// Rule locks return the same LockId type as group locks, so one RefreshLock serves both
        /// kinds.
        /// </summary>
        [OperationContract(Name = "LockRule")]
        LockId Lock(RuleId rule);

        [OperationContract(Name = "IsRuleLocked")]
        bool IsLocked(RuleId rule);

        [OperationContract(Name = "UnlockRule")]
        bool Unlock(LockId key, RuleId rule);

        /// <summary>
        /// Takes only the key, so the key alone identifies the lock, whether it holds a group or a
        /// rule.
        /// </summary>
        [OperationContract]
        bool RefreshLock(LockId key);
    }
}
