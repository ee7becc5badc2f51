using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A channel to one workstation's agent.
    /// </summary>
    public interface IWorkstationChannel
    {
    }
}
