/*
 * Compares a workstation's numeric status item with a double, using the OR-ed equals, greaterThan
 * and lessThan scheme of the other typed clauses; a missing item never matches.
 */
using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class DecimalClause : Clause
    {
        #region Protected Properties

        protected double DoubleComparisonValue
        {
            get
            {
                // Unboxes CompareValue, which the constructor stores as a double.
                return (double)CompareValue;
            }
        }

        #endregion

        #region Constructor

        internal DecimalClause(StatusItemId statusItem, EClauseOperations operation, double comparisonValue)

            : base(statusItem, operation, comparisonValue)
        {
        }

        #endregion

        #region Overrides

        public override bool Evaluate(WorkstationStatus status)
        {
            object objValue = GetValue(status);
            if (objValue == null)
            {
                return false;
            }

            // double.Parse works on the value's text in the current culture. Text that is not a
            // number throws, and Evaluate does not catch it.
            double statusValue = double.Parse(objValue.ToString());
            if (PerformOperation(EClauseOperations.notEquals))
            {
                return (statusValue != DoubleComparisonValue);

            }
            else
            {
                // less than by default
                bool bResult = false;

                // check equals portion, also handles case where perform operation equals is false
                if (PerformOperation(EClauseOperations.equals))
                {
                    bResult = (bResult || (statusValue == DoubleComparisonValue));
                }

                // check more portion
                if (PerformOperation(EClauseOperations.greaterThan))
                {
                    // Because of the else-if, greaterThan wins if PerformOperation reports both
                    // greaterThan and lessThan. If equals is also reported, a value of 5 against 5
                    // gives true.
                    bResult = (bResult || (statusValue > DoubleComparisonValue));
                }
                // check less portion
                else if (PerformOperation(EClauseOperations.lessThan))
                {
                    bResult = (bResult || (statusValue < DoubleComparisonValue));
                }

                return bResult;
            }
        }

        #endregion
    }
}
