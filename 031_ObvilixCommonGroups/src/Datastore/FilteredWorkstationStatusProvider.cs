using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Datastore
{
    /// <summary>
    /// Workstations that joined and left the results of a filter.
    /// </summary>
    public class FilteredWorkstationsChangedArgs : EventArgs
    {
        public IEnumerable<WorkstationId> Added { get; private set; }

        public IEnumerable<WorkstationId> Removed { get; private set; }

        public FilteredWorkstationsChangedArgs(IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
        {
            Added = new List<WorkstationId>(added);
            Removed = new List<WorkstationId>(removed);
        }
    }

    /// <summary>
    /// Keeps the set of workstations of another provider that a filter matches. The set is
    /// evaluated in full when the filter is set, and again for the workstations whose status
    /// changes or that a caller names; every change to it raises ResultsUpdated. As a status
    /// provider it gives the status of matching workstations only.
    /// </summary>
    public class FilteredWorkstationStatusProvider : IWorkstationStatusProvider
    {
        private readonly object m_Sync = new object();

        private HashSet<WorkstationId> m_Matches = new HashSet<WorkstationId>();

        private IWorkstationStatusProvider Provider { get; set; }

        public WorkstationFilter Filter { get; private set; }

        public event Action<IWorkstationStatusProvider, FilteredWorkstationsChangedArgs> ResultsUpdated;

        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        /// <summary>
        /// The set starts empty; SetFilter fills it.
        /// </summary>
        public FilteredWorkstationStatusProvider(IWorkstationStatusProvider provider, WorkstationFilter filter)
        {
            Provider = provider;
            Filter = filter;
            Provider.StatusChanged += HandleStatusChanged;
        }

        public List<WorkstationId> GetWorkstations()
        {
            lock (m_Sync)
            {
                return new List<WorkstationId>(m_Matches);
            }
        }

        /// <summary>
        /// Evaluates every workstation the provider knows against the filter; members that are no
        /// longer reported leave the set.
        /// </summary>
        public void SetFilter(WorkstationFilter filter)
        {
            Filter = filter;
            Dictionary<WorkstationId, WorkstationStatus> status = Provider.GetStatus(GetStatusItems(filter));
            Update(status.Keys.Union(GetWorkstations()).ToList(), filter.Evaluate(status.Values));
        }

        /// <summary>
        /// Evaluates the given workstations again, e.g. after a task changed them.
        /// </summary>
        public void ForceRefresh(IEnumerable<WorkstationId> workstations)
        {
            List<WorkstationId> evaluated = workstations.ToList();
            WorkstationFilter filter = Filter;
            Update(evaluated, filter.Evaluate(Provider.GetStatus(evaluated).Values));
        }

        private void HandleStatusChanged(IWorkstationStatusProvider sender, StatusChangedArgs args)
        {
            ForceRefresh(args.Workstations);

            var handler = StatusChanged;
            if (handler != null)
            {
                List<WorkstationStatus> members;
                lock (m_Sync)
                {
                    members = args.Status.Where(status => m_Matches.Contains(status.WorkstationId)).ToList();
                }
                if (members.Count > 0)
                {
                    handler(this, new StatusChangedArgs(members));
                }
            }
        }

        private void Update(IEnumerable<WorkstationId> evaluated, IEnumerable<WorkstationStatus> matching)
        {
            var matched = new HashSet<WorkstationId>(matching.Select(status => status.WorkstationId));
            var added = new List<WorkstationId>();
            var removed = new List<WorkstationId>();

            lock (m_Sync)
            {
                foreach (WorkstationId workstation in evaluated)
                {
                    if (matched.Contains(workstation))
                    {
                        if (m_Matches.Add(workstation))
                        {
                            added.Add(workstation);
                        }
                    }
                    else if (m_Matches.Remove(workstation))
                    {
                        removed.Add(workstation);
                    }
                }
            }

            var handler = ResultsUpdated;
            if (handler != null && (added.Count > 0 || removed.Count > 0))
            {
                handler(this, new FilteredWorkstationsChangedArgs(added, removed));
            }
        }

        /// <summary>
        /// The status items the filter's clauses read, nested clauses included, and the server id
        /// so that the set is never empty.
        /// </summary>
        private static List<StatusItemId> GetStatusItems(WorkstationFilter filter)
        {
            var items = new List<StatusItemId> { new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "ServerId") };
            foreach (Rule rule in filter.Preconditions.Concat(filter.Rules))
            {
                foreach (Clause clause in rule)
                {
                    AddStatusItems(items, clause);
                }
            }
            return items;
        }

        private static void AddStatusItems(List<StatusItemId> items, Clause clause)
        {
            items.Add(clause.StatusItem);
            if (clause.CompareValue is StatusItemId)
            {
                items.Add((StatusItemId)clause.CompareValue);
            }
            else if (clause.CompareValue is Clause)
            {
                AddStatusItems(items, (Clause)clause.CompareValue);
            }
        }

        private List<WorkstationId> Members(IEnumerable<WorkstationId> workstations)
        {
            lock (m_Sync)
            {
                return workstations.Where(workstation => m_Matches.Contains(workstation)).ToList();
            }
        }

        #region IWorkstationStatusProvider Members

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            return Provider.GetStatus(Members(workstations));
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return Provider.GetStatus(GetWorkstations(), items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            return Provider.GetStatus(Members(workstations), items);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return Provider.GetStatus(productId, Members(workstations));
        }

        #endregion
    }
}
