/*
 * Multi-server console host that can also return all of its core service clients.
 */
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC
{
    public interface IMultiClientHost : ICoreConsoleMultiServer
    {
        List<CoreServiceClient> GetAllCoreClients();
    }
}
