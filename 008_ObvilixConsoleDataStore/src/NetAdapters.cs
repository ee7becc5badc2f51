/*
 * Pairs one workstation id with a list of its IP adapters, which starts empty.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    public class NetAdapters
    {
        public WorkstationId wksId;
        public List<IpAdapter> adapters = new List<IpAdapter>();        
    }
}
