/*
 * Matches workstations by their membership in a set of ids held as the clause's compare value. The
 * constructor starts the set empty, and callers fill it through Workstations after construction.
 * Both Evaluate overloads test each status's WorkstationId against the set; the batch overload
 * keeps the input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    public class DiscoveredWorkstationsClause : Clause
    {
        public HashSet<WorkstationId> Workstations
        {
            get { return (HashSet<WorkstationId>)CompareValue; }
        }

        public DiscoveredWorkstationsClause() : base(NullStatusItem, EClauseOperations.Equal, new HashSet<WorkstationId>())
        {
        }

        /// <summary>
        /// Evaluates the specified workstation status.
        /// </summary>
        /// <param name="workstationStatus">The workstation status.</param>
        public override IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            return workstationStatus.Where(status => Workstations.Contains(status.WorkstationId));
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            return Workstations.Contains(status.WorkstationId);
        }
    }
}
