/*
 * The snap-in first calls LoadLoadins, which creates the loadin manager and the configuration
 * store, and then Connect, which merges each connected server's loadins into that manager. Connect
 * depends on that order. Every server-facing member resolves through the private Server property,
 * so each one throws InvalidOperationException until some client has connected. Loadin
 * configurations are saved under lock keys that Lock issues and Unlock releases, and these keys
 * are held in one dictionary that guards itself. Dialogs, message boxes and help all go through
 * Invoke, which moves them onto the invoker's thread and waits for the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.Console;
using LoadinConfiguration = Obvilix.Console.SDK.LoadinConfiguration;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console that hosts the core server clients: it owns the console side loadins, their
    /// console configurations and the report repository, shows message boxes and dialogs over the
    /// snap-in's window, and marshals calls onto that window's thread.
    /// The members that belong to one server are answered by the first connected client.
    /// </summary>
    public class MultiServerConsole : IMultiClientHost
    {
        #region Private variables...

        private Control m_Invoker;                                            // window whose thread runs the user interface
        private Tracing m_Tracer = new Tracing("CoreConsole", "MultiServerConsole");
        /// <summary>
        /// This list holds only the clients whose Connect succeeded, in the order they connected.
        /// Index 0 is the client that serves every single-server member.
        /// </summary>
        private List<CoreServiceClient> m_Clients = new List<CoreServiceClient>();
        private LoadinManager m_LoadinManager;                                // the console owned loadins
        private LoadinConfigurationRepository<ConsoleLoadinConfiguration> m_ConsoleConfigurations;
        /// <summary>
        /// Maps each locked configuration to the key handed out by Lock. Every read and write
        /// happens inside lock(m_Locks).
        /// </summary>
        private Dictionary<LoadinConfiguration, LockId> m_Locks = new Dictionary<LoadinConfiguration, LockId>();
        private ReportManager m_ReportManager;
        /// <summary>
        /// Holds one multicast delegate per report, combined by subscribe and split by unsubscribe.
        /// The entry is dropped when the report is finalized.
        /// </summary>
        private Dictionary<ReportId, ReportCancelledHandler> m_ReportCancelledHandlers = new Dictionary<ReportId, ReportCancelledHandler>();

        #endregion Private variables

        /// <summary>
        /// Every UI call made later is marshalled through this control.
        /// </summary>
        public MultiServerConsole(Control invoker)
        {
            m_Invoker = invoker;
        }

        #region Start...

        public LoadinManager LoadinManager => m_LoadinManager;

        /// <summary>
        /// Creates the console owned loadins (the core loadin and the ones cached from servers)
        /// and gives each its console configuration.
        /// </summary>
        public void LoadLoadins()
        {
            m_LoadinManager = new LoadinManager(this);
            // The loadins are created in the current UI culture and flagged with this console's
            // own version.
            m_LoadinManager.CreateLoadins(ConsoleResourceMgr.CurrCulture, ObvilixCoreVersion, true, true);
            // The configuration store lives under the user's local application data folder, for
            // example LocalAppData\Obvilix\Obvilix Core 3\Console\LoadinConfiguration, and it
            // needs the loadin manager built on the line before.
            m_ConsoleConfigurations = new LoadinConfigurationRepository<ConsoleLoadinConfiguration>(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvilix", "Obvilix Core 3", "Console", "LoadinConfiguration"),
                m_LoadinManager);
            // Loadins are initialized only after the store exists. Until then,
            // GetConsoleLoadinConfiguration returns null through its ?. operator.
            m_LoadinManager.InitializeLoadins(this);
        }

        /// <summary>
        /// Connects a client to the server and adds the loadins that server has to the console's.
        /// </summary>
        public void Connect(CoreServiceClient client, CoreServiceConnectStatus status)
        {
            // Exceptions from the client's Connect propagate to the caller. If the client is not
            // Connected afterwards, it is neither kept nor merged.
            client.Connect(status);
            if (client.Connected)
            {
                m_Clients.Add(client);
                // This merge dereferences m_LoadinManager, so LoadLoadins must have run before
                // Connect.
                m_LoadinManager.UnionLoadinInfo(this, client.LoadinManager);
            }
        }

        #endregion Start

        #region IMultiClientHost / ICoreConsoleMultiServer...

        public List<CoreServiceClient> GetAllCoreClients()
        {
            // Callers get a copy, so adding to or removing from it leaves the console's client
            // list untouched.
            return new List<CoreServiceClient>(m_Clients);
        }

        public IList<ICoreConsole> CurrentServerConnections => m_Clients.Cast<ICoreConsole>().ToList();

        public event ConfigurationChangedHandler OnConfigurationChanged;

        /// <summary>
        /// The first connected client answers for the console. Clients connected later are used
        /// only through GetAllCoreClients and CurrentServerConnections.
        /// </summary>
        private CoreServiceClient Server
        {
            get
            {
                if (m_Clients.Count == 0)
                {
                    throw new InvalidOperationException("The console is not connected to a server");
                }
                return m_Clients[0];
            }
        }

        #endregion IMultiClientHost / ICoreConsoleMultiServer

        #region ICoreBase...

        public VersionNumber ObvilixCoreVersion => new VersionNumber(ConsoleConstants.AssemblyVersion);

        /// <summary>
        /// Before LoadLoadins this is an empty array. Afterwards it is the flattened capabilities
        /// of every loadin, with loadins whose array is null skipped.
        /// </summary>
        public Capability[] ObvilixCoreCapabilities =>
            m_LoadinManager == null ? new Capability[0] : m_LoadinManager.Loadins.Where(l => l.Capabilities != null).SelectMany(l => l.Capabilities).ToArray();

        /// <summary>
        /// Each of these forwards to the first client, so each throws InvalidOperationException
        /// while no client is connected.
        /// </summary>
        public IWorkstationGroupsManager GroupsManager => Server.GroupsManager;

        public IAlertsManager AlertsManager => Server.AlertsManager;

        public IFileManager FileManager => Server.FileManager;

        public ITaskProcessor TaskProcessor => Server.TaskProcessor;

        public IWorkstationStatusProvider WorkstationStatus => Server.WorkstationStatus;

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus => Server.AdvancedWorkstationStatus;

        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return Server.CreateDataStoreAccessHelper();
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return Server.CreateDataStoreAccessHelper(withNotification);
        }

        public bool HasLoadin(ProductId id)
        {
            return m_LoadinManager.HasLoadin(id);
        }

        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            // When another holder already has the lock, Lock returns null. Unlock then returns
            // false at its null check, so the other holder keeps its lock.
            var key = Lock(configuration);
            try
            {
                return SaveConfiguration(key, configuration);
            }
            finally
            {
                Unlock(key, configuration);
            }
        }

        /// <summary>
        /// Console configurations are kept here; a server configuration goes to the server.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            // Any configuration that is not a console configuration goes to the server with the
            // caller's key, unchecked here.
            if (!(configuration is ConsoleLoadinConfiguration))
            {
                return Server.SaveConfiguration(key, configuration);
            }
            lock (m_Locks)
            {
                // A console configuration is committed only by the holder of its current key.
                // Example: Lock returns key K, so saving with K proceeds, while saving an unlocked
                // configuration returns false.
                if (!m_Locks.TryGetValue(configuration, out var held) || !held.Equals(key))
                {
                    return false;
                }
            }
            // The commit runs outside lock(m_Locks). The change event is raised only when the
            // store reports success.
            var saved = m_ConsoleConfigurations.Commit(configuration.Product, (ConsoleLoadinConfiguration)configuration);
            if (saved)
            {
                OnConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs(configuration.Product));
            }
            return saved;
        }

        /// <summary>
        /// Locks are not re-entrant: a second Lock on the same configuration returns null until the
        /// first key is released.
        /// </summary>
        public LockId Lock(LoadinConfiguration configuration)
        {
            lock (m_Locks)
            {
                if (m_Locks.ContainsKey(configuration))
                {
                    return null;
                }
                var key = new LockId();
                m_Locks[configuration] = key;
                return key;
            }
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            lock (m_Locks)
            {
                return m_Locks.ContainsKey(configuration);
            }
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            lock (m_Locks)
            {
                // A null key, an unlocked configuration or a key other than the held one leaves
                // the dictionary unchanged and returns false.
                if (key == null || !m_Locks.TryGetValue(configuration, out var held) || !held.Equals(key))
                {
                    return false;
                }
                return m_Locks.Remove(configuration);
            }
        }

        #endregion ICoreBase

        #region ICoreConsole...

        /// <summary>
        /// Created on first access and reused after that. CurrentReports and GetConsoleScopeNode
        /// cast it back to ReportManager.
        /// </summary>
        public IReportManager ReportManager => m_ReportManager ?? (m_ReportManager = new ReportManager());

        /// <summary>
        /// The console's reports: those in the repository, in progress or checked in.
        /// </summary>
        public IEnumerable<ReportInfo> CurrentReports => ((ReportManager)ReportManager).Reports.Values.ToList();

        /// <summary>
        /// This is true if any client is still connected, which is not the same test as Server,
        /// which takes the first client whatever its state now is.
        /// </summary>
        public bool ConnectedToServer => m_Clients.Any(c => c.Connected);

        public string CoreServerNodeName => Server.CoreServerNodeName;

        public UniqueId ServerId => Server.ServerId;

        public ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product)
        {
            return m_ConsoleConfigurations?.Retrieve(product);
        }

        public ServerLoadinConfiguration GetServerLoadinConfiguration(ProductId product)
        {
            return Server.GetServerLoadinConfiguration(product);
        }

        /// <summary>
        /// This only stamps the name and the in-progress HTML on the caller's ReportInfo and
        /// returns the id it already carries.
        /// </summary>
        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            reportInfo.DisplayName = reportName;
            reportInfo.UnderConstructionHtml = initialViewMessage;
            return reportInfo.ReportId;
        }

        /// <summary>
        /// Progress is written to the trace only.
        /// </summary>
        public void UpdateReportStatus(ReportId id, int percentDone)
        {
            m_Tracer.Trace("Report " + id + ": " + percentDone + "%");
        }

        public void FinalizeReport(ReportId id)
        {
            lock (m_ReportCancelledHandlers)
            {
                // Once a report is finalized, its cancellation subscribers are forgotten.
                m_ReportCancelledHandlers.Remove(id);
            }
        }

        public void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            lock (m_ReportCancelledHandlers)
            {
                // For a new report the lookup leaves handlers null, and null + handler yields just
                // handler, so the first subscriber starts the chain.
                m_ReportCancelledHandlers.TryGetValue(reportId, out var handlers);
                m_ReportCancelledHandlers[reportId] = handlers + handler;
            }
        }

        public void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
            lock (m_ReportCancelledHandlers)
            {
                if (m_ReportCancelledHandlers.TryGetValue(reportId, out var handlers))
                {
                    // Removing the last handler leaves the entry in place with a null delegate
                    // until FinalizeReport removes it.
                    m_ReportCancelledHandlers[reportId] = handlers - handler;
                }
            }
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowMessageBox(dlgMessage, dlgTitle, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            m_Tracer.Trace(dlgTitle + ": " + dlgMessage);
            // The message is traced first. The box is then shown owned by the invoker window, and
            // this call blocks until the user closes it.
            return (DialogResult)Invoke(new Func<DialogResult>(() => MessageBox.Show(m_Invoker, dlgMessage, dlgTitle, buttons, icon, defaultButton)), null);
        }

        public DialogResult ShowCommonDialog(CommonDialog commonDlg)
        {
            return (DialogResult)Invoke(new Func<DialogResult>(() => commonDlg.ShowDialog(m_Invoker)), null);
        }

        public DialogResult ShowDialog(CoreForm dlgForm)
        {
            return (DialogResult)Invoke(new Func<DialogResult>(() => dlgForm.ShowDialog(m_Invoker)), null);
        }

        public void ShowHelp(string chmUri)
        {
            Invoke(new Action(() => Help.ShowHelp(m_Invoker, chmUri)), null);
        }

        /// <summary>
        /// This console shows no scope tree: only the Reports node is given, with the repository's
        /// reports as its children, and a selected node is kept.
        /// </summary>
        public IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType)
        {
            // Any node other than Reports returns null.
            if (nodeType != ConsoleNode.Reports)
            {
                return null;
            }
            var reports = new ScopeNode("Reports", null, null);
            // Fresh nodes are built on every call, so each one gets a new ScopeNodeId. Each
            // child's Tag is its ReportInfo.
            reports.ScopeNodeChildren.AddRange(((ReportManager)ReportManager).Reports.Values.Select(r => new ScopeNode(r.DisplayName, reports, r)));
            return reports;
        }

        public IConsoleScopeNode SelectedScopeNode { get; private set; }

        /// <summary>
        /// Selecting by id has no effect, and SelectedScopeNode keeps its previous value.
        /// </summary>
        public void SelectScopeNode(ScopeNodeId nodeId)
        {
        }

        public void SelectScopeNode(IConsoleScopeNode scopeNode)
        {
            SelectedScopeNode = scopeNode;
        }

        /// <summary>
        /// A read-only node that never carries group information. Parent and tag are fixed when it
        /// is built.
        /// </summary>
        private class ScopeNode : IConsoleScopeNode
        {
            public ScopeNode(string displayName, IConsoleScopeNode parent, object tag)
            {
                DisplayName = displayName;
                ScopeNodeParent = parent;
                Tag = tag;
            }

            public string DisplayName { get; }
            public ScopeNodeId ScopeNodeId { get; } = new ScopeNodeId();
            public List<IConsoleScopeNode> ScopeNodeChildren { get; } = new List<IConsoleScopeNode>();
            public IConsoleScopeNode ScopeNodeParent { get; }
            public bool HasGroupInfo => false;
            public GroupInfo GroupInfo => null;
            public object Tag { get; }
        }

        #endregion ICoreConsole

        #region ISynchronizeInvoke...

        public bool InvokeRequired => m_Invoker.InvokeRequired;

        /// <summary>
        /// BeginInvoke always posts to the control's message queue, even when called from the
        /// control's own thread.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return m_Invoker.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return m_Invoker.EndInvoke(result);
        }

        public object Invoke(Delegate method, object[] args)
        {
            // On the control's thread the delegate runs directly through DynamicInvoke. From any
            // other thread, Control.Invoke runs it there and waits. The dialog wrappers pass null
            // arguments for their parameterless delegates.
            return m_Invoker.InvokeRequired ? m_Invoker.Invoke(method, args) : method.DynamicInvoke(args);
        }

        #endregion ISynchronizeInvoke
    }
}
