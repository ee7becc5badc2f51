using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Time constants shared by loadins that split a day into minutes.
    /// </summary>
    public static class SDKConstants
    {
        public const int MINUTES_PER_DAY = 24 * 60;
    }
}
