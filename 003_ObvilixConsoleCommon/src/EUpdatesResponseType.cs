using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// The form in which the updates server answers a request; HTML is the default.
    /// </summary>
    public enum EUpdatesResponseType
    {
        HTML,
        XML
    }
}
