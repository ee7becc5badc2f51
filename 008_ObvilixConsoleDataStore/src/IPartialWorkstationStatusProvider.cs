using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// One side of WorkstationStatusProvider: the persisted store (database) or the computed store
    /// (memory). It can be updated, and it reports removed workstations.
    /// </summary>
    public interface IPartialWorkstationStatusProvider : IWorkstationStatusProvider
    {
        event Action<IEnumerable<WorkstationId>> StatusRemoved;

        void Update(IEnumerable<WorkstationStatus> workstationStatus);

        IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations);
    }
}
