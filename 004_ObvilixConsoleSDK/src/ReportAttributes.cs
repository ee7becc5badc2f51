using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Flags that customize how a report action generates its rows and columns.
    /// </summary>
    [Flags]
    [Serializable]
    public enum ReportAttributes
    {
        None                = 0x00,
        StoreInDataTable    = 0x01
    }
}
