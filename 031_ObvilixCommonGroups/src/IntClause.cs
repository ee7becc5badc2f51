/*
 * Compares a workstation's integer status item with a long, using the OR-ed equals, greaterThan
 * and lessThan scheme of the other typed clauses; a missing item never matches.
 */
using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class IntClause : Clause
    {
        #region Protected Properties

        protected long IntComparisonValue
        {
            get
            {
                // Unboxes CompareValue, which the constructor stores as a long.
                return (long)CompareValue;
            }
        }

        #endregion

        #region Constructor

        internal IntClause(StatusItemId statusItem, EClauseOperations operation, long comparisonValue)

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

            // long.Parse on the value's text throws on fractions such as "3.5" or on numbers
            // beyond the long range. The exception is not caught here.
            long statusValue = long.Parse(objValue.ToString());
            if (PerformOperation(EClauseOperations.notEquals))
            {
                return (statusValue != IntComparisonValue);

            }
            else
            {
                // less than by default
                bool bResult = false;

                // check equals portion, also handles case where perform operation equals is false
                if (PerformOperation(EClauseOperations.equals))
                {
                    bResult = (bResult || (statusValue == IntComparisonValue));
                }

                // check more portion
                if (PerformOperation(EClauseOperations.greaterThan))
                {
                    // greaterThan is checked first and excludes lessThan. For example, an
                    // operation reporting equals and lessThan with compare value 10 matches 7 and
                    // 10 but not 11.
                    bResult = (bResult || (statusValue > IntComparisonValue));
                }
                // check less portion
                else if (PerformOperation(EClauseOperations.lessThan))
                {
                    bResult = (bResult || (statusValue < IntComparisonValue));
                }

                return bResult;
            }
        }

        #endregion
    }
}
