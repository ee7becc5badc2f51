/*
 * Event data for changes to groups and rules. The base class keeps a bit mask of
 * EWorkstationGroupsEvents, and each Is...Event property tests one flag in it, so a single event
 * can report several changes at once. GroupEventArgs adds the affected group and the lists of
 * workstations joining and leaving it. RuleEventArgs adds the affected rule.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class GroupEventArgsBase : EventArgs
    {
        #region Propertises

        /// <summary>
        /// Set once in the constructor; every Is...Event property is a view of this mask.
        /// </summary>
        public EWorkstationGroupsEvents EventMask { get; private set; }

        public Boolean IsAddedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Added); }
        }

        public Boolean IsDeletedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Deleted); }
        }

        public Boolean IsChangedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Changed); }
        }

        public Boolean IsRenamedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Renamed); }
        }

        public Boolean IsLockedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Locked); }
        }

        public Boolean IsUnlockedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.Unlocked); }
        }

        #endregion

        #region Constructors

        protected GroupEventArgsBase(EWorkstationGroupsEvents mask)
        {
            EventMask = mask;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// True only when all bits of flag are present in the mask, so a flag with value zero would
        /// always pass.
        /// </summary>
        protected bool HasFlag(EWorkstationGroupsEvents flag)
        {
            return (EventMask & flag) == flag;
        }

        #endregion
    }

    [Serializable]
    public class GroupEventArgs : GroupEventArgsBase
    {
        #region Properties

        public Boolean IsVisibilityChangedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.VisibilityChanged); }
        }

        public Boolean IsMembershipChangedEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.MembershipChanged); }
        }

        public Boolean IsGroupRefreshEvent
        {
            get { return this.HasFlag(EWorkstationGroupsEvents.GroupRefresh); }
        }

        public GroupId AffectedGroup { get; private set; }

        /// <summary>
        /// The list is created on first read, so the getter never returns null. Each read returns
        /// the same list, so callers can add workstations to it directly.
        /// </summary>
        public List<WorkstationId> WorkstationsJoining
        {
            get
            {
                if (m_workstationsJoining == null)
                {
                    m_workstationsJoining = new List<WorkstationId>();
                }
                return m_workstationsJoining;
            }
        }

        public List<WorkstationId> WorkstationsLeaving
        {
            get
            {
                if (m_workstationsLeaving == null)
                {
                    m_workstationsLeaving = new List<WorkstationId>();
                }
                return m_workstationsLeaving;
            }
        }

        /// <summary>
        /// These stay null until a getter or the four-argument constructor fills them.
        /// </summary>
        private List<WorkstationId> m_workstationsJoining;
        private List<WorkstationId> m_workstationsLeaving;

        #endregion

        #region Constructors

        public GroupEventArgs(GroupId group, EWorkstationGroupsEvents mask)
            : base(mask)
        {
            AffectedGroup = group;
        }

        /// <summary>
        /// Copies both sequences into new lists, so later changes to the caller's collections do
        /// not show here. A null sequence throws ArgumentNullException from the List constructor.
        /// </summary>
        public GroupEventArgs(GroupId group, EWorkstationGroupsEvents mask, IEnumerable<WorkstationId> joiningWorkstations, IEnumerable<WorkstationId> leavingWorkstations)
            : this(group, mask)
        {
            m_workstationsJoining = new List<WorkstationId>(joiningWorkstations);
            m_workstationsLeaving = new List<WorkstationId>(leavingWorkstations);
        }

        #endregion
    }

    /// <summary>
    /// Carries the rule that changed, with the same kind of event mask used for groups.
    /// </summary>
    [Serializable]
    public class RuleEventArgs : GroupEventArgsBase
    {
        #region Properties

        public PublicRule AffectedRule { get; private set; }

        #endregion

        #region Constructors

        public RuleEventArgs(PublicRule rule, EWorkstationGroupsEvents mask)
            : base(mask)
        {
            AffectedRule = rule;
        }

        #endregion
    }
}
