/*
 * Tracks which workstations match one workstation group's filter and reports the workstations that
 * joined or left it. The first GetGroupContents call builds a status subset provider and a
 * filtered provider from the group's filter. It then subscribes to filter results, group changes
 * and, when the filter holds task processor clauses, to task events. Filter result changes collect
 * in started/stopped sets under the instance lock, and one-shot notification timers batch them
 * into MembershipChanged events. Further one-shot timers signal the owning manager after the
 * group's content refresh period and re-evaluate the filter some time after a task deletion.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Common.Datastore;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups.ContentManager
{
    /// <summary>
    /// Signature of MembershipChanged; the args carry the workstations that started and stopped
    /// matching since the previous event.
    /// </summary>
    delegate void FilterResultsChangedDelegate( object sender, FilterResultChangeEventArgs args );

    /// <summary>
    /// Timer callbacks run on thread-pool threads, so the timers and pending-change sets are read
    /// and written under SyncObject.
    /// </summary>
    class GroupContentsManager : IDisposable, ITaskEventSubscriber
    {
        /// <summary>
        /// Returns the instance itself, so every lock in this class uses the object's own monitor.
        /// </summary>
        object SyncObject
        {
            get { return this; }
        }

        /// <summary>
        /// True whenever no group refresh timer exists: before the first evaluation, after
        /// HandleRefreshGroupTimer has cleared it, and after Dispose. An inactive timer, created
        /// for a non-positive period, still counts as present.
        /// </summary>
        public bool NeedsRefresh
        {
            get 
            {
                lock (SyncObject)
                {
                    return RefreshGroupTimer == null;
                }
            }
        
        }

        /**
         *  Private 
         */
        ICoreServer CoreServer
        {
            get { return Manager.CoreServer; }
        }

        GroupContentManager Manager
        {
            get;
            set;
        }

        bool HasSubscriptions
        {
            get;
            set;
        }

        TimeSpan NotificationPeriod
        {
            get;
            set;
        }

        System.Threading.Timer Timer
        {
            get;
            set;
        }

        System.Threading.Timer RefreshGroupTimer
        {
            get;
            set;
        }

        System.Threading.Timer TaskDeleteRefreshTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Workstations that left the group since the last notification; a workstation never sits
        /// here and in StartedMatching at once, because opposite changes cancel out.
        /// </summary>
        HashSet<WorkstationId> StoppedMatching
        {
            get;
            set;
        }

        HashSet<WorkstationId> StartedMatching
        {
            get;
            set;
        }

        Tracing Tracer
        {
            get;
            set;
        }

        StatusSubsetProvider StatusProvider
        {
            get;
            set;
        }

        FilteredWorkstationStatusProvider FilteredStatus
        {
            get;
            set;
        }

        public GroupId TargetGroup
        {
            get;
            private set;
        }

        public event FilterResultsChangedDelegate MembershipChanged;

        /// <summary>
        /// Only stores settings; no evaluation or subscription starts until GetGroupContents is
        /// called.
        /// </summary>
        public GroupContentsManager(GroupContentManager manager, GroupId target, TimeSpan notificationPeriod) 
        {
            Manager = manager;
            TargetGroup = target;
            NotificationPeriod = notificationPeriod;
            Tracer = new Tracing("GroupManager", "GroupContentsManager");

            StoppedMatching = new HashSet<WorkstationId>();
            StartedMatching = new HashSet<WorkstationId>();

            var max = new TimeSpan(1, 0, 0, 0);

            // Exactly one day is accepted; anything longer throws.
            if (notificationPeriod > max)
            {
                throw new System.ArgumentException("Notification period must no greater than 24hrs");
            }
        }

        /// <summary>
        /// Evaluation is started lazily on the first call. If the group info is missing, empty
        /// contents are returned and FilteredStatus stays null, so the next call tries again.
        /// </summary>
        public WcfGroupContents GetGroupContents()
        {
            if (FilteredStatus == null)
            {
                var groupInfo = CoreServer.GroupsManager.GetGroupInfo(TargetGroup);

                if (groupInfo != null)
                {                
                    StartEvaluation( groupInfo.Filter );
                }
                else
                {
                    return new WcfGroupContents( new List<WorkstationId>(), new Dictionary<WorkstationId, FilterMatchReason>() );
                }
            }

            return new WcfGroupContents( FilteredStatus.GetWorkstations(), FilteredStatus.Filter );
        }

        /// <summary>
        /// Needs an evaluation already started by GetGroupContents, since it re-applies
        /// FilteredStatus's current filter and then restarts the refresh timer.
        /// </summary>
        public void RefreshContents()
        {
            RefreshGroupContents();
            SetGroupRefreshTimer();
        }

        /// <summary>
        /// The providers start with an empty item set. InitializeSubscriptions fills it from the
        /// filter and hooks ResultsUpdated before SetFilter runs, so the initial matches reach
        /// HandleFilteResultsChanged.
        /// </summary>
        void StartEvaluation(WorkstationFilter filter)
        {
            StatusProvider = new StatusSubsetProvider( Manager.DataStore, new List<StatusItemId>() );
            FilteredStatus = new FilteredWorkstationStatusProvider( StatusProvider, new WorkstationListFilter() );
            
            InitializeSubscriptions( filter );   
            FilteredStatus.SetFilter( filter );

            // Flushes whatever SetFilter queued, so subscribers hear about the first matches at
            // once.
            NotifySubscribers();

            var max = new TimeSpan(1, 0, 0, 0);

            // Checked after subscriptions are made, so a period over one day throws with them
            // still in place; a missing group yields TimeSpan.MinValue, which passes.
            if (GetGroupRefreshPeriod() > max)
            {
                throw new System.ArgumentException("Content refresh period must be no greater than 24hrs");
            }

            SetGroupRefreshTimer();
        }

        ~GroupContentsManager()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            Dispose( true );
            System.GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Called with false from the finalizer, this does nothing; handlers, subscriptions and
        /// timers are released only by an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                MembershipChanged = null;
                ClearSubscriptions();
                ClearTimer();
                ClearGroupRefreshTimer();
                ClearTaskDeleteRefreshTimer();
            }
        }

        /// <summary>
        /// Opposite changes cancel each other. For example, if W is removed (StoppedMatching = {W})
        /// and then added again before notification, the add only takes W out of StoppedMatching
        /// and nothing is reported for W.
        /// </summary>
        void HandleFilteResultsChanged(IWorkstationStatusProvider sender, FilteredWorkstationsChangedArgs args)
        {
            lock (SyncObject)
            {
                foreach (WorkstationId id in args.Added)
                {
                    if (StoppedMatching.Remove(id) == false)
                    {
                        StartedMatching.Add(id);
                    }
                }

                foreach (WorkstationId id in args.Removed)
                {
                    if (StartedMatching.Remove(id) == false)
                    {
                        StoppedMatching.Add(id);
                    }
                }
            }

            // Called after the lock is released, so any immediate notification raises the event
            // without the lock held.
            SetNotifyTimer();
        }

        void HandleDatabaseEvent(object sender, ChangeEventArgs args)
        {
        }

        /// <summary>
        /// The event type is tested as a bit flag. A deletion schedules one delayed re-evaluation
        /// of the whole filter; every other event refreshes only the workstations of that task.
        /// </summary>
        void ITaskEventSubscriber.OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            if ((taskEventType & ETaskEventType.TaskEventType_Deleted) == ETaskEventType.TaskEventType_Deleted )
            {
                SetTaskDeleteRefreshTimer();
            }
            else
            {
                HandleTaskProcessorEvent(taskId);
            }
        }

        /// <summary>
        /// Events for other groups are ignored. The new filter replaces the subscriptions and
        /// status items, and the refresh timer restarts in case the period changed. The filter is
        /// applied last, so its results arrive through the fresh subscription.
        /// </summary>
        void HandleGroupChangedEvent(object sender, GroupEventArgs args)
        {
            if (args.AffectedGroup == TargetGroup)
            {
                Tracer.Trace( "Handled Group Changed Event" );

                // Assumes the group still exists; a null result would fail on group.Filter.
                var group = CoreServer.GroupsManager.GetGroupInfo(args.AffectedGroup);
                
                InitializeSubscriptions( group.Filter );

                SetGroupRefreshTimer();

                FilteredStatus.SetFilter( group.Filter );
            }
        }

        void ClearTaskDeleteRefreshTimer()
        {
            lock (SyncObject)
            {
                if (TaskDeleteRefreshTimer != null)
                {
                    TaskDeleteRefreshTimer.Dispose();
                    TaskDeleteRefreshTimer = null;
                }
            }
        }

        /// <summary>
        /// One-shot, due after NotificationPeriod. While it is pending, further deletions don't
        /// restart it, so a burst of deletions leads to a single refresh.
        /// </summary>
        void SetTaskDeleteRefreshTimer()
        {
            lock (SyncObject)
            {
                if (TaskDeleteRefreshTimer == null)
                {
                    TaskDeleteRefreshTimer = new Timer(HandleDeleteTaskRefreshTimer );
                    TaskDeleteRefreshTimer.Change(NotificationPeriod, m_NoRepeatTime);
                }
            }
        }

        /// <summary>
        /// Clears the timer before refreshing, so deletions during the refresh schedule another
        /// one; on failure the timer is armed again.
        /// </summary>
        void HandleDeleteTaskRefreshTimer(object timer)
        {
            try
            {
                ClearTaskDeleteRefreshTimer();

                RefreshGroupContents();

            }
            catch (Exception ex)
            {
                Tracer.Error("Unhandled exception in Group content manager task delete notification, will try again soon", ex);
                SetTaskDeleteRefreshTimer();
            }
        }

        TimeSpan GetGroupRefreshPeriod()
        {
            var groupInfo = Manager.CoreServer.GroupsManager.GetGroupInfo(TargetGroup);

            if (groupInfo != null)
            {
                return groupInfo.ContentRefreshPeriod;
            }

            // Any non-positive period leaves the refresh timer inactive in SetGroupRefreshTimer.
            return TimeSpan.MinValue;
        }

        void ClearGroupRefreshTimer()
        {
            lock (SyncObject)
            {
                if (this.RefreshGroupTimer != null)
                {
                    this.RefreshGroupTimer.Dispose();
                    this.RefreshGroupTimer = null;
                }
            }
        }

        /// <summary>
        /// The period is read outside the lock. With a 30-minute period the timer fires once after
        /// 30 minutes. With zero or a negative period, the timer exists but has an infinite due
        /// time and never fires.
        /// </summary>
        void SetGroupRefreshTimer()
        {
            ClearGroupRefreshTimer();
            var period = GetGroupRefreshPeriod();

            lock (SyncObject)
            {
                if (this.RefreshGroupTimer == null)
                {
                    this.RefreshGroupTimer = new Timer(HandleRefreshGroupTimer);
                    
                    if (period > TimeSpan.Zero)
                    {
                        this.RefreshGroupTimer.Change(period, m_NoRepeatTime);
                    }
                    else // equals, or less is inactive)
                    {
                        this.RefreshGroupTimer.Change(m_NoRepeatTime, m_NoRepeatTime);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the timer, which makes NeedsRefresh true, and asks the manager through
        /// SignalThread to process this group. Nothing here re-arms the timer on success; later
        /// calls such as RefreshContents do that.
        /// </summary>
        void HandleRefreshGroupTimer(object timer)
        {
            try
            {
                ClearGroupRefreshTimer();
                Manager.SignalThread(TargetGroup);
            }
            catch (Exception ex)
            {
                Tracer.Error("Unhandled exception in Group content manager refresh, will try again soon", ex);
                SetGroupRefreshTimer();
            }
        }

        void ClearTimer()
        {
            lock (SyncObject)
            {
                if (this.Timer != null)
                {
                    this.Timer.Dispose();
                    this.Timer = null;
                }
            }
        }

        /// <summary>
        /// The timer starts only when none is pending and subscriptions are active. Example: with a
        /// 5s period, a change at t=0 is sent at once; changes at t=1 and t=3 wait for the timer
        /// and go out together at t=5. Without subscriptions, changes stay queued.
        /// </summary>
        void SetNotifyTimer()
        {
            bool notifyNow = false;

            lock (SyncObject)
            {
                if (Timer == null && HasSubscriptions)
                {
                    notifyNow = true;
                    Timer = new Timer(HandleNotificationTimer);
                    Timer.Change(NotificationPeriod, m_NoRepeatTime);
                }
            }

            if( notifyNow )
            {
                NotifySubscribers();
            }

            return;
        }

        // Executes in a thread from the thread pool.
        void HandleNotificationTimer(object timer)
        {
            try
            {
                ClearTimer();
                NotifySubscribers();
            }
            catch( Exception ex )
            {
                Tracer.Error( "Unhandled exception in Group content manager change notification, will try again soon", ex );
                SetNotifyTimer();
            }
        }

        /// <summary>
        /// The pending sets are copied and cleared under the lock, and the event is raised outside
        /// it. They are cleared even when no handler is attached or both lists are empty, and in
        /// those cases no event is raised.
        /// </summary>
        void NotifySubscribers()
        {
            List<WorkstationId> started;
            List<WorkstationId> stopped;

            lock( SyncObject )
            {
                started = new List<WorkstationId>( StartedMatching );
                stopped = new List<WorkstationId>( StoppedMatching );

                StartedMatching.Clear();
                StoppedMatching.Clear();
            }

            var expr = MembershipChanged;

            if (expr != null)
            {
                if( started.Count > 0 || stopped.Count > 0 )
                {
                    expr( this, new FilterResultChangeEventArgs( started, stopped ) );
                }
            }
        }

        /// <summary>
        /// Setting the same filter again forces a full re-evaluation of it.
        /// </summary>
        void RefreshGroupContents()
        {
            FilteredStatus.SetFilter( FilteredStatus.Filter );
        }

        void HandleTaskProcessorEvent(TaskId taskId)
        {
            var status = CoreServer.TaskProcessor.GetTaskWorkstationsStatus( taskId );
            // Only the workstations attached to this task are re-checked, not the whole group.
            FilteredStatus.ForceRefresh( status.WorkstationIds );
        }

        /// <summary>
        /// Clears first, so a repeat call after a group change doesn't hook ResultsUpdated or the
        /// group event twice. The group-changed subscription is made for every filter; task events
        /// only when a clause needs them.
        /// </summary>
        void InitializeSubscriptions( WorkstationFilter filter )
        {
            ClearSubscriptions();

            PopulateStatusItemCollection( filter );

            FilteredStatus.ResultsUpdated += HandleFilteResultsChanged;

            if ( ShouldSubscribeToTaskProcessor( filter ) )
            {
                var types =
                    ETaskEventType.TaskEventType_Created |
                    ETaskEventType.TaskEventType_Changed |
                    ETaskEventType.TaskEventType_Active |
                    ETaskEventType.TaskEventType_WorkstationsChanged |
                    ETaskEventType.TaskEventType_Deleted;

                CoreServer.TaskProcessor.SubscribeToTaskEvents( null, types, this );
            }
            
            CoreServer.GroupsManager.SubscribeGroupEvents( EWorkstationGroupsEvents.GroupsEvents_GroupChanged, HandleGroupChangedEvent );
            
            HasSubscriptions = true;
        }

        /// <summary>
        /// Clears HasSubscriptions first so SetNotifyTimer stops starting timers. The task-event
        /// unsubscribe runs whether or not a subscription was made.
        /// </summary>
        void ClearSubscriptions()
        {
            HasSubscriptions = false;

            if( FilteredStatus != null )
            {
                FilteredStatus.ResultsUpdated -= HandleFilteResultsChanged;
            }
                        
            if( CoreServer != null )
            {
                CoreServer.GroupsManager.UnsubscribeGroupEvents( HandleGroupChangedEvent );
                CoreServer.TaskProcessor.UnsubscribeFromTaskEvents( null, this );
            }
        }

        /// <summary>
        /// Follows clauses nested through CompareValue to any depth, so a task processor clause
        /// wrapped inside another clause still counts.
        /// </summary>
        bool IsTaskProcessorClause( Clause clause )
        {
            if( clause is TaskProcessorClause )
            {
                return true;
            }

            if( clause.CompareValue is Clause && IsTaskProcessorClause( (Clause)clause.CompareValue ) )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rules are scanned before preconditions, and the scan returns on the first task processor
        /// clause found.
        /// </summary>
        bool ShouldSubscribeToTaskProcessor(WorkstationFilter filter)
        {
            foreach( Rule r in filter.Rules )
            {
                foreach( Clause clause in r )
                {
                    if( IsTaskProcessorClause( clause ) )
                    {
                        return true;
                    }
                }
            }

            foreach( Rule r in filter.Preconditions )
            {
                foreach( var clause in r )
                {
                    if( IsTaskProcessorClause( clause ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The ServerId item of the core product is requested for every filter, followed by the
        /// items of preconditions and rules. Duplicates are not removed here, and ReplaceItemSet
        /// swaps the provider's whole set.
        /// </summary>
        void PopulateStatusItemCollection( WorkstationFilter filter )
        {
            var coll = new List<StatusItemId>();

            coll.Add( new StatusItemId( ObvilixCoreConstants.CoreLoadinProductId, "ServerId" ) );

            foreach( var r in filter.Preconditions )
            {
                PopulateStatusItemCollection( coll, r );
            }

            foreach( var r in filter.Rules )
            {
                PopulateStatusItemCollection( coll, r );
            }

            StatusProvider.ReplaceItemSet( coll );
        }

        void PopulateStatusItemCollection( ICollection<StatusItemId> statusItems, Rule rule )
        {
            foreach( var clause in rule )
            {
                PopulateStatusItemCollection( statusItems, clause );
            }
        }

        /// <summary>
        /// For a nested clause only the innermost clause's items are collected; the outer clause's
        /// own StatusItem is not added.
        /// </summary>
        void PopulateStatusItemCollection(ICollection<StatusItemId> statusItems, Clause clause)
        {
            if( clause.CompareValue is Clause )
            {
                PopulateStatusItemCollection( statusItems, (Clause)clause.CompareValue );
                return;
            }
            if (clause is Obvilix.Common.Groups.ProductClause)
            {
                // Need to request both status item id and status item ids
                //  It is the job of the Status Subset provider to handle these intelligently
                StatusItemId cClauseStatusItemId1 = new StatusItemId(clause.StatusItem.ProductId, "version");
                statusItems.Add(cClauseStatusItemId1);
                StatusItemId cClauseStatusItemId2 = new StatusItemId(clause.StatusItem.ProductId, "StatusFlags");
                statusItems.Add(cClauseStatusItemId2);
             }
             else
            {
                var statusItem = clause.StatusItem;

                // Items lacking a product id, or with an empty string form, are not requested.
                if( statusItem != null && statusItem.ProductId != null && !string.IsNullOrEmpty( statusItem.ToString() ) )
                {
                    statusItems.Add(clause.StatusItem);
                }
            }
        }

        /// <summary>
        /// Minus one millisecond is the infinite timeout: as a period it makes each timer one-shot,
        /// and as a due time it keeps the timer from firing.
        /// </summary>
        static readonly TimeSpan m_NoRepeatTime = new TimeSpan(0, 0, 0, 0, -1);
    }

}
