/*
 * Matches a workstation's status value as text against a comparison string, by containment or,
 * with MatchWholeWord, by full equality. The text comes from DisplayStringHandler when one is set
 * and from the raw item otherwise. Without MatchCase, the comparison string is lowered in the
 * constructor and the status text in Evaluate, so the match ignores case. RegExpClause reuses
 * GetStringValue and the option flags.
 */
using System;
using System.Runtime.Serialization;

using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    [DataContract]
    public class StringClause : Clause
    {
        #region Member Variables

        /// <summary>
        /// Not serialised, so after deserialisation it is null, and GetStringValue reads the raw
        /// status value until the handler is set again.
        /// </summary>
        [NonSerialized]
        private GetDisplayStringDelegate m_DisplayStringHandler;
        private EStringCompareOptions m_Options;

        #endregion

        #region Protected properties

        internal GetDisplayStringDelegate DisplayStringHandler
        {
            get
            {
                return m_DisplayStringHandler;
            }
            set
            {
                m_DisplayStringHandler = value;
            }
        }

        public bool MatchWholeWord
        {
            get
            {
                return HasOption(EStringCompareOptions.MatchWholeWord);
            }
        }

        public bool MatchCase
        {
            get
            {
                return HasOption(EStringCompareOptions.MatchCase);
            }
        }

        public bool LookupString
        {
            get
            {
                return HasOption(EStringCompareOptions.LookupString);
            }
        }

        [DataMember]
        protected EStringCompareOptions Options
        {
            get
            {
                return m_Options;
            }
            set
            {
                m_Options = value;
            }
        }

        protected string CompareString
        {
            get
            {
                return ((object)CompareValue).ToString();
            }
        }

        #endregion

        #region Constructor

        internal StringClause(StatusItemId statusItem, EClauseOperations operation, string value, EStringCompareOptions options)

            : base(statusItem, operation, value)
        {
            Options = options;

            // in all compares will make the filter string lower case
            if (!MatchCase)
            {
                // Lowered once here, so Evaluate only has to lower the status side.
                CompareValue = value.ToLower();
            }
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

            // if we are not doing a case sensitive match,
            // we need to make the status value lower case
            if (!MatchCase)
            {
                statusValue = statusValue.ToLower();
            }

            // Any operation for which PerformOperation does not report equals is treated as
            // not-equals and returns the negated match.
            if (PerformOperation(EClauseOperations.equals))
            {
                return(Compare(statusValue));
            }
            else
            {
                return (!Compare(statusValue));
            }
        }

        #endregion

        #region Protected helper methods

        protected string GetStringValue(WorkstationStatus status)
        {
            if (DisplayStringHandler == null)
            {
                // use status item's value if display string handler not set
                object statusValue = GetValue(status);

                if (statusValue == null)
                {
                    return null;
                }

                return statusValue.ToString();
            }

            return DisplayStringHandler(StatusItem, status);
        }

        /// <summary>
        /// Example without MatchCase and compare string "win": status "Windows 10" becomes "windows
        /// 10" and matches by containment. It does not match with MatchWholeWord, which needs the
        /// whole text to equal "win".
        /// </summary>
        private bool Compare(string value)
        {
            if (MatchWholeWord)
            {
                return (((object)CompareValue).Equals(value));
            }

            return (value.Contains(CompareString));
        }

        private bool HasOption(EStringCompareOptions option)
        {
            // Every bit of the given option must be present in Options.
            return ((Options & option) == option);
        }

        #endregion
    }
}
