using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The server's communication with workstation agents, handed to action processors.
    /// </summary>
    public interface INetworkCommunication
    {
    }
}
