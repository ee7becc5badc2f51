using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Which channel of the updates server a request goes to; live is the default.
    /// </summary>
    public enum EUpdatesTestingCode
    {
        live,
        test,
        devt
    }
}
