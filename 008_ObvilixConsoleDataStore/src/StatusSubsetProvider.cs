/*
 * Wraps another status provider and narrows status-item queries to a set of item ids, which
 * ReplaceItemSet can swap at any time. Workstation-only queries ask for the whole set and item
 * queries ask for the intersection. The product query and the StatusChanged event pass straight
 * through to the wrapped provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public class StatusSubsetProvider : IWorkstationStatusProvider
    {
        private HashSet<StatusItemId> StatusItems { get; set; }

        private IWorkstationStatusProvider Provider { get; set; }

        public StatusSubsetProvider(IWorkstationStatusProvider provider, IEnumerable<StatusItemId> itemSet)
        {
            StatusItems = new HashSet<StatusItemId>(itemSet);
            Provider = provider;
        }

        public void ReplaceItemSet(IEnumerable<StatusItemId> itemSet)
        {
            StatusItems = new HashSet<StatusItemId>(itemSet);
        }

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged
        {
            // Handlers are attached to the wrapped provider itself, so removal needs the same
            // delegate instance that was added.
            add { Provider.StatusChanged += value; }
            remove { Provider.StatusChanged -= value; }
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            return GetStatus(workstations, StatusItems);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            // Intersect is deferred but takes the current HashSet now, so a later ReplaceItemSet
            // does not alter this query; e.g. set {a,b} with items [b,c,b] yields only b.
            var filteredItems = StatusItems.Intersect(items);
            return Provider.GetStatus(filteredItems);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            var filteredItems = StatusItems.Intersect(items);
            return Provider.GetStatus(workstations, filteredItems);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return Provider.GetStatus(productId, workstations);
        }
    }
}
