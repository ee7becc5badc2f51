/*
 * A list of clauses applied as an AND. Evaluate passes the statuses through each clause in list
 * order, so a workstation remains only if every clause keeps it.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class Rule : List<Clause>
    {
        #region Implementation

        public abstract RuleId Id { get; }

        public abstract bool Evaluate(WorkstationStatus status);

        public virtual IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // With no clauses this empty list is what gets returned, so an empty rule matches no
            // workstation.
            IEnumerable<WorkstationStatus> newCollection = new List<WorkstationStatus>();

            IEnumerable<WorkstationStatus> collection = workstationStatus;
            foreach (Clause clause in this)
            {
                newCollection = clause.Evaluate(collection);
                collection = newCollection;
            }
            return newCollection;
        }

        #endregion
    }
}
