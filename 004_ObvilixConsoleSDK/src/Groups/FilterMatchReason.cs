using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Why a workstation is in a group: matched by the filter's rules or added explicitly.
    /// </summary>
    [Serializable]
    public enum FilterMatchReason
    {
        None = 0,
        Rule,
        Explicit
    }
}
