using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Represents a definition of a workstation grouping rule.
    /// A workstation grouping rule is defined by a list of clauses, all of which must be satisfied.
    /// </summary>
    [Serializable]
    internal class RuleDefinition : RuleBase
    {
        #region Constructor

        internal RuleDefinition()
            : base()
        {
        }

        /// <summary>
        /// The copy takes the source's clauses but gets a new RuleId, so it is not equal to the
        /// source.
        /// </summary>
        internal RuleDefinition(RuleDefinition rule)
            : this()
        {
            AddRange(rule);
        }

        #endregion

        #region Overrides

        public override bool Evaluate(WorkstationStatus status)
        {
            // Stops at the first failing clause, so later clauses are not evaluated.
            foreach(Clause clause in this)
            {
                if (!clause.Evaluate(status))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
