/*
 * Reads serialized group definitions back into objects and turns them into groups, filters, rules
 * and clauses built by a GroupManagerFactoryBase. DeserializationBinder rewrites stored assembly
 * and type names so that the stream resolves to the classes below. GroupData.ToGroup calls
 * MoroccoWorkstationFilter.ToFilter, which calls MoroccoRule.ToRule for each precondition and
 * rule, and each rule calls CreateClause for every clause definition, choosing a factory method by
 * the clause's runtime type. A ClauseDefinition can also test itself against a WorkstationStatus;
 * subclasses supply the type-specific Equals, IsGreater and MatchesRegExpr. One static lookup
 * delegate is shared by all clauses and must be set before evaluating any clause with
 * m_bGetColumnDisplayString set.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Groups.Upgrade;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Obvilix.Common.Groups.Upgrade
{
    /// <summary>
    /// Base for one comparison of a status item, found by product id and item info id, against a
    /// stored value. The constructor derives m_CDT_Enum from the runtime subclass and m_CDO_Enum
    /// from the operation string.
    /// </summary>
    [Serializable]
    abstract class ClauseDefinition
    {
        /// <summary>
        /// Subclass constructors clear this when the clause value cannot be parsed or is empty, and
        /// their CheckParams overrides turn it into an error message; subclasses that never clear
        /// it keep true.
        /// </summary>
        protected bool m_bFormat = true;

        /// <summary>
        /// Non-empty operation strings allowed for this clause type, in the same order as the
        /// OperationString row for m_CDT_Enum.
        /// </summary>
        public List<string> m_CompareArray;

        /// <summary>
        /// Filled by SetPossibleValues for date and bool clauses and by the ProductClauseDef
        /// constructor; null for string, version and numeric clauses.
        /// </summary>
        public List<string> m_PossibleValues;

        public string m_sValue = "";
        public string m_sOperation = "";
        public string m_sColumnName = "";
        /// <summary>
        /// Appended after the value by GetClauseDefinition; relative date clauses store the day
        /// count plus the days suffix here.
        /// </summary>
        public string m_sOptional;
        public string m_strItemInfoId;
        public string m_sProductId;
        public ProductId m_ProductId;

        /// <summary>
        /// Only the six known subclasses set this; any other runtime type keeps the enum's default
        /// value.
        /// </summary>
        public ClauseDefType_Enum m_CDT_Enum;
        /// <summary>
        /// Index into the OperationString row whose text equals m_sOperation; keeps its default
        /// value when no entry matches.
        /// </summary>
        public ClauseDefOperation_Enum m_CDO_Enum;

        // Cannot serialize delegates. Use this to get around that
        [NonSerialized] private static ColumnDisplayStringLookupDelegate g_ColumnDisplayStringLookupHandler;
        /// <summary>
        /// When true, Evaluate replaces the item's raw value with the string returned by the shared
        /// lookup delegate and compares it as a String.
        /// </summary>
        public bool m_bGetColumnDisplayString;

        /// <summary>
        /// Shared by all clause instances; Evaluate creates a replacement with different trace
        /// names if this is null.
        /// </summary>
        protected static Tracing Tracer { get; set; }
        static ClauseDefinition()
        {
            Tracer = new Tracing("CoreServer", "Clause");
        }
        #region Constructors
        /// <summary>
        /// Subclass constructor bodies run after this one, so SetComparisonStrings sees only the
        /// base fields set here and the runtime type, not m_bFormat or subclass fields.
        /// </summary>
        public ClauseDefinition(string sOp, string sColName, string sValue, string sProductId, string sItemInfoId)
        {
            m_sOperation = sOp;
            m_sColumnName = sColName;
            m_sValue = sValue;
            m_sProductId = sProductId;
            // Evaluate rebuilds this from m_sProductId whenever it is null, so the string copy
            // must stay in step with it.
            m_ProductId = new ProductId(sProductId);

            m_strItemInfoId = sItemInfoId;
            SetComparisonStrings();
        }
        #endregion

        #region Getting Clause Definition
        /// <summary>
        /// Builds display text for the clause, for example column Size, operation "&gt;" and value
        /// 10 give " 'Size' &gt; 10 "; bTermination appends the AND joiner so several clauses can
        /// be concatenated.
        /// </summary>
        public string GetClauseDefinition(bool bTermination)
        {
            String sToReturn = String.Format(" '{0}' {1} {2} ", m_sColumnName, m_sOperation, m_sValue);

            if (m_sOptional != null && m_sOptional.Length > 0)
                sToReturn += m_sOptional;

            if (bTermination)
                sToReturn += ComparisonStrings.sAND;

            return sToReturn;
        }
        #endregion

        #region Comparison Strings
        private void SetComparisonStrings()
        {
            m_CompareArray = new List<string>();

            // Exact type comparison rather than "is", so a class derived from one of these
            // subclasses would not be recognised.
            Type classType = GetType();
            if (classType == typeof(StringClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_String;
            else if (classType == typeof(DateTimeClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_Date;
            else if (classType == typeof(BoolClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_Bool;
            else if (classType == typeof(NumericClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_Numeric;
            else if (classType == typeof(VersionClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_Version;
            else if (classType == typeof(ProductClauseDef))
                m_CDT_Enum = ClauseDefType_Enum.CDT_Product;

            // The type enum picks the table row and each column index is cast to
            // ClauseDefOperation_Enum, so both enums must follow the table's layout. Empty entries
            // are left out of m_CompareArray but still use up an index, which keeps i aligned with
            // the operation enum.
            string[] arr = ClauseDefOperation.OperationString[(int)m_CDT_Enum];
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].Length > 0)
                {
                    m_CompareArray.Add(arr[i]);
                    if (arr[i] == m_sOperation)
                        m_CDO_Enum = (ClauseDefOperation_Enum)i;
                }
            }

            // Runs last because it relies on the same runtime type check and needs nothing from
            // the loop above.
            SetPossibleValues();
        }

        /// <summary>
        /// Leaves m_PossibleValues untouched for other types, so ProductClauseDef can fill it after
        /// the base constructor returns.
        /// </summary>
        private void SetPossibleValues()
        {
            Type classType = GetType();
            if (classType == typeof(DateTimeClauseDef))
            {
                m_PossibleValues = new List<string>();
                m_PossibleValues.Add(ComparisonStrings.sDateToday);
                m_PossibleValues.Add(ComparisonStrings.sDateTodayNext);
                m_PossibleValues.Add(ComparisonStrings.sDateTodayPrev);
            }
            else if (classType == typeof(BoolClauseDef))
            {
                m_PossibleValues = new List<string>();
                m_PossibleValues.Add(ComparisonStrings.sBoolTrue);
                m_PossibleValues.Add(ComparisonStrings.sBoolFalse);
            }
        }

        /// <summary>
        /// Returns an empty string when the clause parameters are valid, otherwise a localized
        /// message; the base accepts everything.
        /// </summary>
        public virtual string CheckParams()
        {
            return "";
        }
        #endregion

        /// <summary>
        /// Evaluate always passes null for the column info argument.
        /// </summary>
        public delegate string ColumnDisplayStringLookupDelegate(StatusItemId siId, StatusItemInfo columnInfo, WorkstationStatus workstationStatus);
        /// <summary>
        /// Static and marked NonSerialized, so one handler serves every clause in the process and
        /// must be set again before evaluating clauses read from a stream.
        /// </summary>
        public static void SetColumnDisplayStringLookupHandler(ColumnDisplayStringLookupDelegate handler)
        {
            g_ColumnDisplayStringLookupHandler = handler;
        }

        /// <summary>
        /// Scans every status item and considers only those whose id text equals m_strItemInfoId
        /// and whose product id matches. Each matching item with a non-null value overwrites the
        /// result, so the last such item decides; with no match the result is false.
        /// </summary>
        public bool Evaluate(WorkstationStatus wksStatus)
        {
            if (Tracer == null)
                Tracer = new Tracing("CoreConsole", "MMC3Snapin");

            bool tree = false;

            if (null == m_ProductId)
                m_ProductId = new Obvilix.Console.Common.ProductId(m_sProductId);

            foreach (StatusItem sItem in wksStatus.StatusItems)
            {
                string strStatusItemInfoId = sItem.StatusItemId.ToString();
                if ((!m_strItemInfoId.Equals(strStatusItemInfoId))
                    || (!m_ProductId.Equals(sItem.StatusItemId.ProductId)))
                    continue;

                {
                    object statusItemValue = sItem.Value;

                    // A missing boolean value counts as false, and a missing value under the
                    // regular expression operation counts as an empty string so patterns that
                    // accept empty text can still match.
                    if (statusItemValue == null && sItem.ItemType == StatusItemType.Boolean)
                        statusItemValue = false;
                    if (statusItemValue == null && ClauseDefOperation_Enum.CDO_MatchesRegularExpr == m_CDO_Enum)
                        statusItemValue = "";

                    // Any other null value skips the item and leaves the result from earlier items
                    // unchanged.
                    if (statusItemValue != null)
                    {
                        StatusItemType statusItemType = sItem.ItemType;
                        // The lookup result replaces the value and the type is forced to String
                        // before the comparison below.
                        if (m_bGetColumnDisplayString)
                        {
                            Tracer.Assert(g_ColumnDisplayStringLookupHandler != null, "Evaluate 1");
                            statusItemValue = g_ColumnDisplayStringLookupHandler(sItem.StatusItemId, null, wksStatus);
                            statusItemType = StatusItemType.String;
                        }

                        // Ordering operations are built from Equals and IsGreater: GreaterOrEquals
                        // needs either, Less needs neither, LessOrEquals needs not greater. With
                        // the base IsGreater, which returns false, LessOrEquals is true for any
                        // value. Operations not listed leave the result unchanged.
                        switch (m_CDO_Enum)
                        {
                            case ClauseDefOperation_Enum.CDO_Equals:
                                tree = Equals(statusItemValue, statusItemType); break;
                            case ClauseDefOperation_Enum.CDO_NotEquals:
                                tree = !Equals(statusItemValue, statusItemType); break;
                            case ClauseDefOperation_Enum.CDO_Greater:
                                tree = IsGreater(statusItemValue, statusItemType); break;
                            case ClauseDefOperation_Enum.CDO_GreaterOrEquals:
                                tree = (Equals(statusItemValue, statusItemType) ||
                                    IsGreater(statusItemValue, statusItemType)); break;
                            case ClauseDefOperation_Enum.CDO_Less:
                                tree = !Equals(statusItemValue, statusItemType) && !IsGreater(statusItemValue, statusItemType); break;
                            case ClauseDefOperation_Enum.CDO_LessOrEquals:
                                tree = !IsGreater(statusItemValue, statusItemType); break;
                            case ClauseDefOperation_Enum.CDO_MatchesRegularExpr:
                                tree = MatchesRegExpr(statusItemValue, statusItemType); break;
                        }// switch (m_CDO_Enum)
                    }//if (statusItemValue != null)
                }
            }// foreach sItem

            return tree;
        }

        #region Clause Evaluation Methods

        /// <summary>
        /// Default for types with no equality test; overrides must return false for item types they
        /// do not handle.
        /// </summary>
        protected virtual bool Equals(object val, StatusItemType type)
        {
            return false;
        }

        /// <summary>
        /// Default used by BoolClauseDef and ProductClauseDef, which have no ordering.
        /// </summary>
        protected virtual bool IsGreater(object val, StatusItemType type)
        {
            return false;
        }

        /// <summary>
        /// Only StringClauseDef overrides this.
        /// </summary>
        protected virtual bool MatchesRegExpr(object val, StatusItemType type)
        {
            return false;
        }
        #endregion Clause Evaluation Methods
    }//ClauseDefinition

    /// <summary>
    /// Compares string items by containment or whole-value equality, optionally ignoring case, or
    /// by regular expression.
    /// </summary>
    [Serializable]
    class StringClauseDef : ClauseDefinition
    {
        public bool m_bWholeWord;
        public bool m_bMatchCase;

        public StringClauseDef(String sOp, String sCol, string sVal, bool bMatchCase, bool bWholeWord, bool bGetColumnDisplayString, string sProductId, string sItemInfoId)
            : base(sOp, sCol, sVal, sProductId, sItemInfoId)
        {
            m_bGetColumnDisplayString = bGetColumnDisplayString;
            m_bMatchCase = bMatchCase;
            m_bWholeWord = bWholeWord;
            // An empty comparison value is flagged so that CheckParams reports it.
            m_bFormat = (m_sValue.Length > 0);
        }

        public override string CheckParams()
        {
            string sResult = "";

            if (!m_bFormat)
            {
                sResult = ConsoleResourceMgr.GetString("tag_af_EmptyStringClauseDef");
            }
            else if (m_CDO_Enum == ClauseDefOperation_Enum.CDO_MatchesRegularExpr)
            {
                try
                {
                    // The pattern is compiled only to see whether it is valid; an
                    // ArgumentException means it is not.
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(m_sValue);
                }
                catch (System.ArgumentException)
                {
                    sResult = ConsoleResourceMgr.GetString("tag_af_NonRegexStringClauseDef");
                }
            }
            return sResult;
        }

        /// <summary>
        /// Only String and DecoratedString items can match. Example: value "abc" without match case
        /// or whole word against item "XABCY" lowercases both and finds "abc" in "xabcy", so true;
        /// with whole word set the full strings must be equal, so false.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.String || type == StatusItemType.DecoratedString)
            {
                string strToTest = m_sValue;
                string strVal = (string)val;
                if (!m_bMatchCase)
                {
                    // ToLower uses the current culture.
                    strVal = strVal.ToLower();
                    strToTest = strToTest.ToLower();
                }

                if (m_bWholeWord)
                    bRes = strVal == strToTest;
                else
                    bRes = (strVal.Contains(strToTest));
            }
            return bRes;
        }

        /// <summary>
        /// The pattern is compiled on every call, with IgnoreCase unless match case is set; IsMatch
        /// succeeds on a match anywhere in the value unless the pattern is anchored.
        /// </summary>
        protected override bool MatchesRegExpr(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.String || type == StatusItemType.DecoratedString)
            {
                string strVal = (string)val;

                System.Text.RegularExpressions.RegexOptions regExprOption = (m_bMatchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(m_sValue, regExprOption);
                bRes = re.IsMatch(strVal);
            }
            return bRes;
        }
    }//StringClauseDef

    /// <summary>
    /// Compares four-part dotted versions part by part as integers.
    /// </summary>
    [Serializable]
    class VersionClauseDef : ClauseDefinition
    {
        /// <summary>
        /// Parsed parts of the clause value; empty parts stay 0.
        /// </summary>
        public int[] m_iVersion = new int[4];
        /// <summary>
        /// Scratch buffer overwritten by SetCurrVersion on each comparison.
        /// </summary>
        private int[] m_iCurrVersion = new int[4];

        /// <summary>
        /// sVer must hold at least four entries. Example: {"1","2","","4"} gives the base value
        /// "1.2..4" and m_iVersion {1,2,0,4}.
        /// </summary>
        public VersionClauseDef(String sOp, String sCol, string[] sVer, string sProductId, string sItemInfoId)
            : base(sOp, sCol, String.Format("{0}.{1}.{2}.{3}", sVer[0], sVer[1], sVer[2], sVer[3]), sProductId, sItemInfoId)
        {
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    if (sVer[i].Length > 0)
                        m_iVersion[i] = Convert.ToInt32(sVer[i]);
                }
            }
            catch
            {
                // A non-numeric part stops parsing; parts parsed before it keep their values and
                // later ones stay 0.
                m_bFormat = false;
            }

        }

        public override string CheckParams()
        {
            if (!m_bFormat)
                return ConsoleResourceMgr.GetString("tag_af_BadVersionClauseDef");
            else
                return "";
        }

        /// <summary>
        /// Parses the item value into m_iCurrVersion, padding missing parts with 0, and reports
        /// success. Example: "2.5" gives {2,5,0,0} and true; "1.2.3.4.5" has five parts and gives
        /// false; "1.x" throws in Convert and gives false, as does a value that is not a string.
        /// </summary>
        private bool SetCurrVersion(object val, StatusItemType type)
        {
            bool bRes = false;
            try
            {
                string sCurrVersion = (string)val;
                string[] arr = sCurrVersion.Split('.');

                if (arr.Length <= 4)
                {
                    for (int i = 0; i < 4; i++)
                        m_iCurrVersion[i] = 0;

                    for (int i = 0; i < arr.Length; i++)
                        m_iCurrVersion[i] = Convert.ToInt32(arr[i]);

                    bRes = true;
                }
            }
            catch
            {
                return bRes;
            }
            return bRes;
        }

        /// <summary>
        /// An unparsable item value compares as not equal, so under CDO_NotEquals such an item
        /// counts as a match.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            if (!SetCurrVersion(val, type))
                return false;

            return (m_iVersion[0] == m_iCurrVersion[0] &&
                m_iVersion[1] == m_iCurrVersion[1] &&
                m_iVersion[2] == m_iCurrVersion[2] &&
                m_iVersion[3] == m_iCurrVersion[3]);
        }

        /// <summary>
        /// The first differing part decides. Example: stored 1.2 against item "1.10" compares 1
        /// with 1, then 10 with 2, so true; this is a numeric comparison, not a text one.
        /// </summary>
        protected override bool IsGreater(object val, StatusItemType type)
        {
            if (!SetCurrVersion(val, type))
                return false;

            //This returns only if greater and not Equals.
            for (int i = 0; i < 4; i++)
            {
                if (m_iCurrVersion[i] != m_iVersion[i])
                    return m_iCurrVersion[i] > m_iVersion[i];
            }
            // All four parts equal, so not greater.
            return false;
        }

    }

    /// <summary>
    /// Compares the calendar date of DateTime items against either a fixed date or a date computed
    /// from today plus or minus a number of days.
    /// </summary>
    [Serializable]
    class DateTimeClauseDef : ClauseDefinition
    {
        public DateTime m_dtDate;
        /// <summary>
        /// True only for the fixed-date constructor; CreateClause uses it to pick an absolute or
        /// relative factory clause.
        /// </summary>
        bool m_bAbsolute;
        /// <summary>
        /// Number of days before or after today; 0 when the clause is today itself.
        /// </summary>
        public int m_iDelay;
        /// <summary>
        /// Holds the chosen relative keyword (today, next or previous), taken from sVal rather than
        /// from sDelay.
        /// </summary>
        public string m_sDelay;

        //Absolute Date, as a single DateTimeClauseDef
        public DateTimeClauseDef(String sOp, String sColumn, DateTime dt, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, dt.ToShortDateString(), sProductId, sItemInfoId)
        {
            m_bAbsolute = true;
            m_dtDate = dt;
        }

        //Relative Date
        public DateTimeClauseDef(String sOp, String sColumn, string sVal, string sDelay, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            try
            {
                m_bAbsolute = false;
                m_sDelay = sVal;
                // For today no day count is parsed and m_iDelay stays 0.
                if (m_sDelay != ComparisonStrings.sDateToday)
                {
                    m_iDelay = Convert.ToInt32(sDelay);
                    m_sOptional = (sDelay + ComparisonStrings.sDateDays);

                    // A zero day count is rejected for next or previous, so CheckParams reports an
                    // error.
                    if (m_iDelay == 0)
                        m_bFormat = false;
                }
            }
            catch
            {
                // A non-numeric day count lands here and also marks the clause invalid.
                m_bFormat = false;
            }
        }

        public override string CheckParams()
        {
            if (!m_bFormat)
                return ConsoleResourceMgr.GetString("tag_af_BadDateClauseDef");
            else
                return "";
        }

        public bool IsAbsoluteDate()
        {
            return m_bAbsolute;
        }

        /// <summary>
        /// Recomputes the target date from DateTime.Now on every comparison, so relative clauses
        /// follow the clock. Example: previous with 3 days yields three days before now; a fixed
        /// date is left as stored.
        /// </summary>
        private void GetCurrentDate()
        {
            if (!IsAbsoluteDate())
            {
                m_dtDate = DateTime.Now;

                if (m_sDelay == ComparisonStrings.sDateTodayNext)
                    m_dtDate = m_dtDate.AddDays(m_iDelay);
                else if (m_sDelay == ComparisonStrings.sDateTodayPrev)
                    m_dtDate = m_dtDate.AddDays(-m_iDelay);
            }
        }

        /// <summary>
        /// Items of other types never match; times of day are dropped from both sides before
        /// comparing.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.DateTime)
            {
                DateTime dt = (DateTime)val;
                GetCurrentDate();
                bRes = (dt.Date.Equals(m_dtDate.Date));
            }
            return bRes;
        }

        /// <summary>
        /// True when the item's date falls strictly after the target date; the same day is not
        /// greater.
        /// </summary>
        protected override bool IsGreater(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.DateTime)
            {
                DateTime dt = (DateTime)val;
                GetCurrentDate();
                bRes = (dt.Date > m_dtDate.Date);
            }
            return bRes;
        }

    }//DateTimeClauseDef

    /// <summary>
    /// Compares boolean items with a stored true or false; no ordering is defined.
    /// </summary>
    [Serializable]
    class BoolClauseDef : ClauseDefinition
    {
        public bool m_bValue;

        //Bool compares to "True" or "False"
        public BoolClauseDef(String sOp, String sColumn, string sVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            // Any text other than the true keyword gives false.
            m_bValue = (sVal == ComparisonStrings.sBoolTrue);
        }

        //Bool compares to a Bool
        public BoolClauseDef(String sOp, String sColumn, bool bVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, bVal.ToString(), sProductId, sItemInfoId)
        {
            m_bValue = bVal;
        }

        /// <summary>
        /// Non-boolean item types give false.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.Boolean)
                bRes = (bool)val == m_bValue;

            return bRes;
        }

    }//BoolClauseDef

    /// <summary>
    /// Keeps an integer or a floating value depending on whether the clause text contains a dot;
    /// the other field stays 0.
    /// </summary>
    [Serializable]
    class NumericClauseDef : ClauseDefinition
    {
        public Int64 m_iValue;
        public double m_dValue;

        public NumericClauseDef(String sOp, String sColumn, string sVal, string sProductId, string sItemInfoId)
            : base(sOp, sColumn, sVal, sProductId, sItemInfoId)
        {
            try
            {
                // An empty value leaves both fields at 0 and keeps m_bFormat true.
                if (sVal.Length > 0)
                {
                    if (sVal.IndexOf('.') != -1)
                        m_dValue = Convert.ToDouble(sVal);
                    else
                        m_iValue = Convert.ToInt64(sVal);
                }
            }
            catch
            {
                m_bFormat = false;
            }

        }

        /// <summary>
        /// The stored half used depends on the item type, not on how the clause value was written:
        /// Int, DecoratedInt and UInt32Ip items compare with m_iValue, Float and Double items with
        /// m_dValue, and other types give false.
        /// </summary>
        protected override bool Equals(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.Int || type == StatusItemType.DecoratedInt || type == StatusItemType.UInt32Ip)
                bRes = (Convert.ToInt64(val) == m_iValue);
            else if (type == StatusItemType.Float || type == StatusItemType.Double)
                bRes = (Convert.ToDouble(val) == m_dValue);

            return bRes;
        }

        /// <summary>
        /// Same type split as Equals; true only when the item value is strictly larger.
        /// </summary>
        protected override bool IsGreater(object val, StatusItemType type)
        {
            bool bRes = false;
            if (type == StatusItemType.Int || type == StatusItemType.DecoratedInt || type == StatusItemType.UInt32Ip)
                bRes = (Convert.ToInt64(val) > m_iValue);
            else if (type == StatusItemType.Float || type == StatusItemType.Double)
                bRes = (Convert.ToDouble(val) > m_dValue);

            return bRes;
        }
    }//NumericClauseDef

    /// <summary>
    /// Matches on product alone: the item info id is fixed to "Version" and Equals accepts any
    /// value.
    /// </summary>
    [Serializable]
    class ProductClauseDef : ClauseDefinition
    {
        public ProductClauseDef(string sOp, string sColumn, string sVal, String sProductId, Dictionary<String, String>.KeyCollection mapLoadinsKeys)
            : base(sOp, sColumn, sVal, sProductId, "Version")
        {
            m_PossibleValues = new List<string>();
            // The offered values are the dictionary keys copied at construction; later changes to
            // the dictionary do not reach this list.
            m_PossibleValues.AddRange(mapLoadinsKeys);
        }

        protected override bool Equals(object val, StatusItemType type)
        {
            return true;
        }
    }// ProductClauseDef

    /// <summary>
    /// Node of a group tree holding a name, id, filter and the master rule list.
    /// </summary>
    [Serializable]
    class GroupData
    {
        public GroupData m_ParentNode;
        public List<GroupData> m_childNodes;

        public string GroupName { get; set; }
        public GroupId GroupId { get; set; }
        public MoroccoWorkstationFilter Filter { get; set; }
        public List<MoroccoRule> MasterRulesList { get; set; }

        /// <summary>
        /// Created on first access, so callers never see a null child list.
        /// </summary>
        public List<GroupData> Children
        {
            get
            {
                if (m_childNodes == null)
                {
                    m_childNodes = new List<GroupData>();
                }
                return m_childNodes;
            }
        }

        /// <summary>
        /// Builds a factory group under the given parent; Filter must be non-null. The rules list
        /// is passed through so that equal public rules can be shared.
        /// </summary>
        public Group ToGroup(GroupId parent, GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            return new Group(factory.CreateGroup(this.GroupId, parent,
                this.GroupName, this.Filter.ToFilter(factory, rules)));
        }

        /// <summary>
        /// Same as the overload above with the custom workstations group as parent.
        /// </summary>
        public Group ToGroup(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            return new Group(factory.CreateGroup(this.GroupId,
                new GroupId(ConsoleConstants.CustomWorkstationsGroupId),
                this.GroupName, this.Filter.ToFilter(factory, rules)));
        }
    }//GroupData

    /// <summary>
    /// Group filter read from a stream and converted into a factory filter.
    /// </summary>
    [Serializable]
    class MoroccoWorkstationFilter : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Reads the entries by their stored member names; renaming these keys stops existing data
        /// from loading.
        /// </summary>
        public MoroccoWorkstationFilter(SerializationInfo info, StreamingContext context)
        {
            PreConditions = (List<MoroccoRule>)info.GetValue("m_preConditions", typeof(List<MoroccoRule>));
            Rules = (List<MoroccoRule>)info.GetValue("m_rules", typeof(List<MoroccoRule>));
            StaticWorkstations = (List<WorkstationId>)info.GetValue("m_staticWorkstations", typeof(List<WorkstationId>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException();
        }

        // m_preConditions, m_rules and m_staticWorkstations are the three serialized members that define ALL of the
        // contents of a Group Filter.  So we need to keep these as is to correctly deserialize 3.x groups filter definitions.
        public List<MoroccoRule> PreConditions;
        public List<MoroccoRule> Rules;
        public List<WorkstationId> StaticWorkstations;

        /// <summary>
        /// Null lists and null entries are skipped. Preconditions become plain rules, while rules
        /// become public rules that may be swapped for an equal entry from the rules list; static
        /// workstations are added as a whole.
        /// </summary>
        public WorkstationFilter ToFilter(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            WorkstationFilter filter = factory.CreateFilter();

            if (PreConditions != null)
            {
                foreach (MoroccoRule preCon in PreConditions)
                {
                    if (null != preCon)
                        filter.AddPrecondition(preCon.ToRule(factory));
                }
            }

            if (Rules != null)
            {
                foreach (MoroccoRule rule in Rules)
                {
                    if (null != rule)
                        filter.AddRule(rule.ToRule(factory, rules));
                }
            }

            if (StaticWorkstations != null)
            {
                filter.AddWorkstations(this.StaticWorkstations);
            }
            return filter;
        }

    }

    /// <summary>
    /// Named list of clause definitions read from a stream and converted into a factory rule.
    /// </summary>
    [Serializable]
    class MoroccoRule : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Keys are the stored member names and must match the data exactly.
        /// </summary>
        public MoroccoRule(SerializationInfo info, StreamingContext context)
        {
            Clauses = (List<ClauseDefinition>)info.GetValue("m_ClauseDefList", typeof (List<ClauseDefinition>));
            Name = (string)info.GetValue("m_sName", typeof(string));
            GenerateName = (bool)info.GetValue("m_bGenerateName", typeof(bool));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException();
        }

        public List<ClauseDefinition> Clauses;
        public string Name;
        public bool GenerateName;


        /// <summary>
        /// Regular expression clauses map to Equal, so CreateClause tells them apart by the
        /// operation enum and calls the regex factory method. Any other operation throws, which
        /// aborts conversion of the whole rule.
        /// </summary>
        private EClauseOperations GenerateClauseOperation(ClauseDefinition def)
        {
            switch(def.m_CDO_Enum)
            {
                case ClauseDefOperation_Enum.CDO_Equals:
                case ClauseDefOperation_Enum.CDO_MatchesRegularExpr:
                    return EClauseOperations.Equal;
                case ClauseDefOperation_Enum.CDO_NotEquals:
                    return EClauseOperations.NotEqual;
                case ClauseDefOperation_Enum.CDO_Greater:
                    return EClauseOperations.Greater;
                case ClauseDefOperation_Enum.CDO_GreaterOrEquals:
                    return EClauseOperations.GreaterOrEqual;
                case ClauseDefOperation_Enum.CDO_Less:
                    return EClauseOperations.Less;
                case ClauseDefOperation_Enum.CDO_LessOrEquals:
                    return EClauseOperations.LessOrEqual;
                default:
                    throw new Exception("Invalid clause operation: " + def.m_CDO_Enum.ToString());
            }
        }

        /// <summary>
        /// Builds an unnamed rule for preconditions; null clause entries are skipped, but Clauses
        /// itself must not be null or the foreach throws.
        /// </summary>
        public Rule ToRule(GroupManagerFactoryBase factory) 
        {
            Rule rule = factory.CreateRule();
            foreach (ClauseDefinition def in Clauses)
            {
                if(null != def)
                {
                    Clause clause = CreateClause(def, factory);
                    rule.Add(clause);
                }
            }
            return rule;
        }

        /// <summary>
        /// Builds a named public rule and, when a list is supplied, returns an existing entry with
        /// the same clauses in place of it. The new rule is not added to the list here.
        /// </summary>
        public Rule ToRule(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            PublicRule rule = factory.CreatePublicRule();
            rule.Name = this.Name;
            rule.GenerateName = this.GenerateName;
            foreach (ClauseDefinition def in Clauses)
            {
                if (null != def)
                {
                    Clause clause = CreateClause(def, factory);
                    rule.Add(clause);
                } 
            }
            if (null != rules)
            {
                rule = FindRule(rules, rule);
            }
            return rule;
        }

        /// <summary>
        /// Candidates need the same clause count and every clause contained in match; the first hit
        /// in list order wins, names are not compared, and match itself is returned when none
        /// qualifies.
        /// </summary>
        public static PublicRule FindRule(List<PublicRule> rules, PublicRule match)
        {
            foreach (PublicRule current in rules)
            {
                if(current.Count == match.Count)
                {
                    bool foundSameRule = true;
                    foreach (Clause clause in current)
                    {
                        if(!match.Contains(clause))
                        {
                            foundSameRule = false;
                            break;
                        }
                    }

                    if(foundSameRule)
                    {
                        return current;
                    }
                }
            }
            return match;
        }

        private StatusItemId FindStatusItem(List<Loadin> loadins, string statusItemId)
        {
            foreach (Loadin current in loadins)
            {
                foreach(StatusItemInfo info in current.StatusInfo)
                {
                    if(info.StatusItemId.ToString().Equals(statusItemId))
                    {
                        return info.StatusItemId;    
                    }
                }
            }

            throw new Exception("Invalid status item id: " + statusItemId);
        }

        /// <summary>
        /// Builds the factory clause for one definition, keyed by a status item id made from its
        /// product id and item info id; an unknown subclass throws.
        /// </summary>
        private Clause CreateClause(ClauseDefinition def, GroupManagerFactoryBase factory)
        {
            Tracing tracer = new Tracing("CoreServer", "WksGrpManServer");
            Clause ret = null;
            StatusItemId siid = new StatusItemId(def.m_ProductId, def.m_strItemInfoId); 
            
            tracer.Trace("Creating clause for StatusItem {" + siid.ProductId.ToString() + ", " + siid.ToString() + "}");

            EClauseOperations oper = GenerateClauseOperation(def);

            if(def is VersionClauseDef)
            {
                VersionClauseDef versionDef = (VersionClauseDef)def;
                // Uses the stored value text, not the parsed integer parts.
                ret = factory.CreateVersionClause(siid, oper, new VersionNumber(versionDef.m_sValue));
            }
            else if(def is StringClauseDef)
            {
                StringClauseDef stringDef = (StringClauseDef)def;
                // Each option flag is added only when its boolean is set; with none set the value
                // stays None.
                EStringCompareOptions compOpts = EStringCompareOptions.None;
                compOpts |= stringDef.m_bMatchCase ? EStringCompareOptions.MatchCase : EStringCompareOptions.None;
                compOpts |= stringDef.m_bWholeWord ? EStringCompareOptions.WholeWord : EStringCompareOptions.None;
                compOpts |= stringDef.m_bGetColumnDisplayString ? EStringCompareOptions.GetColumnDisplayString : EStringCompareOptions.None;

                if(ClauseDefOperation_Enum.CDO_MatchesRegularExpr == def.m_CDO_Enum)
                {
                    ret = factory.CreateRegExpClause(siid, oper, stringDef.m_sValue, compOpts);
                }
                else
                {
                    ret = factory.CreateStringClause(siid, oper, stringDef.m_sValue, compOpts);    
                }
            }
            else if(def is DateTimeClauseDef)
            {
                DateTimeClauseDef dateDef = (DateTimeClauseDef)def;
                if(dateDef.IsAbsoluteDate())
                {
                    ret = factory.CreateDateTimeClause(siid, oper, dateDef.m_dtDate);
                }
                else 
                {
                    // Previous turns the day count negative, for example 3 days becomes a span of
                    // minus three days; today uses a zero span. A relative keyword matching none
                    // of the three leaves ret null, and null is returned.
                    if(dateDef.m_sDelay == ComparisonStrings.sDateTodayNext)
                    {
                        ret = factory.CreateDateTimeRelativeClause(siid, oper, new TimeSpan(dateDef.m_iDelay, 0, 0, 0));
                    }
                    else if(dateDef.m_sDelay == ComparisonStrings.sDateTodayPrev)
                    {
                        ret = factory.CreateDateTimeRelativeClause(siid, oper, new TimeSpan(-1 * dateDef.m_iDelay, 0, 0, 0));
                    }
                    else if(dateDef.m_sDelay == ComparisonStrings.sDateToday)
                    {
                        ret = factory.CreateDateTimeRelativeClause(siid, oper, TimeSpan.Zero);
                    }
                }
            }
            else if(def is BoolClauseDef)
            {
                BoolClauseDef boolDef = (BoolClauseDef)def;
                ret = factory.CreateBoolClause(siid, oper, boolDef.m_bValue);
            }
            else if(def is NumericClauseDef)
            {
                NumericClauseDef numDef = (NumericClauseDef)def;
                // The same dot test as the constructor, so the factory receives the field that was
                // actually parsed.
                if(numDef.m_sValue.IndexOf('.') != -1)
                {
                    ret = factory.CreateDecimalClause(siid, oper, numDef.m_dValue);
                }
                else
                {
                    ret = factory.CreateIntClause(siid, oper, numDef.m_iValue);
                }
            }
            else if(def is ProductClauseDef)
            {
                ProductClauseDef productDef = (ProductClauseDef)def;
                // Only the product id and operation are used; the clause value is ignored.
                ret = factory.CreateProductClause(siid.ProductId, oper);
            }
            else
            {
                throw new Exception("Undefined clause type: " + def.GetType().Name);
            }

            return ret;
        }

    }

    /// <summary>
    /// Maps assembly and type names found in a serialized stream onto the types in this file and in
    /// the SDK.
    /// </summary>
    internal sealed class DeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// The checks run in a fixed order and each sees the output of the previous one. Example:
        /// type Obvilix.Console.DataStore.RuleDefinition in DataStoreAccess first becomes
        /// Obvilix.Console.DataStore.MoroccoRule in GroupsManager, then the namespace step turns it
        /// into Obvilix.Common.Groups.Upgrade.MoroccoRule.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName.Contains("ObvilixConsoleSnapin"))
            {
                assemblyName = assemblyName.Replace("ObvilixConsoleSnapin", "GroupsManager");
            }
            if (typeName.Contains("ObvilixConsoleSnapin"))
            {
                typeName = typeName.Replace("ObvilixConsoleSnapin", "GroupsManager");
            }
            if (typeName.Contains("Obvilix.Console.DataStore.WorkstationStatusFilter"))
            {
                typeName = typeName.Replace("Obvilix.Console.DataStore.WorkstationStatusFilter", "Obvilix.Common.Groups.Upgrade.MoroccoWorkstationFilter");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }
            if(typeName.Contains("RuleDefinition"))
            {
                typeName = typeName.Replace("RuleDefinition", "MoroccoRule");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }
            // Generic type names embed assembly-qualified argument names, so this rewrites the
            // assembly inside the arguments of types such as List<MoroccoRule>.
            if (typeName.Contains(", DataStoreAccess"))
            {
                typeName = typeName.Replace("DataStoreAccess", "GroupsManager");
            }
            if (typeName.Contains("Obvilix.Console.DataStore"))
            {
                typeName = typeName.Replace("Obvilix.Console.DataStore", "Obvilix.Common.Groups.Upgrade");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }
            // Only one of these two branches can apply; the GroupId branch moves both the
            // namespace and the assembly.
            if(typeName.Contains("Obvilix.Console.MMC.SerializableGroupData"))
            {
                typeName = typeName.Replace("Obvilix.Console.MMC.SerializableGroupData", "Obvilix.Common.Groups.Upgrade.GroupData");
            }
            else if (typeName.Contains("Obvilix.Console.Common.GroupId"))
            {
                assemblyName = assemblyName.Replace("CommonTypes", "ConsoleSDK");
                typeName = typeName.Replace("Obvilix.Console.Common", "Obvilix.Console.SDK.Groups");
            }    

            // Type.GetType returns null when the combined name cannot be resolved.
            return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        }
    }
}
