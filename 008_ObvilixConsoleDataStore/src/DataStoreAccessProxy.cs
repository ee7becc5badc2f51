/*
 * Gives client-side access to a data store: it answers workstation, status and log history queries
 * and passes database change notifications on to subscribers. Workstation lists and status results
 * are built locally by the DataStoreAccessClient. Writes and log history queries go to the service
 * through the same client, used as a WCF duplex client, in the form
 * RemoteCall(...).OnError(...).Execute(); the OnError value (0, false or an empty table) replaces
 * the result when a call fails. When notifications are enabled, OnDatabaseChange takes the
 * client's DatabaseChanged event, picks the subscriber delegate for the notification type, records
 * the changed workstations in a shared set and hands the callback to the client.
 * GetStatusDataRecent later empties that set under the same lock, so each recorded workstation is
 * reported once.
 */
namespace Obvilix.Console.DataStore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Console.ClientCommon;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.Datastore;

    public class DataStoreAccessProxy : DataStoreAccessBase, IDisposable
    {
        /// <summary>
        /// Fallback table with one "id" column and no rows. The same static instance is returned by
        /// every failed or skipped remote query in this class, so all of those results share it.
        /// </summary>
        protected static readonly DataTable EmptyDataTable;
  
        static DataStoreAccessProxy()
        {
            g_Tracer = new Tracing("DataStoreAccess", "DataStoreProxy");
            EmptyDataTable = new DataTable("empty");
            EmptyDataTable.Columns.Add("id");
        }

        /// <summary>
        /// Stores the client and seeds the status stamp from the client's last one. Only when
        /// enableNotification is true does it create the recent-change set, all the locks and the
        /// DatabaseChanged subscription; when it is false, m_Lock, m_RecentChanges and the five
        /// event locks stay null.
        /// </summary>
        internal DataStoreAccessProxy(bool enableNotification, DataStoreAccessClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            m_DataStoreClient = client;
            m_StatusTimeStamp = client.LastStatusStamp;

            if (enableNotification)
            {
                m_Lock = new object();
                m_RecentChanges = new HashSet<WorkstationId>();
                
                // From here on the client can invoke OnDatabaseChange, which uses m_Lock and
                // m_RecentChanges; both are created on the lines above.
                DataStoreClient.DatabaseChanged += OnDatabaseChange;
                
                m_StatusInsertUpdateLock = new object();
                m_StatusDeleteLock = new object();
                m_LogEventsInsertLock = new object();
                m_LogEventsDeleteLock = new object();
                m_WorkstationIdChangedLock = new object();
            }
        }

        protected static Tracing g_Tracer;
        private DataStoreAccessClient m_DataStoreClient;

        #region Event stuff

        /// <summary>
        /// Guards m_RecentChanges, which OnDatabaseChange fills and GetRecentlyChangedWorkstations
        /// copies and clears.
        /// </summary>
        private object m_Lock;
        /// <summary>
        /// Workstations changed since the last drain. It is a HashSet, so a workstation that
        /// changes many times between drains appears only once.
        /// </summary>
        private HashSet<WorkstationId> m_RecentChanges;

        /// <summary>
        /// Private events whose add and remove go through AddDelegate and RemoveDelegate, each with
        /// its own lock. Inside this class, only SubscribeToLksNotifications and
        /// UnsubscribeFromNotifications use them.
        /// </summary>
        private event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add
            {
                AddDelegate(ref this.m_StatusInsertUpdate, value, this.m_StatusInsertUpdateLock);
            }
            remove
            {
                this.RemoveDelegate(ref this.m_StatusInsertUpdate, value, this.m_StatusInsertUpdateLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged StatusDelete
        {
            add
            {
                this.AddDelegate(ref this.m_StatusDelete, value, this.m_StatusDeleteLock);
            }
            remove
            {
                this.RemoveDelegate(ref this.m_StatusDelete, value, this.m_StatusDeleteLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsInsert
        {
            add
            {
                this.AddDelegate(ref this.m_LogEventsInsert, value, this.m_LogEventsInsertLock);
            }
            remove
            {
                this.RemoveDelegate(ref this.m_LogEventsInsert, value, this.m_LogEventsInsertLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged LogEventsDelete
        {
            add
            {
                this.AddDelegate(ref this.m_LogEventsDelete, value, this.m_LogEventsDeleteLock);
            }
            remove
            {
                this.RemoveDelegate(ref this.m_LogEventsDelete, value, this.m_LogEventsDeleteLock);
            }
        }

        private event DataStoreAccessHelper.DBChanged WorkstationIdChanged
        {
            add
            {
                this.AddDelegate(ref this.m_WorkstationIdChanged, value, this.m_WorkstationIdChangedLock);
            }

            remove
            {
                this.RemoveDelegate(ref this.m_WorkstationIdChanged, value, this.m_WorkstationIdChangedLock);
            }
        }

        /// <summary>
        /// Stamps passed back to the server. m_StatusTimeStamp starts from the client's
        /// LastStatusStamp. m_SwitchesTimeStamp starts as null, so the first GetRecentSwitchesId
        /// call sends null; after that it holds the stamp from the last successful call.
        /// </summary>
        private byte[] m_StatusTimeStamp;
        private byte[] m_SwitchesTimeStamp;

        private object m_StatusInsertUpdateLock;
        private object m_StatusDeleteLock;
        private object m_LogEventsInsertLock;
        private object m_LogEventsDeleteLock;
        private object m_WorkstationIdChangedLock;

        /// <summary>
        /// Backing multicast delegates, one per notification type, read by GetEventDelegate. Each
        /// is null while nobody is subscribed to that type.
        /// </summary>
        DataStoreAccessHelper.DBChanged m_StatusInsertUpdate;
        DataStoreAccessHelper.DBChanged m_StatusDelete;
        DataStoreAccessHelper.DBChanged m_LogEventsInsert;
        DataStoreAccessHelper.DBChanged m_LogEventsDelete;
        DataStoreAccessHelper.DBChanged m_WorkstationIdChanged;

        /// <summary>
        /// Handler for the client's DatabaseChanged event. When no subscriber exists for notifyType
        /// it returns early, so changes of a type nobody listens to are neither recorded in the set
        /// nor forwarded.
        /// </summary>
        protected virtual void OnDatabaseChange(EnterpiseNotification notifyType, ChangeEventArgs args)
        {
            // Usually notifications about new Log events cause large bursts of socket traffic
            // (each log event insert frequently means status update of the same workstation
            // which prompts Console to request new log events). With large number of workstations
            // this is something like N*N  where N is number of wks
            // In cases of distributed database changes, we can optimize the traffic by collecting relevant workstations
            // in short periods of time and thus prevent bursts of traffic 

            DataStoreAccessHelper.DBChanged callback = GetEventDelegate(notifyType);

            g_Tracer.Trace("Posting callback: " + notifyType);

            if (callback == null)
            {
                g_Tracer.Trace("Aborting post: null delegate");
                return;
            }

            // The set is changed under m_Lock so that it stays consistent with
            // GetRecentlyChangedWorkstations, which copies and clears it under the same lock.
            lock (m_Lock)
            {
                // Cache-change arguments carry the workstations changed in the batch, and these
                // are merged into the set. For example, batches {A,B} and then {B,C} leave {A,B,C}
                // for the next drain.
                DatabaseCacheChangedArgs cacheChange = args as DatabaseCacheChangedArgs;
                if (cacheChange != null)
                {
                    foreach (var wksId in cacheChange.RecentlyChangedWorkstations)
                    {
                        this.m_RecentChanges.Add(wksId);
                    }
                }
                else if (notifyType == EnterpiseNotification.StatusDelete)
                {                    
                    // A status delete removes the deleted workstations, so the next drain does not
                    // report them. A later cache change that names one of them adds it back.
                    foreach (var wksId in args.DeletedWks)
                    {
                        m_RecentChanges.Remove(wksId);
                    }
                }
            }

            // The client performs the callback only after the set has been updated, so a
            // subscriber that calls GetStatusDataRecent from the callback finds this change in the
            // set.
            this.m_DataStoreClient.PerformCallback(callback, notifyType, args);
        }

        /// <summary>
        /// Returns the delegate currently stored for notifyType, or null for a type not listed here
        /// or one with no subscribers. Delegates are immutable, so later subscription changes do
        /// not alter the returned instance.
        /// </summary>
        protected DataStoreAccessHelper.DBChanged GetEventDelegate(EnterpiseNotification notifyType)
        {
            DataStoreAccessHelper.DBChanged delegateEvent = null;

            switch (notifyType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    delegateEvent = this.m_StatusInsertUpdate;
                    break;
                
                case EnterpiseNotification.StatusDelete:
                    delegateEvent = this.m_StatusDelete;
                    break;
                
                case EnterpiseNotification.LogEventsInsert:
                    delegateEvent = this.m_LogEventsInsert;
                    break;
                
                case EnterpiseNotification.LogEventsDelete:
                    delegateEvent = this.m_LogEventsDelete;
                    break;
                
                case EnterpiseNotification.WorkstationIdChanged:
                    delegateEvent = this.m_WorkstationIdChanged;
                    break;

                default:
                    break;
            }

            return delegateEvent;
        }

        /// <summary>
        /// Removing before adding makes subscribing idempotent: if handler H is subscribed twice,
        /// the list still holds one H, and H runs once per notification. The lock serializes
        /// changes to the same backing field.
        /// </summary>
        private void AddDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toAdd, object syncLock)
        {
            lock (syncLock)
            {
                target -= toAdd; // Removing it first prevents the callback from registering twice
                target += toAdd;
            }
        }

        /// <summary>
        /// Removing a delegate that is not in the list leaves target unchanged. This is why
        /// UnsubscribeFromNotifications can remove from every event, whether or not the delegate
        /// was subscribed to it.
        /// </summary>
        private void RemoveDelegate(ref DataStoreAccessHelper.DBChanged target, DataStoreAccessHelper.DBChanged toRemove, object syncLock)
        {
            lock (syncLock)
            {
                target -= toRemove;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the base disposal first. On explicit disposal it then detaches OnDatabaseChange
        /// from the client's event, so the client stops calling into this proxy. m_DataStoreClient
        /// is never null after construction, because the constructor throws on a null client.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);

            if (isDisposing && m_DataStoreClient != null)
            {
                DataStoreClient.DatabaseChanged -= OnDatabaseChange;
            }
        }
        #endregion

        protected DataStoreAccessClient DataStoreClient
        {
            get
            {
                return m_DataStoreClient;
            }
        }

        /// <summary>
        /// The same client object, viewed as its WCF duplex base, used for every remote service
        /// call. DataStoreClient exposes the locally built queries of the same object.
        /// </summary>
        private WcfDuplexClient<IDataStoreAccessContract> DataStoreServer
        {
            get
            {
                return m_DataStoreClient;
            }
        }
        #region new DailyStatus Simple

        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region High level Interface

        protected internal override byte[] StatusTimeStamp
        {
            get
            {
                return m_StatusTimeStamp;
            }
            set
            {
                m_StatusTimeStamp = value;
            }
        }

        protected internal override byte[] SwitchesTimeStamp
        {
            get
            {
                return m_SwitchesTimeStamp;
            }
            set
            {
                m_SwitchesTimeStamp = value;
            }
        }

        /// <summary>
        /// If the remote call fails, the OnError fallback returns 0 in place of an exception.
        /// LogProductEvent and the delete methods below follow the same pattern.
        /// </summary>
        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return
                DataStoreServer.RemoteCall(service => service.UpdateStatus(workstationStatus))
                .OnError(() => { return 0; })
                .Execute();
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            return
                DataStoreServer.RemoteCall(service => service.LogProductEvent(workstationId, productEvent))
                .OnError(() => { return 0; })
                .Execute();
        }

        /// <summary>
        /// Workstation lists and names come from the client's methods, with no remote call in this
        /// class.
        /// </summary>
        public override List<WorkstationId> GetAllWorkstations()
        {
            return DataStoreClient.GetWorkstations();
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return DataStoreClient.GetWorkstationNames();
        }

        public override string GetWorkstationName(WorkstationId wksId)
        {
            return DataStoreClient.GetWorkstationName(wksId);
        }

        /// <summary>
        /// Status results are put together by the client's Build* methods; the proxy passes the
        /// arguments through unchanged.
        /// </summary>
        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return DataStoreClient.BuildProductDataResult(prodId, workstationGuids);
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return DataStoreClient.BuildStatusDataResult(workstationGuids);
        }

        public override StatusDataResult GetStatusDataAll()
        {
            return DataStoreClient.BuildStatusDataResult();
        }

        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return DataStoreClient.BuildStatusDataResult(statusItemsIds);
        }

        /// <summary>
        /// Empties the recent-change set, so a second call with no notification in between passes
        /// an empty workstation list. For example, after changes to A and B, the first call builds
        /// for {A,B} and the next one for {}.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            IEnumerable<WorkstationId> workstationsToReturn = GetRecentlyChangedWorkstations();

            return DataStoreClient.BuildStatusDataResult(workstationsToReturn);
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            IEnumerable<WorkstationId> workstationsToReturn = GetRecentlyChangedWorkstations();

            return DataStoreClient.BuildStatusDataResult(workstationsToReturn);
        }


        /// <summary>
        /// Wraps the returned DataTable in a DSAHStatusDataResult. When the call fails, the shared
        /// empty table is wrapped instead.
        /// </summary>
        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return new DSAHStatusDataResult(
                        DataStoreServer.RemoteCall(service => service.GetWorkstationsByCoreStatusFlags(flags).DataTable)
                        .OnError(() => { return EmptyDataTable; })
                        .Execute());
        }

        /// <summary>
        /// The lambda sends the stored stamp and saves the returned one before handing back the
        /// table, so each call passes the stamp from the previous successful call. If the service
        /// call throws, the save is skipped and the old stamp is sent again next time; the result
        /// then wraps the empty table.
        /// </summary>
        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            return new DSAHRecentSwitchesResult(
                        DataStoreServer.RemoteCall(
                            service =>
                                {
                                    var result = service.GetRecentSwitchesId(m_SwitchesTimeStamp);
                                    m_SwitchesTimeStamp = result.TimeStamp;
                                    return result.DataTable;
                                })
                        .OnError(() => { return EmptyDataTable; })
                        .Execute());
        }

        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            return
                DataStoreServer.RemoteCall(service => service.DeleteOldHistory(deleteToIncl))
                .OnError(() => { return 0; })
                .Execute();
        }

        /// <summary>
        /// The requested ids go through the client's GetWorkstations first, so the service receives
        /// the list the client returns, not workstationGuids as given.
        /// </summary>
        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            List<WorkstationId> workstations = DataStoreClient.GetWorkstations(workstationGuids);
            return
                DataStoreServer.RemoteCall(service => service.DeleteWorkstationHistory(workstations, deleteFromIncl, deleteToIncl))
                .OnError(() => { return 0; })
                .Execute();
        }

        /// <summary>
        /// Uses the same client filtering as DeleteWorkstationHistory before the remote removal. A
        /// failure yields 0.
        /// </summary>
        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            List<WorkstationId> workstations = DataStoreClient.GetWorkstations(workstationGuids);
            return
                DataStoreServer.RemoteCall(service => service.RemoveWorkstation(workstations))
                .OnError(() => { return 0; })
                .Execute();
        }
        #region GetLogHistory

        /// <summary>
        /// Every log history overload hands a lambda to one of the private RemoteCall helpers. The
        /// lambda picks the service query, and the helper checks or filters the workstations and
        /// supplies an empty-table result when the call fails.
        /// </summary>
        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryWorkstations(workstations))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByTime(workstations, dtFromIncl, dtToIncl))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByTime(workstation, dtFromIncl, dtToIncl))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByEventsAndTime(workstations, events, dtFromIncl, dtToIncl))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetLogHistoryMaxItems(workstation, maxItems, dtEndExcl))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByProductId(workstation, productId))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByProductIdAndEventId(workstation, productId, actionEventId))
                .Execute();
        }
        #endregion
        #endregion

        #region Full Accesss High level methods

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByProductId(workstations, productId))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByProductIdAndEventId(workstations, productId, actionEventId))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return
                RemoteCall(workstationGuids, (service, workstations) => service.GetLogHistoryByEvents(workstations, events))
                .Execute();
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return
                RemoteCall(workstationGuid, (service, workstation) => service.GetSingleWksLogHistoryByEvents(workstation, events))
                .Execute();
        }

        #endregion

        #region high level products table API

        /// <summary>
        /// Product table operations return false when the remote call fails, so a failure looks the
        /// same as a false answer from the service.
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            return
                DataStoreServer.RemoteCall(service => service.CreateProductStatusTable(productInfo, columns))
                .OnError(() => { return false; })
                .Execute();
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            return
                DataStoreServer.RemoteCall(service => service.DeleteProductStatusTable(productId))
                .OnError(() => { return false; })
                .Execute();
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            return
                DataStoreServer.RemoteCall(service => service.IsProductTableCreated(productId))
                .OnError(() => { return false; })
                .Execute();
        }
        #endregion
        
        #region high-level API for Log

        /// <summary>
        /// Marking events for deletion also returns false when the remote call fails.
        /// </summary>
        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return
                DataStoreServer.RemoteCall(service => service.MarkEventsTobeDeleted(workstationEvents))
                .OnError(() => { return false; })
                .Execute();
        }
        #endregion

        #region Change notifications

        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            SubscribeToLksNotifications(delegateChanged, notifType, 3000); // Default 3 seconds for events that can happen often!
        }

        /// <summary>
        /// Adds the delegate to the event that matches notifType; a type not listed in the switch
        /// is ignored. Subscribing the same delegate twice to one type leaves a single
        /// registration, because AddDelegate removes it before adding.
        /// </summary>
        public override void SubscribeToLksNotifications(DataStoreAccessHelper.DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            g_Tracer.Trace("PROXY SUBSCRIBE: " + notifType + " delegate: " + delegateChanged);

            switch (notifType)
            {
                case EnterpiseNotification.StatusInsertUpdate:
                    StatusInsertUpdate += delegateChanged;
                    break;

                case EnterpiseNotification.StatusDelete:
                    StatusDelete += delegateChanged;
                    break;

                case EnterpiseNotification.LogEventsInsert:
                    LogEventsInsert += delegateChanged;
                    break;

                case EnterpiseNotification.LogEventsDelete:
                    LogEventsDelete += delegateChanged;
                    break;

                case EnterpiseNotification.WorkstationIdChanged:
                    WorkstationIdChanged += delegateChanged;
                    break;
            }
        }

        /// <summary>
        /// Removes the delegate from all five events, whichever ones it was subscribed to. Events
        /// that do not hold it are left unchanged.
        /// </summary>
        public override void UnsubscribeFromNotifications(DataStoreAccessHelper.DBChanged delegateChanged)
        {
            StatusInsertUpdate -= delegateChanged;
            StatusDelete -= delegateChanged;
            LogEventsInsert -= delegateChanged;
            LogEventsDelete -= delegateChanged;
            WorkstationIdChanged -= delegateChanged;
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Single-workstation log history. If the client does not contain the workstation, it
        /// returns a call whose lambda ignores the service and yields an empty result for it, so
        /// func is never invoked. Otherwise it runs func and falls back to the same empty result
        /// when the call fails.
        /// </summary>
        private IRemoteCall<DSAHLogHistoryResult> RemoteCall(WorkstationId workstation, Func<IDataStoreAccessContract, WorkstationId, WcfLogHistoryResult> func)
        {
            if (!DataStoreClient.ContainsWorkstation(workstation))
            {
                return DataStoreServer.RemoteCall(x => new DSAHLogHistoryResult(workstation, EmptyDataTable));
            }
            return DataStoreServer.RemoteCall(service => new DSAHLogHistoryResult(func(service, workstation)))
            .OnError(() => { return new DSAHLogHistoryResult(workstation, EmptyDataTable); });
        }

        /// <summary>
        /// The service method returns nothing, so the lambda returns null to give RemoteCall a
        /// result type. This is the only call in the class that adds Throws&lt;Exception&gt;() and
        /// sets no OnError fallback.
        /// </summary>
        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            DataStoreServer.RemoteCall<object>(service => { service.UpdateStatusForWorkstationList(statusItems, workstationIds); return null; }).Throws<Exception>().Execute();
        }

        /// <summary>
        /// Multi-workstation log history: func receives the list filtered by the client. The error
        /// fallback is built from the unfiltered workstations argument, so a failed result lists
        /// the ids the caller passed.
        /// </summary>
        private IRemoteCall<DSAHLogHistoryResult> RemoteCall(List<WorkstationId> workstations, Func<IDataStoreAccessContract, List<WorkstationId>, WcfLogHistoryResult> func)
        {
            List<WorkstationId> filteredWorkstations =
                DataStoreClient.GetWorkstations(workstations);

            return
                DataStoreServer.RemoteCall(service => new DSAHLogHistoryResult(func(service, filteredWorkstations)))
                .OnError(() => { return new DSAHLogHistoryResult(workstations, EmptyDataTable); });
        }

        /// <summary>
        /// Copies and clears the set in one locked step, so a change recorded by OnDatabaseChange
        /// lands in this snapshot or the next one and is never lost or returned twice. The returned
        /// list is a copy, so callers can enumerate it outside the lock.
        /// </summary>
        private IEnumerable<WorkstationId> GetRecentlyChangedWorkstations()
        {
            lock (m_Lock)
            {
                var toReturn = m_RecentChanges.ToList();
                m_RecentChanges.Clear();
                return toReturn;
            }
        }

        #endregion
    }
}
