using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Flags for the weeks of a month; Last is the sixth, AllWeeks all six bits together, 0x3F.
    /// </summary>
    [Flags]
    public enum WhichWeek : short
    {
        First               = 0x01,
        Second              = 0x02,
        Third               = 0x04,
        Fourth              = 0x08,
        Fifth               = 0x10,
        Last                = 0x20,
        AllWeeks            = 0x3F
    }
}
