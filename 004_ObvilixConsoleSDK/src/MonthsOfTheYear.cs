using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Flags for months; bit n is month n+1, AllMonths is the twelve month bits together, 0xFFF.
    /// The three-letter names are the same months.
    /// </summary>
    [Flags]
    public enum MonthsOfTheYear : short
    {
        NoMonths            = 0x000,
        January             = 0x001,
        February            = 0x002,
        March               = 0x004,
        April               = 0x008,
        May                 = 0x010,
        June                = 0x020,
        July                = 0x040,
        August              = 0x080,
        September           = 0x100,
        October             = 0x200,
        November            = 0x400,
        December            = 0x800,
        AllMonths           = 0xFFF,

        Jan                 = January,
        Feb                 = February,
        Mar                 = March,
        Apr                 = April,
        Jun                 = June,
        Jul                 = July,
        Aug                 = August,
        Sep                 = September,
        Oct                 = October,
        Nov                 = November,
        Dec                 = December
    }
}
