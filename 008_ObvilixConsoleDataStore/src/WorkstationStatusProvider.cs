/*
 * Presents one workstation status view built from two partial stores: a persisted store and a
 * computed store, chosen per status item by the ComputedItems set. Writes and item-specific reads
 * are split by that set, sent to the matching store, and the results are merged by StatusMerger.
 * Change events from the persisted store are merged with computed status and raised at once.
 * Computed store changes are collected in ChangedWorkstations under a lock, and a DelayedEvent
 * later reports them. Both typed events are also re-raised as StatusChanged, and a removal
 * reported by either store is applied to the other before StatusRemoved is raised.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.DataStore
{
    public class WorkstationStatusProvider : IAdvancedWorkstationStatusProvider
    {
        /// <summary>
        /// Uses a new ComputedStatusProvider as the computed store.
        /// </summary>
        public WorkstationStatusProvider(IPartialWorkstationStatusProvider persistedStore)
                             : this(persistedStore, new ComputedStatusProvider())
        {
        }

        public WorkstationStatusProvider(IPartialWorkstationStatusProvider persistedStore,
                                         IPartialWorkstationStatusProvider computedStore)
        {
            PersistedStore = persistedStore;
            ComputedStore = computedStore;

            m_ComputedItems = new HashSet<StatusItemId>();

            Merger = new StatusMerger();

            // Because these own subscriptions are added here, the null checks on
            // PersistedStatusChanged and ComputedStatusChanged in the handlers below always pass,
            // so merging and notification always run.
            PersistedStatusChanged += HandleStatusChange;
            ComputedStatusChanged += HandleStatusChange;

            PersistedStore.StatusChanged += HandlePersistentStoreChange;
            PersistedStore.StatusRemoved += HandlePersistentStoreRemove;

            ComputedStore.StatusChanged += HandleComputedStoreChange;
            ComputedStore.StatusRemoved += HandleComputedStoreRemove;

            // HandleComputedStoreChange calls Fire on each change, and NotifyComputedChanged
            // drains the workstations collected in ChangedWorkstations since its last run.
            ComputedStoreChangedEvent = new DelayedEvent(NotifyComputedChanged);
            ChangedWorkstations = new HashSet<WorkstationId>();
        }

        public event Action<IEnumerable<WorkstationId>> StatusRemoved;

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged;

        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged;

        /// <summary>
        /// Splits each status by item. For example, workstation W with computed item A and
        /// persisted item B sends W[A] to the computed store and W[B] to the persisted store. A
        /// workstation with no items for a store is left out of that store's list, and a store
        /// whose list is empty is not called. The input is enumerated twice.
        /// </summary>
        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            var computedStatus = workstationStatus.Select(status => new
            {
                status,
                items = status.StatusItems.Where(item => ComputedItems.Contains(item.StatusItemId))
            })
                                                  .Where(c => c.items.Any())
                                                  .Select(c => new WorkstationStatus(c.status.WorkstationId,
                                                                                     c.items.ToList()))
                                                  .ToList();

            if (computedStatus.Any())
            {
                ComputedStore.Update(computedStatus);
            }

            var persistedStatus = workstationStatus.Select(status => new
            {
                status,
                items = status.StatusItems.Where(item => !ComputedItems.Contains(item.StatusItemId))
            })
                                                   .Where(c => c.items.Any())
                                                   .Select(c => new WorkstationStatus(c.status.WorkstationId,
                                                                                      c.items.ToList()))
                                                   .ToList();

            if (persistedStatus.Any())
            {
                PersistedStore.Update(persistedStatus);
            }
        }

        /// <summary>
        /// An empty sequence returns an empty dictionary without querying either store. Otherwise
        /// both stores are queried for the same workstations and their results are merged.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (workstations.Any())
            {
                var persistedStatus = PersistedStore.GetStatus(workstations);
                var computedStatus = ComputedStore.GetStatus(workstations);


                return Merger.Merge(persistedStatus, computedStatus);
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            Dictionary<WorkstationId, WorkstationStatus> status;

            // Only stores that own at least one requested item are queried. If items is empty,
            // both lists are empty and the persisted store is called with an empty list.
            var computedItems = items.Where(item => ComputedItems.Contains(item)).ToList();
            var persistedItems = items.Where(item => !ComputedItems.Contains(item)).ToList();

            if (computedItems.Any() && persistedItems.Any())
            {
                var persistedStatus = PersistedStore.GetStatus(persistedItems);
                var computedStatus = ComputedStore.GetStatus(computedItems);


                status = Merger.Merge(persistedStatus, computedStatus);
            }
            else if (computedItems.Any())
            {
                status = ComputedStore.GetStatus(computedItems);
            }
            else
            {
                status = PersistedStore.GetStatus(persistedItems);
            }

            // A HashSet makes the per-item Contains in FilterStatus cheap. The result keeps only
            // the requested items, plus MachineId.
            var hashedItems = new HashSet<StatusItemId>(items);
            status = status.Values.Select(status1 => FilterStatus(status1, hashedItems))
                           .ToDictionary(i => i.WorkstationId);

            return status;
        }

        /// <summary>
        /// The workstations filter and the item split work together. The null checks run before the
        /// emptiness check, so a null items argument throws even when workstations is empty.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations,
                                                                      IEnumerable<StatusItemId> items)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            if (workstations.Any())
            {
                Dictionary<WorkstationId, WorkstationStatus> status;

                var computedItems = items.Where(item => ComputedItems.Contains(item)).ToList();
                var persistedItems = items.Where(item => !ComputedItems.Contains(item)).ToList();

                if (computedItems.Any() && persistedItems.Any())
                {
                    var persistedStatus = PersistedStore.GetStatus(workstations, persistedItems);
                    var computedStatus = ComputedStore.GetStatus(workstations, computedItems);


                    status = Merger.Merge(persistedStatus, computedStatus);
                }
                else if (computedItems.Any())
                {
                    status = ComputedStore.GetStatus(workstations, computedItems);
                }
                else
                {
                    status = PersistedStore.GetStatus(workstations, persistedItems);
                }

                var hashedItems = new HashSet<StatusItemId>(items);
                status = status.Values.Select(status1 => FilterStatus(status1, hashedItems))
                               .ToDictionary(i => i.WorkstationId);

                return status;
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        /// <summary>
        /// Only the persisted store is queried by product. The computed store returns all its items
        /// for these workstations, whatever the product.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId,
                                                                      IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (workstations.Any())
            {
                var persistedStatus = PersistedStore.GetStatus(productId, workstations);
                var computedStatus = ComputedStore.GetStatus(workstations);


                return Merger.Merge(persistedStatus, computedStatus);
            }

            return new Dictionary<WorkstationId, WorkstationStatus>();
        }

        /// <summary>
        /// Returns the computed store's Remove result, not the persisted store's. An empty input is
        /// returned unchanged and neither store is called.
        /// </summary>
        public IEnumerable<WorkstationId> Remove(IEnumerable<WorkstationId> workstations)
        {
            if (workstations == null)
            {
                throw new ArgumentNullException("workstations");
            }

            if (workstations.Any())
            {
                var tobeRemoved = ComputedStore.Remove(workstations);
                PersistedStore.Remove(workstations);

                return tobeRemoved;
            }

            return workstations;
        }

        /// <summary>
        /// MachineId is always kept even when it was not requested, so each filtered status still
        /// carries its machine identifier.
        /// </summary>
        private WorkstationStatus FilterStatus(WorkstationStatus status, IEnumerable<StatusItemId> items)
        {
            var fileredItems = status.StatusItems.Where(item => items.Contains(item.StatusItemId) ||
                                                                item.StatusItemId.Equals(StatusItemIdConstants.MachineId));

            return new WorkstationStatus(status.WorkstationId, fileredItems.ToList());
        }

        private void HandleStatusChange(IAdvancedWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, args);
            }
        }

        /// <summary>
        /// The raw persisted status is keyed by workstation, completed with computed status for the
        /// same workstations, and merged. Listeners therefore get full statuses, not only the
        /// persisted part.
        /// </summary>
        private void HandlePersistentStoreChange(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            if (PersistedStatusChanged != null)
            {
                var persistedStatus = args.Status.ToDictionary(i => i.WorkstationId);
                var computedStatus = ComputedStore.GetStatus(persistedStatus.Keys);

                var mergedStatus = Merger.Merge(persistedStatus, computedStatus);

                PersistedStatusChanged(this, new StatusChangedArgs(mergedStatus.Values));
            }
        }

        /// <summary>
        /// Drops the workstations from the pending computed changes, so the next delayed
        /// notification does not report removed machines. Clearing the computed store and raising
        /// StatusRemoved happens only when StatusRemoved has subscribers.
        /// </summary>
        private void HandlePersistentStoreRemove(IEnumerable<WorkstationId> workstations)
        {
            UpdateComputedChanged(new List<WorkstationId>(), workstations);
            if (StatusRemoved != null)
            {
                ComputedStore.Remove(workstations);
                StatusRemoved(workstations);
            }
        }

        private void HandleComputedStoreChange(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            // Collects the workstations first, then requests the delayed notification, which reads
            // them back from ChangedWorkstations.
            UpdateComputedChanged(args.Workstations, new List<WorkstationId>());
            ComputedStoreChangedEvent.Fire();
        }

        /// <summary>
        /// Mirrors HandlePersistentStoreRemove with the stores swapped. The persisted store is
        /// cleared only when StatusRemoved has subscribers.
        /// </summary>
        private void HandleComputedStoreRemove(IEnumerable<WorkstationId> workstations)
        {
            UpdateComputedChanged(new List<WorkstationId>(), workstations);
            if (StatusRemoved != null)
            {
                PersistedStore.Remove(workstations);
                StatusRemoved(workstations);
            }
        }

        private void UpdateComputedChanged(IEnumerable<WorkstationId> updated, IEnumerable<WorkstationId> removed)
        {
            // Additions run before removals, so a workstation present in both lists ends up absent
            // from the set.
            lock (ChangedWorkstations)
            {
                foreach (var workstation in updated)
                {
                    ChangedWorkstations.Add(workstation);
                }

                foreach (var workstation in removed)
                {
                    ChangedWorkstations.Remove(workstation);
                }
            }
        }

        private void NotifyComputedChanged()
        {
            // The snapshot read and the Clear happen under one lock, so a workstation recorded by
            // UpdateComputedChanged lands either in this batch or in the next one. The event is
            // raised after the lock is released. An empty set yields an empty dictionary, and the
            // event is still raised with no statuses.
            if (ComputedStatusChanged != null)
            {
                Dictionary<WorkstationId, WorkstationStatus> status;
                lock (ChangedWorkstations)
                {
                    // This resolves to the workstation overload, so both stores are queried and
                    // merged for these workstations.
                    status = GetStatus(ChangedWorkstations);
                    ChangedWorkstations.Clear();
                }

                var args = new StatusChangedArgs(status.Values);

                ComputedStatusChanged(this, args);
            }
        }

        private IPartialWorkstationStatusProvider PersistedStore { get; set; }

        private IPartialWorkstationStatusProvider ComputedStore { get; set; }

        /// <summary>
        /// Exposes the live set, so items added here change how Update and the item-based GetStatus
        /// overloads route between the stores. Access to it is not locked.
        /// </summary>
        public ICollection<StatusItemId> ComputedItems
        {
            get { return m_ComputedItems; }
        }

        private HashSet<StatusItemId> m_ComputedItems;

        /// <summary>
        /// Shared between the store change handlers and NotifyComputedChanged, and accessed only
        /// while locked on itself.
        /// </summary>
        private HashSet<WorkstationId> ChangedWorkstations { get; set; }

        public DelayedEvent ComputedStoreChangedEvent { get; private set; }

        private StatusMerger Merger { get; set; }
    }
}
