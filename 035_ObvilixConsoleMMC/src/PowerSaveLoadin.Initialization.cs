/*
 * Builds and wires up the Power Save loadin, which runs either inside the admin console or inside
 * the core server. The constructor fills configuration, dictionaries and the image manager. One
 * Initialize overload then prepares the console side: scope-node actions, the policy and ECP
 * managers, and alert models. The other prepares the server side: reporting database, ETL and
 * event subscriptions, alert managers, the savings-summary updater and WCF hosting. It also starts
 * a background thread that moves Power Save events from the object store into the reporting
 * database in chunks. That thread holds m_etlLock for the whole run. Shutdown closes the WCF host
 * and undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;


using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.MMC.Alerts;
using System.ServiceModel;
using System.Linq;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Summary description for PowerSaveLoadin.
    /// </summary>
    public partial class PowerSaveLoadin : Loadin, IActionHandler
    {
        /// <summary>
        /// Creates an ActionInfo whose name and description are resource tags, looked up through
        /// PowerSaveResourceMgr rather than taken as literal text. The submenu path is also a tag,
        /// and it is set only when it is non-empty. Passing null or "" leaves the action at the top
        /// level of its menu.
        /// </summary>
        private ActionInfo GetActionInfo(ActionId actionId, string taglocalizedName, string taglocalizedDesc, ActionMenu actionType, ActionAttributes actionAttrs, ActionBehaviour actionBehaviour, List<ConsoleNode> affectedNodes, ReportAttributes reportAttrs, string iconTag, Privilege privilege, string tagSetMenuPath = null)
        {
            ActionInfo actionInfo = new ActionInfo(PowerSaveConstants.ProductId, actionId, PowerSaveResourceMgr.GetString(taglocalizedName), PowerSaveResourceMgr.GetString(taglocalizedDesc),
                actionType, actionAttrs, actionBehaviour, affectedNodes, reportAttrs, iconTag, privilege);
            if (!string.IsNullOrEmpty(tagSetMenuPath))
            {
                actionInfo.SetSubmenuPath(PowerSaveResourceMgr.GetString(tagSetMenuPath));
            }
            return actionInfo;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing matches, including when requestedActions
        /// is null. On the core-server node, any of the three full-operation, audit-only or
        /// config-settings report ids adds only the export action. The system-activity report id
        /// adds export and send-to-Obvilix. The report-id check comes first, so a request holding
        /// both kinds gets only the export action. Any other node type clears
        /// m_LastClickedScopeNode.
        /// </summary>
        public override IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            List<ActionInfo> actions = null;

            switch (nodeType)
            {

                case ConsoleNode.IL_NODETYPE_CORE_SERVER:
                    // The null check must come first, because Contains is called on
                    // requestedActions.
                    if (requestedActions != null && (requestedActions.Contains(m_PowerSaveFullOperationReportActionInfo.ActionId) || requestedActions.Contains(m_PowerSaveAuditOnlyReportActionInfo.ActionId) || requestedActions.Contains(m_PowerSaveConfigSettingsReportActionInfo.ActionId)))
                    {
                        if (actions == null)
                        {
                            actions = new List<ActionInfo>();
                        }
                        actions.Add(m_exportPowerSaveReportAction);
                    }
                    else if (requestedActions != null && requestedActions.Contains(PowerSaveConstants.powerSaveSystemActivityReport))
                    {
                        if (actions == null)
                        {
                            actions = new List<ActionInfo>();
                        }
                        actions.Add(m_exportPowerSaveReportAction);
                        actions.Add(m_sendToObvilixReportAction);
                    }
                    break;

                default:
                    // Clears the remembered group so that later handlers do not act on a group
                    // that was clicked before.
                    m_LastClickedScopeNode = null;
                    break;
            }
            return actions;
        }

        /// <summary>
        /// Unlike the other overload, this one always returns a list, which is empty when nothing
        /// applies. Only group nodes produce actions. A GUID group that equals the Power Save root
        /// gets configure-ECP and new-policy. A non-GUID group whose parent is that root is treated
        /// as a policy and gets the policy actions. Every call, whatever the node type, records the
        /// group in m_LastClickedScopeNode.
        /// </summary>
        public override IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions, GroupId group)
        {
            List<ActionInfo> actions = new List<ActionInfo>();

            switch (nodeType)
            {
                case ConsoleNode.IL_NODETYPE_GROUP:
                    // GUID groups are compared directly with the root id. Other groups are looked
                    // up to find their parent.
                    if (group.isGuid)
                    {
                        if (group == PowerSaveConstants.powerSaveGroupId)
                        {
                            actions.Add(m_configureECP);
                            actions.Add(m_newPolicy);
                        }
                    }
                    else
                    {
                        
                        GroupInfo groupInfo = OwnerConsole.GroupsManager.GetGroupInfo(group);
                        // The parent is compared with null first, so top-level groups without a
                        // parent are skipped before the root comparison.
                        if (groupInfo.Parent != (GroupId)null && groupInfo.Parent == PowerSaveConstants.powerSaveGroupId)
                        {
                            string policyName = groupInfo.Name;
                            actions.Add(m_viewPolicy);
                            // The policy named exactly "Default" (case-sensitive) offers no rename
                            // or delete. It still offers view, copy, import and export.
                            if (!policyName.Equals("Default"))
                            {
                                actions.Add(m_renamePolicy);
                                actions.Add(m_deletePolicy);
                            }
                            actions.Add(m_copyPolicy);
                            actions.Add(m_importPolicy);
                            actions.Add(m_exportPolicy);
                        }
                    }
                    break;
            }
            // Keep track of last scope node clicked.
            m_LastClickedScopeNode = group;
            return actions;
        }

        #region Private Member Variables

        /// <summary>
        /// Wraps m_groupInfo. The getter returns the same list object, so callers that change it
        /// change the stored list.
        /// </summary>
        List<GroupInfo> Groups
        {
            get
            {
                return m_groupInfo;
            }
            set
            {
                m_groupInfo = value;
            }
        }

        /// <summary>
        /// Name of the policy last selected in the console, kept next to its group node in
        /// m_currentlySelectedPolicyNode.
        /// </summary>
        string m_currSelectedPolicyName { get; set; }

        GroupId m_currentlySelectedPolicyNode { get; set; }

        GroupId m_PSUninitializedGroupId { get; set; }
        
        /// <summary>
        /// Tracing source shared by this loadin's code. It is created with the instance, before the
        /// constructor body runs.
        /// </summary>
        Tracing m_tracer = new Tracing("Power Save", "Power Save Loadin");

        #endregion

        #region Constructors / Initialization

        /// <summary>
        /// The order of steps matters here. The resource manager is initialized first because
        /// action, alert and default-config code all resolve strings through it.
        /// ConsoleConfiguration and ServerConfiguration are assigned the Power Save subclasses that
        /// the private accessors below cast back to. InitializeMembers runs only after these
        /// dictionaries and managers exist.
        /// </summary>
        public PowerSaveLoadin(CultureInfo localeToUse, bool bAllowUI)
            : base(localeToUse, bAllowUI)
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", GetType().Assembly);

            // The PowerSaveConsoleConfiguration accessor casts this property. Assigning any other
            // type later would make that cast throw InvalidCastException.
            ConsoleConfiguration = new PowerSaveConsoleConfiguration();
            ConsoleConfiguration.Product = PowerSaveConstants.ProductId;
            // The PowerSaveServerConfiguration accessor casts this property, and the image path on
            // the next lines is built from its data directory.
            ServerConfiguration = new PowerSaveServerConfiguration(true);

            m_netComm = null;
            _PolicyNameToSettings = new Dictionary<string, Policy>();
            m_scopeNodeActions = new Dictionary<ActionId, ActionInfo>();
            m_bEventReceivedRecently = false;

            m_dictWksToSync = new Dictionary<int, List<WorkstationId>>();

            // The path is joined by plain concatenation, so PowerSaveDataDir must already end with
            // a directory separator.
            m_ImageManager = new ImageManager(PowerSaveServerConfiguration.PowerSaveDataDir +
                                              "Images\\PowerSaveImagesConfig.xml");
            
            InitializeMembers();

            MigrationHelper migrationHelper = new MigrationHelper(ProductInfo);
            // Runs on every construction, on both the console and the server side, after members
            // are initialized.
            migrationHelper.RestoreFCC24Tasks();
        }

        /// <summary>
        /// Returns the default policy configuration XML as text, or null on any exception. If the
        /// file does not exist, it is first written from the "DefaultPsConfig" resource. The
        /// English names "Work Day", "Evening" and "Maintenance" are replaced with localized
        /// strings, and the result is written in UTF-16 with WriteRaw. If the resource is not a
        /// non-empty string, nothing is written. The read that follows then fails and the method
        /// returns null.
        /// </summary>
        private string GetDefaultConfigXml()
        {
            string _sReturnString = null;

            try
            {
                if (!File.Exists(PowerSaveServerConfiguration.DefaultPowerSaveConfigFilePath))
                {
                    //Copy the Default config xml
                    string fileDir = Path.GetDirectoryName(PowerSaveServerConfiguration.DefaultPowerSaveConfigFilePath);
                    // Creates the target directory first, so writing a fresh install's file does
                    // not fail on a missing folder.
                    if (!Directory.Exists(fileDir))
                        Directory.CreateDirectory(fileDir);

                    {
                        object _oData = PowerSaveResourceMgr.GetObject("DefaultPsConfig");
                        if (_oData.GetType() == typeof(string) && ((string)_oData).Length > 0)
                        {
                            string xml = (string)_oData;
                            // The replacements are plain substring replacements. Any other
                            // occurrence of these words in the XML is localized too.
                            xml = xml.Replace("Work Day", PowerSaveResourceMgr.GetString("tag_Note_WorkDayPolicy"));
                            xml = xml.Replace("Evening", PowerSaveResourceMgr.GetString("tag_Note_Evening"));
                            xml = xml.Replace("Maintenance", PowerSaveResourceMgr.GetString("tag_Note_Maintenance"));
                            XmlTextWriter writer = new XmlTextWriter(PowerSaveServerConfiguration.DefaultPowerSaveConfigFilePath, Encoding.Unicode);
                            writer.WriteRaw(xml);
                            writer.Close();
                        }
                    }
                }

                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                FileStream fs = new FileStream(PowerSaveServerConfiguration.DefaultPowerSaveConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs);
                _sReturnString = sr.ReadToEnd();
            }
            catch (Exception)
            {
                
            }

            return _sReturnString;
        }

        #endregion

        #region User Defined Images

        /// <summary>
        /// Delegates to the image manager. The result tells whether the file maps to an image id,
        /// and imageId carries that id.
        /// </summary>
        public bool GetImageIdFormFile(string file, out int imageId)
        {
            return m_ImageManager.GetImageInfoFormFile(file, out imageId);
        }

        public string GetImagesDir()
        {
            return m_ImageManager.GetImagesDir();
        }

        /// <summary>
        /// Delegates to the image manager to fetch the bytes of a stored image by its id.
        /// </summary>
        public bool GetImageInfoFromId(int imageId, out byte[] imageData)
        {
            return m_ImageManager.GetImageInfoFromId(imageId, out imageData);
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Typed view of ConsoleConfiguration. It depends on the constructor having assigned a
        /// PowerSaveConsoleConfiguration.
        /// </summary>
        private PowerSaveConsoleConfiguration PowerSaveConsoleConfiguration
        {
            get
            {
                return (PowerSaveConsoleConfiguration)ConsoleConfiguration;
            }
        }

        /// <summary>
        /// Typed view of ServerConfiguration, used throughout the server-side code for settings and
        /// as the object that is locked and saved.
        /// </summary>
        private PowerSaveServerConfiguration PowerSaveServerConfiguration
        {
            get
            {
                return (PowerSaveServerConfiguration)ServerConfiguration;
            }
        }

        #endregion

        #region LoadIn Members

        /// <summary>
        /// Returns the loadin description record
        /// </summary>
        /// <returns></returns>
        public override ProductInfo ProductInfo
        {
            get
            {
                return m_powerSaveLoadinInfo;
            }
        }

        /// <summary>
        /// Returns typed metadata for all state variables provided by the product
        /// </summary>
        public override IList<StatusItemInfo> StatusInfo
        {
            get
            {
                return m_powerSaveStateVariables;
            }
        }

        /// <summary>
        /// Returns typed metadata for all actions defined by the product
        /// </summary>
        public override System.Collections.Generic.ICollection<ActionInfo> Actions
        {
            get
            {
                return m_powerSaveActions;
            }
        }

        /// <summary>
        /// Returns all action icons offered by the product
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IconInfo> ActionIcons
        {
            get
            {
                return m_powerSaveActionIcons;
            }
        }

        /// <summary>
        /// Returns all product icons offered by the product
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IconInfo> ProductIcons
        {
            get
            {
                return m_powerSaveProductIcons;
            }
        }

        /// <summary>
        /// Overridden only to pass straight through to the base. The typed accessor above reads the
        /// value set here.
        /// </summary>
        public override ServerLoadinConfiguration ServerConfiguration
        {
            get
            {
                return base.ServerConfiguration;
            }
            set
            {
                base.ServerConfiguration = value;
            }
        }

        /// <summary>
        /// array of pages in the property sheet, implemented by provider
        /// </summary>
        protected override IList<CorePropertyPage> PropertyPages
        {
            // Builds a new list on every read, so changes made by callers are not kept.
            // Workstation and server targets both require the single edit-or-view-properties
            // privilege.
            get
            {
                List<CorePropertyPage> pages = new List<CorePropertyPage>();

                List<Privilege> workstationTargetRequiredPrivs = new List<Privilege>();
                workstationTargetRequiredPrivs.Add(m_privCanEditOrViewProperties);

                List<Privilege> serverTargetRequiredPrivs = new List<Privilege> ();
                serverTargetRequiredPrivs.Add(m_privCanEditOrViewProperties);

                pages.Add(new ReportValuesPropertyPage(OwnerConsole, PowerSaveServerConfiguration, workstationTargetRequiredPrivs, serverTargetRequiredPrivs));

                return pages;
            }
        }
        /// <summary>
        /// the loadin's provider of context help topic GUIDS
        /// </summary>
        public override HelpContexts HelpContexts
        {
            get
            {
                return m_powerSaveHelpContexts;
            }
        }

        public override string HelpFilepath
        {
            get
            {
                return m_helpFilepath;
            }
        }

        /// <summary>
        /// Release any resources being used and prepare for shut-down
        /// </summary>
        /// <param name="maxWaitMs"></param>
        public override void Shutdown(int maxWaitMs)
        {
            if (PowerSaveRDBServiceHost != null)
            {
                try
                {
                    PowerSaveRDBServiceHost.Close();
                }
                catch (CommunicationException)
                {
                    PowerSaveRDBServiceHost.Abort();
                }
                catch (TimeoutException)
                {
                    PowerSaveRDBServiceHost.Abort();
                }
                finally
                {
                    PowerSaveRDBServiceHost = null;
                }
            }

            UnsubscribeFromEtlTriggers();
            UnsubscribeToEvents();
            // The alert managers exist only after server-side initialization, so both are
            // null-checked before unsubscribing.
            if (m_AlertModelManager != null)
            {
                m_AlertModelManager.UnsubscribeToAlerts();
            }
            if(m_EventBaseAlertModelManager != null)
            {
                m_EventBaseAlertModelManager.UnsubscribeToAlerts();
            }
            StopSendingSavingsSummaryToWks();
        }

        /// <summary>
        /// Does nothing if the updater was never started, as on the console side.
        /// </summary>
        private void StopSendingSavingsSummaryToWks()
        {
            if(_WksSavingsSummaryUpdater != null)
            {
                _WksSavingsSummaryUpdater.StopSendingSavingsSummaryToWks();
            }
        }

        /// <summary>
        /// Returns the set of privileges that are exposed by Power Save.
        /// </summary>
        public override IList<Privilege> ProductPrivileges
        {
            get
            {
                return m_definedPowerSavePrivileges;
            }
        }

        /// <summary>
        /// Returns the set of privilege groups that are provided by Power Save.
        /// </summary>
        public override IList<PrivilegeGroup> DefaultPrivilegeGroups
        {
            get { return m_defaultPrivilegeGroups; }
        }

        /// <summary>
        /// Called to initialize the loadin when attached to a Core Console (admin) hosting process
        /// </summary>
        /// <param name="ownerConsole"></param>
        public override void Initialize(ICoreConsole ownerConsole)
        {
            // Base initialization runs first so that OwnerConsole is available to the code below.
            base.Initialize(ownerConsole);

            // Policy, ECP and license objects are built only when the console is connected to a
            // server that has a node name. Without that, they stay unset and only the alert models
            // are built.
            if (ownerConsole.ConnectedToServer && ownerConsole.CoreServerNodeName != null)
            {
                m_PowerSaveLicenseForm = new PowerSaveLicenseDlg(OwnerConsole);
                m_PowerSaveLicenseForm.SetTaskProcessor(OwnerConsole.TaskProcessor);

                _PolicyManager = new PolicyManager(OwnerConsole, ProductInfo);
                _ECPManager = new ECPManager(OwnerConsole, ProductInfo);
                
                // Passes false here, while the server-side Initialize passes true to the same
                // method.
                SubscribeGroupEvents(false);

                UnlockAllPoliciesLockByConsole();
            }

            // Runs even when the console is not connected, so the alert display-string lookups
            // work in every case.
            InitializeAlertModels();
        }

        /// <summary>
        /// Called to initialize the loadin when attached to a Core Server hosting process
        /// </summary>
        /// <param name="ownerServer">interface of the server to which pertains this loadin</param>
        public override void Initialize(ICoreServer ownerServer)
        {
            // The order matters. m_etlLock is created before the ETL subscription and before the
            // migration thread, and both rely on it. The migration thread calls lock on it, and
            // lock on null throws. Alert models are built before the alert manager, which reads
            // their ids. Policies are unlocked last, after the WCF services are hosted.
            base.Initialize(ownerServer);

            // License details are saved before any database or subscription setup.
            SaveLicenseDetails();
            
            InitReportingDatabase(ownerServer);
            GetAllConsumptionProfileIdToName();
            m_etlLock = new object();
            InitializeDataStoreAccessHelper();
            SubscribeToEtlTriggers();

            SubscribeToEvents();

            DoDataMigrationIfReq();
 
            InitializePolicyNameToSettings();

            SubscribeGroupEvents(true);
            InitializeCustomGroups();

            SubscribeForWorkstationStatusChange();

            InitializeAlertModels();
            InitializeAlertModelManager();
            StartSendingSavingsSummaryToWks();

            HostWCFServices();

            UnlockAllPolicies();
        }

        /// <summary>
        /// Loads every policy from the reporting database into _PolicyNameToSettings, keyed by
        /// name. Existing entries with the same name are overwritten, and entries the database
        /// lacks are kept. Nothing happens when there is no owner server or when the handler
        /// returns null.
        /// </summary>
        private void InitializePolicyNameToSettings()
        {
            if (OwnerServer != null)
            {
                ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
                Dictionary<string, Policy> policyNameToPolicyMap = rdbHandler.GetAllPolicy();
                if (policyNameToPolicyMap != null)
                {
                    foreach (Policy policy in policyNameToPolicyMap.Values)
                    {
                        if (_PolicyNameToSettings.ContainsKey(policy.Name))
                        {
                            _PolicyNameToSettings[policy.Name] = policy;
                        }
                        else
                        {
                            _PolicyNameToSettings.Add(policy.Name, policy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the consumption-profile id-to-name map from the reporting database and saves
        /// the server configuration. If the lock cannot be taken (null LockId), the new map lives
        /// only in memory and is not saved.
        /// </summary>
        private void GetAllConsumptionProfileIdToName()
        {
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            PowerSaveServerConfiguration.ConsumptionProfileIdToName = rdbHandler.GetAllConsumptionProfileIdToName();

            LockId lockId = OwnerServer.Lock(PowerSaveServerConfiguration);
            if (lockId != (Obvilix.Console.Common.UniqueId)null)
            {
                SaveAndUnlock(OwnerServer, lockId, PowerSaveServerConfiguration);
            }
        }
        /// <summary>
        /// Creates and starts the updater that sends savings summaries to workstations. It uses
        /// m_WksWithPSHigherThan4Point5 as its workstation set and the configured sync time.
        /// Shutdown stops it through the same field.
        /// </summary>
        private void StartSendingSavingsSummaryToWks()
        {
            _WksSavingsSummaryUpdater = new WorkstationSavingSummaryUpdater(OwnerServer, m_WksWithPSHigherThan4Point5, PowerSaveServerConfiguration.WksSavingSummarySyncTime);
            _WksSavingsSummaryUpdater.StartSendingSavingsSummaryToWks();
        }

        /// <summary>
        /// Returns null for an id that is not one of this loadin's alert models.
        /// </summary>
        public override string GetAlertModelShortNameDisplayString(AlertModelId alertModelId)
        {
            string displayString = null;
            AlertModel alertModel = null;
            if (m_PowerSaveAlertModels.TryGetValue(alertModelId, out alertModel))
            {
                displayString = alertModel.ShortName;
            }
            return displayString;
        }

        /// <summary>
        /// Returns null for an id that is not one of this loadin's alert models, in the same way as
        /// the short-name lookup.
        /// </summary>
        public override string GetAlertModelDescriptionDisplayString(AlertModelId alertModelId)
        {
            string displayString = null;
            AlertModel alertModel = null;
            if (m_PowerSaveAlertModels.TryGetValue(alertModelId, out alertModel))
            {
                displayString = alertModel.LongDescription;
            }
            return displayString;
        }

        /// <summary>
        /// A null argument counts as success. Otherwise every id is passed, with its enable flag,
        /// to both the polling-style and the event-based alert manager. Each manager receives ids
        /// it may not hold. The method returns true in every case. It needs both managers, which
        /// only the server-side Initialize creates.
        /// </summary>
        public override bool ConfigureAlertDetection(Dictionary<AlertModelId, bool> alertModelsToEnableDisable)
        {
            if (alertModelsToEnableDisable == null)
            {
                return true;
            }
            bool result = true;

            foreach (AlertModelId alertModelId in alertModelsToEnableDisable.Keys)
            {
                m_AlertModelManager.ConfigureAlertDetection(alertModelId, alertModelsToEnableDisable[alertModelId]);
                m_EventBaseAlertModelManager.ConfigureAlertDetection(alertModelId, alertModelsToEnableDisable[alertModelId]);
            }
            return result;
        }

        public override IList<AlertModel> AlertModels
        {
            get 
            {
                // ToList builds a fresh list on each read, so callers cannot change the stored
                // dictionary through it.
                return m_PowerSaveAlertModels.Values.ToList();
            }
        }

        /// <summary>
        /// Rebuilds the alert model dictionary from scratch, so calling it twice replaces the
        /// earlier models rather than adding to them. All three models share one AlertBehaviour
        /// instance and one LoadinUser. Each model's id comes from the product id and a
        /// PowerSaveAlertModelType value, and Add throws if two ids clash.
        /// </summary>
        private void InitializeAlertModels()
        {
            LoadinUser loadinUser = new LoadinUser(ProductInfo);

            m_PowerSaveAlertModels = new Dictionary<AlertModelId, AlertModel>();

            AlertBehaviour alertBehaviour = new AlertBehaviour();
            //Hack to make Actions non-empty even if product does not support any action on results/alerts
            alertBehaviour.AddAction(AlertBehaviour.EActionType.showInConsole, " ");
            // Both placeholder actions carry a single space as their argument.
            alertBehaviour.AddAction(AlertBehaviour.EActionType.addToHistory, " ");

            // High-severity model for an expired product license. The event-based manager does not
            // serve it.
            m_PowerSaveLicenseExpired =
                new AlertModel(
                    PowerSaveConstants.ProductId, (int)PowerSaveAlertModelType.LicenseExpired, loadinUser,
                    AlertModel.ESeverity.High,
                    PowerSaveResourceMgr.GetString("tag_am_ProductLicenseHasExpired"),
                    PowerSaveResourceMgr.GetString("tag_am_ProductLicenseHasExpiredDesc"),
                    alertBehaviour);

            m_PowerSaveAlertModels.Add(m_PowerSaveLicenseExpired.AlertModelId, m_PowerSaveLicenseExpired);


            m_WksRunningOlderProductVersion =
                new AlertModel(
                    PowerSaveConstants.ProductId, (int)PowerSaveAlertModelType.WorkstationRunningOlderProductVersion, loadinUser,
                    AlertModel.ESeverity.Medium,
                    PowerSaveResourceMgr.GetString("tag_am_WksRunningOlderProductVersion"),
                    PowerSaveResourceMgr.GetString("tag_am_WksRunningOlderProductVersionDesc"),
                    alertBehaviour);

            m_PowerSaveAlertModels.Add(m_WksRunningOlderProductVersion.AlertModelId, m_WksRunningOlderProductVersion);


            // Low-severity model for user-requested policy adjustments. It is driven by log
            // events, not by the polling-style manager.
            m_PolicyAdjustmentRequest =
                new AlertModel(
                    PowerSaveConstants.ProductId, (int)PowerSaveAlertModelType.PolicyAdjustmentRequest, loadinUser,
                    AlertModel.ESeverity.Low,
                    PowerSaveResourceMgr.GetString("tag_am_UserRequestedPolicyAdjustment"),
                    PowerSaveResourceMgr.GetString("tag_am_UserRequestedPolicyAdjustmentDesc"),
                    alertBehaviour);

            m_PowerSaveAlertModels.Add(m_PolicyAdjustmentRequest.AlertModelId, m_PolicyAdjustmentRequest);
        }

        /// <summary>
        /// Builds two alert managers and subscribes both. The first maps the older-product-version
        /// and license-expired ids to objects that check server state. The second maps the
        /// policy-adjustment id to a handler for two log event types: user adjust and user revert.
        /// It must run after InitializeAlertModels, because it reads the model fields that method
        /// sets.
        /// </summary>
        private void InitializeAlertModelManager()
        {
            LoadinUser loadinUser = new LoadinUser(ProductInfo);

            Dictionary<AlertModelId, AlertModelBase> alertModelIdToModelObject = new Dictionary<AlertModelId, AlertModelBase>();
            AlertModelWksRunningOlderProductVersion alertModelWrongProdVersion = new AlertModelWksRunningOlderProductVersion(OwnerServer, PowerSaveServerConfiguration);
            alertModelIdToModelObject.Add(m_WksRunningOlderProductVersion.AlertModelId, alertModelWrongProdVersion);

            AlertModelProductLicenseExpiryStatus alertModelProductLicenseExpiryStatus = new AlertModelProductLicenseExpiryStatus(OwnerServer, PowerSaveServerConfiguration);
            alertModelIdToModelObject.Add(m_PowerSaveLicenseExpired.AlertModelId, alertModelProductLicenseExpiryStatus);

            m_AlertModelManager = new AlertModelManager(alertModelIdToModelObject);
            m_AlertModelManager.SubscribeForAlerts();

            Dictionary<AlertModelId, EventBaseAlertModel> alertModelIdToEventType = new Dictionary<AlertModelId, EventBaseAlertModel>();
            List<int> eventTypesForPolicyAdjustment = new List<int>();
            eventTypesForPolicyAdjustment.Add((int)PowerSaveLogIds.ILID_LOG_REASONS_CPA_TYPE_I_POLICY_USER_ADJUST_POLICIES);
            eventTypesForPolicyAdjustment.Add((int)PowerSaveLogIds.ILID_LOG_REASONS_CPA_TYPE_I_POLICY_USER_REVERT_ADJUSTMENT);
            alertModelIdToEventType.Add(m_PolicyAdjustmentRequest.AlertModelId, new EventBaseAlertModelPolicyAdjustment(OwnerServer, loadinUser, eventTypesForPolicyAdjustment));
            m_EventBaseAlertModelManager = new EventBaseAlertModelManager(OwnerServer, alertModelIdToEventType);
            m_EventBaseAlertModelManager.SubscribeForAlerts();
        }

        /// <summary>
        /// If the last migration ended with the flag set to true, the flag is reset to false and
        /// saved. If it could not be locked, it is reset only in memory. A migration thread then
        /// starts in every case. That thread sets the flag back to true when it finishes. It is a
        /// background thread, so it does not keep the server process alive at exit.
        /// </summary>
        private void DoDataMigrationIfReq()
        {
            if (PowerSaveServerConfiguration.DoneDataMigration)
            {
                PowerSaveServerConfiguration.DoneDataMigration = false;
                LockId lockId = OwnerServer.Lock(PowerSaveServerConfiguration);
                if (lockId != (Obvilix.Console.Common.UniqueId)null)
                {
                    SaveAndUnlock(OwnerServer, lockId, PowerSaveServerConfiguration);
                }
            }
            m_dataMigrationThread = new Thread(DataMigrationProc);
            m_dataMigrationThread.IsBackground = true;
            m_dataMigrationThread.Start();
        }

        /// <summary>
        /// Holds m_etlLock for the whole run, including an initial 20-second wait. Any other code
        /// that locks the same object waits until the migration ends. Workstations already migrated
        /// get a catch-up pass. The rest are read in chunks from the object store and written to
        /// the reporting database. Errors stop the copying, but the done flag is still set to true
        /// and saved in the second try block.
        /// </summary>
        private void DataMigrationProc()
        {
            lock (m_etlLock)
            {
                try
                {
                    Thread.Sleep(20000);

                    bool hasNotReadAllDataFlag = false;
                    // The first pass reads each workstation's history from the start of 1971 up to
                    // now. Each later pass starts where the previous one ended.
                    DateTime fromDateTime = new DateTime(1971, 1, 1, 0, 0, 0);
                    int maxChunkSz = PowerSaveServerConfiguration.MaxChunkSizeForMigration;
                    TimeSpan timeToReadFromODB = new TimeSpan(0);
                    TimeSpan timetoWriteInRDB = new TimeSpan(0);
                    TimeSpan timeToSendUpdateRequestToServer = new TimeSpan(0);
                    int totalEventsMigratd = 0;
                    int totalWksMigratd = 0;

                    List<WorkstationId> allWks = m_subscriberDataStore.GetAllWorkstations();

                    UpdateWorkstationPolicyId(allWks);

                    List<WorkstationId> migrationNotDoneWks = GetMigrationNotDoneWorkstations(allWks);

                    // Copy of the pending list, used to refill it at the start of each further
                    // pass, because the loop below empties it.
                    List<WorkstationId> workstationsDuringMigration = new List<WorkstationId>(migrationNotDoneWks);

                    List<WorkstationId> migrationDoneWks = new List<WorkstationId>();

                    foreach (WorkstationId wks in allWks)
                        if (!migrationNotDoneWks.Contains(wks))
                            migrationDoneWks.Add(wks);

                    if (migrationDoneWks.Count != 0)
                    {
                        UpgradeWorkstation(migrationDoneWks);

                        ReMigrationDoneWks(migrationDoneWks);
                    }

                    if (migrationNotDoneWks.Count != 0)
                    {
                        do
                        {
                            DateTime toDateTime = DateTime.Now;
                            hasNotReadAllDataFlag = false;

                            while (migrationNotDoneWks.Count != 0)
                            {
                                // Takes at most maxChunkSz ids from the front. For example, with
                                // maxChunkSz 100 and 250 pending workstations, the chunks are 100,
                                // 100 and 50. A maxChunkSz of zero or less would never shrink the
                                // list.
                                List<WorkstationId> chunk = migrationNotDoneWks.GetRange(0, migrationNotDoneWks.Count > maxChunkSz ? maxChunkSz : migrationNotDoneWks.Count);
                                DateTime t = DateTime.Now;

                                LogHistoryResult logHistoryResult = m_subscriberDataStore.GetLogHistory(chunk, GetPowerSaveEvents(), fromDateTime, toDateTime);
                                timeToReadFromODB += (DateTime.Now - t);

                                if (logHistoryResult != null && logHistoryResult.DataMap.Count > 0)
                                {
                                    foreach (WorkstationId key in logHistoryResult.DataMap.Keys)
                                    {
                                        if (logHistoryResult.DataMap[key].Count > 0)
                                        {
                                            // The flag is set when any workstation in the chunk
                                            // returned events. It is reset only at the top of each
                                            // pass, so one busy chunk causes the whole list to be
                                            // re-read from the new start time.
                                            hasNotReadAllDataFlag = true;
                                            break;
                                        }
                                    }

                                    if (hasNotReadAllDataFlag)
                                    {
                                        t = DateTime.Now;
                                        // Only workstations that MigrateWksInfoFromODBToRDB
                                        // reports as migrated, and that appear in the result, have
                                        // their events counted and passed on for savings and
                                        // consumption updates.
                                        List<WorkstationId> migratedWks = MigrateWksInfoFromODBToRDB(logHistoryResult.DataMap);
                                        Dictionary<WorkstationId, List<ProductEvent>> wksWithNewUpdates = new Dictionary<WorkstationId, List<ProductEvent>>();
                                        foreach (WorkstationId wks in migratedWks)
                                        {
                                            if (logHistoryResult.DataMap.ContainsKey(wks))
                                            {
                                                wksWithNewUpdates.Add(wks, logHistoryResult.DataMap[wks]);
                                                totalEventsMigratd += logHistoryResult.DataMap[wks].Count;
                                            }
                                        }
                                        timetoWriteInRDB += (DateTime.Now - t);


                                        t = DateTime.Now;
                                        UpdateWksSavingsAndConsumption(wksWithNewUpdates);
                                        timeToSendUpdateRequestToServer += (DateTime.Now - t);

                                        totalWksMigratd += wksWithNewUpdates.Count;
                                    }
                                }

                                // Removes exactly the ids just processed, so the while loop ends
                                // once every pending workstation has been read once in this pass.
                                migrationNotDoneWks.RemoveRange(0, chunk.Count);
                            }

                            fromDateTime = toDateTime;
                            // Starts the next pass with the full original set. Workstations that
                            // got no new events are queried again too.
                            migrationNotDoneWks.AddRange(workstationsDuringMigration);
                        } while (hasNotReadAllDataFlag);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Marks migration as done even after a failure in the block above, and saves
                    // it only when the lock is granted.
                    PowerSaveServerConfiguration.DoneDataMigration = true;
                    LockId lockId = OwnerServer.Lock(PowerSaveServerConfiguration);

                    if (lockId != (Obvilix.Console.Common.UniqueId)null)
                    {
                        SaveAndUnlock(OwnerServer, lockId, PowerSaveServerConfiguration);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Catch-up for workstations already migrated. Each workstation's last event time, plus a
        /// shared last-migration time, comes from the reporting database. Events from that time
        /// until now are read, and only events newer than each workstation's own last time are
        /// forwarded. For example, with a last event at 10:00 and logged events at 09:55 and 10:05,
        /// only 10:05 is sent. The method returns early if either lookup is empty.
        /// </summary>
        private void ReMigrationDoneWks(List<WorkstationId> migrationDoneWks)
        {
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            DateTime lastMigrationTime;
            Dictionary<WorkstationId, DateTime> wksWithLastEventTime = rdbHandler.GetWorkstationsLastEventTime(migrationDoneWks, out lastMigrationTime);
            
            if(wksWithLastEventTime == null || wksWithLastEventTime.Count == 0)
            {
                return;
            }

            DateTime toDateTime = DateTime.Now;
            LogHistoryResult logHistoryResult = m_subscriberDataStore.GetLogHistory(migrationDoneWks, GetPowerSaveEvents(), lastMigrationTime, toDateTime);

            if (logHistoryResult == null || logHistoryResult.DataMap.Count == 0)
            {
                return;
            }

            Dictionary<WorkstationId, List<ProductEvent>> wksWithNewUpdates = new Dictionary<WorkstationId, List<ProductEvent>>();

            foreach (WorkstationId migratedWks in migrationDoneWks)
            {
                if (wksWithLastEventTime.ContainsKey(migratedWks))
                {
                    DateTime updatedLastEventTime = wksWithLastEventTime[migratedWks];
                    if (logHistoryResult.DataMap.ContainsKey(migratedWks))
                    {
                        List<ProductEvent> workstationEvents = logHistoryResult.DataMap[migratedWks];
                        // A strict greater-than comparison, so an event stamped exactly at the
                        // recorded last time is treated as already migrated.
                        List<ProductEvent> pendingEvents = workstationEvents.FindAll(delegate (ProductEvent powerEvent)
                        {
                            return powerEvent.LogTime > updatedLastEventTime;
                        });
                        if (pendingEvents.Count > 0)
                        {
                            wksWithNewUpdates.Add(migratedWks, pendingEvents);
                        }
                    }
                }                
            }
            if (wksWithNewUpdates.Count > 0)
            {
                UpdateWksSavingsAndConsumption(wksWithNewUpdates);
            }
        }

        /// <summary>
        /// Returns the workstations, from allWks, whose GUID appears in the reporting database's
        /// not-migrated list, keeping the order of allWks. GUIDs in that list that match no known
        /// workstation are ignored.
        /// </summary>
        private List<WorkstationId> GetMigrationNotDoneWorkstations(List<WorkstationId> allWks)
        {
            List<WorkstationId> migrationNotDoneWks = new List<WorkstationId>();
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            List<Guid> guidList = rdbHandler.GetMigrationNotDoneWorkstations();

            foreach (WorkstationId wks in allWks)
            {
                if (guidList.Contains(wks.guid))
                {
                    migrationNotDoneWks.Add(wks);
                }
            }
            return migrationNotDoneWks;
        }

        #endregion
    }
}
