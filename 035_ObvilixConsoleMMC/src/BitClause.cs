using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC 
{
    /// <summary>
    /// A binary clause (used to define status search criteria). This evaluates
    /// the bit positions of interger values.
    /// </summary>
	[Serializable]
    internal class BitClause : Clause
    {
        /// <summary>
        /// What kind of bit operation to perform.
        /// </summary>
        EBitClauseOperations BitOperation;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="statusItem"></param>
        /// <param name="operation"></param>
        /// <param name="bitPosition"></param>
        public BitClause(StatusItemId statusItem, EBitClauseOperations operation, int bitPosition)
            : base(statusItem, EClauseOperations.BitPositionSearchFromRight, bitPosition)
        {
            BitOperation = operation;
        }

        /// <summary>
        /// Evaluate the clause based on the status.
        /// </summary>
        /// <param name="status">The status to evaluate against.</param>
        /// <returns>True if the status matches the clause, false otherwise.</returns>
        public override bool Evaluate(WorkstationStatus status)
        {
            // Get the value of the status item in the given status.
            bool matches = false;

            int outputValue;
            object output = GetValue(status);
            // A missing or non-integer status value never matches, for Set and for Unset alike.
            if (null == output || !(int.TryParse(output.ToString(),out outputValue)))
            {
                // Can't get the value for the given ID
                return matches;
            }

            // Get the value we are comparing to.
            int compareValue;
            // CompareValue holds the bit position counted from the right.
            if (null == this.CompareValue || !(int.TryParse(this.CompareValue.ToString(),out compareValue)))
            {
                return matches;
            }
            
            // Work out the bit position 2^n.
            int bitposition = 1 << compareValue;
        
            // Work out whether this should or should not be equal.
            if (BitOperation == EBitClauseOperations.Set)
            {
                matches = ((outputValue & bitposition) != 0);
            }
            else if (BitOperation == EBitClauseOperations.Unset)
            {
                // Unset matches when the bit is clear; e.g. value 5 and position 1 gives 5 & 2 =
                // 0, a match.
                matches = ((outputValue & bitposition) == 0);
            }

            // Done (return if it matched or not).
            return matches;
        }
    }
}
