using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Comparison of a clause, as a flag set: greater-or-equal is greaterThan | equals, and so on.
    /// Callers name the same operation several ways; those names share its value.
    /// </summary>
    [Flags]
    [Serializable]
    public enum EClauseOperations
    {
        Invalid                     = 0x00,
        None                        = Invalid,

        equals                      = 0x01,
        Equal                       = equals,
        Equals                      = equals,
        EqualTo                     = equals,
        /// <summary>String clauses match a part of the value by default.</summary>
        Includes                    = equals,
        Or                          = equals,

        notEquals                   = 0x02,
        NotEqual                    = notEquals,

        greaterThan                 = 0x04,
        GreaterThan                 = greaterThan,
        Greater                     = greaterThan,

        lessThan                    = 0x08,
        LessThan                    = lessThan,
        Less                        = lessThan,

        GreaterThanEqual            = greaterThan | equals,
        GreaterOrEqual              = GreaterThanEqual,
        GreaterOrEqualThan          = GreaterThanEqual,

        LessThanEqual               = lessThan | equals,
        LessOrEqual                 = LessThanEqual,

        /// <summary>Bit clauses: the compare value is a bit position counted from the right.</summary>
        BitPositionSearchFromRight  = 0x10
    }
}
