using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Bit flags; zero means shown in every task view.
    /// </summary>
    [Flags]
    public enum EDisplayOptions
    {
		none	= 0,
		doNotShowInScheduled = 0x01,
        doNotShowInActive = 0x02,
        doNotShowInHistory = 0x04
    }
}
