/*
 * Whether a path lies in temporary data, permanent data or neither, numbered 0 to 2.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum EObvilixDataLocation
    {
        ObvilixTemporary = 0,
        ObvilixPermanent = 1,
        eNotAObvilixPath = 2
    }
}
