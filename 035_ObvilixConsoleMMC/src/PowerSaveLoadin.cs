/*
 * Part of the PowerSaveLoadin class. It declares the Power Save privileges, the default privilege
 * groups and the action descriptors the console shows, and it handles several actions that need
 * user input before a task can be queued. AddActions fills shared fields that other parts of the
 * class read: the privilege list, the group list, m_powerSaveActions, m_scopeNodeActions and many
 * single-action fields. The reassign and password handlers show a modal dialog through
 * OwnerConsole.ShowDialog. On success they write a TaskActionParams through a ref parameter and
 * set bEnqueueTask; on cancel they leave the caller's values as they were. The license handler
 * instead reconfigures a shared form and shows it, then returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Windows.Forms;

using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Controls;
using Obvilix.Core.LoadinServiceExtensions;
using Obvilix.Console.Common.Exceptions;

namespace Obvilix.Console.MMC
{
    public partial class PowerSaveLoadin : Obvilix.Console.SDK.Loadin, IActionHandler
    {
        /// <summary>
        /// Reuses the single m_PowerSaveLicenseForm instance rather than creating a form per call.
        /// When that field is null or the form is already visible, nothing is shown. The method
        /// still returns true, so the caller cannot tell the two outcomes apart.
        /// </summary>
        private bool HandlePowerSaveConfigLicenseInfo(TaskWorkstations selectedWorkstations)
        {
            // The visibility check stops a second request from reconfiguring and re-showing the
            // same form instance while it is already open.
            if (m_PowerSaveLicenseForm != null && m_PowerSaveLicenseForm.Visible == false)
            {
                // The shared form is cleared and reinitialised before the new selection is
                // assigned, because the same instance serves every call. The later steps then
                // configure the form from this call's selection only.
                m_PowerSaveLicenseForm.BlankOutSettings();
                m_PowerSaveLicenseForm.InitializeDialogState();
                m_PowerSaveLicenseForm.SelectedWorkstations = selectedWorkstations;

                // Exactly one workstation enables Retrieve and starts a retrieve at once. Any
                // other count, including zero, takes the else branch, which disables both buttons
                // and shows the multi-selection message.
                if (selectedWorkstations.Count == 1)
                {
                    m_PowerSaveLicenseForm.RetrieveEnabled = true;
                    m_PowerSaveLicenseForm.ApplyEnabled = false;
                    // The status text fills a resource template with two arguments: the action
                    // substring from resources and the display name of the one selected
                    // workstation. That workstation is found by indexing the collection with the
                    // first entry of WorkstationIds.
                    m_PowerSaveLicenseForm.StatusMessage = String.Format(PowerSaveResourceMgr.GetString("tag_wlv_RetrieveMsg"), PowerSaveResourceMgr.GetString("tag_wlv_LicenseDialogActionSubString"),selectedWorkstations[selectedWorkstations.WorkstationIds[0]].WorkstationDisplayName);
                    // The retrieve is started before ShowDialog below, so it is already under way
                    // when the dialog opens.
                    m_PowerSaveLicenseForm.HandleRetrieveAction();
                }
                else
                {
                    // Apply stays disabled in both branches; this handler only prepares the form,
                    // and nothing here enables Apply.
                    m_PowerSaveLicenseForm.RetrieveEnabled = false;
                    m_PowerSaveLicenseForm.ApplyEnabled = false;
                    m_PowerSaveLicenseForm.StatusMessage = PowerSaveResourceMgr.GetString("tag_wlv_CantMultiRetr");
                }

                m_PowerSaveLicenseForm.StartPosition = FormStartPosition.CenterScreen;
                // The dialog result is not read. The form's own actions decide what happens after
                // it closes.
                OwnerConsole.ShowDialog(m_PowerSaveLicenseForm);
            }
            return true;
        }

        /// <summary>
        /// Offers every known policy name to the reassign dialog. Only when the user confirms with
        /// OK does it fill taskConfiguration and set bEnqueueTask. Cancelling leaves both ref
        /// arguments unchanged, so the caller's defaults decide whether anything is queued.
        /// </summary>
        private void HandleReassignPolicyAction(TaskWorkstations selectedWorkstations, ref TaskActionParams taskConfiguration, ref bool bEnqueueTask)
        {
            // The nested query projects each key to itself, so the result is a list of the keys of
            // _PolicyNameToSettings in enumeration order.
            List<string> token = (from policyName in (from policyName in _PolicyNameToSettings.Keys select policyName) select policyName).ToList(); 

            PolicyMaintenance.ReassignPolicyDlg reassignPolicyDlg = new PolicyMaintenance.ReassignPolicyDlg(token, selectedWorkstations);

            if (OwnerConsole.ShowDialog(reassignPolicyDlg) == DialogResult.OK)
            {
                // The chosen name is used as a key into the same map whose keys filled the
                // dialog's list. The Policy found there becomes the payload of the task.
                Policy policySetting = _PolicyNameToSettings[reassignPolicyDlg.SelectedPolicyName];
                // The task is tagged with the reassignPolicy action id. The selected Policy object
                // goes into the parameters as an XML string from ObjectToXmlSerializer, not as the
                // object itself.
                ReassignPolicyActionParams reassignPolicy = new ReassignPolicyActionParams(PowerSaveConstants.reassignPolicy);
                reassignPolicy.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_ReassignPolicyDisplayName");
                reassignPolicy.PolicySettingsXml = ObjectToXmlSerializer.SerializeObjectToXML(policySetting);

                // The parameters and the enqueue flag are set together, and only on the OK path,
                // so a cancelled dialog never yields a half-built task.
                taskConfiguration = reassignPolicy;
                bEnqueueTask = true;
            }
        }

        /// <summary>
        /// Asks for a password, encrypts it and builds a password-protection task. The action id is
        /// always PowerSaveConstants.passwordProtectionEnable, whatever ActionId actionInfo
        /// carries; actionInfo only supplies text for the task name.
        /// </summary>
        private void HandlePasswordProtectionAction(ActionInfo actionInfo, ref TaskActionParams taskConfiguration, ref bool bEnqueueTask)
        {
            PasswordDlg passwordDialog = new PasswordDlg();
            passwordDialog.StartPosition = FormStartPosition.CenterScreen;
            DialogResult passwordResult = OwnerConsole.ShowDialog(passwordDialog);

            if (passwordResult == DialogResult.OK)
            {
                GenericPowerSaveActionParams passwordActionParams = new GenericPowerSaveActionParams(PowerSaveConstants.passwordProtectionEnable);
                // The empty string only satisfies definite assignment before the out call; it is
                // overwritten when encryption succeeds.
                string encryptedPWString = "";
                // EncryptString reports success as a bool. On false the method returns before
                // touching taskConfiguration or bEnqueueTask, so no task is queued and no plain
                // password leaves this method.
                if (MsiHelper.EncryptString(passwordDialog.Password, out encryptedPWString))
                {
                    passwordActionParams.OptionalParamString = encryptedPWString;
                }
                //if encryption fails, do not send the password.
                else
                {
                    return;
                }

                // The task name is the display name, one space, then the submenu path. A display
                // name "A" and a path "B" give "A B".
                passwordActionParams.TaskName = actionInfo.DisplayName + " " + actionInfo.SubmenuPath;
                // The ref outputs are written only after encryption has succeeded, which keeps a
                // failed encryption from producing a queued task.
                taskConfiguration = passwordActionParams;
                bEnqueueTask = true;
            }
        }

        /// <summary>
        /// Builds a generic power-save task from actionInfo.ActionId and its display name. Both
        /// branches assign the same kind of parameters, so the task that runs is chosen by the
        /// action id the caller passes, not by bEnable. Unlike the other handlers it takes no
        /// enqueue flag, so the caller decides about queueing.
        /// </summary>
        private void HandlePowerSaveEnableDisableAction(ActionInfo actionInfo, ref TaskActionParams taskConfiguration, bool bEnable)
        {
            GenericPowerSaveActionParams powerSaveActionParams;
            if (bEnable)
            {
                powerSaveActionParams = new GenericPowerSaveActionParams(actionInfo.ActionId);
                powerSaveActionParams.TaskName = actionInfo.DisplayName;
                taskConfiguration = powerSaveActionParams;
            }

            else
            {
                powerSaveActionParams = new GenericPowerSaveActionParams(actionInfo.ActionId);
                powerSaveActionParams.TaskName = actionInfo.DisplayName;
                taskConfiguration = powerSaveActionParams;
            }
        }

        /// <summary>
        /// Defines the Power Save privilege model and registers every action descriptor. It fills
        /// m_definedPowerSavePrivileges, m_defaultPrivilegeGroups, m_powerSaveActions and
        /// m_scopeNodeActions, and sets the single-action fields other code refers to.
        /// m_powerSaveActions and the privilege and group lists are replaced with new lists, but
        /// m_scopeNodeActions is only added to.
        /// </summary>
        private void AddActions()
        {
            // Each privilege pairs the product id and a fixed string identifier with a localised
            // name and description taken from PowerSaveResourceMgr. The identifier is a literal,
            // not a resource key, so it stays the same in every language.
            Privilege generateReports = new Privilege(PowerSaveConstants.ProductId,
                                                "canGenerateReports",
                                                PowerSaveResourceMgr.GetString("tag_GenerateReports"),
                                                PowerSaveResourceMgr.GetString("tag_GenerateReportsDescription")
                                                );

            Privilege controlPSMode = new Privilege(PowerSaveConstants.ProductId,
                                                "canControlPowerSaveMode",
                                                PowerSaveResourceMgr.GetString("tag_ControlPowerSaveMode"),
                                                PowerSaveResourceMgr.GetString("tag_ControlPowerSaveModeDescription")
                                                );

            Privilege applyECP = new Privilege(PowerSaveConstants.ProductId,
                                    "canApplyECP",
                                    PowerSaveResourceMgr.GetString("tag_ApplyECP"),
                                    PowerSaveResourceMgr.GetString("tag_ApplyECPDescription")
                                    );

            Privilege configureWorkstation = new Privilege(PowerSaveConstants.ProductId,
                                    "canConfigureWorkstations",
                                    PowerSaveResourceMgr.GetString("tag_ConfigureWorkstations"),
                                    PowerSaveResourceMgr.GetString("tag_ConfigureWorkstationsDescription")
                                    );

            Privilege installUpgradeUninstallClient = new Privilege(PowerSaveConstants.ProductId,
                                    "canInstallOrUpgradeOrUninstall",
                                    PowerSaveResourceMgr.GetString("tag_InstallUpgradeUninstallClient"),
                                    PowerSaveResourceMgr.GetString("tag_InstallUpgradeUninstallClientDescription")
                                    );

            Privilege configureECP = new Privilege(PowerSaveConstants.ProductId,
                        "canConfigureECP",
                        PowerSaveResourceMgr.GetString("tag_configureECP"),
                        PowerSaveResourceMgr.GetString("tag_configureECPDescription")
                        );


            Privilege viewPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canViewPolicyDetails",
                                                PowerSaveResourceMgr.GetString("tag_wlv_ViewPolicyDetailsDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_PolicyDetailsDescription")
                                                );

            Privilege copyPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canCopyPolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_CopyPolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_CopyPolicyDescription")
                                                );

            Privilege reassignPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canReassignPolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_ReassignPolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_ReassignPolicyDescription")
                                                );

            Privilege newPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canNewPolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_NewPolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_NewPolicyDescription")
                                                );

            Privilege renamePolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canRenamePolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_RenamePolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_RenamePolicyDescription")
                                                );

            Privilege deletePolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canDeletePolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_DeletePolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_DeletePolicyDescription")
                                                );

            Privilege importPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canImportPolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_ImportPolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_ImportPolicyDescription")
                                                );

            Privilege exportPolicy = new Privilege(PowerSaveConstants.ProductId,
                                                "canExportPolicy",
                                                PowerSaveResourceMgr.GetString("tag_wlv_ExportPolicyDisplayName"),
                                                PowerSaveResourceMgr.GetString("tag_ExportPolicyDescription")
                                                );

            // The control-mode privilege doubles as the one that guards editing or viewing
            // properties; no separate privilege is created for that.
            m_privCanEditOrViewProperties = controlPSMode;

            // All fourteen privileges created above go into this list, in the order added below.
            m_definedPowerSavePrivileges = new List<Privilege>();
            m_definedPowerSavePrivileges.Add(generateReports);
            m_definedPowerSavePrivileges.Add(controlPSMode);
            m_definedPowerSavePrivileges.Add(applyECP);
            m_definedPowerSavePrivileges.Add(configureWorkstation);
            m_definedPowerSavePrivileges.Add(viewPolicy);
            m_definedPowerSavePrivileges.Add(copyPolicy);
            m_definedPowerSavePrivileges.Add(renamePolicy);
            m_definedPowerSavePrivileges.Add(deletePolicy);
            m_definedPowerSavePrivileges.Add(importPolicy);
            m_definedPowerSavePrivileges.Add(exportPolicy);
            m_definedPowerSavePrivileges.Add(reassignPolicy);
            m_definedPowerSavePrivileges.Add(newPolicy);
            m_definedPowerSavePrivileges.Add(installUpgradeUninstallClient);
            m_definedPowerSavePrivileges.Add(configureECP);

            // The groups are built cumulatively. Guest holds only generateReports, and User copies
            // Guest, so User also holds just that one privilege.
            PrivilegeGroup guestGroup = new PrivilegeGroup("Guest", PowerSaveConstants.ProductId.ToString(), "Guest", new List<Privilege>());
            guestGroup.Privileges.Add(generateReports);

            PrivilegeGroup userGroup = new PrivilegeGroup("User", PowerSaveConstants.ProductId.ToString(), "User", new List<Privilege>());
            // AddRange copies the entries present at this point. Privileges added to Guest after
            // this line would not reach User, so the groups must be built in this order.
            userGroup.Privileges.AddRange(guestGroup.Privileges);

            // PowerUser starts from User's single privilege and adds thirteen more below. That
            // gives it all fourteen privileges defined above.
            PrivilegeGroup powerUserGroup = new PrivilegeGroup("PowerUser", PowerSaveConstants.ProductId.ToString(), "PowerUser", new List<Privilege>());
            powerUserGroup.Privileges.AddRange(userGroup.Privileges);

            powerUserGroup.Privileges.Add(applyECP);
            powerUserGroup.Privileges.Add(reassignPolicy);
            powerUserGroup.Privileges.Add(controlPSMode);
            powerUserGroup.Privileges.Add(viewPolicy);
            powerUserGroup.Privileges.Add(copyPolicy);
            powerUserGroup.Privileges.Add(renamePolicy);
            powerUserGroup.Privileges.Add(deletePolicy);
            powerUserGroup.Privileges.Add(importPolicy);
            powerUserGroup.Privileges.Add(exportPolicy);
            powerUserGroup.Privileges.Add(newPolicy);
            powerUserGroup.Privileges.Add(configureWorkstation);
            powerUserGroup.Privileges.Add(installUpgradeUninstallClient);
            powerUserGroup.Privileges.Add(configureECP);

            // Administrator copies PowerUser after PowerUser is complete, so it holds the same
            // fourteen privileges and nothing more.
            PrivilegeGroup adminGroup = new PrivilegeGroup("Administrator", PowerSaveConstants.ProductId.ToString(), "Administrator", new List<Privilege>());
            adminGroup.Privileges.AddRange(powerUserGroup.Privileges);

            // The groups are listed from least to most privileged.
            m_defaultPrivilegeGroups = new List<PrivilegeGroup>();
            m_defaultPrivilegeGroups.Add(guestGroup);
            m_defaultPrivilegeGroups.Add(userGroup);
            m_defaultPrivilegeGroups.Add(powerUserGroup);
            m_defaultPrivilegeGroups.Add(adminGroup);

            m_powerSaveActions = new List<ActionInfo>();

            // Workstation actions are offered on both group nodes and single workstation nodes;
            // several later actions pass an empty node list instead.
            List<ConsoleNode> workstationSupportedNodes = new List<ConsoleNode>();
            workstationSupportedNodes.Add(ConsoleNode.Group);
            workstationSupportedNodes.Add(ConsoleNode.Workstation);

            // Base behaviour for mode changes: a 24-hour active time, with the behaviour prompt
            // always shown.
            ActionBehaviour powerSaveBehaviour = new ActionBehaviour(PowerSaveConstants.ActionBehaviour_ActiveTime);
            powerSaveBehaviour.ActiveTime = new TimeSpan(24, 0, 0);
            powerSaveBehaviour.AlwaysShowBehaviourPrompt = true;
            // Built from powerSaveBehaviour, then active time is switched off for this variant. It
            // serves the audit-mode and uninstall actions.
            ActionBehaviour PowerSaveEnableOnly = new ActionBehaviour(powerSaveBehaviour);
            PowerSaveEnableOnly.EnableActiveTime = false;

            // Same settings as powerSaveBehaviour, but as its own instance, used only by the
            // install action.
            ActionBehaviour installPowerSaveBehaviour = new ActionBehaviour(PowerSaveConstants.ActionBehaviour_ActiveTime);
            installPowerSaveBehaviour.ActiveTime = new TimeSpan(24, 0, 0);
            installPowerSaveBehaviour.AlwaysShowBehaviourPrompt = true;

            // Differs from the base behaviour by turning off automatic WOL; the policy actions at
            // the end use it.
            ActionBehaviour configurePowerSaveBehaviour = new ActionBehaviour(PowerSaveConstants.ActionBehaviour_ActiveTime);
            configurePowerSaveBehaviour.ActiveTime = new TimeSpan(24, 0, 0);
            configurePowerSaveBehaviour.EnableAutomaticWOL = false;
            configurePowerSaveBehaviour.AlwaysShowBehaviourPrompt = true;
            // Derived from configurePowerSaveBehaviour with active time switched off; only the
            // reassign action uses it.
            ActionBehaviour configurePowerSaveEnableOnly = new ActionBehaviour(configurePowerSaveBehaviour);
            configurePowerSaveEnableOnly.EnableActiveTime = false;

            // Default behaviour with custom behaviour disabled, shared by the ECP, license, report
            // and several other actions.
            ActionBehaviour noBehaviourCustomization = new ActionBehaviour();
            noBehaviourCustomization.EnableCustomActionBehaviour = false;

            // defaultAction is reassigned several times below. Each GetActionInfo call receives
            // whatever value it holds at that point, so reordering these blocks changes the
            // attributes of the actions.
            ActionAttributes defaultAction = ActionAttributes.ShowProgressBar |
                                 ActionAttributes.ShowSchedulingOptions |
                                 ActionAttributes.EnableForMultipleSelections |
                                 ActionAttributes.ForceUserConfirmation |
                                 ActionAttributes.ShowInActionList;
            // GetActionInfo receives resource keys rather than resolved text, unlike the direct
            // ActionInfo constructions near the end. Its arguments are, in order: id, name key,
            // description key, menu, attributes, behaviour, nodes, report attributes, icon name,
            // privilege and, here, a submenu path key.
            ActionInfo p = GetActionInfo(PowerSaveConstants.powerSaveEnable,
                "tag_wlv_EnableFullModeDisplayName",
                "tag_wlv_EnableFullModeDescription",
                ActionMenu.Submenu,
                defaultAction,
                powerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                controlPSMode,
                "tag_wlv_PowerSaveModeSubmenuPath");
            // Full mode is kept in a field as well as in the action list, so other code can refer
            // to it directly.
            m_PowerSaveModeEnable = p;
            m_powerSaveActions.Add(p);

            // Audit-only mode shares the submenu path key with full mode, so the two appear under
            // the same submenu. It uses the behaviour without active time.
            p = GetActionInfo(PowerSaveConstants.powerSaveDisable,
                "tag_wlv_EnableAuditOnlyModeDisplayName",
                "tag_wlv_EnableAuditOnlyModeDescription",
                ActionMenu.Submenu,
                defaultAction,
                PowerSaveEnableOnly,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PSAuditMode",
                controlPSMode,
                "tag_wlv_PowerSaveModeSubmenuPath");
            m_PowerSaveModeAudit = p;
            m_powerSaveActions.Add(p);

            // Clears ShowProgressBar from the five-flag set, leaving four flags. This holds for
            // reassign, apply ECP, configure ECP and new policy, until defaultAction is reassigned
            // before the install action.
            defaultAction &= ~ActionAttributes.ShowProgressBar;
            p = GetActionInfo(PowerSaveConstants.reassignPolicy,
                "tag_wlv_ReassignPolicyDisplayName",
                "tag_wlv_ReassignPolicyDescription",
                ActionMenu.Submenu,
                defaultAction,
                configurePowerSaveEnableOnly,
                workstationSupportedNodes,
                ReportAttributes.None,
                "Configure",
                reassignPolicy);
            m_reassignPolicy = p;
            m_powerSaveActions.Add(p);

            // A popup-only twin of reassign with no attributes and no console nodes, under the
            // same privilege. It goes into the list but not into a field.
            p = GetActionInfo(PowerSaveConstants.systemReassignPolicy,
                "tag_wlv_ReassignPolicyDisplayName",
                "tag_wlv_ReassignPolicyDescription",
                ActionMenu.PopupMenu,
                ActionAttributes.None,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                reassignPolicy);
            m_powerSaveActions.Add(p);

            // Apply ECP is the menu-visible profile action. The set and get profile actions below
            // reuse its display keys and icon as popup-only entries with no nodes.
            p = GetActionInfo(PowerSaveConstants.applyEnergyConsumptionProfile,
                "tag_wlv_ApplyProfileECPDisplayName",
                "tag_wlv_ApplyProfileECPDescription",
                ActionMenu.Submenu,
                defaultAction,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "EnergyProfile",
                applyECP);
            m_ApplyECP = p;
            m_powerSaveActions.Add(p);

            p = GetActionInfo(PowerSaveConstants.setEnergyConsumptionProfile,
                "tag_wlv_ApplyProfileECPDisplayName",
                "tag_wlv_ApplyProfileECPDescription",
                ActionMenu.PopupMenu,
                ActionAttributes.None ,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "EnergyProfile",
                applyECP);
            m_powerSaveActions.Add(p);

            p = GetActionInfo(PowerSaveConstants.getEnergyConsumptionProfile,
                "tag_wlv_ApplyProfileECPDisplayName",
                "tag_wlv_ApplyProfileECPDescription",
                ActionMenu.PopupMenu,
                ActionAttributes.None,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "EnergyProfile",
                applyECP);
            m_powerSaveActions.Add(p);

            // Configure ECP is stored only in m_configureECP and is not added to
            // m_powerSaveActions.
            m_configureECP = GetActionInfo(PowerSaveConstants.configureECP,
            "tag_wlv_configureECP",
            "tag_ECP_Desc",
            ActionMenu.Submenu,
            defaultAction,
            noBehaviourCustomization,
            workstationSupportedNodes,
            ReportAttributes.None,
            "PowerSaveIcon",
            configureECP);

            // New policy adds EnableMultipleSelectionLimited to the four-flag set. Like configure
            // ECP, it lives only in its field.
            m_newPolicy = GetActionInfo(PowerSaveConstants.newPolicy,
            "tag_wlv_NewPolicyDisplayName",
            "tag_wlv_NewPolicyDescription",
            ActionMenu.Submenu,
            defaultAction | ActionAttributes.EnableMultipleSelectionLimited,
            noBehaviourCustomization,
            workstationSupportedNodes,
            ReportAttributes.None,
            "PowerSaveIcon",
            newPolicy);

            // The set and get license actions are popup-only and share display keys. Both need the
            // configure-workstations privilege rather than one of their own.
            p = GetActionInfo(PowerSaveConstants.setPowerSaveLicenseInfo,
                "tag_wlv_ApplyWksLicenseDisplayName",
                "tag_wlv_ApplyWksLicenseDescription",
                ActionMenu.PopupMenu,
                ActionAttributes.None,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                configureWorkstation);
            m_powerSaveActions.Add(p);
            p = GetActionInfo(PowerSaveConstants.getPowerSaveLicenseInfo,
                "tag_wlv_ApplyWksLicenseDisplayName",
                "tag_wlv_ApplyWksLicenseDescription",
                ActionMenu.PopupMenu,
                ActionAttributes.None,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                configureWorkstation);
            m_powerSaveActions.Add(p);

            //install
            defaultAction = ActionAttributes.EnableForMultipleSelections |
                                 ActionAttributes.ShowSchedulingOptions |
                                 ActionAttributes.ShowProgressBar |
                                ActionAttributes.AddDownloadMessage |
                                 ActionAttributes.ForceUserConfirmation |
                                 ActionAttributes.ShowInActionList |
                                 ActionAttributes.ShowTaskStatus;
            // Install goes under Tasks with its own behaviour. Its flag set adds a download
            // message and task status to the usual selection, scheduling and confirmation flags.
            p = GetActionInfo(PowerSaveConstants.installPowerSaveClient,
                            "tag_wlv_InstallPowerSaveClient",
                            "tag_wlv_InstallPowerSaveClientDescription",
                            ActionMenu.Tasks,
                            defaultAction,
                            installPowerSaveBehaviour,
                            workstationSupportedNodes,
                            ReportAttributes.None,
                            "Install",
                            installUpgradeUninstallClient);

            m_powerSaveActions.Add(p);

            //uninstall
            defaultAction = ActionAttributes.EnableForMultipleSelections |
                                   ActionAttributes.ShowTaskStatus |
                                   ActionAttributes.ConfirmBeforeSend |
                                   ActionAttributes.ShowSchedulingOptions |
                                   ActionAttributes.ForceUserConfirmation |
                                   ActionAttributes.ShowInActionList;
            // Uninstall drops the progress bar and adds ConfirmBeforeSend to its flags. It reuses
            // the behaviour without active time and shares the install privilege.
            p = GetActionInfo(PowerSaveConstants.uninstallPowerSaveClient,
                        "tag_wlv_UninstallPowerSaveClient",
                        "tag_wlv_UninstallPowerSaveClientDescription",
                        ActionMenu.Tasks,
                        defaultAction,
                        PowerSaveEnableOnly,
                        workstationSupportedNodes,
                        ReportAttributes.None,
                        "Uninstall",
                        installUpgradeUninstallClient);

            m_powerSaveActions.Add(p);

            // Sending the savings summary carries no attributes and is gated by the
            // reassign-policy privilege, not by the report privilege.
            p = GetActionInfo(PowerSaveConstants.sendSavingsSummaryToWorkstation,
                "tag_wlv_sendingWksSavingsPSClient",
                "tag_wlv_SendSavingsSummaryDiscription",
                ActionMenu.Submenu,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                reassignPolicy);
            m_powerSaveActions.Add(p);

            // The first two reports carry no attributes and are kept in fields as well as in the
            // list.
            p = GetActionInfo(PowerSaveConstants.powerSaveFullOperationReport,
                "tag_wlv_PSFullOperationReport",
                "tag_wlv_PSFullOperationReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveFullReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // Audit report, with the same attribute-less setup as the full operation report above
            // it.
            p = GetActionInfo(PowerSaveConstants.powerSaveAuditReport,
                "tag_wlv_PSAuditReport",
                "tag_wlv_PSAuditReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveAuditReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // This flag set adds ShowTaskStatus and applies to the next two reports. Those two
            // reuse the display keys of the two reports above but have their own action ids.
            defaultAction = ActionAttributes.EnableForMultipleSelections |
                                 ActionAttributes.ShowSchedulingOptions |
                                 ActionAttributes.ShowTaskStatus |
                                 ActionAttributes.ForceUserConfirmation |
                                 ActionAttributes.ShowInActionList;
            // Same name and description keys as the full operation report above, but these flags
            // and a separate action id and field.
            p = GetActionInfo(PowerSaveConstants.powerSaveFullReport,
                "tag_wlv_PSFullOperationReport",
                "tag_wlv_PSFullOperationReportDesc",
                ActionMenu.Reports,
                defaultAction,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveFullOperationReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // Reuses the audit report keys with the task-status flags set and its own field.
            p = GetActionInfo(PowerSaveConstants.powerSaveAuditOnlyReport,
                "tag_wlv_PSAuditReport",
                "tag_wlv_PSAuditReportDesc",
                ActionMenu.Reports,
                defaultAction,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveAuditOnlyReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // The four summary and detailed reports below carry no attributes. Each gets its own
            // field and list entry.
            p = GetActionInfo(PowerSaveConstants.powerSaveSummaryFullOperationReport,
                "tag_wlv_SummaryFullOperationReport",
                "tag_wlv_SummaryFullOperationReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveSummaryFullReportActionInfo = p;
            m_powerSaveActions.Add(p);

            p = GetActionInfo(PowerSaveConstants.powerSaveDetailedFullOperationReport,
                "tag_wlv_DetailedFullOperationReport",
                "tag_wlv_DetailedFullOperationReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveDetailedFullReportActionInfo = p;
            m_powerSaveActions.Add(p);

            p = GetActionInfo(PowerSaveConstants.powerSaveSummaryAuditReport,
                "tag_wlv_SummaryAuditReport",
                "tag_wlv_SummaryAuditReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveSummaryAuditReportActionInfo = p;
            m_powerSaveActions.Add(p);

            p = GetActionInfo(PowerSaveConstants.powerSaveDetailedAuditReport,
                "tag_wlv_DetailedAuditReport",
                "tag_wlv_DetailedAuditReportDesc",
                ActionMenu.Reports,
                ActionAttributes.None,
                noBehaviourCustomization,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveDetailedAuditReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // The configuration settings report is the only action here with
            // ReportAttributes.StoreInDataTable. It also lists no console nodes.
            defaultAction = ActionAttributes.EnableForMultipleSelections |
                                 ActionAttributes.ShowSchedulingOptions |
                                 ActionAttributes.ForceUserConfirmation |
                                 ActionAttributes.ShowInActionList;
            p = GetActionInfo(PowerSaveConstants.powerSaveConfigSettingsReport,
                "tag_wlv_ConfigurationSettingsReport",
                "tag_wlv_ConfigurationSettingsReportDesc",
                ActionMenu.Reports,
                defaultAction,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.StoreInDataTable,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveConfigSettingsReportActionInfo = p;
            m_powerSaveActions.Add(p);

            defaultAction = ActionAttributes.EnableForMultipleSelections |
                                 ActionAttributes.ShowSchedulingOptions |
                                 ActionAttributes.ShowInActionList;

            // The same resource key serves as both name and description for the system activity
            // report.
            p = GetActionInfo(PowerSaveConstants.powerSaveSystemActivityReport,
                "tag_nrd_SystemActivityReport",
                "tag_nrd_SystemActivityReport",
                ActionMenu.Reports,
                defaultAction,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);
            m_PowerSaveSystemActivityReportActionInfo = p;
            m_powerSaveActions.Add(p);

            // This flag set is also the one still held by defaultAction when the product node
            // action below is built.
            defaultAction = ActionAttributes.ForceUserConfirmation |
                            ActionAttributes.ShowSchedulingOptions |
                            ActionAttributes.ShowInActionList;
            // Built directly rather than through GetActionInfo, so the strings are resolved here.
            // The whole privilege list is passed in place of one privilege.
            p = new ActionInfo(PowerSaveConstants.ProductId,
                PowerSaveConstants.initializePS,
                PowerSaveResourceMgr.GetString("tag_wlv_initializingPSClient"),
                PowerSaveResourceMgr.GetString("tag_wlv_initializingPSClientDesc"),
                ActionMenu.PopupMenu,
                defaultAction,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                m_definedPowerSavePrivileges);
            m_powerSaveActions.Add(p);

            // Export and send-to-Obvilix report actions carry only multi-selection. They are kept
            // in fields and not added to m_powerSaveActions.
            ActionAttributes defaultReportActions = ActionAttributes.EnableForMultipleSelections;

            m_exportPowerSaveReportAction = GetActionInfo(PowerSaveConstants.exportReport,
                "tag_wlv_exportReport",
                "tag_wlv_exportReportDesc",
                ActionMenu.Reports,
                defaultReportActions,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);

            m_sendToObvilixReportAction = GetActionInfo(PowerSaveConstants.reportSendToObvilix,
                "tag_wlv_SendToObvilixReport",
                "tag_wlv_SendToObvilixReportDesc",
                ActionMenu.Reports,
                defaultReportActions,
                noBehaviourCustomization,
                new List<ConsoleNode>(),
                ReportAttributes.None,
                "PowerSaveIcon",
                generateReports);

            // This action targets only the product node. It uses literal English text,
            // ActionMenu.None, no icon name, the base behaviour and the attributes set just before
            // the initialize action.
            List<ConsoleNode> supportedNode = new List<ConsoleNode>();
            supportedNode.Add(ConsoleNode.Product);
            ActionId powerSaveLoadinActionId = new ActionId(PowerSaveConstants.ProductId, "powerSaveLoadinAction");
            p = new ActionInfo(PowerSaveConstants.ProductId,
              powerSaveLoadinActionId,
              "Product Node Action",
              "Power Save - specific scope node action",
              ActionMenu.None,
              defaultAction,
              powerSaveBehaviour,
              supportedNode,
              ReportAttributes.None,
              "",
              generateReports);
            // Stored in m_scopeNodeActions under its own id instead of in m_powerSaveActions.
            m_scopeNodeActions.Add(powerSaveLoadinActionId, p);

            // The policy actions below share this four-flag set and configurePowerSaveBehaviour.
            // Each is kept only in its own field.
            defaultAction = ActionAttributes.EnableForMultipleSelections |
                 ActionAttributes.ShowSchedulingOptions |
                 ActionAttributes.ForceUserConfirmation |
                 ActionAttributes.ShowInActionList;

            m_viewPolicy = GetActionInfo(PowerSaveConstants.policyDetails,
                "tag_wlv_PolicyDetailsDisplayName",
                "tag_wlv_policyControlCenterDescription",
                ActionMenu.Submenu,
                defaultAction,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                viewPolicy);

            m_copyPolicy = GetActionInfo(PowerSaveConstants.copyPolicy,
                "tag_wlv_CopyPolicyDisplayName",
                "tag_wlv_CopyPolicyDescription",
                ActionMenu.Submenu,
                defaultAction,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                copyPolicy);

            m_renamePolicy = GetActionInfo(PowerSaveConstants.renamePolicy,
                "tag_wlv_RenamePolicyDisplayName",
                "tag_wlv_RenamePolicyDescription",
                ActionMenu.Submenu,
                defaultAction,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                renamePolicy);

            m_deletePolicy = GetActionInfo(PowerSaveConstants.deletePolicy,
                "tag_wlv_DeletePolicyDisplayName",
                "tag_wlv_DeletePolicyDescription",
                ActionMenu.Submenu,
                defaultAction,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                deletePolicy);

            // Import adds EnableSingleSelection to the shared flags.
            m_importPolicy = GetActionInfo(PowerSaveConstants.importPolicy,
                "tag_wlv_ImportPolicyDisplayName",
                "tag_wlv_ImportPolicyDiscription",
                ActionMenu.Submenu,
                defaultAction | ActionAttributes.EnableSingleSelection,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                importPolicy);

            // Export adds EnableMultipleSelectionLimited to the shared flags, the same extra flag
            // new policy received earlier.
            m_exportPolicy = GetActionInfo(PowerSaveConstants.exportPolicy,
                "tag_wlv_ExportPolicyDisplayName",
                "tag_wlv_ExportPolicyDiscription",
                ActionMenu.Submenu,
                defaultAction | ActionAttributes.EnableMultipleSelectionLimited,
                configurePowerSaveBehaviour,
                workstationSupportedNodes,
                ReportAttributes.None,
                "PowerSaveIcon",
                exportPolicy);
        }

    }
}
