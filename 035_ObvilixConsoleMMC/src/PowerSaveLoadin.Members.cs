/*
 * Handles the Power Save actions a user starts in the console and keeps the server's reporting
 * data up to date. On the console, workstation, policy and report actions open a dialog or build
 * task parameters; workstation actions are then queued through the task processor. Policy actions
 * run against _PolicyNameToSettings, a cache keyed by policy name. It is rebuilt from the policy
 * groups before each policy action and whenever those groups change, and it is updated after each
 * server call that changes a policy. On the server, event batches and status triggers feed the
 * reporting database under the shared m_etlLock, so their writes never overlap. Workstation status
 * changes queue policy tasks while m_dictWksToSync is locked. InitializeDataStoreAccessHelper must
 * run before SubscribeToEtlTriggers, and m_etlLock must be assigned before either handler fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.MMC.Alerts;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The fields of PowerSaveLoadin and the members its other parts call: the action handlers,
    /// the server-side subscriptions, the reporting database upkeep and the hosted WCF service.
    /// </summary>
    public partial class PowerSaveLoadin : Loadin, IActionHandler
    {
        #region Member Variables

        private ProductInfo m_powerSaveLoadinInfo;
        private List<StatusItemInfo> m_powerSaveStateVariables;
        private List<ActionInfo> m_powerSaveActions;
        private List<IconInfo> m_powerSaveActionIcons;
        private List<IconInfo> m_powerSaveProductIcons;
        private HelpContexts m_powerSaveHelpContexts;
        private string m_helpFilepath;
        private List<Privilege> m_definedPowerSavePrivileges;
        private List<PrivilegeGroup> m_defaultPrivilegeGroups;
        private Privilege m_privCanEditOrViewProperties;
        private Dictionary<ActionId, ActionInfo> m_scopeNodeActions;
        private List<GroupInfo> m_groupInfo;
        /// <summary>
        /// The scope node the user clicked last. HandleProductAction reads it for every policy
        /// action except new. A successful delete sets it to null, so later policy actions return
        /// early until another node is clicked.
        /// </summary>
        private GroupId m_LastClickedScopeNode;

        /// <summary>
        /// Status item ids for reading values from a workstation's status. m_sidPsVersion,
        /// m_sidPsPolicyId and m_sidPsConsumptionProfile are read in the reporting database methods
        /// below.
        /// </summary>
        private StatusItemId m_sidPsMode;
        private StatusItemId m_sidPsLicenseExpiryDate;
        private StatusItemId m_sidPsStatusFlags;
        private StatusItemId m_sidPsLastConfig;
        private StatusItemId m_sidPsVersion;
        private StatusItemId m_sidPsLastEvent;
        private StatusItemId m_sidPsWindowsPowerOptions;
        private StatusItemId m_sidPsConsumptionProfile;
        private StatusItemId m_sidPsMonitorModel;
        private StatusItemId m_sidPsComputerModel;
        private StatusItemId m_sidPsPolicyId;
        private StatusItemId m_sidPsPowerPlan;
        private StatusItemId m_sidPsNotificationImage;
        private StatusItemId m_sidPsLicense;
        private StatusItemId m_sidPsPolicyTimeStamp;

        private ActionInfo m_PowerSaveModeEnable;
        private ActionInfo m_PowerSaveModeAudit;
        private ActionInfo m_reassignPolicy;
        private ActionInfo m_ApplyECP;
        private ActionInfo m_configureECP;
        private ActionInfo m_newPolicy;
        private ActionInfo m_viewPolicy;
        private ActionInfo m_copyPolicy;
        private ActionInfo m_renamePolicy;
        private ActionInfo m_deletePolicy;
        private ActionInfo m_importPolicy;
        private ActionInfo m_exportPolicy;
        private ActionInfo m_exportPowerSaveReportAction;
        private ActionInfo m_sendToObvilixReportAction;
        private ActionInfo m_PowerSaveFullReportActionInfo;
        private ActionInfo m_PowerSaveAuditReportActionInfo;
        private ActionInfo m_PowerSaveFullOperationReportActionInfo;
        private ActionInfo m_PowerSaveAuditOnlyReportActionInfo;
        private ActionInfo m_PowerSaveSummaryFullReportActionInfo;
        private ActionInfo m_PowerSaveDetailedFullReportActionInfo;
        private ActionInfo m_PowerSaveSummaryAuditReportActionInfo;
        private ActionInfo m_PowerSaveDetailedAuditReportActionInfo;
        private ActionInfo m_PowerSaveConfigSettingsReportActionInfo;
        private ActionInfo m_PowerSaveSystemActivityReportActionInfo;

        private Dictionary<AlertModelId, AlertModel> m_PowerSaveAlertModels;
        private AlertModel m_PowerSaveLicenseExpired;
        private AlertModel m_WksRunningOlderProductVersion;
        private AlertModel m_PolicyAdjustmentRequest;
        private AlertModelManager m_AlertModelManager;
        private EventBaseAlertModelManager m_EventBaseAlertModelManager;

        private INetworkCommunication m_netComm;
        private PowerSaveLicenseDlg m_PowerSaveLicenseForm;
        private PolicyManager _PolicyManager;
        private ECPManager _ECPManager;
        private ImageManager m_ImageManager;
        /// <summary>
        /// Policies keyed by their exact name, using the default case-sensitive string comparer.
        /// RefreshPolicyNameToSettings replaces the whole dictionary. The policy actions add, rekey
        /// or remove single entries after the server accepts a change.
        /// </summary>
        private Dictionary<string, Policy> _PolicyNameToSettings;

        /// <summary>
        /// Status data store used on the server. The migration, policy default and status trigger
        /// methods all read and write through it, so it must be created before
        /// SubscribeToEtlTriggers.
        /// </summary>
        private DataStoreAccessHelper m_subscriberDataStore;
        /// <summary>
        /// Serializes PowerSaveEventsHandler and EtlTriggerHandler so their reporting database
        /// writes never interleave. lock on a null reference throws, so this must be assigned
        /// before either subscription starts.
        /// </summary>
        private object m_etlLock;
        private Thread m_dataMigrationThread;
        /// <summary>
        /// Kept so that UnsubscribeToEvents passes the same filter instance that SubscribeToEvents
        /// registered.
        /// </summary>
        private EventFilter m_etlEventFilter;
        /// <summary>
        /// Set to true each time PowerSaveEventsHandler takes a non-empty batch. It is set before
        /// the update runs, so a batch that fails still sets it.
        /// </summary>
        private bool m_bEventReceivedRecently;
        /// <summary>
        /// Workstations to resync, grouped by policy id. WorkstationStatusChangedHandler also locks
        /// on this dictionary, fills it, syncs it and then clears it.
        /// </summary>
        private Dictionary<int, List<WorkstationId>> m_dictWksToSync;
        /// <summary>
        /// The last online status received per workstation (2 is online).
        /// </summary>
        private Dictionary<WorkstationId, int> _SyncTaskWksInfo = new Dictionary<WorkstationId, int>();
        private GroupId m_WksWithPSHigherThan4Point5;
        private WorkstationSavingSummaryUpdater _WksSavingsSummaryUpdater;

        #endregion

        #region Properties

        /// <summary>
        /// Host of PowerSaveRDBService on the core server, at the address the console's
        /// ClientFactory opens.
        /// </summary>
        private ServiceHost PowerSaveRDBServiceHost { get; set; }

        #endregion

        #region Action Handlers

        /// <summary>
        /// Builds the task for a workstation action from its dialog, if any, and queues it on the
        /// selected workstations when one was configured.
        /// </summary>
        public override void HandleWorkstationAction(ActionInfo actionInfo, TaskWorkstations selectedWorkstations, ETaskTense tense)
        {
            // Stays null, with bEnqueueTask false, for branches that finish their work themselves
            // (license info, consumption profile dialog) and for action ids not listed here. In
            // those cases the final check queues nothing.
            TaskActionParams taskConfiguration = null;
            bool bEnqueueTask = false;
            ActionId actionId = actionInfo.ActionId;

            if (actionId.Equals(PowerSaveConstants.powerSaveEnable) || actionId.Equals(PowerSaveConstants.powerSaveDisable))
            {
                // The bool is true for enable and false for disable. bEnqueueTask is set here
                // regardless of the result, so a task is queued only if the helper also filled
                // taskConfiguration.
                HandlePowerSaveEnableDisableAction(actionInfo, ref taskConfiguration, actionId.Equals(PowerSaveConstants.powerSaveEnable));
                bEnqueueTask = true;
            }
            else if (actionId.Equals(PowerSaveConstants.passwordProtectionEnable))
            {
                // The helper sets both the parameters and the enqueue flag by ref. This lets it
                // leave both unset, for example when its dialog is cancelled.
                HandlePasswordProtectionAction(actionInfo, ref taskConfiguration, ref bEnqueueTask);
            }
            else if (actionId.Equals(PowerSaveConstants.passwordProtectionDisable) ||
                actionId.Equals(PowerSaveConstants.overrideWindowsPowerOptions) ||
                actionId.Equals(PowerSaveConstants.allowWindowsPowerOptions) ||
                actionId.Equals(PowerSaveConstants.enableStealthMode) ||
                actionId.Equals(PowerSaveConstants.disableStealthMode))
            {
                // These five actions need no data beyond the action id, so one generic parameter
                // type carries all of them.
                GenericPowerSaveActionParams genericParams = new GenericPowerSaveActionParams(actionId);
                genericParams.TaskName = actionInfo.DisplayName;
                taskConfiguration = genericParams;
                bEnqueueTask = true;
            }
            else if (actionId.Equals(PowerSaveConstants.reassignPolicy))
            {
                // As with password protection, the helper decides by ref whether a task results.
                HandleReassignPolicyAction(selectedWorkstations, ref taskConfiguration, ref bEnqueueTask);
            }
            else if (actionId.Equals(PowerSaveConstants.powerSaveConfigLicenseInfo))
            {
                // Handled entirely by the helper; no task parameters are set, so nothing is queued
                // below.
                HandlePowerSaveConfigLicenseInfo(selectedWorkstations);
            }
            else if (actionId.Equals(PowerSaveConstants.applyEnergyConsumptionProfile))
            {
                // The dialog queues the profile task itself when Apply or OK is pressed.
                ApplyEnergyConsumptionProfileDlg ecpDialog = new ApplyEnergyConsumptionProfileDlg(OwnerConsole, _ECPManager.GetAllConsumptionProfile(false), selectedWorkstations);
                // The dialog receives the profiles and the selected workstations so it can act on
                // them itself.
                ecpDialog.StartPosition = FormStartPosition.CenterScreen;
                OwnerConsole.ShowDialog(ecpDialog);
            }
            else if (actionId.Equals(PowerSaveConstants.installPowerSaveClient))
            {
                InstallActionConfirmationDlg installDialog = new InstallActionConfirmationDlg();
                installDialog.StartPosition = FormStartPosition.CenterScreen;
                // Only OK builds the install task. Cancel leaves taskConfiguration null, so the
                // final check queues nothing.
                if (OwnerConsole.ShowDialog(installDialog) == DialogResult.OK)
                {
                    InstallPowerSaveActionParams installParams = new InstallPowerSaveActionParams(installDialog.InstallWithoutRestart);
                    installParams.TaskName = actionInfo.DisplayName;
                    // The workstations get the server's validated key, if it has one.
                    string licenseKey = "";
                    if (!string.IsNullOrEmpty(PowerSaveServerConfiguration.LicenseInfoDetails.Key))
                    {
                        // The stored server key is decrypted by ref into licenseKey before being
                        // placed in the install parameters.
                        MsiHelper.DecryptString(PowerSaveServerConfiguration.LicenseInfoDetails.Key, ref licenseKey);
                    }
                    installParams.License = licenseKey;
                    // The install task carries the default configuration XML together with the
                    // license.
                    installParams.DefaultPSConfig = GetDefaultConfigXml();
                    taskConfiguration = installParams;
                    bEnqueueTask = true;
                }
            }
            else if (actionId.Equals(PowerSaveConstants.uninstallPowerSaveClient))
            {
                // The uninstall identifies the client by its MSI product name rather than by the
                // action id.
                UninstallPowerSaveActionParams uninstallParams = new UninstallPowerSaveActionParams(PowerSaveConstants.PowerSaveWorkstationMsiProductName);
                uninstallParams.TaskName = actionInfo.DisplayName;
                taskConfiguration = uninstallParams;
                bEnqueueTask = true;
            }
            else if (actionId.Equals(PowerSaveConstants.sendSavingsSummaryToWorkstation))
            {
                UpdateSavingsActionParams savingsParams = new UpdateSavingsActionParams(actionId);
                savingsParams.TaskName = actionInfo.DisplayName;
                taskConfiguration = savingsParams;
                bEnqueueTask = true;
            }

            // Both conditions are required. A branch that set the flag but got no parameters from
            // its helper, for example the enable branch, still queues nothing.
            if (bEnqueueTask && taskConfiguration != null)
            {
                Obvilix.Console.SDK.Task task = OwnerConsole.TaskProcessor.Factory.CreateTask(taskConfiguration, selectedWorkstations, tense);
                // CreateTask may return null; the action then ends without a message.
                if (task != null)
                {
                    OwnerConsole.TaskProcessor.EnqueueTask(task);
                }
            }
        }

        /// <summary>
        /// The policy and consumption profile actions of the scope nodes. Policy actions work on
        /// the policy group clicked last.
        /// </summary>
        public override void HandleProductAction(ActionId actionId)
        {
            // Consumption profile configuration works on the server configuration, not on a
            // policy, so it runs before the policy cache refresh and the selection checks.
            if (actionId.Equals(PowerSaveConstants.configureECP))
            {
                // A null lock id means the configuration could not be locked, for example because
                // another console holds it, so the dialog is never opened.
                LockId lockId = OwnerConsole.Lock(PowerSaveServerConfiguration);
                if (lockId == null)
                {
                    OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_Message_PolicyInUse"), PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                // The finally block releases the configuration lock even when the dialog throws.
                try
                {
                    ConfigureEnergyConsumptionProfileDlg ecpDialog = new ConfigureEnergyConsumptionProfileDlg(OwnerConsole, ProductInfo, lockId, PowerSaveServerConfiguration);
                    ecpDialog.StartPosition = FormStartPosition.CenterScreen;
                    OwnerConsole.ShowDialog(ecpDialog);
                }
                finally
                {
                    OwnerConsole.Unlock(lockId, PowerSaveServerConfiguration);
                }
                return;
            }

            // Reloads the policies so the name checks and lookups below see the server's current
            // list. If the reload fails, the previous dictionary stays in use.
            RefreshPolicyNameToSettings();
            if (actionId.Equals(PowerSaveConstants.newPolicy))
            {
                // The dialog receives the existing names converted to upper case to check the new
                // name against.
                NewPolicyDialog newPolicyDialog = new NewPolicyDialog(_PolicyNameToSettings.Keys.Select(name => name.ToUpper()).ToList());
                newPolicyDialog.StartPosition = FormStartPosition.CenterScreen;
                if (OwnerConsole.ShowDialog(newPolicyDialog) == DialogResult.OK)
                {
                    AddNewPolicy(newPolicyDialog.PolicyName);
                }
                return;
            }

            // The remaining actions need the policy of the selected group.
            if (m_LastClickedScopeNode == null)
            {
                return;
            }
            // The clicked group's name must match a cached policy name. An unknown group, or a
            // selection whose policy no longer exists, ends the action without a message.
            GroupInfo groupInfo = OwnerConsole.GroupsManager.GetGroupInfo(m_LastClickedScopeNode);
            Policy policy;
            if (groupInfo == null || !_PolicyNameToSettings.TryGetValue(groupInfo.Name, out policy))
            {
                return;
            }
            // Copies the selection into the fields that the lock and unlock calls below use.
            m_currentlySelectedPolicyNode = m_LastClickedScopeNode;
            m_currSelectedPolicyName = policy.Name;

            if (actionId.Equals(PowerSaveConstants.policyDetails))
            {
                // LockPolicy returns null when the policy group cannot be locked, and the action
                // then stops.
                LockId lockId = LockPolicy(m_currentlySelectedPolicyNode);
                if (lockId == null)
                {
                    return;
                }
                // The finally block releases the group lock however the configuration dialog
                // closes.
                try
                {
                    PowerSaveMainConfigDlg configDialog = new PowerSaveMainConfigDlg(OwnerConsole, this, policy);
                    configDialog.StartPosition = FormStartPosition.CenterScreen;
                    OwnerConsole.ShowDialog(configDialog);
                }
                finally
                {
                    OwnerConsole.GroupsManager.Unlock(lockId, m_currentlySelectedPolicyNode);
                }
            }
            else if (actionId.Equals(PowerSaveConstants.copyPolicy))
            {
                // Unlike the new and rename dialogs, the copy dialog gets the names unchanged,
                // along with the source policy's name.
                PolicyMaintenance.CopyPolicyDlg copyDialog = new PolicyMaintenance.CopyPolicyDlg(_PolicyNameToSettings.Keys.ToList(), policy.Name);
                copyDialog.StartPosition = FormStartPosition.CenterScreen;
                if (OwnerConsole.ShowDialog(copyDialog) == DialogResult.OK && !string.IsNullOrEmpty(copyDialog.DestPolicy))
                {
                    // A null result leaves the cache unchanged. The indexer below adds the copy or
                    // overwrites an entry with the same name.
                    Policy copiedPolicy = _PolicyManager.CopyPolicy(policy.Name, copyDialog.DestPolicy);
                    if (copiedPolicy != null)
                    {
                        _PolicyNameToSettings[copiedPolicy.Name] = copiedPolicy;
                    }
                }
            }
            else if (actionId.Equals(PowerSaveConstants.renamePolicy))
            {
                NewPolicyDialog renameDialog = new NewPolicyDialog(_PolicyNameToSettings.Keys.Select(name => name.ToUpper()).ToList());
                renameDialog.Text = PowerSaveResourceMgr.GetString("tag_RenPolicyDlg_TitleTxt");
                renameDialog.StartPosition = FormStartPosition.CenterScreen;
                // The lock is taken only after the user confirms a name, so no lock is held while
                // the dialog is open.
                if (OwnerConsole.ShowDialog(renameDialog) == DialogResult.OK)
                {
                    LockId lockId = LockPolicy(m_currentlySelectedPolicyNode);
                    if (lockId == null)
                    {
                        return;
                    }
                    // The server is renamed first, then the group's name is changed and written
                    // under the lock, and then the lock is released.
                    _PolicyManager.RenamePolicy(policy.Id, renameDialog.PolicyName);
                    groupInfo.Name = renameDialog.PolicyName;
                    OwnerConsole.GroupsManager.SetGroupInfo(lockId, m_currentlySelectedPolicyNode, groupInfo);
                    OwnerConsole.GroupsManager.Unlock(lockId, m_currentlySelectedPolicyNode);

                    // The entry is removed under the old name before policy.Name changes, because
                    // the dictionary is keyed by name. For example, Office renamed to Lab removes
                    // "Office" and then adds the same object under "Lab".
                    _PolicyNameToSettings.Remove(policy.Name);
                    policy.Name = renameDialog.PolicyName;
                    _PolicyNameToSettings[policy.Name] = policy;
                }
            }
            else if (actionId.Equals(PowerSaveConstants.deletePolicy))
            {
                // Any answer other than Yes returns before a lock is taken.
                if (OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_DelPolicyDlg_lblConfirmation"), PowerSaveResourceMgr.GetString("tag_DelPolicyDlg_TitleTxt"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }
                LockId lockId = LockPolicy(m_currentlySelectedPolicyNode);
                if (lockId == null)
                {
                    return;
                }
                // The service moves the policy's workstations to the Default policy.
                if (_PolicyManager.DeletePolicy(policy))
                {
                    // On success the group is removed using the held lock, and the selection is
                    // cleared so no later action refers to the deleted policy.
                    PolicyGroupManager.RemovePolicyGroup(lockId, OwnerConsole.GroupsManager, policy);
                    _PolicyNameToSettings.Remove(policy.Name);
                    m_LastClickedScopeNode = null;
                }
                else
                {
                    // When the server refuses the delete, the lock is released and the cache keeps
                    // the policy.
                    OwnerConsole.GroupsManager.Unlock(lockId, m_currentlySelectedPolicyNode);
                }
            }
            else if (actionId.Equals(PowerSaveConstants.importPolicy))
            {
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.Filter = "XML (*.xml)|*.xml";
                // Cancelling the file dialog ends the import with no change.
                if (OwnerConsole.ShowCommonDialog(openDialog) != DialogResult.OK)
                {
                    return;
                }
                Policy importedPolicy = null;
                try
                {
                    // A read or parse exception is traced and then handled like a null result: the
                    // user sees the invalid import message.
                    importedPolicy = ObjectToXmlSerializer.DeserializeXMLToObject<Policy>(File.ReadAllText(openDialog.FileName));
                }
                catch (Exception ex)
                {
                    m_tracer.Error(ex);
                }
                if (importedPolicy == null)
                {
                    OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_wlv_InvalidImportPolicy"), PowerSaveResourceMgr.GetString("tag_wlv_ImportPolicyDisplayName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // The imported settings replace those of the selected policy, under its own id and name.
                importedPolicy.Id = policy.Id;
                // Adopting the selected policy's id and name makes the save overwrite that policy
                // instead of creating a new one.
                importedPolicy.Name = policy.Name;
                // The timestamp is the current local time in ticks (100-nanosecond units), so it
                // is later than the timestamps of earlier saves.
                importedPolicy.Timestamp = DateTime.Now.Ticks;
                UpdatePolicyGroupAndSyncSettings(importedPolicy);
                OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_wlv_ImportPolicyMessage"), PowerSaveResourceMgr.GetString("tag_wlv_ImportPolicyDisplayName"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (actionId.Equals(PowerSaveConstants.exportPolicy))
            {
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "XML (*.xml)|*.xml";
                // The suggested file name is the policy name with .xml appended, for example
                // Default.xml.
                saveDialog.FileName = policy.Name + ".xml";
                if (OwnerConsole.ShowCommonDialog(saveDialog) == DialogResult.OK)
                {
                    // WriteAllText replaces any existing file. Exceptions from the write are not
                    // caught here.
                    File.WriteAllText(saveDialog.FileName, ObjectToXmlSerializer.SerializeObjectToXML(policy));
                    OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_TemplateExportedSucess"), PowerSaveResourceMgr.GetString("tag_wlv_ExportPolicyDisplayName"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Export writes the report's XML data or its HTML page to a file the user picks. Sending
        /// adds the sender's details to the report first and then exports it the same way.
        /// </summary>
        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
            // A null report returns before any dialog is shown.
            if (reportInfo == null)
            {
                return;
            }
            if (actionId.Equals(PowerSaveConstants.reportSendToObvilix))
            {
                SendToDialog sendToDialog = new SendToDialog();
                sendToDialog.StartPosition = FormStartPosition.CenterScreen;
                if (OwnerConsole.ShowDialog(sendToDialog) != DialogResult.OK)
                {
                    return;
                }
                // Builds one SenderInfo element whose children hold the dialog's fields. ToString
                // gives its XML text, which is stored with the report as SenderInfo.xml.
                System.Xml.Linq.XElement senderInfo = new System.Xml.Linq.XElement("SenderInfo",
                    new System.Xml.Linq.XElement("Name", sendToDialog.SenderName),
                    new System.Xml.Linq.XElement("EmailAddress", sendToDialog.EmailAddress),
                    new System.Xml.Linq.XElement("TkNumber", sendToDialog.TkNumber),
                    new System.Xml.Linq.XElement("PhoneNumber", sendToDialog.PhoneNumber),
                    new System.Xml.Linq.XElement("Comments", sendToDialog.Comments));
                OwnerConsole.ReportManager.AddFileContents(reportInfo.ReportId, senderInfo.ToString(), "SenderInfo.xml");
                ExportReport(reportInfo);
            }
            else if (actionId.Equals(PowerSaveConstants.exportReport))
            {
                ExportReport(reportInfo);
            }
        }

        private void ExportReport(ReportInfo reportInfo)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            // FilterIndex is 1-based: 1 selects XML and 2 selects HTML.
            saveDialog.Filter = "XML (*.xml)|*.xml|HTML (*.htm)|*.htm";
            saveDialog.FileName = reportInfo.DisplayName;
            if (OwnerConsole.ShowCommonDialog(saveDialog) != DialogResult.OK)
            {
                return;
            }
            // Index 2 copies the report's HTML page; any other index copies the raw data file from
            // the temp folder. For example, TempDir C:\R1 and RawDataFilename data.xml give
            // C:\R1\data.xml.
            string sourceFile = saveDialog.FilterIndex == 2 ? reportInfo.BaseHtmlFilepath : reportInfo.TempDir + "\\" + reportInfo.RawDataFilename;
            // A missing source file, for a format this report lacks, shows an error and copies
            // nothing.
            if (!File.Exists(sourceFile))
            {
                OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_ps_InvalidExportFormatMessage"), PowerSaveResourceMgr.GetString("tag_ps_InvalidExportFormatTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            CopyReportFile(sourceFile, saveDialog.FileName);
        }

        #endregion

        #region Policies

        /// <summary>
        /// Saves the policy through the server, which refreshes its hidden group and sends the new
        /// settings to its workstations, and keeps the console's copy.
        /// </summary>
        public void UpdatePolicyGroupAndSyncSettings(Policy policy)
        {
            // The cache is updated only after the server call returns. If that call throws, the
            // console keeps its old copy.
            _PolicyManager.InsertOrUpdatePolicy(policy);
            _PolicyNameToSettings[policy.Name] = policy;
        }

        /// <summary>
        /// On the console the policies are read back through the server by the ids of their hidden
        /// groups ("PSHPPG-" and the id) under the Power Save group.
        /// </summary>
        private void RefreshPolicyNameToSettings()
        {
            // Without a console or policy manager, this returns and leaves the existing dictionary
            // as it is, even if it is null.
            if (OwnerConsole == null || _PolicyManager == null)
            {
                return;
            }
            // Fills a new dictionary and swaps it in at the end, so a failure partway leaves the
            // previous cache whole.
            Dictionary<string, Policy> policies = new Dictionary<string, Policy>();
            try
            {
                foreach (GroupId groupId in OwnerConsole.GroupsManager.GetGroupChildren(PowerSaveConstants.powerSaveGroupId))
                {
                    GroupInfo groupInfo = OwnerConsole.GroupsManager.GetGroupInfo(groupId);
                    int policyId;
                    // Substring(7) skips the seven characters of "PSHPPG-", so "PSHPPG-12" gives
                    // 12. Names with a non-numeric suffix are skipped.
                    if (groupInfo != null && groupInfo.Name.StartsWith("PSHPPG-") && int.TryParse(groupInfo.Name.Substring(7), out policyId))
                    {
                        Policy policy = _PolicyManager.GetPolicy(policyId);
                        if (policy != null)
                        {
                            // Keyed by policy name. If two groups yield policies with the same
                            // name, the one read last wins.
                            policies[policy.Name] = policy;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The server's service could not be reached; the policies stay as they were.
                m_tracer.Error(ex);
                return;
            }
            _PolicyNameToSettings = policies;
        }

        /// <summary>
        /// Any added, deleted or renamed group triggers a full reload, because the handler does not
        /// check which group changed.
        /// </summary>
        private void PolicyGroupsChangedHandler(object sender, GroupEventArgs args)
        {
            RefreshPolicyNameToSettings();
        }

        /// <summary>
        /// The server starts initialization of workstations joining the uninitialized group; the
        /// console keeps its policy list in step with the policy groups.
        /// </summary>
        private void SubscribeGroupEvents(bool bServer)
        {
            // The server side tracks membership changes. The console side tracks group add, delete
            // and rename, which are combined as flags for one handler.
            if (bServer)
            {
                OwnerServer.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.MembershipChanged, MembershipChangedGroupEventHandler);
            }
            else
            {
                // The cache is filled before subscribing, so policy actions have data even before
                // any group event arrives.
                RefreshPolicyNameToSettings();
                OwnerConsole.GroupsManager.SubscribeGroupEvents(EWorkstationGroupsEvents.Added | EWorkstationGroupsEvents.Deleted | EWorkstationGroupsEvents.Renamed, PolicyGroupsChangedHandler);
            }
        }

        /// <summary>
        /// Searches the cached policies linearly by id. An id not in the cache is shown as its
        /// number, so 7 gives "7".
        /// </summary>
        private string GetPolicyDisplayString(int policyId)
        {
            foreach (Policy policy in _PolicyNameToSettings.Values)
            {
                if (policy.Id == policyId)
                {
                    return policy.Name;
                }
            }
            return policyId.ToString();
        }

        /// <summary>
        /// Uses the server configuration's id-to-name map when it is present and holds the id;
        /// otherwise it shows the number.
        /// </summary>
        private string GetConsumptionProfileDisplayString(int consumptionProfileId)
        {
            string profileName;
            if (PowerSaveServerConfiguration.ConsumptionProfileIdToName != null && PowerSaveServerConfiguration.ConsumptionProfileIdToName.TryGetValue(consumptionProfileId, out profileName))
            {
                return profileName;
            }
            return consumptionProfileId.ToString();
        }

        #endregion

        #region Events

        private string GetPowerSaveEventDisplayString(EPowerSaveEvent powerSaveEvent)
        {
            return PowerSaveConstants.GetEnumDisplayString(powerSaveEvent);
        }

        /// <summary>
        /// The events the savings and consumption are worked out from: every Power Save event and
        /// the core's workstation shutdown (1206) and wake (1212) events.
        /// </summary>
        private List<ProductEventId> GetPowerSaveEvents()
        {
            List<ProductEventId> eventIds = new List<ProductEventId>();
            // Both bounds are excluded. For example, if LowerBound were 0 and UpperBound 5, the
            // ids would be 1 to 4.
            for (int eventId = (int)EPowerSaveEvent.LowerBound + 1; eventId < (int)EPowerSaveEvent.UpperBound; eventId++)
            {
                eventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, eventId));
            }
            eventIds.Add(new ProductEventId(PowerSaveConstants.CoreLoadinProductId, 1206));
            eventIds.Add(new ProductEventId(PowerSaveConstants.CoreLoadinProductId, 1212));
            return eventIds;
        }

        private void InitializeDataStoreAccessHelper()
        {
            m_subscriberDataStore = OwnerServer.CreateDataStoreAccessHelper(true);
        }

        /// <summary>
        /// New Power Save events are folded into the savings and consumption summaries of the
        /// reporting database, after any running data migration.
        /// </summary>
        private void SubscribeToEvents()
        {
            // If no filter is created, there is no subscription and UnsubscribeToEvents does
            // nothing.
            m_etlEventFilter = OwnerServer.EventFilterManager.CreateFilter(GetPowerSaveEvents());
            if (m_etlEventFilter != null)
            {
                // The handler is registered together with a one-minute interval.
                OwnerServer.EventNotificationManager.Subscribe(m_etlEventFilter, PowerSaveEventsHandler, new TimeSpan(0, 1, 0));
            }
        }

        private void UnsubscribeToEvents()
        {
            // Guards against the cases where SubscribeToEvents never created a filter or the
            // server reference is already gone.
            if (m_etlEventFilter != null && OwnerServer != null)
            {
                OwnerServer.EventNotificationManager.Unsubscribe(m_etlEventFilter, PowerSaveEventsHandler);
            }
        }

        private void PowerSaveEventsHandler(object sender, EventFilter filter, List<WorkstationProductEvent> events)
        {
            // An empty or null batch does nothing and does not set m_bEventReceivedRecently.
            if (events == null || events.Count == 0)
            {
                return;
            }
            Dictionary<WorkstationId, List<ProductEvent>> wksToEvents = new Dictionary<WorkstationId, List<ProductEvent>>();
            // Sorting by LogTime before grouping puts each workstation's list in chronological
            // order.
            foreach (WorkstationProductEvent wksEvent in events.OrderBy(e => e.LogTime))
            {
                if (!wksToEvents.ContainsKey(wksEvent.Workstation))
                {
                    wksToEvents.Add(wksEvent.Workstation, new List<ProductEvent>());
                }
                wksToEvents[wksEvent.Workstation].Add(wksEvent);
            }
            // Locks m_etlLock to serialize with EtlTriggerHandler, since both write to the
            // reporting database.
            lock (m_etlLock)
            {
                try
                {
                    m_bEventReceivedRecently = true;
                    UpdateWksSavingsAndConsumption(wksToEvents);
                }
                catch (Exception ex)
                {
                    m_tracer.Error(ex);
                }
            }
        }

        /// <summary>
        /// Changes of the workstations' status are loaded into the reporting database.
        /// </summary>
        private void SubscribeToEtlTriggers()
        {
            m_subscriberDataStore.SubscribeToLksNotifications(EtlTriggerHandler, EnterpiseNotification.StatusInsertUpdate);
        }

        private void UnsubscribeFromEtlTriggers()
        {
            if (m_subscriberDataStore != null)
            {
                m_subscriberDataStore.UnsubscribeFromNotifications(EtlTriggerHandler);
            }
        }

        private void EtlTriggerHandler(object sender, ChangeEventArgs args)
        {
            lock (m_etlLock)
            {
                try
                {
                    // Reads the recent status data from the store; the event arguments are not
                    // consulted. An empty result leaves the reporting database unchanged.
                    StatusDataResult recentStatus = m_subscriberDataStore.GetStatusDataRecent();
                    if (recentStatus != null && recentStatus.Data != null && recentStatus.Data.Count > 0)
                    {
                        UpdateReportingDatabaseFromStatusData(recentStatus.Data);
                    }
                }
                catch (Exception ex)
                {
                    m_tracer.Error(ex);
                }
            }
        }

        /// <summary>
        /// Workstations coming online with settings older than their policy are sent the policy.
        /// </summary>
        private void SubscribeForWorkstationStatusChange()
        {
            OwnerServer.AdvancedWorkstationStatus.ComputedStatusChanged += WorkstationStatusChangedHandler;
        }

        private void WorkstationStatusChangedHandler(IAdvancedWorkstationStatusProvider provider, StatusChangedArgs args)
        {
            try
            {
                // Indexes the changed statuses by workstation. If the same workstation appears
                // twice, the later entry wins.
                Dictionary<WorkstationId, WorkstationStatus> status = new Dictionary<WorkstationId, WorkstationStatus>();
                foreach (WorkstationStatus wksStatus in args.Status)
                {
                    status[wksStatus.WorkstationId] = wksStatus;
                }
                // Locking the dictionary itself keeps concurrent status changes from filling or
                // clearing it mid-sync. The clear afterwards makes each change start from an empty
                // dictionary.
                lock (m_dictWksToSync)
                {
                    AddOnlineWksListPerPolicyId(status, ref m_dictWksToSync);
                    SyncWksPolicySettings(m_dictWksToSync);
                    m_dictWksToSync.Clear();
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error(ex);
            }
        }

        /// <summary>
        /// Queues one policy task per policy id for its workstations.
        /// </summary>
        private void SyncWksPolicySettings(Dictionary<int, List<WorkstationId>> dictWksToSync)
        {
            if (dictWksToSync.Count == 0)
            {
                return;
            }
            // On the server, policies are read straight from the reporting database instead of
            // through the service.
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            foreach (KeyValuePair<int, List<WorkstationId>> policyWorkstations in dictWksToSync)
            {
                Policy policy = rdbHandler.GetPolicy(policyWorkstations.Key);
                // A policy id missing from the reporting database, or with no workstations, queues
                // no task.
                if (policy == null || policyWorkstations.Value.Count == 0)
                {
                    continue;
                }
                // Uses the system reassign action id rather than the user's reassign action, with
                // the full policy serialized as XML.
                ReassignPolicyActionParams param = new ReassignPolicyActionParams(PowerSaveConstants.systemReassignPolicy);
                param.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_ReassignPolicyDisplayName");
                param.PolicySettingsXml = ObjectToXmlSerializer.SerializeObjectToXML(policy);
                TaskWorkstations wksList = OwnerServer.TaskProcessor.Factory.CreateTaskWorkstations(policyWorkstations.Value);
                Obvilix.Console.SDK.Task task = OwnerServer.TaskProcessor.Factory.CreateTask(param, wksList, ETaskTense.Present);
                if (task != null)
                {
                    OwnerServer.TaskProcessor.EnqueueTask(task);
                }
            }
        }

        #endregion

        #region Reporting Database

        private void InitReportingDatabase(ICoreServer ownerServer)
        {
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(ownerServer.RDBConnectionString);
            rdbHandler.InitializePowerSaveTables();
        }

        /// <summary>
        /// Workstations whose client reports no policy (clients from before policies) are given
        /// the Default policy in their status; the status trigger then records it in the
        /// reporting database.
        /// </summary>
        private void UpdateWorkstationPolicyId(List<WorkstationId> workstations)
        {
            // An empty list returns before any store query.
            if (workstations.Count == 0)
            {
                return;
            }
            StatusDataResult statusData = m_subscriberDataStore.GetStatusData(PowerSaveConstants.ProductId, workstations);
            if (statusData == null || statusData.Data == null)
            {
                return;
            }
            // The Default policy's id is looked up once per call, not once per workstation.
            int defaultPolicyId = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString).GetPolicyIdFromName("Default");
            foreach (WorkstationStatus wksStatus in statusData.Data.Values)
            {
                object oVersion = wksStatus.GetStatusItemValue(m_sidPsVersion);
                object oPolicy = wksStatus.GetStatusItemValue(m_sidPsPolicyId);
                int policyId;
                // Only workstations reporting a version, meaning a client is installed, are
                // changed, and only when the policy item is missing, not an integer, or negative.
                // For example, version set with policy null is updated, while policy "3" is left
                // alone.
                if (oVersion != null && (oPolicy == null || !int.TryParse(oPolicy.ToString(), out policyId) || policyId < 0))
                {
                    List<StatusItem> statusUpdate = new List<StatusItem>();
                    // The update carries only the policy item, so the workstation's other status
                    // items are not included.
                    statusUpdate.Add(new StatusItem(m_sidPsPolicyId, StatusItemType.Integer, defaultPolicyId));
                    m_subscriberDataStore.UpdateStatus(new WorkstationStatus(wksStatus.WorkstationId, statusUpdate));
                }
            }
        }

        /// <summary>
        /// Workstations migrated before get the events logged since their last stored event (see
        /// ReMigrationDoneWks); here their policy and profile rows are brought up to date.
        /// </summary>
        private void UpgradeWorkstation(List<WorkstationId> migrationDoneWks)
        {
            // The status of the given workstations is passed through the same reporting update as
            // the status trigger.
            StatusDataResult statusData = m_subscriberDataStore.GetStatusData(PowerSaveConstants.ProductId, migrationDoneWks);
            if (statusData != null && statusData.Data != null && statusData.Data.Count > 0)
            {
                UpdateReportingDatabaseFromStatusData(statusData.Data);
            }
        }

        /// <summary>
        /// Records each workstation with events in the reporting database as started at its first
        /// event, so that all its events are counted. Returns the workstations recorded.
        /// </summary>
        private List<WorkstationId> MigrateWksInfoFromODBToRDB(Dictionary<WorkstationId, List<ProductEvent>> wksToEvents)
        {
            List<WorkstationId> migratedWks = new List<WorkstationId>();
            // Workstations with empty event lists are excluded; this also lets First() below
            // assume at least one event.
            List<WorkstationId> wksWithEvents = wksToEvents.Keys.Where(wks => wksToEvents[wks].Count > 0).ToList();
            if (wksWithEvents.Count == 0)
            {
                return migratedWks;
            }

            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(OwnerServer.RDBConnectionString);
            int defaultPolicyId = rdbHandler.GetPolicyIdFromName("Default");
            // If the status query returns nothing for a workstation, that workstation keeps the
            // defaults: the Default policy and profile 0.
            StatusDataResult statusData = m_subscriberDataStore.GetStatusData(PowerSaveConstants.ProductId, wksWithEvents);

            List<RDBWorkstationInfo> rdbWorkstations = new List<RDBWorkstationInfo>();
            foreach (WorkstationId wksId in wksWithEvents)
            {
                int policyId = defaultPolicyId;
                int ecpId = 0;
                WorkstationStatus wksStatus;
                if (statusData != null && statusData.Data != null && statusData.Data.TryGetValue(wksId, out wksStatus))
                {
                    object oPolicy = wksStatus.GetStatusItemValue(m_sidPsPolicyId);
                    object oConsumptionProfile = wksStatus.GetStatusItemValue(m_sidPsConsumptionProfile);
                    // A failed TryParse writes 0 into policyId, so the explicit reset to Default
                    // is needed. Without it, an unparsable value would become policy 0.
                    if (oPolicy == null || !int.TryParse(oPolicy.ToString(), out policyId) || policyId < 0)
                    {
                        policyId = defaultPolicyId;
                    }
                    // The same applies here: a missing, unparsable or negative profile id becomes
                    // 0.
                    if (oConsumptionProfile == null || !int.TryParse(oConsumptionProfile.ToString(), out ecpId) || ecpId < 0)
                    {
                        ecpId = 0;
                    }
                }
                ProductEvent firstEvent = wksToEvents[wksId].OrderBy(e => e.LogTime).First();
                // The profile id is mapped to its reporting database id. The row records the first
                // event's code and log time as the workstation's start.
                rdbWorkstations.Add(new RDBWorkstationInfo(wksId.guid, policyId, rdbHandler.GetIdFromEcpId(ecpId), firstEvent.EventId.EventCode, firstEvent.LogTime));
                migratedWks.Add(wksId);
            }
            // All rows are written in a single call after the loop.
            rdbHandler.InsertOrUpdateWorkstationStatus(rdbWorkstations);
            return migratedWks;
        }

        private void UpdateWksSavingsAndConsumption(Dictionary<WorkstationId, List<ProductEvent>> wksToEvents)
        {
            if (wksToEvents.Count == 0)
            {
                return;
            }
            // A new processor is created for each call, with the default consumption profile's
            // power data.
            WorkstationEventProcessor eventProcessor = new WorkstationEventProcessor(OwnerServer.RDBConnectionString, PowerSaveServerConfiguration.GetDefaultECPPowerData());
            eventProcessor.ProcessOperationalDatabaseEvent(wksToEvents);
        }

        #endregion

        #region WCF Services

        /// <summary>
        /// Hosts PowerSaveRDBService for the consoles' policy and consumption profile managers.
        /// </summary>
        private void HostWCFServices()
        {
            // Passing a service instance makes WCF host that single object, so the service class
            // must use single-instance mode or Open fails.
            ServiceHost serviceHost = new ServiceHost(new PowerSaveRDBService(OwnerServer));
            NetTcpBinding binding = ClientFactory.CreateBinding();
            Uri address = ClientFactory.ServiceAddress(Environment.MachineName, "PowerSaveRDBService");
            // Both contracts share one binding and address. WCF allows this because the endpoints
            // differ by contract.
            serviceHost.AddServiceEndpoint(typeof(IPowerSaveRDBServiceContract), binding, address);
            serviceHost.AddServiceEndpoint(typeof(IRDBObjectServiceContract), binding, address);
            try
            {
                serviceHost.Open();
                // The property is set only after Open succeeds. On failure the host is aborted,
                // releasing its resources, and the property keeps its previous value.
                PowerSaveRDBServiceHost = serviceHost;
            }
            catch (Exception ex)
            {
                m_tracer.Error(ex);
                serviceHost.Abort();
            }
        }

        #endregion
    }
}
