using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Values follow declaration order from 0.
    /// </summary>
    public enum EFileManagerLocation
    {
        ObvilixTemp,
        ObvilixPermanent
    }
}
