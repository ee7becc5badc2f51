/*
 * Region of a menu for an action, with Any as zero.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum ActionMenuRegion
    {
        Any = 0,
        Top = 1,
        Middle = 2,
        Bottom = 3
    }
}
