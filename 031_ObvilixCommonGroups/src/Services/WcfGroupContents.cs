using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Group contents as the groups manager hands them out, also over the service boundary: the
    /// member workstations and why each one is a member.
    /// </summary>
    [DataContract]
    public class WcfGroupContents : GroupContents
    {
        [DataMember]
        private List<WorkstationId> m_Workstations;

        [DataMember]
        private Dictionary<WorkstationId, FilterMatchReason> m_MatchReasons;

        public WcfGroupContents(List<WorkstationId> workstations, Dictionary<WorkstationId, FilterMatchReason> matchReasons)
        {
            m_Workstations = workstations;
            m_MatchReasons = matchReasons;
        }

        /// <summary>
        /// The filter is asked for each member's reason when the contents are made.
        /// </summary>
        public WcfGroupContents(List<WorkstationId> workstations, WorkstationFilter filter)
            : this(workstations, new Dictionary<WorkstationId, FilterMatchReason>())
        {
            foreach (WorkstationId workstation in workstations)
            {
                m_MatchReasons[workstation] = filter.GetMatchReason(workstation);
            }
        }

        public override List<WorkstationId> Workstations
        {
            get { return m_Workstations; }
        }

        /// <summary>
        /// None for a workstation that is not a member.
        /// </summary>
        public override FilterMatchReason GetMatchReason(WorkstationId workstation)
        {
            FilterMatchReason reason;
            return m_MatchReasons.TryGetValue(workstation, out reason) ? reason : FilterMatchReason.None;
        }
    }
}
