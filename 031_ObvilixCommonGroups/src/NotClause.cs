using System;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Negates another clause; the wrapped clause is held as CompareValue.
    /// </summary>
    [Serializable]
    public class NotClause : Clause
    {
        /// <summary>
        /// Gets the input.
        /// </summary>
        /// <value>The input.</value>
        private Clause Input
        {
            get { return (Clause)CompareValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotClause"/> class.
        /// </summary>
        /// <param name="input">The input.</param>
        internal NotClause(Clause input)
            : base(NullStatusItem, EClauseOperations.Equal, input)
        {
        }

        /// <summary>
        /// Evaluates the specified workstation status.
        /// </summary>
        /// <param name="status">The workstation status.</param>
        public override bool Evaluate(WorkstationStatus status)
        {
            // Only the single-status Evaluate is overridden here, so the set form depends on the
            // base class behaviour.
            return !Input.Evaluate(status);
        }
    }
}
