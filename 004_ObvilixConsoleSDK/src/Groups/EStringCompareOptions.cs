using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Options of a string or regular expression clause; without MatchCase a compare ignores case.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EStringCompareOptions
    {
        None                    = 0x00,
        IgnoreCase              = None,
        IgnoreCaseString        = None,
        CaseInsensitive         = None,

        MatchCase               = 0x01,

        MatchWholeWord          = 0x02,
        WholeWord               = MatchWholeWord,

        /// <summary>Compare the status item's display string instead of its value.</summary>
        LookupString            = 0x04,
        GetColumnDisplayString  = LookupString
    }
}
