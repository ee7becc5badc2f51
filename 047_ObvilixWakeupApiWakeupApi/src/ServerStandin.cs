/*
 * Gives the wakeup API process the server-side context it needs, so core loadin and group code can
 * run outside the full server. The constructor stores the data store helper, email manager and
 * task processor it is given. It combines persisted and computed status storage into one
 * workstation status provider and builds a groups manager if none is passed. It then creates the
 * core loadin, adds the loadin's computed status items to the provider, sets the loadin's server
 * configuration and initializes it with this standin. A file watcher reloads groups whenever
 * UserGroups.bin changes and then raises GroupsManagerUpdatedEvent. Members with no standin
 * behaviour return null or false or throw NotImplementedException.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

using Obvilix.Common.Groups;
using Obvilix.Common.Groups.Filter;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.Loadin;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.DataStore;
using Obvilix.Core.DataStore.Service.Messages;
using Obvilix.Core.Log;
using Obvilix.Core.Server;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using Obvilix.Server.TaskProcessor;
using Obvilix.Server.TaskProcessor.Actions;
using Obvilix.Server.TaskProcessor.Tasks;
using Obvilix.SharedClasses;

namespace Obvilix.WakeupApi.WakeupApi
{
    public class ServerStandin : ICoreServer
    {
        private ITaskProcessor m_taskProcessor;

        private DataStoreAccessHelper m_dataStore;
        private WorkstationGroupsManagerServer m_GroupsManager;
        private LoadinManagerServer LoadinManager { get; set; }
        private IEmailManager m_emailManager;

        private VersionNumber ConsoleVersion = new VersionNumber(ConsoleConstants.AssemblyVersion);

        
        private WorkstationStatusProvider m_WorkstationStatusProvider;
        public ObvilixCoreLoadin coreLoadin;

        public ServerStandin(DataStoreAccessHelper dataStoreAccessHelper,
            WorkstationGroupsManagerServer groupsManager,
            IEmailManager emailManager,
            ITaskProcessor taskProcessor)
        {
            m_taskProcessor = taskProcessor;

            m_dataStore = dataStoreAccessHelper;

            // Both storages go into one provider, which is returned by both WorkstationStatus and
            // AdvancedWorkstationStatus.
            var persistedStorage = new PersistedStatusProvider();
            var computedStorage = new ComputedStatusProvider(DataStoreAccessServerComplete.ComputedStorage);
            m_WorkstationStatusProvider = new WorkstationStatusProvider(persistedStorage, computedStorage);

            // WakeupApiImpl passes null here, so in that path the standin builds its own manager,
            // handing it this instance and GetColumnDisplayString as the display-text callback.
            if (groupsManager == null)
            {
                m_GroupsManager = new WorkstationGroupsManagerServer(this, GetColumnDisplayString);
            }
            else
            {
                m_GroupsManager = groupsManager;
            }

            m_emailManager = emailManager;

            LoadinManager = new LoadinManagerServer(this);

            coreLoadin = new ObvilixCoreLoadin(ConsoleResourceMgr.CurrCulture, false);
            // The Options value is tested as a bit flag, so an item whose options also carry other
            // flags still counts as computed.
            var computedStatusItems = coreLoadin.StatusInfo.Where(item => (item.Options & StatusItemOptions.Computed) == StatusItemOptions.Computed);

            foreach (StatusItemInfo item in computedStatusItems)
            {
                m_WorkstationStatusProvider.ComputedItems.Add(item.StatusItemId);
            }

            // The server configuration is assigned before Initialize is called with this standin.
            coreLoadin.ServerConfiguration = CoreConfigServer.RetrieveCoreLoadinConfiguration();
            coreLoadin.Initialize(this);

            // Watch for the user groups file being changed.
            FileSystemWatcher watcher = new FileSystemWatcher(ServerConstants.ServerConfigPath, "UserGroups.bin");
            // Events are enabled before the handler is attached, so a change made between these
            // two lines raises no reload.
            watcher.EnableRaisingEvents = true;
            watcher.Changed += userGroupsFileWatcher_Changed;
        }

        /// <summary>
        /// Runs on the watcher's own thread, not the constructor's thread. Only a Changed
        /// notification reloads the groups, and only when a manager exists.
        /// </summary>
        private void userGroupsFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Changed && m_GroupsManager != null)
            {
                m_GroupsManager.ReloadGroups();

                // Subscribers are told only after ReloadGroups has returned, so the reloaded
                // groups are what they read through GroupManager.
                if (GroupsManagerUpdatedEvent != null)
                {
                    GroupsManagerUpdatedEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Callers needing the groups go through this concrete property; the interface-typed
        /// GroupsManager below always returns null.
        /// </summary>
        public WorkstationGroupsManagerServer GroupManager
        {
            get{ return m_GroupsManager; }
            set{ m_GroupsManager = value; }
        }

        public Obvilix.Console.SDK.Groups.IWorkstationGroupsManager GroupsManager
        {
            get { return null; }
        }

        public IEmailManager EmailManager
        {
            get { return m_emailManager; }
        }

        /// <summary>
        /// Reading this property, or FileManager, EventNotificationManager or EventFilterManager,
        /// throws instead of returning a value.
        /// </summary>
        public IAlertsManager AlertsManager
        {
            get { throw new NotImplementedException("AlertsManager not implemented"); }
        }

        public IFileManager FileManager
        {
            get { throw new NotImplementedException("FileManager is not implemented for the server standin"); }
        }

        public VersionNumber ObvilixCoreVersion
        {
            get { return ConsoleVersion; }
        }

        public Capability[] ObvilixCoreCapabilities
        {
            get { return null; }
        }

        #region RDB Settings

        public string RDBConnectionString
        {
            get
            {
                // Read from the ServerConfig singleton on every get and not cached, so a changed
                // configuration is seen at once.
                return ServerConfig.Instance.DataStore.RDBConnectionString;
            }
        }
        #endregion

        public IEventFilterSubscriptionManager EventNotificationManager
        {
            get { throw new NotImplementedException("EventNotificationManager not implemented"); }
        }

        public IEventFilterFactory EventFilterManager
        {
            get { throw new NotImplementedException("EventFilterManager not implemented"); }
        }

        public ITaskProcessor TaskProcessor
        {
            get
            {
                return m_taskProcessor;
            }
        }

        public IWorkstationStatusProvider WorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get { return m_WorkstationStatusProvider; }
        }

        /// <summary>
        /// Both overloads hand back the single helper passed to the constructor, so every caller
        /// shares one instance; withNotification has no effect.
        /// </summary>
        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return m_dataStore;
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return m_dataStore;
        }

        public string GetLoadinConfigDir(Obvilix.Console.Common.ProductId id)
        {
            throw new NotImplementedException("3");
        }

        public string GetLoadinTempDir(Obvilix.Console.Common.ProductId id)
        {
            throw new NotImplementedException("4");
        }

        /// <summary>
        /// Only the core loadin's product id counts as present; any other id gives false.
        /// </summary>
        public bool HasLoadin(Obvilix.Console.Common.ProductId id)
        {
            return ObvilixCoreConstants.CoreLoadinProductId.Equals(id);
        }

        /// <summary>
        /// This and the configuration and lock members below store nothing: loads and locks give
        /// null, and saves, unlocks and IsLocked give false.
        /// </summary>
        public LoadinConfiguration LoadConfiguration(Obvilix.Console.Common.ProductId product)
        {
            return null;
        }

        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            return false;
        }

        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            return false;
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            return false;
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            return false;
        }

        public LockId Lock(LoadinConfiguration configuration)
        {
            return null;
        }

        /// <summary>
        /// Builds a cell's text for a status item. It returns empty when the workstation has no
        /// such item or the loadin is null. When the loadin's StatusInfo has a matching entry
        /// flagged CanGenerateOwnDisplayString, the loadin formats the text. Otherwise a null or
        /// DBNull value gives the entry's NoValueDisplayString, and any other value gives its
        /// ToString(). For example, a value of 42 with no such flag shows "42".
        /// </summary>
        private string GetColumnDisplayString(StatusItemId statusItemId, WorkstationStatus workstationStatus)
        {
            StatusItemInfo statusItemInfo = null;
            string strDisplay = string.Empty;
            StatusItem statusItem = workstationStatus[statusItemId];
            if (statusItem == null)
            {
                return strDisplay;
            }

            // The field is copied to a local before the null check, and the local is used from
            // here on.
            var loadin = coreLoadin;
            if (loadin != null)
            {
                foreach (var item in loadin.StatusInfo)
                {
                    if (item.StatusItemId.Equals(statusItemId))
                    {
                        statusItemInfo = item;
                        break;
                    }
                }
                if (statusItemInfo != null && (statusItemInfo.Options & StatusItemOptions.CanGenerateOwnDisplayString) == StatusItemOptions.CanGenerateOwnDisplayString)
                {
                    try
                    {
                        strDisplay = loadin.GetStatusItemDisplayString(statusItemInfo, workstationStatus);
                    }
                    catch (System.NullReferenceException)
                    {
                        strDisplay = string.Empty;
                    }
                }
                else
                {
                    // If no StatusItemInfo matched statusItemId, statusItemInfo is null here, and
                    // an empty value is shown as an empty string.
                    if ((null == statusItem.Value) || (statusItem.Value is DBNull))
                    {
                        strDisplay = statusItemInfo != null ? statusItemInfo.NoValueDisplayString : string.Empty;
                    }
                    else
                    {
                        strDisplay = statusItem.Value.ToString();
                    }
                }
            }

            return strDisplay;
        }

        /// <summary>
        /// Raised only from the file watcher handler, so subscribers run on the watcher's thread.
        /// </summary>
        public event EventHandler GroupsManagerUpdatedEvent;
    }
}
