/*
 * Gives workstation status as dictionaries keyed by WorkstationId. The overloads narrow the result
 * by workstations, by status items, by both, or by product. StatusChanged passes handlers a
 * provider they can query again.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Gives workstations' status and tells of changes to it.
    /// </summary>
    public interface IWorkstationStatusProvider
    {
        event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations);

        Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items);

        Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items);

        Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations);
    }
}
