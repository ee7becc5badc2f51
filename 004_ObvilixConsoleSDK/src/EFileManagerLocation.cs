using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Values follow declaration order from 0.
    /// </summary>
    public enum EFileManagerLocation
    {
        ObvilixTemp,
        ObvilixPermanent,

        // The names the file manager uses: Temporary files are removed at restart, Permanent ones
        // are kept; consoles upload to Software, the temporary folder, and move what they keep.
        Temporary = ObvilixTemp,
        Permanent = ObvilixPermanent,
        Software = ObvilixTemp
    }
}
