/*
 * Days as bit flags in a 16-bit value with Sunday lowest; AllDays 0x7F sets all seven, and
 * Monday|Friday is 0x22.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Flags]
    public enum DaysOfTheWeek : short
    {
        NoDays              = 0x00,
        Sunday              = 0x01,
        Monday              = 0x02,
        Tuesday             = 0x04,
        Wednesday           = 0x08,
        Thursday            = 0x10,
        Friday              = 0x20,
        Saturday            = 0x40,
        AllDays             = 0x7F
    }
}
