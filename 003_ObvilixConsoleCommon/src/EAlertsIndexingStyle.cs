using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// How the console indexes alerts; stored by name in the console configuration file.
    /// </summary>
    public enum EAlertsIndexingStyle
    {
        ByDate
    }
}
