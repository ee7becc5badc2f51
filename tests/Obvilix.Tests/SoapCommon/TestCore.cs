/*
 * Gives a communication provider the core services it asks for, backed by an in-memory status
 * table and the test certificate. Core and AdvancedWorkstationStatus both return this object, so
 * the provider reaches Update, Value and GetStatus here. Unused members throw
 * NotSupportedException, and the status events accept and drop handlers. FreePort is shared with
 * the SOAP tests for picking a loopback port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core;

namespace Obvilix.Tests.SoapCommon
{
    /// <summary>
    /// What the core server hands a communication provider: its certificate and workstation status kept in memory.
    /// </summary>
    class TestCore : ICommunicationProviderState, ICoreBase, IAdvancedWorkstationStatusProvider
    {
        /// <summary>
        /// Latest status per workstation. Update replaces each entry with a new WorkstationStatus
        /// instead of editing the stored one.
        /// </summary>
        readonly Dictionary<WorkstationId, WorkstationStatus> m_Status = new Dictionary<WorkstationId, WorkstationStatus>();

        /// <summary>
        /// Calls TestCertificate.WithPrivateKey on every read.
        /// </summary>
        public X509Certificate2 Certificate { get { return Obvilix.Tests.Agent.TestCertificate.WithPrivateKey(); } }
        public ICoreBase Core { get { return this; } }
        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus { get { return this; } }

        /// <summary>
        /// Port 0 makes the OS choose a free loopback port; the listener is stopped before the
        /// number is returned.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public object Value(WorkstationId workstation, StatusItemId id)
        {
            WorkstationStatus status;
            // An unknown workstation yields null instead of throwing.
            return m_Status.TryGetValue(workstation, out status) ? status.GetStatusItemValue(id) : null;
        }

        public void Update(IEnumerable<WorkstationStatus> workstationStatus)
        {
            foreach (var update in workstationStatus)
            {
                WorkstationStatus status;
                // A workstation seen for the first time starts with an empty item list, so the
                // merge below has a base.
                if (!m_Status.TryGetValue(update.WorkstationId, out status))
                {
                    m_Status[update.WorkstationId] = status = new WorkstationStatus(update.WorkstationId, new List<StatusItem>());
                }
                // Keeps the stored items for which the update's indexer returns null, then appends
                // all of the update's items, so an updated item replaces its old value. Example:
                // stored A=1, B=2 with update B=3, C=4 gives A=1, B=3, C=4.
                var items = status.StatusItems.Where(item => update[item.StatusItemId] == null).Concat(update.StatusItems).ToList();
                m_Status[update.WorkstationId] = new WorkstationStatus(update.WorkstationId, items);
            }
        }

        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
        {
            // Only workstations with stored status appear in the result; the items argument is not
            // used, so whole statuses are returned.
            return workstations.Where(m_Status.ContainsKey).ToDictionary(w => w, w => m_Status[w]);
        }

        /// <summary>
        /// Handlers are accepted and discarded, so these events are never raised.
        /// </summary>
        public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged { add { } remove { } }
        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged { add { } remove { } }
        public event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged { add { } remove { } }
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations) { throw new NotSupportedException(); }
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items) { throw new NotSupportedException(); }
        public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations) { throw new NotSupportedException(); }
        public VersionNumber ObvilixCoreVersion { get { throw new NotSupportedException(); } }
        public Capability[] ObvilixCoreCapabilities { get { throw new NotSupportedException(); } }
        public IWorkstationGroupsManager GroupsManager { get { throw new NotSupportedException(); } }
        public IAlertsManager AlertsManager { get { throw new NotSupportedException(); } }
        public IFileManager FileManager { get { throw new NotSupportedException(); } }
        public ITaskProcessor TaskProcessor { get { throw new NotSupportedException(); } }
        public IWorkstationStatusProvider WorkstationStatus { get { throw new NotSupportedException(); } }
        public DataStoreAccessHelper CreateDataStoreAccessHelper() { throw new NotSupportedException(); }
        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification) { throw new NotSupportedException(); }
        public bool HasLoadin(ProductId id) { throw new NotSupportedException(); }
        public bool SaveConfiguration(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public LockId Lock(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool IsLocked(LoadinConfiguration configuration) { throw new NotSupportedException(); }
        public bool Unlock(LockId key, LoadinConfiguration configuration) { throw new NotSupportedException(); }
    }
}
