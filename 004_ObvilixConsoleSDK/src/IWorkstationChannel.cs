using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A channel to one workstation's agent.
    /// </summary>
    public interface IWorkstationChannel
    {
        /// <summary>
        /// Calls the agent's service TService through this channel.
        /// </summary>
        void Using<TService>(Action<TService> action);

        /// <summary>
        /// Waits for the agent's asynchronous operation named by id and gives its result.
        /// </summary>
        object Watch(UniqueId id);
    }
}
