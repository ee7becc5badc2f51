using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// The filter the factory creates: the rules and preconditions of WorkstationFilterBase plus a
    /// list of workstations added explicitly. The explicit workstations are held in a StaticRule
    /// that sits among the rules while it lists any workstation, so they are OR'd with the other
    /// rules.
    /// </summary>
    [Serializable()]
    public class WorkstationListFilter : WorkstationFilterBase
    {
        /// <summary>
        /// The explicitly added workstations; null while there are none.
        /// </summary>
        private StaticRule m_StaticWorkstations;

        internal WorkstationListFilter()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor. The explicit workstations get a rule of their own, so changing the copy
        /// leaves the source as it is.
        /// </summary>
        protected WorkstationListFilter(WorkstationListFilter filter)
            : base(filter)
        {
            if (filter.m_StaticWorkstations != null)
            {
                RulesList.Remove(filter.m_StaticWorkstations.Id);
                AddWorkstations(filter.m_StaticWorkstations.Workstations);
            }
        }

        public override WorkstationFilter Clone()
        {
            return new WorkstationListFilter(this);
        }

        public override Int32 WorkstationCount
        {
            get { return m_StaticWorkstations == null ? 0 : m_StaticWorkstations.WorkstationCount; }
        }

        public override IEnumerable<WorkstationId> Workstations
        {
            get { return m_StaticWorkstations == null ? new List<WorkstationId>() : m_StaticWorkstations.Workstations; }
        }

        public override void AddWorkstation(WorkstationId workstation)
        {
            AddWorkstations(new List<WorkstationId> { workstation });
        }

        public override void AddWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (m_StaticWorkstations == null)
            {
                m_StaticWorkstations = new StaticRule();
            }
            m_StaticWorkstations.AddWorkstations(workstations);

            if (m_StaticWorkstations.WorkstationCount > 0)
            {
                AddRule(m_StaticWorkstations);
            }
        }

        public override Boolean Contains(WorkstationId workstation)
        {
            return m_StaticWorkstations != null && m_StaticWorkstations.Contains(workstation);
        }

        public override Boolean RemoveWorkstation(WorkstationId workstation)
        {
            return RemoveWorkstations(new List<WorkstationId> { workstation });
        }

        public override Boolean RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            if (m_StaticWorkstations == null)
            {
                return false;
            }

            Boolean removed = m_StaticWorkstations.RemoveWorkstations(workstations);

            // An empty list leaves the rules, so a filter that only listed workstations is empty
            // again.
            if (m_StaticWorkstations.WorkstationCount == 0)
            {
                RemoveRule(m_StaticWorkstations);
                m_StaticWorkstations = null;
            }
            return removed;
        }

        /// <summary>
        /// Explicit for a listed workstation, Rule for any other.
        /// </summary>
        public override FilterMatchReason GetMatchReason(WorkstationId workstation)
        {
            return Contains(workstation) ? FilterMatchReason.Explicit : FilterMatchReason.Rule;
        }
    }
}
