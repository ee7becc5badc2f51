/*
 * Decides whether a workstation's date status item meets a date condition, either against a fixed
 * date or against a window measured from today. Evaluate reads the item through GetValue, parses
 * its text into a DateTime and hands it to CompareAbsolute or CompareRelativeDate, depending on
 * which constructor built the clause. Both comparisons drop the time of day from the status value.
 * The equals, greaterThan and lessThan results are OR-ed together, so an operation for which
 * PerformOperation reports both equals and greaterThan means "on or after".
 */
using System;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Traceability;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class DateTimeClause : Clause
    {
        #region Protected properties

        /// <summary>
        /// Read afresh on every access, so a relative window slides forward each day instead of
        /// staying at the date the clause was built.
        /// </summary>
        protected DateTime BaseCompare
        {
            get
            {
                return DateTime.Today;
            }
        }

        #endregion

        #region Public properties

        public bool UseRelativeTime { get; protected set; }

        public TimeSpan RelativeTime { get; protected set; }

        /// <summary>
        /// In relative mode this is today plus the offset, e.g. today the 10th with RelativeTime of
        /// -7 days gives the 3rd. Otherwise it unboxes CompareValue, which the absolute constructor
        /// stores as a DateTime.
        /// </summary>
        public DateTime CompareDate
        {
            get
            {
                if (UseRelativeTime)
                {
                    return BaseCompare.Add(RelativeTime);
                }

                return ((DateTime)CompareValue);
            }
        }

        #endregion

        #region Constructor

        internal DateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime comparisonValue)

            : base(statusItem, operation, comparisonValue)
        {
            UseRelativeTime = false;
            RelativeTime = TimeSpan.MinValue;
        }

        /// <summary>
        /// Chains to the absolute constructor so the base receives a DateTime compare value, then
        /// switches to relative mode; from then on CompareDate uses the offset instead.
        /// </summary>
        internal DateTimeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeRange)

            : this(statusItem, operation, DateTime.Today)
        {
            UseRelativeTime = true;
            RelativeTime = relativeRange;
        }

        #endregion

        #region Public overrides

        public override bool Evaluate(WorkstationStatus status)
        {
            object objValue = GetValue(status);
            if (objValue == null)
            {
                return false;
            }

            DateTime statusDateTime = DateTime.Now;
            try
            {
                // Parsing goes through the value's text, so the item may hold a DateTime or a
                // string. Text that does not parse is traced and the clause fails instead of
                // throwing.
                statusDateTime = DateTime.Parse(objValue.ToString());
            }
            catch (Exception exp)
            {
                Tracer.Error("Invalid date time: " + objValue.ToString(), exp);
                return false; // fail invalid status item values
            }

            // is relative time defined for this clause
            if (UseRelativeTime)
            {
                return CompareRelativeDate(statusDateTime);
            }

            // perform absolute compare
            return CompareAbsolute(statusDateTime);
        }

        #endregion

        #region Protected helper methods

        /// <summary>
        /// Orders the window [lower, upper] between today and CompareDate by the sign of the
        /// offset: +7 days gives today..today+7, -7 days gives today-7..today, and zero puts both
        /// limits on today.
        /// </summary>
        protected bool CompareRelativeDate(DateTime statusDate)
        {
            DateTime lower;
            DateTime upper;

            if (RelativeTime.Ticks > 0)
            {
                // positive
                lower = BaseCompare;
                upper = CompareDate;
            }
            else
            {
                // negative
                lower = CompareDate;
                upper = BaseCompare;
            }

            if (PerformOperation(EClauseOperations.notEquals))
            {
                // Matches dates outside the window; both limits count as inside.
                return ((lower > statusDate.Date) || (statusDate.Date > upper));
            }
            else
            {
                // less than by default
                bool bResult = false;

                // check equals portion, also handles case where perform operation equals is false
                if (PerformOperation(EClauseOperations.equals))
                {
                    // A pure equals tests membership in the window but leaves today out of a
                    // non-zero window. With -7 days, the 3rd through the 9th match and the 10th
                    // does not; with +7 days, the 11th through the 17th match.
                    if (Operation == EClauseOperations.equals)
                    {
                        // 0 days range, exact equals need to check on both limits
                        if (RelativeTime.Ticks > 0)
                        {
                            bResult = ((lower < statusDate.Date) && (statusDate.Date <= upper));
                        }
                        else if (RelativeTime.Ticks < 0)
                        {
                            bResult = ((lower <= statusDate.Date) && (statusDate.Date < upper));
                        }
                        else
                        {
                            bResult = ((lower <= statusDate.Date) && (statusDate.Date <= upper));
                        }
                    }
                    else
                    {
                        // if not 0 days range, need to check only limit we care about
                        if ((RelativeTime.Ticks < 0) && (PerformOperation(EClauseOperations.lessThan)))
                        {
                            // When equals is combined with lessThan on a past window, or with
                            // greaterThan on a future window, only the far limit counts: on or
                            // before today-7, or on or after today+7.
                            bResult = (statusDate.Date <= lower);
                        }
                        else if ((RelativeTime.Ticks > 0) && (PerformOperation(EClauseOperations.greaterThan)))
                        {
                            bResult = (statusDate.Date >= upper);
                        }
                        else
                        {
                            bResult = ((lower <= statusDate.Date) && (statusDate.Date <= upper));
                        }
                    }
                }

                // check more portion
                if (PerformOperation(EClauseOperations.greaterThan))
                {
                    // The else-if lets greaterThan win over lessThan. For a past window it matches
                    // anything after lower, so with -7 days it matches the 4th onward, future
                    // dates included. For a zero or future window it matches after upper.
                    if (RelativeTime.Ticks < 0)
                    {
                        // check on lower limit for greater than
                        bResult = (bResult || (statusDate.Date > lower));
                    }
                    else
                    {
                        // check on upper limit for greater than
                        bResult = (bResult || (statusDate.Date > upper));
                    }
                }
                // check less portion
                else if (PerformOperation(EClauseOperations.lessThan))
                {
                    // For a future window this matches anything before upper, past dates included;
                    // for a zero or past window it matches anything before lower.
                    if (RelativeTime.Ticks > 0)
                    {
                        // check on upper limit for less than
                        bResult = (bResult || (statusDate.Date < upper));
                    }
                    else
                    {
                        // check on lower limit for less than
                        bResult = (bResult || (statusDate.Date < lower));
                    }
                }

                return bResult;
            }
        }

        /// <summary>
        /// Uses the same OR-ed scheme against the fixed date. Times of day on both sides are
        /// dropped, so 23:59 and 00:00 on the same day are equal.
        /// </summary>
        protected bool CompareAbsolute(DateTime statusDate)
        {
            if (PerformOperation(EClauseOperations.notEquals))
            {
                // NOT Operation
                return (!(statusDate.Date.Equals(CompareDate.Date)));
            }
            else
            {
                // less than by default
                bool bResult = false;

                // check equals portion, also handles case where perform operation equals is false
                if (PerformOperation(EClauseOperations.equals))
                {
                    bResult = (bResult || statusDate.Date.Equals(CompareDate.Date));
                }

                // check more portion
                if (PerformOperation(EClauseOperations.greaterThan))
                {
                    bResult = (bResult || (statusDate.Date > CompareDate.Date));
                }
                // check less portion
                else if (PerformOperation(EClauseOperations.lessThan))
                {
                    bResult = (bResult || (statusDate.Date < CompareDate.Date));
                }

                return bResult;
            }
        }

        #endregion
    }
}
