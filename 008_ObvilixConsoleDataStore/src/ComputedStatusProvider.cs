/*
 * Exposes a ComputedStatusStorage as a workstation status provider. Reads go straight to the
 * storage and return the Data dictionary of its results. Storage change notifications are relayed
 * as StatusChanged, with this provider as the sender. Removals raise StatusRemoved with the ids
 * the storage actually removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore {
  public class ComputedStatusProvider : IPartialWorkstationStatusProvider {
    private ComputedStatusStorage ComputedStore { get; set; }

    public ComputedStatusProvider() : this(new ComputedStatusStorage()) { }

    /// <summary>
    /// Subscribes to the storage at construction, so changes made directly on a shared storage also
    /// raise StatusChanged here.
    /// </summary>
    public ComputedStatusProvider(ComputedStatusStorage storage) {
      ComputedStore = storage;
      ComputedStore.OnStatusChanged += NotifyUpdate;
    }

    public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;
    public event Action<IEnumerable<WorkstationId>> StatusRemoved;

    /// <summary>
    /// The storage raises the change notification itself, and it reaches StatusChanged through
    /// NotifyUpdate.
    /// </summary>
    public void Update(IEnumerable<WorkstationStatus> workstationStatus) {
      ComputedStore.UpdateStatus(workstationStatus);
    }

    public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations) {
      return ComputedStore.GetStatus(workstations).Data;
    }

    public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items) {
      return ComputedStore.GetStatus(items).Data;
    }

    public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items) {
      return ComputedStore.GetStatus(workstations, items).Data;
    }

    public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations) {
      return ComputedStore.GetStatus(productId, workstations).Data;
    }

    /// <summary>
    /// Ids not found in the storage are left out of both the event and the return value.
    /// </summary>
    public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations) {
      var removed = ComputedStore.RemoveWorkstation(workstations);
      NotifyRemove(removed);
      return removed;
    }

    /// <summary>
    /// An empty change list raises nothing, and the same holds for an empty removal list below.
    /// </summary>
    private void NotifyUpdate(IEnumerable<WorkstationStatus> workstationStatus) {
      if (workstationStatus.Any()) {
        if (StatusChanged != null) {
          StatusChanged(this, new StatusChangedArgs(workstationStatus));
        }
      }
    }

    private void NotifyRemove(IEnumerable<WorkstationId> workstations) {
      if (workstations.Any()) {
        if (StatusRemoved != null)
          StatusRemoved(workstations);
      }
    }
  }
}
