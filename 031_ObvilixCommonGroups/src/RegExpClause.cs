/*
 * Matches a workstation's status text, or its display string, against a regular expression that
 * the constructor builds once from the comparison value.
 */
using System;
using System.Text.RegularExpressions;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class RegExpClause : StringClause
    {
        #region Protected properties

        protected Regex Expression { get; set; }

        #endregion

        #region Constructor

        internal RegExpClause(StatusItemId statusItem, EClauseOperations operation, string value, EStringCompareOptions options)

            : base(statusItem, operation, value, options)
        {
            // Case-insensitive unless MatchCase is set; the pattern uses the original value, not
            // the lowered one StringClause keeps.
            RegexOptions regexOptions = MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;

            try
            {
                Expression = new Regex(value, regexOptions);
            }
            catch (ArgumentException)
            {
                // might be a wildcard expression
                string stdPattern = ConvertToStdPatternFormat(value);
                // A pattern that the Regex constructor rejects gets a leading dot, e.g. "*.log"
                // becomes ".*.log". If that still fails, the ArgumentException leaves the
                // constructor.
                Expression = new Regex(stdPattern, regexOptions);
            }
        }

        private string ConvertToStdPatternFormat (string pattern)
        {
            string stdPattern = pattern;
            if ( !stdPattern.StartsWith(".") )
            {
                stdPattern = "." + pattern;
            }

            return stdPattern;
        }

        #endregion

        #region Overrides

        public override bool Evaluate(WorkstationStatus status)
        {
            string statusValue = GetStringValue(status);

            if (statusValue == null)
            {
                return false;
            }

            // Only IsMatch decides, so the clause's operation and MatchWholeWord play no part
            // here, and an unanchored pattern matches anywhere in the text.
            return (Expression.IsMatch(statusValue.ToString()));
        }

        #endregion
    }
}
