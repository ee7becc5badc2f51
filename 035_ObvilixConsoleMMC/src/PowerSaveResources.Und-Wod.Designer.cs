namespace Obvilix.Console.MMC {
    using System;
    
    
    internal partial class PowerSaveResources {
        
        internal static string tag_und_Help_cbNotifyUser {
            get {
                return ResourceManager.GetString("tag_und_Help_cbNotifyUser", resourceCulture);
            }
        }
        internal static string tag_und_Help_nudNotifyUserInAdvanceSec {
            get {
                return ResourceManager.GetString("tag_und_Help_nudNotifyUserInAdvanceSec", resourceCulture);
            }
        }
        internal static string tag_und_Help_pbNotifImage {
            get {
                return ResourceManager.GetString("tag_und_Help_pbNotifImage", resourceCulture);
            }
        }
        internal static string tag_und_Help_tbNotificationMsg {
            get {
                return ResourceManager.GetString("tag_und_Help_tbNotificationMsg", resourceCulture);
            }
        }
        internal static string tag_und_MaxImageSizeMsg {
            get {
                return ResourceManager.GetString("tag_und_MaxImageSizeMsg", resourceCulture);
            }
        }
        internal static string tag_und_msg_exceedImageSize {
            get {
                return ResourceManager.GetString("tag_und_msg_exceedImageSize", resourceCulture);
            }
        }
        internal static string tag_und_msg_ImportImage {
            get {
                return ResourceManager.GetString("tag_und_msg_ImportImage", resourceCulture);
            }
        }
        internal static string tag_und_MultiImagesMsg {
            get {
                return ResourceManager.GetString("tag_und_MultiImagesMsg", resourceCulture);
            }
        }
        internal static string tag_und_Note {
            get {
                return ResourceManager.GetString("tag_und_Note", resourceCulture);
            }
        }
        internal static string tag_und_NoteMessage {
            get {
                return ResourceManager.GetString("tag_und_NoteMessage", resourceCulture);
            }
        }
        internal static string tag_und_NotificationImage {
            get {
                return ResourceManager.GetString("tag_und_NotificationImage", resourceCulture);
            }
        }
        internal static string tag_und_NotificationMessage {
            get {
                return ResourceManager.GetString("tag_und_NotificationMessage", resourceCulture);
            }
        }
        internal static string tag_und_Notifyuser {
            get {
                return ResourceManager.GetString("tag_und_Notifyuser", resourceCulture);
            }
        }
        internal static string tag_und_secondsInAdvance {
            get {
                return ResourceManager.GetString("tag_und_secondsInAdvance", resourceCulture);
            }
        }
        internal static string tag_und_UserNotification {
            get {
                return ResourceManager.GetString("tag_und_UserNotification", resourceCulture);
            }
        }
        internal static string tag_UninstallWarningMsg {
            get {
                return ResourceManager.GetString("tag_UninstallWarningMsg", resourceCulture);
            }
        }
        internal static string tag_User_Experience {
            get {
                return ResourceManager.GetString("tag_User_Experience", resourceCulture);
            }
        }
        internal static string tag_UserInput {
            get {
                return ResourceManager.GetString("tag_UserInput", resourceCulture);
            }
        }
        internal static string tag_VaildCost {
            get {
                return ResourceManager.GetString("tag_VaildCost", resourceCulture);
            }
        }
        internal static string tag_Version {
            get {
                return ResourceManager.GetString("tag_Version", resourceCulture);
            }
        }
        internal static string tag_ViewPolicyButtonText {
            get {
                return ResourceManager.GetString("tag_ViewPolicyButtonText", resourceCulture);
            }
        }
        internal static string tag_vpp_ViewPowerPolicyDlgText {
            get {
                return ResourceManager.GetString("tag_vpp_ViewPowerPolicyDlgText", resourceCulture);
            }
        }
        internal static string tag_Wakeup_Client {
            get {
                return ResourceManager.GetString("tag_Wakeup_Client", resourceCulture);
            }
        }
        internal static string tag_Wednesday {
            get {
                return ResourceManager.GetString("tag_Wednesday", resourceCulture);
            }
        }
        internal static string tag_WelcomePowerSave_CreateNewPowerPlan {
            get {
                return ResourceManager.GetString("tag_WelcomePowerSave_CreateNewPowerPlan", resourceCulture);
            }
        }
        internal static string tag_WelcomePowerSave_Heading {
            get {
                return ResourceManager.GetString("tag_WelcomePowerSave_Heading", resourceCulture);
            }
        }
        internal static string tag_WelcomePowerSave_HeadingDesc {
            get {
                return ResourceManager.GetString("tag_WelcomePowerSave_HeadingDesc", resourceCulture);
            }
        }
        internal static string tag_wipp_CreateInstallPropPageTitle {
            get {
                return ResourceManager.GetString("tag_wipp_CreateInstallPropPageTitle", resourceCulture);
            }
        }
        internal static string tag_Wireless_NetCon {
            get {
                return ResourceManager.GetString("tag_Wireless_NetCon", resourceCulture);
            }
        }
        internal static string tag_wlv_AdministerPowerSaveDescription {
            get {
                return ResourceManager.GetString("tag_wlv_AdministerPowerSaveDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_AdministerPowerSaveDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_AdministerPowerSaveDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyPlanDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyPlanDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyPlanDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyPlanDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyProfileECPDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyProfileECPDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyProfileECPDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyProfileECPDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyWksLicenseDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyWksLicenseDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_ApplyWksLicenseDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ApplyWksLicenseDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_CantMultiRetr {
            get {
                return ResourceManager.GetString("tag_wlv_CantMultiRetr", resourceCulture);
            }
        }
        internal static string tag_wlv_ChooseMsiAllFilesType {
            get {
                return ResourceManager.GetString("tag_wlv_ChooseMsiAllFilesType", resourceCulture);
            }
        }
        internal static string tag_wlv_ChooseMsiDialogTitle {
            get {
                return ResourceManager.GetString("tag_wlv_ChooseMsiDialogTitle", resourceCulture);
            }
        }
        internal static string tag_wlv_ChooseMsiDialogTitleForCore {
            get {
                return ResourceManager.GetString("tag_wlv_ChooseMsiDialogTitleForCore", resourceCulture);
            }
        }
        internal static string tag_wlv_ChooseMsiMsiFileType {
            get {
                return ResourceManager.GetString("tag_wlv_ChooseMsiMsiFileType", resourceCulture);
            }
        }
        internal static string tag_wlv_ChooseMsiMsiFileTypeForCore {
            get {
                return ResourceManager.GetString("tag_wlv_ChooseMsiMsiFileTypeForCore", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnComputerModel {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnComputerModel", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnConsumptionProfile {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnConsumptionProfile", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnEnabled {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnEnabled", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnLastConfig {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnLastConfig", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnLastEvent {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnLastEvent", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnLicenseType {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnLicenseType", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnMode {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnMode", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnMonitorModel {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnMonitorModel", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnPolicy {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnPolicy", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnPowerPlan {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnPowerPlan", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnVersion {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnVersion", resourceCulture);
            }
        }
        internal static string tag_wlv_ColumnWindowsPowerOptions {
            get {
                return ResourceManager.GetString("tag_wlv_ColumnWindowsPowerOptions", resourceCulture);
            }
        }
        internal static string tag_wlv_ConfigPowerSaveDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ConfigPowerSaveDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_ConfigPowerSaveDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ConfigPowerSaveDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ConfigurationSettingsReport {
            get {
                return ResourceManager.GetString("tag_wlv_ConfigurationSettingsReport", resourceCulture);
            }
        }
        internal static string tag_wlv_ConfigurationSettingsReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_ConfigurationSettingsReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_configureECP {
            get {
                return ResourceManager.GetString("tag_wlv_configureECP", resourceCulture);
            }
        }
        internal static string tag_wlv_configureECPDesc {
            get {
                return ResourceManager.GetString("tag_wlv_configureECPDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_configurePowerPlan {
            get {
                return ResourceManager.GetString("tag_wlv_configurePowerPlan", resourceCulture);
            }
        }
        internal static string tag_wlv_configurePowerPlanDesc {
            get {
                return ResourceManager.GetString("tag_wlv_configurePowerPlanDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_CopyPolicyDescription {
            get {
                return ResourceManager.GetString("tag_wlv_CopyPolicyDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_CopyPolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_CopyPolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_createECP {
            get {
                return ResourceManager.GetString("tag_wlv_createECP", resourceCulture);
            }
        }
        internal static string tag_wlv_createECPDesc {
            get {
                return ResourceManager.GetString("tag_wlv_createECPDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_CreateNewDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_CreateNewDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_CreateNewECPDescription {
            get {
                return ResourceManager.GetString("tag_wlv_CreateNewECPDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_CreateNewECPDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_CreateNewECPDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_CreateNewPlanDescription {
            get {
                return ResourceManager.GetString("tag_wlv_CreateNewPlanDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_createPowerPlan {
            get {
                return ResourceManager.GetString("tag_wlv_createPowerPlan", resourceCulture);
            }
        }
        internal static string tag_wlv_createPowerPlanDesc {
            get {
                return ResourceManager.GetString("tag_wlv_createPowerPlanDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_DeletePolicyDescription {
            get {
                return ResourceManager.GetString("tag_wlv_DeletePolicyDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_DeletePolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_DeletePolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_DetailedAuditReport {
            get {
                return ResourceManager.GetString("tag_wlv_DetailedAuditReport", resourceCulture);
            }
        }
        internal static string tag_wlv_DetailedAuditReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_DetailedAuditReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_DetailedFullOperationReport {
            get {
                return ResourceManager.GetString("tag_wlv_DetailedFullOperationReport", resourceCulture);
            }
        }
        internal static string tag_wlv_DetailedFullOperationReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_DetailedFullOperationReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_Disable {
            get {
                return ResourceManager.GetString("tag_wlv_Disable", resourceCulture);
            }
        }
        internal static string tag_wlv_DisablePasswordProtectionDescription {
            get {
                return ResourceManager.GetString("tag_wlv_DisablePasswordProtectionDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_Enable {
            get {
                return ResourceManager.GetString("tag_wlv_Enable", resourceCulture);
            }
        }
        internal static string tag_wlv_EnableAuditOnlyModeDescription {
            get {
                return ResourceManager.GetString("tag_wlv_EnableAuditOnlyModeDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_EnableAuditOnlyModeDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_EnableAuditOnlyModeDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_EnableFullModeDescription {
            get {
                return ResourceManager.GetString("tag_wlv_EnableFullModeDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_EnableFullModeDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_EnableFullModeDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_EnablePasswordProtectionDescription {
            get {
                return ResourceManager.GetString("tag_wlv_EnablePasswordProtectionDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_EnergyConsumptionProfileSubmenuPath {
            get {
                return ResourceManager.GetString("tag_wlv_EnergyConsumptionProfileSubmenuPath", resourceCulture);
            }
        }
        internal static string tag_wlv_ExportPolicyDiscription {
            get {
                return ResourceManager.GetString("tag_wlv_ExportPolicyDiscription", resourceCulture);
            }
        }
        internal static string tag_wlv_ExportPolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ExportPolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_exportReport {
            get {
                return ResourceManager.GetString("tag_wlv_exportReport", resourceCulture);
            }
        }
        internal static string tag_wlv_exportReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_exportReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_fileToInstallMustBeMsi {
            get {
                return ResourceManager.GetString("tag_wlv_fileToInstallMustBeMsi", resourceCulture);
            }
        }
        internal static string tag_wlv_ImportPolicyDiscription {
            get {
                return ResourceManager.GetString("tag_wlv_ImportPolicyDiscription", resourceCulture);
            }
        }
        internal static string tag_wlv_ImportPolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ImportPolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ImportPolicyMessage {
            get {
                return ResourceManager.GetString("tag_wlv_ImportPolicyMessage", resourceCulture);
            }
        }
        internal static string tag_wlv_initializingPSClient {
            get {
                return ResourceManager.GetString("tag_wlv_initializingPSClient", resourceCulture);
            }
        }
        internal static string tag_wlv_initializingPSClientDesc {
            get {
                return ResourceManager.GetString("tag_wlv_initializingPSClientDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_InstallPowerSaveClient {
            get {
                return ResourceManager.GetString("tag_wlv_InstallPowerSaveClient", resourceCulture);
            }
        }
        internal static string tag_wlv_InstallPowerSaveClientDescription {
            get {
                return ResourceManager.GetString("tag_wlv_InstallPowerSaveClientDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_InvalidImportPolicy {
            get {
                return ResourceManager.GetString("tag_wlv_InvalidImportPolicy", resourceCulture);
            }
        }
        internal static string tag_wlv_LicenseDialogActionSubString {
            get {
                return ResourceManager.GetString("tag_wlv_LicenseDialogActionSubString", resourceCulture);
            }
        }
        internal static string tag_wlv_LicenseExpired {
            get {
                return ResourceManager.GetString("tag_wlv_LicenseExpired", resourceCulture);
            }
        }
        internal static string tag_wlv_NewPolicyDescription {
            get {
                return ResourceManager.GetString("tag_wlv_NewPolicyDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_NewPolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_NewPolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_PasswordProtectionSubmenuPath {
            get {
                return ResourceManager.GetString("tag_wlv_PasswordProtectionSubmenuPath", resourceCulture);
            }
        }
        internal static string tag_wlv_policyControlCenterDescription {
            get {
                return ResourceManager.GetString("tag_wlv_policyControlCenterDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_PolicyDetailsDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_PolicyDetailsDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_PowerPlansSubmenuPath {
            get {
                return ResourceManager.GetString("tag_wlv_PowerPlansSubmenuPath", resourceCulture);
            }
        }
        internal static string tag_wlv_PowerSaveModeSubmenuPath {
            get {
                return ResourceManager.GetString("tag_wlv_PowerSaveModeSubmenuPath", resourceCulture);
            }
        }
        internal static string tag_wlv_PowerSaveReport {
            get {
                return ResourceManager.GetString("tag_wlv_PowerSaveReport", resourceCulture);
            }
        }
        internal static string tag_wlv_PowerSaveReportDescription {
            get {
                return ResourceManager.GetString("tag_wlv_PowerSaveReportDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_PSAuditReport {
            get {
                return ResourceManager.GetString("tag_wlv_PSAuditReport", resourceCulture);
            }
        }
        internal static string tag_wlv_PSAuditReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_PSAuditReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_PSConfigurationUpdateDescription {
            get {
                return ResourceManager.GetString("tag_wlv_PSConfigurationUpdateDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_PSConfigurationUpdateDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_PSConfigurationUpdateDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_PSFullOperationReport {
            get {
                return ResourceManager.GetString("tag_wlv_PSFullOperationReport", resourceCulture);
            }
        }
        internal static string tag_wlv_PSFullOperationReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_PSFullOperationReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_PSMode_Audit {
            get {
                return ResourceManager.GetString("tag_wlv_PSMode_Audit", resourceCulture);
            }
        }
        internal static string tag_wlv_PSMode_DeferredMode {
            get {
                return ResourceManager.GetString("tag_wlv_PSMode_DeferredMode", resourceCulture);
            }
        }
        internal static string tag_wlv_PSMode_Full {
            get {
                return ResourceManager.GetString("tag_wlv_PSMode_Full", resourceCulture);
            }
        }
        internal static string tag_wlv_PSMode_RestartRequired {
            get {
                return ResourceManager.GetString("tag_wlv_PSMode_RestartRequired", resourceCulture);
            }
        }
        internal static string tag_wlv_PSMode_StayAwake {
            get {
                return ResourceManager.GetString("tag_wlv_PSMode_StayAwake", resourceCulture);
            }
        }
        internal static string tag_wlv_ReassignPolicyDescription {
            get {
                return ResourceManager.GetString("tag_wlv_ReassignPolicyDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_ReassignPolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ReassignPolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_RenamePolicyDescription {
            get {
                return ResourceManager.GetString("tag_wlv_RenamePolicyDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_RenamePolicyDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_RenamePolicyDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_ReportComment {
            get {
                return ResourceManager.GetString("tag_wlv_ReportComment", resourceCulture);
            }
        }
        internal static string tag_wlv_ReportFromTo {
            get {
                return ResourceManager.GetString("tag_wlv_ReportFromTo", resourceCulture);
            }
        }
        internal static string tag_wlv_RetrieveMsg {
            get {
                return ResourceManager.GetString("tag_wlv_RetrieveMsg", resourceCulture);
            }
        }
        internal static string tag_wlv_sendingWksSavingsPSClient {
            get {
                return ResourceManager.GetString("tag_wlv_sendingWksSavingsPSClient", resourceCulture);
            }
        }
        internal static string tag_wlv_SendSavingsSummaryDiscription {
            get {
                return ResourceManager.GetString("tag_wlv_SendSavingsSummaryDiscription", resourceCulture);
            }
        }
        internal static string tag_wlv_SendToObvilixReport {
            get {
                return ResourceManager.GetString("tag_wlv_SendToObvilixReport", resourceCulture);
            }
        }
        internal static string tag_wlv_SendToObvilixReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_SendToObvilixReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_StealthModeDisableDesc {
            get {
                return ResourceManager.GetString("tag_wlv_StealthModeDisableDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_StealthModeDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_StealthModeDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_StealthModeEnableDesc {
            get {
                return ResourceManager.GetString("tag_wlv_StealthModeEnableDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_SummaryAuditReport {
            get {
                return ResourceManager.GetString("tag_wlv_SummaryAuditReport", resourceCulture);
            }
        }
        internal static string tag_wlv_SummaryAuditReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_SummaryAuditReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_SummaryFullOperationReport {
            get {
                return ResourceManager.GetString("tag_wlv_SummaryFullOperationReport", resourceCulture);
            }
        }
        internal static string tag_wlv_SummaryFullOperationReportDesc {
            get {
                return ResourceManager.GetString("tag_wlv_SummaryFullOperationReportDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_TaskDialogActionSubStringSettings {
            get {
                return ResourceManager.GetString("tag_wlv_TaskDialogActionSubStringSettings", resourceCulture);
            }
        }
        internal static string tag_wlv_TaskNameInstallWks {
            get {
                return ResourceManager.GetString("tag_wlv_TaskNameInstallWks", resourceCulture);
            }
        }
        internal static string tag_wlv_TaskNameUninstallWks {
            get {
                return ResourceManager.GetString("tag_wlv_TaskNameUninstallWks", resourceCulture);
            }
        }
        internal static string tag_wlv_TaskNameUpgradeWks {
            get {
                return ResourceManager.GetString("tag_wlv_TaskNameUpgradeWks", resourceCulture);
            }
        }
        internal static string tag_wlv_UninstallPowerSaveClient {
            get {
                return ResourceManager.GetString("tag_wlv_UninstallPowerSaveClient", resourceCulture);
            }
        }
        internal static string tag_wlv_UninstallPowerSaveClientDescription {
            get {
                return ResourceManager.GetString("tag_wlv_UninstallPowerSaveClientDescription", resourceCulture);
            }
        }
        internal static string tag_wlv_UninstallWarning {
            get {
                return ResourceManager.GetString("tag_wlv_UninstallWarning", resourceCulture);
            }
        }
        internal static string tag_wlv_ViewPolicyDetailsDisplayName {
            get {
                return ResourceManager.GetString("tag_wlv_ViewPolicyDetailsDisplayName", resourceCulture);
            }
        }
        internal static string tag_wlv_WindowsPowerOptions_Allow {
            get {
                return ResourceManager.GetString("tag_wlv_WindowsPowerOptions_Allow", resourceCulture);
            }
        }
        internal static string tag_wlv_WindowsPowerOptions_AllowDesc {
            get {
                return ResourceManager.GetString("tag_wlv_WindowsPowerOptions_AllowDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_WindowsPowerOptions_Override {
            get {
                return ResourceManager.GetString("tag_wlv_WindowsPowerOptions_Override", resourceCulture);
            }
        }
        internal static string tag_wlv_WindowsPowerOptions_OverrideDesc {
            get {
                return ResourceManager.GetString("tag_wlv_WindowsPowerOptions_OverrideDesc", resourceCulture);
            }
        }
        internal static string tag_wlv_WindowsPowerOptionsSubmenuPath {
            get {
                return ResourceManager.GetString("tag_wlv_WindowsPowerOptionsSubmenuPath", resourceCulture);
            }
        }
        internal static string tag_wmsi_Choose32MsiDialogTitle {
            get {
                return ResourceManager.GetString("tag_wmsi_Choose32MsiDialogTitle", resourceCulture);
            }
        }
        internal static string tag_wmsi_Choose64MsiDialogTitle {
            get {
                return ResourceManager.GetString("tag_wmsi_Choose64MsiDialogTitle", resourceCulture);
            }
        }
        internal static string tag_wmsi_Invalid32PSInstaller {
            get {
                return ResourceManager.GetString("tag_wmsi_Invalid32PSInstaller", resourceCulture);
            }
        }
        internal static string tag_wmsi_Invalid64PSInstaller {
            get {
                return ResourceManager.GetString("tag_wmsi_Invalid64PSInstaller", resourceCulture);
            }
        }
        internal static string tag_wmsi_InvalidPSInstaller {
            get {
                return ResourceManager.GetString("tag_wmsi_InvalidPSInstaller", resourceCulture);
            }
        }
        internal static string tag_wo_AtLeastOneDeviceEnabled {
            get {
                return ResourceManager.GetString("tag_wo_AtLeastOneDeviceEnabled", resourceCulture);
            }
        }
        internal static string tag_wod_AllowDevicesWakeupPC {
            get {
                return ResourceManager.GetString("tag_wod_AllowDevicesWakeupPC", resourceCulture);
            }
        }
        internal static string tag_wod_allowLWAndDeferPM {
            get {
                return ResourceManager.GetString("tag_wod_allowLWAndDeferPM", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbKeyboard {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbKeyboard", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbLogoffBeforePoweroff {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbLogoffBeforePoweroff", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbMouse {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbMouse", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbNIC {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbNIC", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbOverrideWindowsOptions {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbOverrideWindowsOptions", resourceCulture);
            }
        }
        internal static string tag_wod_Help_cbResumePasswordChallenge {
            get {
                return ResourceManager.GetString("tag_wod_Help_cbResumePasswordChallenge", resourceCulture);
            }
        }
        internal static string tag_wod_Keyboard {
            get {
                return ResourceManager.GetString("tag_wod_Keyboard", resourceCulture);
            }
        }
        internal static string tag_wod_localWakeup {
            get {
                return ResourceManager.GetString("tag_wod_localWakeup", resourceCulture);
            }
        }
        internal static string tag_wod_localWakeupDesc {
            get {
                return ResourceManager.GetString("tag_wod_localWakeupDesc", resourceCulture);
            }
        }
        internal static string tag_wod_LogoffBeforePoweroff {
            get {
                return ResourceManager.GetString("tag_wod_LogoffBeforePoweroff", resourceCulture);
            }
        }
        internal static string tag_wod_LogoffBeforePoweroffDesc {
            get {
                return ResourceManager.GetString("tag_wod_LogoffBeforePoweroffDesc", resourceCulture);
            }
        }
        internal static string tag_wod_Mouse {
            get {
                return ResourceManager.GetString("tag_wod_Mouse", resourceCulture);
            }
        }
        internal static string tag_wod_NetworkInterfaceCard {
            get {
                return ResourceManager.GetString("tag_wod_NetworkInterfaceCard", resourceCulture);
            }
        }
        internal static string tag_wod_OverrideWindowsOptions {
            get {
                return ResourceManager.GetString("tag_wod_OverrideWindowsOptions", resourceCulture);
            }
        }
        internal static string tag_wod_OverrideWindowsOptionsDesc {
            get {
                return ResourceManager.GetString("tag_wod_OverrideWindowsOptionsDesc", resourceCulture);
            }
        }
        internal static string tag_wod_ResumePasswordChallenge {
            get {
                return ResourceManager.GetString("tag_wod_ResumePasswordChallenge", resourceCulture);
            }
        }
    }
}
