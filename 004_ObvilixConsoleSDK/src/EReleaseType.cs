using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Invalid is the default 0.
    /// </summary>
    public enum EReleaseType
    {
        Invalid,
        Shipping,
        Trial,
        Beta,
        // The release kinds PowerSaveConstants.ReleaseType reads from the build number.
        ReleaseCandidate,
        BetaRelease,
        Developer,
        General
    }
}
