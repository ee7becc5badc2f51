using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// This is a the base implementation of a Workstation filter.
    /// It contains :
    ///     1. A list of rules of type Obvilix.Console.SDK.Groups.Rule
    ///     2. A list of preconditions of type Obvilix.Console.SDK.Groups.Rule
    /// </summary>
    [Serializable()]
    public abstract class WorkstationFilterBase : Obvilix.Console.SDK.Groups.WorkstationFilter
    {
        /// <summary>
        /// A dictionary of rules.
        /// </summary>
        protected Dictionary<RuleId, Rule> RulesList { get; private set; }
        /// <summary>
        /// A dictionary of preconditions.
        /// </summary>
        protected Dictionary<RuleId, Rule> PreConditionsList { get; private set; }

        /// <summary>
        /// This property gets the count of rules.
        /// </summary>
        public override Int32 RuleCount
        {
            get { return RulesList.Count; }
        }

        /// <summary>
        /// This property gets the count of preconditions.
        /// </summary>
        public override Int32 PreconditionCount
        {
            get {return PreConditionsList.Count; }
        }

        /// <summary>
        /// This property checks if the filter is empty.
        /// </summary>
        public override bool IsEmpty
        {
            // Only rules count here; a filter with preconditions but no rules is empty and matches
            // nothing.
            get { return RuleCount == 0; }
        }

        /// <summary>
        /// This property returns a list of rules. 
        /// </summary>
        public override IEnumerable<Obvilix.Console.SDK.Groups.Rule> Rules
        {
            // Copies the values, so callers can enumerate while the filter changes.
            get { return new List<Obvilix.Console.SDK.Groups.Rule>(RulesList.Values); }
        }

        /// <summary>
        /// This property gets the list of preconditions as an enumerable.
        /// </summary>
        public override IEnumerable<Obvilix.Console.SDK.Groups.Rule> Preconditions
        {
            get { return new List<Obvilix.Console.SDK.Groups.Rule>(PreConditionsList.Values); }
        }

        /// <summary>
        /// The tracer for this class.
        /// </summary>
        protected static Tracing Tracer { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        static WorkstationFilterBase()
        {
            Tracer = new Tracing("GroupsManager", "FilterBase");
        }

        /// <summary>
        /// This constructor creates an empty rule list and an empty precondition list.
        /// </summary>
        internal WorkstationFilterBase()
        {
            RulesList = new Dictionary<RuleId, Rule>();
            PreConditionsList = new Dictionary<RuleId, Rule>();
        }

        /// <summary>
        /// This is the copy constructor. It used for copying filters.
        /// </summary>
        /// <param name="filter"></param>
        protected WorkstationFilterBase(WorkstationFilterBase filter)
            : this()
        {
            foreach (KeyValuePair<RuleId, Rule> rule in filter.RulesList)
            {
                // Rule objects are shared with the source filter, not cloned; only the
                // dictionaries are new.
                RulesList[rule.Key] = rule.Value;
            }
            // The preconditions too :)
            foreach (KeyValuePair<RuleId, Rule> rule in filter.PreConditionsList)
            {
                PreConditionsList[rule.Key] = rule.Value;
            }
        }

        /// <summary>
        /// This method adds a rule to the list of rules.
        /// </summary>
        /// <param name="rule"></param>
        public override void AddRule(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            // Keyed by id, so adding a rule whose id is already present replaces the old entry
            // instead of adding a second one.
            RulesList[rule.Id] = rule;
        }

        /// <summary>
        /// This method returns if a rule is already in the list of rules.
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public override Boolean ContainsRule(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            return RulesList.ContainsKey(rule.Id);
        }

        /// <summary>
        /// This method updates an existing rule in the list of rules.
        /// </summary>
        /// <param name="newRule"></param>
        public override void UpdateRule(Obvilix.Console.SDK.Groups.Rule newRule)
        {
            // Tracer.Assert reports a missing id, but this method does not return on it; the
            // indexer below then adds the rule anyway.
            Tracer.Assert(RulesList.ContainsKey(newRule.Id), "Rule is not a part of this filter");
            RulesList[newRule.Id] = newRule;
        }

        /// <summary>
        /// This method removes a rule from the filter
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public override Boolean RemoveRule(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            return RulesList.Remove(rule.Id);
        }

        /// <summary>
        /// This method adds a rule to the preconditions list.
        /// </summary>
        /// <param name="rule"></param>
        public override void AddPrecondition(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            PreConditionsList[rule.Id] = rule;
        }

        /// <summary>
        /// This method returns if a rule is present is the preconditions.
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public override Boolean ContainsPrecondition(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            return PreConditionsList.ContainsKey(rule.Id);
        }

        /// <summary>
        /// This method updates an existing precondition.
        /// </summary>
        /// <param name="newRule"></param>
        public override void UpdatePrecondition(Obvilix.Console.SDK.Groups.Rule newRule)
        {
            // As in UpdateRule, a missing id is still inserted after the assert.
            Tracer.Assert(PreConditionsList.ContainsKey(newRule.Id), "Rule is not a part of the preconditions of this filter");
            PreConditionsList[newRule.Id] = newRule;
        }

        /// <summary>
        /// This method removes a rule from the preconditions.
        /// </summary>
        /// <param name="rule"></param>
        /// <returns></returns>
        public override Boolean RemovePrecondition(Obvilix.Console.SDK.Groups.Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");
            return PreConditionsList.Remove(rule.Id);
        }

        /// <summary>
        /// This method evaluates the filter for a given set of status.
        /// It assumes that the preconditions only contain static workstations, and executes them first.
        /// </summary>
        /// <param name="workstationStatus"></param>
        /// <returns> Returns a list of WorkstationStatus, where each item evaluated to true for the filter.</returns>
        public override List<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            List<WorkstationStatus> result = new List<WorkstationStatus>();

            // A null input gives an empty list instead of an exception. ToList forces the lazy
            // evaluation now, so the result is fixed at this point.
            if( workstationStatus != null )
                result = this.EvaluateStatus(workstationStatus).ToList();
            return result;
        }

        /// <summary>
        /// This method evaluates the filter on a given workstation status.
        /// </summary>
        /// <param name="workstationStatus"></param>
        /// <returns> True if all precondition evaluates to true (it is true when there are no preconditions),
        /// and one of the rules evaluates to true. </returns>
        public override bool Evaluate(WorkstationStatus workstationStatus)
        {
            if (workstationStatus == null)
                return false;

            return EvaluateStatus(workstationStatus);
        }

        /// <summary>
        /// This method checks for equality of two filters.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override Boolean Equals(object obj)
        {
            Obvilix.Console.SDK.Groups.WorkstationFilter rhs = obj as Obvilix.Console.SDK.Groups.WorkstationFilter;

            // The other object must be a filter
            //
            if (rhs == null)
            {
                return false;
            }

            // Check if the rule and precondition count matches.
            //
            if (RuleCount != rhs.RuleCount ||
                PreconditionCount != rhs.PreconditionCount)
            {
                return false;
            }

            // Check for containment of preconditions
            //
            foreach (Obvilix.Console.SDK.Groups.Rule rule in this.Preconditions)
            {
                if (!rhs.ContainsPrecondition(rule))
                {
                    return false;
                }
            }

            // Check for containment of rules
            //
            foreach (Obvilix.Console.SDK.Groups.Rule rule in this.Rules)
            {
                // Containment goes by rule id only, so filters whose rules have equal ids but
                // different clauses compare equal. GetHashCode is not overridden here.
                if (!rhs.ContainsRule(rule))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method evaluates the filter on an IEnumerable collection of WorkstationStatus.
        /// It assumes that the preconditions only contain static rules.
        /// </summary>
        /// <param name="workstationStatus"></param>
        /// <returns></returns>
        protected virtual IEnumerable<WorkstationStatus> EvaluateStatus(IEnumerable<WorkstationStatus> workstationStatus)
        {
            IEnumerable<WorkstationStatus> temp = new List<WorkstationStatus>();
            IEnumerable<WorkstationStatus> evaluatedStatus = workstationStatus;

            // If the filter is empty, return an empty list.
            //
            if (RuleCount == 0)
            {
                return temp;
            }

            // First execute all the preconditions with an and condition.
            //
            foreach (Obvilix.Console.SDK.Groups.Rule precondition in PreConditionsList.Values)
            {
                temp = precondition.Evaluate(evaluatedStatus);
                evaluatedStatus = temp;
            }
            
            // Now execute all the rules with an Or condition
            //
            if (RuleCount > 0)
            {
                temp = new List<WorkstationStatus>();
                foreach (Obvilix.Console.SDK.Groups.Rule rule in RulesList.Values)
                {
                    // Union drops duplicates using WorkstationStatus equality, giving OR across
                    // rules. The chain stays lazy until the caller enumerates it. For example,
                    // with three rules matching {A,B}, {B} and {C}, the result is {A,B,C}.
                    temp = temp.Union(rule.Evaluate(evaluatedStatus));
                }
            }
            return temp;
        }

        /// <summary>
        /// This method evaluates a single workstation status.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        protected virtual bool EvaluateStatus(WorkstationStatus status)
        {
            bool result = true;
            foreach (Obvilix.Console.SDK.Groups.Rule rule in PreConditionsList.Values)
            {
                // Stops at the first failing precondition; with none, result stays true.
                if(result == false)
                {
                    break;
                }
                result = result && rule.Evaluate(status);
            }
            if(result == true)
            {
                // Starts false so that a filter with no rules matches nothing, as the list
                // overload does; the loop stops at the first rule that matches.
                result = false;
                foreach (Obvilix.Console.SDK.Groups.Rule rule in RulesList.Values)
                {
                    if( result == true )
                    {
                        break;
                    }
                    result = result || rule.Evaluate(status);
                }
            }
            return result;

        }
    }
}
