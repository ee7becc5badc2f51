namespace Obvilix.Common.Groups.ContentManager
{
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Provides a datastore abstraction for the group content manager.
    /// </summary>
    internal class GroupContentManagerDataStore : IWorkstationStatusProvider
    {
        private List<CacheEntry> Cache { get; set; }

        //Sync mechanism
        private object m_SyncLock;

        //Timer for cache validation
        private Timer ValidateCacheTimer { get; set; }

        //Length of time to store cache entries
        private TimeSpan CacheExpiryPeriod { get; set; }

        // The tracer to use for the life of this instance.
        private Tracing Tracer { get; set; }

        // A datastore accessor helper for DAS responses.
        private DataStoreAccessHelper SubscriberDataStore { get; set; }

        // The data store provider that is wrapped by this object.
        private IWorkstationStatusProvider StatusProvider { get; set; }

        // Arguments:
        // True if the notification thread should be running.
        private bool RunNotificationThread { get; set; }

        // The thread that delivers queued change notifications.
        private Thread NotificationEvaluationThread { get; set; }

        // Arguments:
        //   Signaled whenever there is change notification queued.
        private AutoResetEvent NotificationEvent { get; set; }

        // The workstations whose change notifications are queued.
        private Dictionary<WorkstationId, WorkstationStatus> ChangedWorkstations { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupContentManagerDataStore"/> class.
        /// </summary>
        public GroupContentManagerDataStore(GroupContentManager manager, Tracing tracer)
        {
            m_SyncLock = new Object();

            this.Tracer = tracer;
            RunNotificationThread = true;
            ChangedWorkstations = new Dictionary<WorkstationId, WorkstationStatus>();
            NotificationEvent = new AutoResetEvent(false);

            NotificationEvaluationThread = new Thread(PerformNotificationThread);
            NotificationEvaluationThread.Start();

            SubscriberDataStore = manager.CoreServer.CreateDataStoreAccessHelper(true);
            SubscriberDataStore.SubscribeToLksNotifications(HandleDeleteEvent, EnterpiseNotification.WKS_DELETED);

            StatusProvider = manager.CoreServer.WorkstationStatus;
            StatusProvider.StatusChanged += HandleStatusChangedEvent;

            //Instantiate and start cache validation
            CacheExpiryPeriod = new TimeSpan(0, 1, 0);//1min
            Cache = new List<CacheEntry>();
            ValidateCacheTimer = new Timer(new TimerCallback(ValidateCacheCallback), null, CacheExpiryPeriod, CacheExpiryPeriod);

            //Wake DAS thread by issuing metadata refresh request
            var workstations = new List<WorkstationId>() { new WorkstationId() };
            SubscriberDataStore.GetStatusData(workstations);
        }

        /// <summary>
        /// Shuts the data store down and cleans up resources.
        /// </summary>
        public void Shutdown()
        {
            if (ValidateCacheTimer != null)
            {
                ValidateCacheTimer.Dispose();
                ValidateCacheTimer = null;
            }

            StatusProvider.StatusChanged -= HandleStatusChangedEvent;
            SubscriberDataStore.UnsubscribeFromNotifications(HandleDeleteEvent);

            RunNotificationThread = false;
            NotificationEvent.Set();
            NotificationEvaluationThread.Join();

            SubscriberDataStore.Dispose();
        }

        /// <summary>
        /// Performs notification outside of the calling thread context.
        /// </summary>
        private void PerformNotificationThread()
        {
            while (this.RunNotificationThread)
            {
                NotificationEvent.WaitOne();

                try
                {
                    StatusChangedArgs args;

                    lock (m_SyncLock)
                    {
                        args = new StatusChangedArgs(ChangedWorkstations.Values);
                        ChangedWorkstations.Clear();
                        UpdateCache(args.Workstations);
                    }

                    Action<IWorkstationStatusProvider, StatusChangedArgs> handler = StatusChanged;
                    if (handler != null)
                    {
                        handler.Invoke(this, args);
                    }
                }
                catch (ThreadAbortException)
                {
                    Tracer.Trace("Handled thread abort exception while notifying subscibers of datastore changed");
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error while notifying subscribers of DataStore changes", ex);
                }
            }
        }

        /// <summary>
        /// Handles customer workstation status change notifications.
        /// </summary>
        /// <param name="sender">The object that changed the status of a workstation (not used).</param>
        /// <param name="args">The arguments for this event</param>
        private void HandleStatusChangedEvent(object sender, StatusChangedArgs args)
        {
            if (args.Workstations.Any())
            {
                lock (m_SyncLock)
                {
                    foreach (WorkstationStatus wksStatus in args.Status)
                    {
                        ChangedWorkstations[wksStatus.WorkstationId] = wksStatus;
                    }
                }

                NotificationEvent.Set();
            }
        }

        /// <summary>
        /// Handles events that are fired when a WKS is deleted from the database.
        /// </summary>
        /// <param name="sender">The object that caused the event (not used).</param>
        /// <param name="args">The arguments corresponding to the WKS deletion.</param>
        private void HandleDeleteEvent(object sender, ChangeEventArgs args)
        {
            if (args.DeletedWks.Any())
            {
                lock (m_SyncLock)
                {
                    foreach (var wksId in args.DeletedWks)
                    {
                        ChangedWorkstations[wksId] = new WorkstationStatus(wksId);
                    }
                }

                NotificationEvent.Set();
            }
        }

        /// <summary>
        /// Event that is fired when status changes.
        /// </summary>
        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;

        /// <summary>
        /// Gets the status data for workstations in the system.  This method will cache
        /// data for workstation collections passed as arguments.
        /// </summary>
        /// <param name="workstations">The workstations to retrieve status for.</param>
        /// <returns>The status data for those workstations.</returns>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            //Look for existing cache entry for this workstation list
            CacheEntry entry = null;
            lock (m_SyncLock)
            {
                foreach (CacheEntry c in Cache)
                {
                    if (c.Match(workstations))
                    {
                        entry = c;
                        break;
                    }
                }
            }

            //If entry was not found in cache create one
            if (entry == null)
            {
                entry = new CacheEntry(StatusProvider.GetStatus(workstations));
                lock (m_SyncLock)
                {
                    Cache.Add(entry);
                }
            }

            return entry.StatusData;
        }

        /// <summary>
        /// Gets the status data for all workstations in the system matching the filter criteria
        /// provided.
        /// </summary>
        /// <param name="items">The status items to retrieve data for.</param>
        /// <returns>The status data.</returns>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
        {
            return StatusProvider.GetStatus(items);
        }

        /// <summary>
        /// Gets status data for the workstations matching the filter criteria provided.
        /// </summary>
        /// <param name="workstations">The workstations to retrieve status for.</param>
        /// <param name="items">The status items to retrieve data for.</param>
        /// <returns>The status data.</returns>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            return StatusProvider.GetStatus(workstations, items);
        }

        /// <summary>
        /// Gets the status for all of the workstations in the system that match the criteria provided.
        /// </summary>
        /// <param name="productId">The product identifier to restrict results to.</param>
        /// <param name="workstations">The workstations to retrieve status for.</param>
        /// <returns>The status data.</returns>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
        {
            return StatusProvider.GetStatus(productId, workstations);
        }

        /// <summary>
        /// Updates the cache so that it no longer contains references to outdated entries that contained the specified workstations
        /// </summary>
        /// <param name="workstations">The workstation for which the cache will be updated</param>
        private void UpdateCache(IEnumerable<WorkstationId> workstations)
        {
            lock (m_SyncLock)
            {
                //For the changed workstations create a new list of cache entries which contain these workstations and remove them from the cache
                foreach (WorkstationId workstation in workstations)
                {
                    foreach (CacheEntry entry in Cache.Where(entry => entry.Workstations.Contains(workstation)).ToList())
                    {
                        Cache.Remove(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Callback timer method which finds old cache entries and marks them for deletion
        /// </summary>
        private void ValidateCacheCallback(object ignored)
        {
            DateTime expired = DateTime.Now - CacheExpiryPeriod;
            lock (m_SyncLock)
            {
                foreach (CacheEntry entry in new List<CacheEntry>(Cache))
                {
                    if (entry.Age < expired)
                    {
                        Cache.Remove(entry);
                    }
                }
            }
        }

        //Cache entry objects for easy reference
        internal class CacheEntry
        {
            private int HashCode { get; set; }

            public HashSet<WorkstationId> Workstations { get; private set; }
            public Dictionary<WorkstationId, WorkstationStatus> StatusData { get; private set; }
            public DateTime Age { get; private set; }

            public CacheEntry(Dictionary<WorkstationId, WorkstationStatus> statusData)
            {
                HashCode = 0;
                Age = DateTime.Now;
                Workstations = new HashSet<WorkstationId>(statusData.Keys);
                StatusData = statusData;
            }

            public bool Match(IEnumerable<WorkstationId> workstations)
            {
                return Workstations.SetEquals(workstations);
            }

            public override bool Equals(object obj)
            {
                CacheEntry entry = obj as CacheEntry;
                if (entry == null)
                {
                    return false;
                }

                if (this.GetHashCode() != entry.GetHashCode())
                {
                    return false;
                }

                return Match(entry.Workstations);
            }

            public override int GetHashCode()
            {
                if (HashCode == 0)
                {
                    foreach (WorkstationId workstation in Workstations)
                    {
                        HashCode ^= workstation.GetHashCode();
                    }
                }
                return HashCode;
            }
        }
    }
}
