/*
 * Marker exception with no members beyond those of Exception.
 */
using System;

namespace Obvilix.Console.MMC
{
    public class ServerNotAvailableException : Exception
    {
    }
}
