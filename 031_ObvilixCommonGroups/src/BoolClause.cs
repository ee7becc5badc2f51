using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Compares a status item with a boolean; only Equal and NotEqual are handled.
    /// </summary>
    [Serializable]
    public class BoolClause : Clause
    {
        /// <summary>
        /// Gets the value of the bool.
        /// </summary>
        /// <value>The bool value.</value>
        protected bool BoolValue
        {
            get { return (bool)CompareValue; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoolClause"/> class.
        /// </summary>
        /// <param name="statusItem">The status item.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        internal BoolClause(StatusItemId statusItem, EClauseOperations operation, bool value)
            : base(statusItem, operation, value)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            object statusValue = GetValue(status);
            if (base.PerformOperation(EClauseOperations.Equal))
            { 
                // A missing value counts as false, so "equals false" matches workstations that do
                // not report the item.
                if (!BoolValue && statusValue == null)
                {
                    return true;
                }

                return BoolValue.Equals(statusValue);
            }
            else
            {
                // we can break out at this point since the only comparation left is NotEqual
                return (!BoolValue.Equals(statusValue));
            }
        }
    }
}
