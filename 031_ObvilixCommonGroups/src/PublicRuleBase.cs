using System;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// This class defines a PublicRule whose clauses must all evaluate to true.
    /// </summary>
    [Serializable]
    class PublicRuleBase : PublicRule
    {
        private RuleId m_RuleId;

        /// <summary>
        /// Every rule has an id by default. the rule id is already created so it can be used to compare classes.
        /// </summary>
        public override RuleId Id
        {
            // Equality and hashing rest only on this id, never on the clauses, so two rules with
            // the same clauses but different ids are unequal.
            get { return m_RuleId; }
        }

        /// <summary>
        /// Constructor. Creates the rule with a new rule id.
        /// </summary>
        internal PublicRuleBase()
        {
            m_RuleId = new RuleId();
        }

        /// <summary>
        /// Call this method to determine whether a rule is equal to another.
        /// </summary>
        /// <param name="obj"> The object to compare with</param>
        /// <returns></returns>
        public override bool Equals (object obj)
        {
            Rule t_Rule = obj as Rule;
            if (t_Rule == null)
            {
                return false;
            }
            // Any Rule with the same id counts as equal, even one of another class.
            return m_RuleId.Equals(t_Rule.Id);
        }

        /// <summary>
        /// Returns the hash code of the rule.
        /// </summary>
        /// <returns> Hash code of the rule</returns>
        public override int GetHashCode ()
        {
            return m_RuleId.GetHashCode();
        }

        /// <summary>
        /// This method evaluates each clause of the rule on a given workstation status.
        /// </summary>
        /// <param name="status"> Workstation Status</param>
        /// <returns> True if evaluation succeeds, else returns false.</returns>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            // Every clause must evaluate to true
            foreach (Clause t_Clause in this)
            {
                // With no clauses the loop never runs and the rule matches every status.
                if (t_Clause.Evaluate(status) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Changing the id changes the hash code, so a rule already stored in a hashed collection
        /// or dictionary under its old id can no longer be found there.
        /// </summary>
        internal void SetRuleId (RuleId id)
        {
            m_RuleId = id;
        }
    }
}
