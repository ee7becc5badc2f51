/*
 * Provides the server the task processor tests run against. TestCore implements the core server,
 * the advanced workstation status provider and the communication provider state. It keeps
 * workstation status in a locked dictionary that Update merges item by item; members the tests
 * never reach throw NotSupportedException or do nothing. TestLoadinManager installs one TestLoadin
 * and maps the test product to it, and TestLoadin hands out a Processor per action that carries
 * out Echo, NotStarted or Hang. UseCertificate must run after the processor is built: it replaces
 * the processor's communication object and gives the same object to the loadin, whose processors
 * reach the agent through it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Stubs.AgentHost;

namespace Obvilix.Tests.TaskProcessor
{
    /// <summary>
    /// What the task processor runs in: a core server keeping workstation status in memory, one loadin
    /// whose actions call the agent stand-in on 127.0.0.1. Mono's machine certificate store keeps no private
    /// keys, so the server certificate reaches the communication provider as the core's state (Certificate).
    /// </summary>
    class TestCore : ICoreServer, IAdvancedWorkstationStatusProvider, Obvilix.Core.ICommunicationProviderState
    {
        /// <summary>
        /// Every test action id is built from this product id, and TestLoadinManager routes actions
        /// of this product to TestLoadin.
        /// </summary>
        public static readonly ProductId Product = new ProductId(new Guid("{5A5E7C1D-0000-4000-8000-00000000A11C}"));
        /// <summary>
        /// Processor.Execute switches on these: Echo calls the agent, NotStarted fails without
        /// calling it, and Hang sleeps before calling it.
        /// </summary>
        public static readonly ActionId Echo = new ActionId(Product, "Echo");
        public static readonly ActionId NotStarted = new ActionId(Product, "NotStarted");
        public static readonly ActionId Hang = new ActionId(Product, "Hang");

        /// <summary>
        /// Workstation status keyed by id. Every read and write locks this dictionary, because both
        /// the tests and the task processor's threads use it.
        /// </summary>
        readonly Dictionary<WorkstationId, WorkstationStatus> m_Status = new Dictionary<WorkstationId, WorkstationStatus>();

        /// <summary>
        /// Runs once per process, before the first TestCore is used.
        /// </summary>
        static TestCore()
        {
            // As the core server host does: its resources are loaded. Retries come quickly (TaskProcess
            // reads the delay once).
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            ServerConfig.Instance.TaskProcessor.InitialNonResponseDelay = TimeSpan.FromMilliseconds(200);
            // Forces TaskProcess's static initialisation now, after the delay is set. TaskProcess
            // reads the delay only once, so setting it later would not reach it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Obvilix.Server.TaskProcessor.TaskProcess).TypeHandle);
        }

        public TestLoadinManager Loadins { get; private set; }

        public TestCore()
        {
            // Set for each test, as ServerConfig reloads when its file changes: tasks are saved at once
            // (a wait would hold a pool thread), and the server certificate.
            ServerConfig.Instance.TaskProcessor.TaskStatusUpdatePeriod = TimeSpan.FromMilliseconds(100);
            ServerConfig.Instance.TaskProcessor.PersistenceInterval = TimeSpan.Zero;
            // The test certificate with its private key. Its simple name and thumbprint become the
            // server's default certificate.
            X509Certificate2 certificate = Certificate;
            ServerConfig.Instance.DefaultCertificate = new CertificateConfig
            {
                CertificateName = certificate.GetNameInfo(X509NameType.SimpleName, false),
                CertificateThumbprint = certificate.Thumbprint
            };
            // Created last, after ServerConfig has been set, with this core as its server.
            Loadins = new TestLoadinManager(this);
        }

        /// <summary>
        /// A workstation registered with this server whose agent listens on 127.0.0.1:port.
        /// </summary>
        public WorkstationInfo AddWorkstation(string name, int port)
        {
            var workstation = new WorkstationId(Guid.NewGuid());
            Update(new[] { new WorkstationStatus(workstation, new List<StatusItem>
            {
                CoreItem("ServerId", StatusItemType.String, ServerConfig.Instance.ServerId.ToString()),
                CoreItem("MachineName", StatusItemType.String, name),
                CoreItem("IpAdapters", StatusItemType.String, "00-11-22-33-44-55/127.0.0.1/255.0.0.0"),
                CoreItem("WksPortNo", StatusItemType.Int, port),
                CoreItem("Version", StatusItemType.String, "4.5.0.0"),
            }) });
            return new WorkstationInfo(workstation, name);
        }

        static StatusItem CoreItem(string id, StatusItemType type, object value)
        {
            // Core items belong to the core loadin's product. The true flag is passed through as
            // given.
            return new StatusItem(new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, id, true), type, value);
        }

        public object Value(WorkstationId workstation, StatusItemId id)
        {
            lock (m_Status)
            {
                WorkstationStatus status;
                // Returns null for a workstation that has never been updated.
                return m_Status.TryGetValue(workstation, out status) ? status.GetStatusItemValue(id) : null;
            }
        }

        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            lock (m_Status)
            {
                foreach (var update in workstationStatus)
                {
                    WorkstationStatus status;
                    if (!m_Status.TryGetValue(update.WorkstationId, out status))
                    {
                        status = new WorkstationStatus(update.WorkstationId, new List<StatusItem>());
                    }
                    // Existing items the update does not mention are kept, then the update's items
                    // are appended, so an item in the update replaces the old one. For example,
                    // {A=1, B=2} updated with {B=3} becomes {A=1, B=3}.
                    var items = status.StatusItems.Where(item => update[item.StatusItemId] == null).Concat(update.StatusItems).ToList();
                    // The entry is replaced with a new WorkstationStatus instead of the stored one
                    // being changed, so status objects handed out earlier by GetStatus keep their
                    // items.
                    m_Status[update.WorkstationId] = new WorkstationStatus(update.WorkstationId, items);
                }
            }
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            // The item filter is ignored, and each known workstation's whole status is returned.
            return GetStatus(workstations);
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
        {
            lock (m_Status)
            {
                // Workstations with no stored status are left out of the result rather than mapped
                // to null.
                return workstations.Where(m_Status.ContainsKey).ToDictionary(w => w, w => m_Status[w]);
            }
        }

        /// <summary>
        /// Each read calls WithPrivateKey again. The constructor and the communication provider
        /// both read it.
        /// </summary>
        public X509Certificate2 Certificate { get { return Obvilix.Tests.Agent.TestCertificate.WithPrivateKey(); } }
        /// <summary>
        /// Returns this, so the communication provider given this core as its state sees the same
        /// status and certificate.
        /// </summary>
        public ICoreBase Core { get { return this; } }

        /// <summary>
        /// Has the task processor and the loadin's actions talk to the agents with this core's certificate.
        /// </summary>
        public void UseCertificate(Obvilix.Server.TaskProcessor.TaskProcessorBase processor)
        {
            // m_netComm is private to TaskProcessorBase. If it is renamed, GetField returns null
            // and this method throws.
            var field = typeof(Obvilix.Server.TaskProcessor.TaskProcessorBase).GetField("m_netComm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            ((IDisposable)field.GetValue(processor)).Dispose();
            // The previous object has just been disposed. The new TaskCommunicationProvider takes
            // this core as its state, and with it Certificate.
            var communication = new Obvilix.Core.Server.TaskCommunicationProvider(this);
            field.SetValue(processor, communication);
            // The loadin gets the same provider, so agent calls made by its processors use the
            // test certificate too.
            Loadins.Loadin.Initialize(CultureInfo.InvariantCulture, communication);
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus { get { return this; } }
        public DataStoreAccessHelper CreateDataStoreAccessHelper() { return CreateDataStoreAccessHelper(false); }
        /// <summary>
        /// Both overloads return a new TestDataStore, whose notification methods do nothing.
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification) { return new TestDataStore(); }

        /// <summary>
        /// These events accept handlers and drop them, so no status change is ever raised to
        /// subscribers.
        /// </summary>
        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged { add { } remove { } }
        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged { add { } remove { } }
        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged { add { } remove { } }
        /// <summary>
        /// These members throw NotSupportedException. A test that reaches one fails with that
        /// exception, which names the part of the core it needed.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items) { throw new NotSupportedException(); }
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations) { throw new NotSupportedException(); }
        public string RDBConnectionString { get { throw new NotSupportedException(); } }
        public IEventFilterFactory EventFilterManager { get { throw new NotSupportedException(); } }
        public IEventFilterSubscriptionManager EventNotificationManager { get { throw new NotSupportedException(); } }
        public VersionNumber ObvilixCoreVersion { get { throw new NotSupportedException(); } }
        public Capability[] ObvilixCoreCapabilities { get { throw new NotSupportedException(); } }
        public IWorkstationGroupsManager GroupsManager { get { throw new NotSupportedException(); } }
        public IAlertsManager AlertsManager { get { throw new NotSupportedException(); } }
        public IFileManager FileManager { get { throw new NotSupportedException(); } }
        public ITaskProcessor TaskProcessor { get { throw new NotSupportedException(); } }
        public IWorkstationStatusProvider WorkstationStatus { get { throw new NotSupportedException(); } }
        public bool HasLoadin(ProductId id) { throw new NotSupportedException(); }
        public bool SaveConfiguration(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public LockId Lock(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool IsLocked(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool Unlock(LockId key, LoadinConfiguration configuration) { throw new NotSupportedException(); }

        class TestDataStore : ComputedStatusDataStoreAccess
        {
            public TestDataStore() : base(false) { }
            /// <summary>
            /// Subscribing and unsubscribing do nothing, so no database notification is set up.
            /// </summary>
            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType) { }
            public override void UnsubscribeFromNotifications(DBChanged delegateChanged) { }
        }
    }

    /// <summary>
    /// The loadin manager with the test loadin installed.
    /// </summary>
    class TestLoadinManager : LoadinManagerServer
    {
        public TestLoadin Loadin { get; private set; }

        public TestLoadinManager(ICoreServer core) : base(core)
        {
            Loadin = new TestLoadin();
            // Registered in Loadins and in ActionHandlerMap under the test product, so actions of
            // TestCore.Product are handled by this loadin.
            Loadins.Add(Loadin);
            ActionHandlerMap[TestCore.Product] = Loadin;
        }
    }

    /// <summary>
    /// A loadin whose actions call the workstation's agent: Echo asks it for a WMI method and, as the
    /// product's actions do, leaves a WMI error to the task processor; NotStarted
    /// answers "the agent's service is not running" (32); Hang does not answer.
    /// </summary>
    class TestLoadin : Loadin, IActionHandler
    {
        INetworkCommunication m_NetComm;
        /// <summary>
        /// A public field so Interlocked.Increment can take it by ref. It counts NotStarted
        /// executions across the processor's worker threads.
        /// </summary>
        public int NotStartedCalls;

        public TestLoadin() : base(CultureInfo.InvariantCulture, false) { }

        public override ProductInfo ProductInfo
        {
            get { return new ProductInfo(TestCore.Product, "Test loadin", EReleaseType.Shipping, DateTime.MaxValue, new VersionNumber(1, 0, 0, 0, 0), null, null, "T", "", "", ""); }
        }

        public override ICollection<ActionInfo> Actions
        {
            // Echo, NotStarted and Hang each become an ActionInfo with a default ActionBehaviour
            // and no nodes or privileges. A new list is built on every read.
            get { return new[] { TestCore.Echo, TestCore.NotStarted, TestCore.Hang }.Select(id => new ActionInfo(TestCore.Product, id, id.ToString(), "", ActionMenu.Basic, 0, new ActionBehaviour(), new List<ConsoleNode>(), ReportAttributes.None, "", new List<Privilege>())).ToList(); }
        }

        /// <summary>
        /// Must run before GetActionProcessor, since each processor takes m_NetComm as it is when
        /// created. The culture is not used.
        /// </summary>
        public void Initialize(CultureInfo localeInfo, INetworkCommunication netComm) { m_NetComm = netComm; }

        /// <summary>
        /// Returns a new Processor on every call.
        /// </summary>
        public ActionProcessor GetActionProcessor(ActionId actionId) { return new Processor(m_NetComm, actionId, this); }

        /// <summary>
        /// Every action is accepted for every workstation.
        /// </summary>
        public bool OkToProcessAction(TaskActionParams taskActionParams, WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult doNotProcessReason)
        {
            doNotProcessReason = null;
            return true;
        }

        /// <summary>
        /// The code itself is the message, so 32 becomes "32".
        /// </summary>
        public string GetTaskResultMessage(int taskResultCode) { return taskResultCode.ToString(); }

        class Processor : ActionProcessor2
        {
            readonly ActionId m_Action;
            readonly TestLoadin m_Loadin;

            public Processor(INetworkCommunication netComm, ActionId action, TestLoadin loadin) : base(netComm)
            {
                m_Action = action;
                m_Loadin = loadin;
            }

            public override ActionId ActionId { get { return m_Action; } }

            public override TaskActionLogEntry Execute(ActionThreadProcInfo threadInfo)
            {
                // Returns the failure code at once without contacting the agent, leaving any
                // retries to the task processor.
                if (m_Action.Equals(TestCore.NotStarted))
                {
                    Interlocked.Increment(ref m_Loadin.NotStartedCalls);
                    return new TaskActionLogEntry((int)ETaskManagerActionFailureCode.wksServiceIsNotRunning);
                }
                if (m_Action.Equals(TestCore.Hang))
                {
                    // After sleeping 10 seconds, Hang falls through to the same agent call Echo
                    // makes.
                    Thread.Sleep(TimeSpan.FromSeconds(10));
                }
                object[] output;
                // One string parameter named text carries the task name, which the tests match in
                // the agent's recorded calls. The namespace and class are passed as given.
                CommunicationResult result = NetComm.InvokeRemoteMethod(threadInfo.WorkstationId, threadInfo.ConnectionInfo, "root\\Obvilix|TestProvider|", "Echo",
                    new object[] { "text", "string", threadInfo.TaskActionParams.TaskName }, out output);
                // Only the communication result code is kept; the output is dropped.
                return new TaskActionLogEntry(result.ResultCode);
            }
        }

        /// <summary>
        /// Loadin members the tests never use return empty lists, null, or do nothing.
        /// </summary>
        public override void Shutdown(int maxWaitMs) { }
        public override IList<StatusItemInfo> StatusInfo { get { return new List<StatusItemInfo>(); } }
        public override IList<Privilege> ProductPrivileges { get { return new List<Privilege>(); } }
        public override IList<PrivilegeGroup> DefaultPrivilegeGroups { get { return new List<PrivilegeGroup>(); } }
        protected override IList<CorePropertyPage> PropertyPages { get { return new List<CorePropertyPage>(); } }
        public override IEnumerable<IconInfo> ActionIcons { get { return new IconInfo[0]; } }
        public override IEnumerable<IconInfo> ProductIcons { get { return new IconInfo[0]; } }
        public override HelpContexts HelpContexts { get { return null; } }
        public override string HelpFilepath { get { return null; } }
        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus) { return null; }
        public override string GetEventDescription(int eventId) { return null; }
        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations) { }
        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo) { }
        public override void HandleProductAction(ActionId actionId) { }
        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense) { }
    }
}
