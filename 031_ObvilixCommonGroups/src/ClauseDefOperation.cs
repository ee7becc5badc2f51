/*
 * Maps clause operations to their localized labels and back. Each label array has seven slots in
 * one fixed order, shared with GetClauseOperation: equal, not equal, greater, greater or equal,
 * less, less or equal, then a regex slot. A type that offers fewer operations puts empty strings
 * in the slots it lacks. GetOperationStrings picks an array from the clause's runtime type, and
 * GetOperation picks a slot from the clause's operation flags, so finding a label takes both
 * calls.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    public static class ClauseDefOperation
    {
        #region ComparisonStrings
        /// <summary>
        /// Slot order must match the indexes used by GetClauseOperation and GetOperation, because
        /// reordering entries here changes which operation a chosen label stands for.
        /// </summary>
        public static string[] NumericOperations = new string[] 
        { 
            ComparisonStrings.sNumEqual, 
            ComparisonStrings.sNumNotEqual, 
            ComparisonStrings.sNumGreater, 
            ComparisonStrings.sNumGreaterEqual, 
            ComparisonStrings.sNumLess, 
            ComparisonStrings.sNumLessEqual, 
            "" 
        };

        /// <summary>
        /// Only slot 0 is filled, so a boolean clause offers a single equality choice; the product
        /// set below is built the same way.
        /// </summary>
        public static string[] BoolOperations = new string[] 
        { 
            ComparisonStrings.sNumEqual, 
            "", 
            "", 
            "", 
            "", 
            "", 
            "" 
        };

        /// <summary>
        /// Slot 6 holds the regex label. GetClauseOperation maps index 6 to Equal, and GetOperation
        /// returns this slot for any RegExpClause.
        /// </summary>
        public static string[] StringOperations = new string[] 
        { 
            ComparisonStrings.sStringMatch, 
            ComparisonStrings.sStringNotMatch, 
            "", 
            "", 
            "", 
            "", 
            ComparisonStrings.sStringMatchRegExpr 
        };

        /// <summary>
        /// Same slot order as the numeric labels: slot 2, after, pairs with GreaterThan and slot 4,
        /// before, with LessThan.
        /// </summary>
        public static string[] DateOperations = new string[] 
        { 
            ComparisonStrings.sDateOn, 
            ComparisonStrings.sDateNotOn, 
            ComparisonStrings.sDateAfter,
            ComparisonStrings.sDateOnAfter,
            ComparisonStrings.sDateBefore,
            ComparisonStrings.sDateOnBefore,
            "" 
        };

        public static string[] VersionOperations = new string[] 
        { 
            ComparisonStrings.sNumEqual, 
            ComparisonStrings.sNumNotEqual, 
            ComparisonStrings.sNumGreater, 
            ComparisonStrings.sNumGreaterEqual, 
            ComparisonStrings.sNumLess, 
            ComparisonStrings.sNumLessEqual, 
            "" 
        };

        public static string[] ProductOperations = new string[] 
        { 
            ComparisonStrings.sNumEqual, 
            "", 
            "", 
            "", 
            "", 
            "", 
            "" 
        };

        /// <summary>
        /// Arrays are indexed here in the order numeric, bool, string, version, date, product, so
        /// version is at 3 and date at 4. Any index into this array must follow this order, not the
        /// order the arrays are declared in above.
        /// </summary>
        public static string[][] OperationString = new string[][]
        {
            NumericOperations,
            BoolOperations,
            StringOperations,
            VersionOperations,
            DateOperations,
            ProductOperations
        };

        #endregion

        #region Operations
        /// <summary>
        /// Turns a label slot index back into an operation. Index -1 and index 6 (the regex slot)
        /// both give Equal, because a regex clause is told apart by its type, not by its operation.
        /// Any index outside -1 to 6 gives None.
        /// </summary>
        public static EClauseOperations GetClauseOperation(int index)
        {
            switch (index)
            {
                case -1:
                    return EClauseOperations.Equal;
                case 0:
                    return EClauseOperations.Equal;
                case 1:
                    return EClauseOperations.NotEqual;
                case 2:
                    return EClauseOperations.GreaterThan;
                case 3:
                    return EClauseOperations.GreaterThanEqual;
                case 4:
                    return EClauseOperations.LessThan;
                case 5:
                    return EClauseOperations.LessThanEqual;
                case 6:
                    return EClauseOperations.Equal;

                default:
                    return EClauseOperations.None;
            }
        }

        public static string GetOperation(Clause clause)
        {
            return GetOperation(GetOperationStrings(clause), clause);
        }

        /// <summary>
        /// The regex test runs first, so a regex clause gets slot 6 whatever its flags. IsOperation
        /// is a bit-mask containment test, so a value holding several flags passes the test for
        /// each of them, and the order of the checks decides the result. Greater-or-equal,
        /// less-or-equal and not-equal are tried before greater, less and equal. The method returns
        /// null when no test matches.
        /// </summary>
        public static string GetOperation(string[] operationStrings, Clause clause)
        {
            if (clause is RegExpClause)
            {
                return operationStrings[6];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.GreaterThanEqual))
            {
                return operationStrings[3];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.LessThanEqual))
            {
                return operationStrings[5];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.NotEqual))
            {
                return operationStrings[1];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.Equal))
            {
                return operationStrings[0];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.GreaterThan ))
            {
                return operationStrings[2];
            }
            else if (IsOperation(clause.Operation, EClauseOperations.LessThan))
            {
                return operationStrings[4];
            }

            return null;
        }

        /// <summary>
        /// Returns true when every bit of desired is set in operation; any other bits are ignored.
        /// </summary>
        private static bool IsOperation(EClauseOperations operation, EClauseOperations desired)
        {
            return (operation & desired) == desired;
        }

        /// <summary>
        /// Chooses the array with is tests, so a subclass gets its base class's labels; integer and
        /// decimal clauses share the numeric set. Any other clause type gives null, and
        /// GetOperation(Clause) passes that null on as operationStrings.
        /// </summary>
        public static string[] GetOperationStrings(Clause clause)
        {
            if (clause is StringClause)
            {
                return StringOperations;
            }
            else if((clause is IntClause) || (clause is DecimalClause))
            {
                return NumericOperations;
            }
            else if(clause is VersionClause)
            {
                return VersionOperations;
            }
            else if (clause is ProductClause)
            {
                return ProductOperations;
            }
            else if (clause is DateTimeClause)
            {
                return DateOperations;
            }
            else if (clause is BoolClause)
            {
                return BoolOperations;
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Each label is read once through ConsoleResourceMgr.GetString when this class is first used,
    /// so every value stays fixed for the process unless a field is reassigned.
    /// </summary>
    public static class ComparisonStrings
    {
        public static string sAND = ConsoleResourceMgr.GetString("tag_af_AND");
        public static string sOR = ConsoleResourceMgr.GetString("tag_af_OR");

        public static string sBoolTrue = ConsoleResourceMgr.GetString("tag_af_True");
        public static string sBoolFalse = ConsoleResourceMgr.GetString("tag_af_False");

        public static string sStringMatchRegExpr = ConsoleResourceMgr.GetString("tag_af_MatchRegex");
        public static string sStringMatch = ConsoleResourceMgr.GetString("tag_af_Matches");
        public static string sStringNotMatch = ConsoleResourceMgr.GetString("tag_af_DoesntMatch"); 
        /// <summary>
        /// The version set reuses all of these numeric labels, and the boolean and product sets
        /// reuse sNumEqual alone.
        /// </summary>
        public static string sNumEqual = ConsoleResourceMgr.GetString("tag_af_Equals");

        public static string sNumNotEqual = ConsoleResourceMgr.GetString("tag_af_notEqual");
        public static string sNumLess = ConsoleResourceMgr.GetString("tag_af_Less");
        public static string sNumLessEqual = ConsoleResourceMgr.GetString("tag_af_LessOrEqual"); 
        public static string sNumGreater = ConsoleResourceMgr.GetString("tag_af_Greater");
        public static string sNumGreaterEqual = ConsoleResourceMgr.GetString("tag_af_GreaterOrEqual");

        public static string sDateOn = ConsoleResourceMgr.GetString("tag_af_OccursOn");
        public static string sDateNotOn = ConsoleResourceMgr.GetString("tag_af_DoesntOccurOn");
        public static string sDateBefore = ConsoleResourceMgr.GetString("tag_af_OccursBefore");
        public static string sDateOnBefore = ConsoleResourceMgr.GetString("tag_af_OccursOnorBefore");
        public static string sDateAfter = ConsoleResourceMgr.GetString("tag_af_OccursAfter");
        public static string sDateOnAfter = ConsoleResourceMgr.GetString("tag_af_OccursOnorAfter");
        /// <summary>
        /// These date helper labels, like the AND/OR and true/false labels above, appear in none of
        /// the operation arrays here.
        /// </summary>
        public static string sDateToday = ConsoleResourceMgr.GetString("tag_af_Today");
        public static string sDateTodayNext = ConsoleResourceMgr.GetString("tag_af_TheNext"); 
        public static string sDateTodayPrev = ConsoleResourceMgr.GetString("tag_af_ThePrevious");
        public static string sDateDays = ConsoleResourceMgr.GetString("tag_af_Days");
    }
}
