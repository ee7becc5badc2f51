using System;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// CoreServerPropertyPage is the base class for all of the server loadin configuration pages
    /// in the Core SDK
    /// </summary>
    public abstract class CoreServerPropertyPage : CorePropertyPage
    {
        protected ServerLoadinConfiguration ConfigurationData
        {
            // An explicit cast. It throws InvalidCastException if the base was given some other
            // configuration type.
            get { return (ServerLoadinConfiguration) CoreConfigurationData; }
        }

        public CoreServerPropertyPage(ServerLoadinConfiguration configuration) : base(configuration)
        {
        }
    }
}
