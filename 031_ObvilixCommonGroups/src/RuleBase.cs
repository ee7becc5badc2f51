/*
 * Gives every rule its own RuleId at construction and bases equality and hashing on that id alone,
 * so two rules with identical clauses still differ unless they share an id.
 */
using System;

using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public abstract class RuleBase : Rule
    {
        #region Member variables

        private RuleId m_RuleId;

        #endregion

        #region Public Properties

        public override RuleId Id
        {
            get
            {
                return m_RuleId;
            }
        }

        #endregion

        #region Constructor

        protected RuleBase()
        {
            m_RuleId = new RuleId();
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            // Accepts any Rule, so a RuleBase can equal another Rule type that carries the same
            // id.
            Rule rule = obj as Rule;

            if ((object)rule == null)
            {
                return false;
            }

            return (m_RuleId.Equals(rule.Id));
        }

        public override int GetHashCode()
        {
            return m_RuleId.GetHashCode();
        }

        #endregion
    }
}
