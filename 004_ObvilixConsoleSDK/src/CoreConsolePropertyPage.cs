using System;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// CoreConsolePropertyPage is the base class for all of the console
    /// configuration pages in the Core SDK
    /// </summary>
    public abstract class CoreConsolePropertyPage : CorePropertyPage
    {
        protected ConsoleLoadinConfiguration ConfigurationData
        {
            // An explicit cast. It throws InvalidCastException if the base was given some other
            // configuration type.
            get { return (ConsoleLoadinConfiguration) CoreConfigurationData; }
        }

        public CoreConsolePropertyPage(ConsoleLoadinConfiguration configuration) : base(configuration)
        {
        }
    }
}
