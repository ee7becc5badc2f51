/*
 * Abstract contract for a group's membership filter. Subclasses manage three sets: rules,
 * preconditions and an explicit list of workstations. Matching is offered three ways: a reason for
 * one workstation, a test of one status, and a filter over many statuses.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    [Serializable]
    public abstract class WorkstationFilter
    {
        #region Properties

        public abstract Int32 RuleCount { get; }
        public abstract Int32 PreconditionCount { get; }
        public abstract Boolean IsEmpty { get; }
        public abstract IEnumerable<Rule> Rules { get; }
        public abstract IEnumerable<Rule> Preconditions { get; }
		
		public abstract WorkstationFilter Clone();

        #endregion

        #region Rules

        public abstract void AddRule(Rule rule);
        public abstract Boolean ContainsRule(Rule rule);
        public abstract Boolean RemoveRule(Rule rule);

        #endregion

        #region Preconditions

        public abstract void AddPrecondition(Rule rule);
        public abstract Boolean ContainsPrecondition(Rule rule);
        public abstract void UpdatePrecondition(Rule rule);
        public abstract Boolean RemovePrecondition(Rule rule);

        #endregion

        #region Workstations

        public abstract Int32 WorkstationCount { get; }
        public abstract IEnumerable<WorkstationId> Workstations { get; }

        public abstract void AddWorkstation(WorkstationId workstation);
        public abstract void AddWorkstations(IEnumerable<WorkstationId> workstations);
        public abstract Boolean Contains(WorkstationId workstation);
        /// <summary>
        /// UpdateRule sits among the workstation members but works on rules, alongside AddRule and
        /// RemoveRule.
        /// </summary>
        public abstract void UpdateRule(Rule rule);
        public abstract Boolean RemoveWorkstation(WorkstationId workstation);
        public abstract Boolean RemoveWorkstations(IEnumerable<WorkstationId> workstations);

        #endregion

        #region Matching

        public abstract FilterMatchReason GetMatchReason(WorkstationId workstation);
        /// <summary>
        /// This overload filters many statuses at once and returns a concrete List; the Boolean
        /// overload below tests a single status.
        /// </summary>
        public abstract List<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus);
        public abstract Boolean Evaluate(WorkstationStatus workstationStatus);

        #endregion
    }
}
