using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Type of a status item's value, as named in a product's status schema. Callers also use
    /// older names for the same types; those names share the type's value.
    /// </summary>
    [Serializable]
    public enum StatusItemType
    {
        invalid = 0,

        _Bool,
        Bool            = _Bool,
        BOOL            = _Bool,
        Boolean         = _Bool,

        _Int16,

        _Int32,
        Int             = _Int32,
        Int32           = _Int32,
        Integer         = _Int32,
        Number          = _Int32,
        Enumeration     = _Int32,
        DecoratedInt    = _Int32,

        _Int64,
        UInt32Ip        = _Int64,

        _Float,
        Float           = _Float,

        _Double,
        Double          = _Double,

        _String,
        String          = _String,
        STRING          = _String,
        DecoratedString = _String,

        _LongString,

        _DateTime,
        DateTime        = _DateTime,

        _Guid,
        Guid            = _Guid,

        _Char
    }
}
