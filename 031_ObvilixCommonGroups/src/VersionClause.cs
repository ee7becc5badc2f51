/*
 * Parses a workstation's version status item from its text into a VersionNumber and compares it
 * with a fixed VersionNumber, using the OR-ed equals, greaterThan and lessThan scheme of the other
 * typed clauses.
 */
using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class VersionClause : Clause
    {
        #region Public Properties

        public VersionNumber VersionComparisonValue
        {
            get
            {
                return (VersionNumber)CompareValue;
            }
        }

        #endregion

        #region Constructor

        internal VersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue)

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
                //The workstation doesn't have status item property so evaluate to false.
                return false;
            }

            VersionNumber statusValue = new VersionNumber(objValue.ToString());
            if (PerformOperation(EClauseOperations.notEquals))
            {
                // Uses VersionNumber.Equals, the same test as the equals branch below.
                return (!VersionComparisonValue.Equals(statusValue));

            }
            else
            {
                // less than by default
                bool bResult = false;

                // check equals portion, also handles case where perform operation equals is false
                if (PerformOperation(EClauseOperations.equals))
                {
                    // A plain assignment is enough, since this is the first check to set bResult.
                    bResult = VersionComparisonValue.Equals(statusValue);
                }

                // check more portion
                if (PerformOperation(EClauseOperations.greaterThan))
                {
                    // The status value is the first argument, so this asks whether the
                    // workstation's version is above the compare version. greaterThan excludes
                    // lessThan through the else-if.
                    bResult = (bResult || VersionNumber.GreaterThan(statusValue, VersionComparisonValue, true));
                }
                // check less portion
                else if (PerformOperation(EClauseOperations.lessThan))
                {
                    bResult = (bResult || VersionNumber.LessThan(statusValue, VersionComparisonValue, true));
                }

                return bResult;
            }
        }

        #endregion
    }
}
