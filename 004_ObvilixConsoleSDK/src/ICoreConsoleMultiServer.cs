using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The console that connects to several core servers at once; each connection is an ICoreConsole.
    /// </summary>
    public interface ICoreConsoleMultiServer : ICoreConsole
    {
        IList<ICoreConsole> CurrentServerConnections { get; }

        /// <summary>
        /// Raised when a loadin's configuration changed on one of the servers.
        /// </summary>
        event ConfigurationChangedHandler OnConfigurationChanged;
    }
}
