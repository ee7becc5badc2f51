using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console's client for one core server, reached over the network by host name (and port).
    /// </summary>
    public class ConsoleServiceClient : CoreServiceClient
    {
        public ConsoleServiceClient(IMultiClientHost console, string remoteHost)
            : base(console, remoteHost)
        {
        }
    }
}
