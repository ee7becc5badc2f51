using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Takes changes to workstations' status.
    /// </summary>
    public interface IWorkstationStatusUpdater
    {
        void Update(IEnumerable<WorkstationStatus> workstationStatus);
    }
}
