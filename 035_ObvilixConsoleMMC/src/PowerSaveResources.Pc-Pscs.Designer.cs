namespace Obvilix.Console.MMC
{
    using System;
    
    
    internal partial class PowerSaveResources {

        internal static string tag_pc_StatusMsgApplyConfigSucceeded {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgApplyConfigSucceeded", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgApplyingLicense {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgApplyingLicense", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgApplyingSettings {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgApplyingSettings", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgApplyLicenseSucceeded {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgApplyLicenseSucceeded", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgErrorDecodingSettings {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgErrorDecodingSettings", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyConfig {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyConfig", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyConfigFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyConfigFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyConfigForAll {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyConfigForAll", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyConfigForSome {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyConfigForSome", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyLicenseFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyLicenseFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyLicenseForAll {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyLicenseForAll", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToApplyLicenseForSome {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToApplyLicenseForSome", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToRetrieveLicenseInfoFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToRetrieveLicenseInfoFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToRetrieveSettings {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToRetrieveSettings", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToRetrieveSettingsFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToRetrieveSettingsFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToRetrieveSettingsForAll {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToRetrieveSettingsForAll", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgFailedToRetrieveSettingsForSome {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgFailedToRetrieveSettingsForSome", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgRetrievedConfigFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgRetrievedConfigFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgRetrievedLicenseInfoFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgRetrievedLicenseInfoFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgRetrievingLicenseInfoFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgRetrievingLicenseInfoFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_StatusMsgRetrievingSettingsFor {
            get {
                return ResourceManager.GetString("tag_pc_StatusMsgRetrievingSettingsFor", resourceCulture);
            }
        }
        
        internal static string tag_pc_ValidUntil {
            get {
                return ResourceManager.GetString("tag_pc_ValidUntil", resourceCulture);
            }
        }
        
        internal static string tag_Percent {
            get {
                return ResourceManager.GetString("tag_Percent", resourceCulture);
            }
        }
        
        internal static string tag_PlanDescLabelText {
            get {
                return ResourceManager.GetString("tag_PlanDescLabelText", resourceCulture);
            }
        }
        
        internal static string tag_PluggedIn {
            get {
                return ResourceManager.GetString("tag_PluggedIn", resourceCulture);
            }
        }
        
        internal static string tag_PolicyAlreadyExists {
            get {
                return ResourceManager.GetString("tag_PolicyAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_PolicyDetailsDescription {
            get {
                return ResourceManager.GetString("tag_PolicyDetailsDescription", resourceCulture);
            }
        }
        
        internal static string tag_PolicyHelpLabelText {
            get {
                return ResourceManager.GetString("tag_PolicyHelpLabelText", resourceCulture);
            }
        }
        
        internal static string tag_PolicyNameLabelText {
            get {
                return ResourceManager.GetString("tag_PolicyNameLabelText", resourceCulture);
            }
        }
        
        internal static string tag_Power_Schedule {
            get {
                return ResourceManager.GetString("tag_Power_Schedule", resourceCulture);
            }
        }
        
        internal static string tag_PowerPlanText {
            get {
                return ResourceManager.GetString("tag_PowerPlanText", resourceCulture);
            }
        }
        
        internal static string tag_PowerSave {
            get {
                return ResourceManager.GetString("tag_PowerSave", resourceCulture);
            }
        }
        
        internal static string tag_PowerSavePasswordDlgTitle {
            get {
                return ResourceManager.GetString("tag_PowerSavePasswordDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_PowerSaveProductMotto {
            get {
                return ResourceManager.GetString("tag_PowerSaveProductMotto", resourceCulture);
            }
        }
        
        internal static string tag_PPA_CancelPowerPlanAssistance {
            get {
                return ResourceManager.GetString("tag_PPA_CancelPowerPlanAssistance", resourceCulture);
            }
        }
        
        internal static string tag_PPA_CreateNewPolicy {
            get {
                return ResourceManager.GetString("tag_PPA_CreateNewPolicy", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PlanSummaryDesc {
            get {
                return ResourceManager.GetString("tag_PPA_PlanSummaryDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyDays {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyDays", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyDaysEveryday {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyDaysEveryday", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyDaysSelectDays {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyDaysSelectDays", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyDaysWeekdays {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyDaysWeekdays", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyDaysWeekends {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyDaysWeekends", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyHighUsageTitle {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyHighUsageTitle", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicyLowUsageTitle {
            get {
                return ResourceManager.GetString("tag_PPA_PolicyLowUsageTitle", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicySoftwareUpdateTitle {
            get {
                return ResourceManager.GetString("tag_PPA_PolicySoftwareUpdateTitle", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicySummaryDesc {
            get {
                return ResourceManager.GetString("tag_PPA_PolicySummaryDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PolicySummaryDetailedMsg {
            get {
                return ResourceManager.GetString("tag_PPA_PolicySummaryDetailedMsg", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPlanAssistantStep {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPlanAssistantStep", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPlanDlgTitle {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPlanDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPlanName {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPlanName", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPlanNameDesc {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPlanNameDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPlanNameTitle {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPlanNameTitle", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPolicyDlgDays {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPolicyDlgDays", resourceCulture);
            }
        }
        
        internal static string tag_PPA_PowerPolicyDlgStartTime {
            get {
                return ResourceManager.GetString("tag_PPA_PowerPolicyDlgStartTime", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SelectHighUsagePolicy {
            get {
                return ResourceManager.GetString("tag_PPA_SelectHighUsagePolicy", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SelectLowUsagePolicy {
            get {
                return ResourceManager.GetString("tag_PPA_SelectLowUsagePolicy", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SelectSoftwareUpdatePolicy {
            get {
                return ResourceManager.GetString("tag_PPA_SelectSoftwareUpdatePolicy", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SoftwareUpdatesPeriod {
            get {
                return ResourceManager.GetString("tag_PPA_SoftwareUpdatesPeriod", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SoftwareUpdatesPeriodDesc {
            get {
                return ResourceManager.GetString("tag_PPA_SoftwareUpdatesPeriodDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_Summary {
            get {
                return ResourceManager.GetString("tag_PPA_Summary", resourceCulture);
            }
        }
        
        internal static string tag_PPA_SummaryDesc {
            get {
                return ResourceManager.GetString("tag_PPA_SummaryDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_WorkDaysHighUsage {
            get {
                return ResourceManager.GetString("tag_PPA_WorkDaysHighUsage", resourceCulture);
            }
        }
        
        internal static string tag_PPA_WorkDaysHighUsageDesc {
            get {
                return ResourceManager.GetString("tag_PPA_WorkDaysHighUsageDesc", resourceCulture);
            }
        }
        
        internal static string tag_PPA_WorkDaysLowUsage {
            get {
                return ResourceManager.GetString("tag_PPA_WorkDaysLowUsage", resourceCulture);
            }
        }
        
        internal static string tag_PPA_WorkDaysLowUsageDesc {
            get {
                return ResourceManager.GetString("tag_PPA_WorkDaysLowUsageDesc", resourceCulture);
            }
        }
        
        internal static string tag_ppad_Copy {
            get {
                return ResourceManager.GetString("tag_ppad_Copy", resourceCulture);
            }
        }
        
        internal static string tag_ppad_PowerPlanAssistant {
            get {
                return ResourceManager.GetString("tag_ppad_PowerPlanAssistant", resourceCulture);
            }
        }
        
        internal static string tag_ppad_PowerPlanAssistantTitle {
            get {
                return ResourceManager.GetString("tag_ppad_PowerPlanAssistantTitle", resourceCulture);
            }
        }
        
        internal static string tag_ppad_View {
            get {
                return ResourceManager.GetString("tag_ppad_View", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_cantDelDefaultPolicies {
            get {
                return ResourceManager.GetString("tag_ppcd_cantDelDefaultPolicies", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_CreatePowerPlanName {
            get {
                return ResourceManager.GetString("tag_ppcd_CreatePowerPlanName", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_DeletePlanButtonText {
            get {
                return ResourceManager.GetString("tag_ppcd_DeletePlanButtonText", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_DeletePowerPlanConfirmMsg {
            get {
                return ResourceManager.GetString("tag_ppcd_DeletePowerPlanConfirmMsg", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_DeletePowerPlanErrorMsg {
            get {
                return ResourceManager.GetString("tag_ppcd_DeletePowerPlanErrorMsg", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_DeletePowerPolicyConfirmMsg {
            get {
                return ResourceManager.GetString("tag_ppcd_DeletePowerPolicyConfirmMsg", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_EditPolicyButtonText {
            get {
                return ResourceManager.GetString("tag_ppcd_EditPolicyButtonText", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_EnterPowerPlanName {
            get {
                return ResourceManager.GetString("tag_ppcd_EnterPowerPlanName", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_EnterPowerPlanNameWithColun {
            get {
                return ResourceManager.GetString("tag_ppcd_EnterPowerPlanNameWithColun", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_Error_ChangePowerPlan1 {
            get {
                return ResourceManager.GetString("tag_ppcd_Error_ChangePowerPlan1", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_Error_ChangePowerPlan2 {
            get {
                return ResourceManager.GetString("tag_ppcd_Error_ChangePowerPlan2", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_Error_SaveChangesToPowerPlan1 {
            get {
                return ResourceManager.GetString("tag_ppcd_Error_SaveChangesToPowerPlan1", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_Error_SaveChangesToPowerPlan2 {
            get {
                return ResourceManager.GetString("tag_ppcd_Error_SaveChangesToPowerPlan2", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_Error_SaveChangesToPowerPlanCount {
            get {
                return ResourceManager.GetString("tag_ppcd_Error_SaveChangesToPowerPlanCount", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_ErrorMsgAddEventToPlan {
            get {
                return ResourceManager.GetString("tag_ppcd_ErrorMsgAddEventToPlan", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_ErrorMsgEnterPlanName {
            get {
                return ResourceManager.GetString("tag_ppcd_ErrorMsgEnterPlanName", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_ErrorMsgPlanNameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_ppcd_ErrorMsgPlanNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_ErrorMsgPlanNameInvalidCharacters {
            get {
                return ResourceManager.GetString("tag_ppcd_ErrorMsgPlanNameInvalidCharacters", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_ErrorMsgReservedPlanName {
            get {
                return ResourceManager.GetString("tag_ppcd_ErrorMsgReservedPlanName", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PlanScheduleGroupBoxText {
            get {
                return ResourceManager.GetString("tag_ppcd_PlanScheduleGroupBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PolicyInfoMsgLabelText {
            get {
                return ResourceManager.GetString("tag_ppcd_PolicyInfoMsgLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PolicyListGroupBoxText {
            get {
                return ResourceManager.GetString("tag_ppcd_PolicyListGroupBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PowerPlanChangeMsgCaption {
            get {
                return ResourceManager.GetString("tag_ppcd_PowerPlanChangeMsgCaption", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PowerPlanConfigDlgTitle {
            get {
                return ResourceManager.GetString("tag_ppcd_PowerPlanConfigDlgTitle", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PowerPolicyAssoMsg1 {
            get {
                return ResourceManager.GetString("tag_ppcd_PowerPolicyAssoMsg1", resourceCulture);
            }
        }
        
        internal static string tag_ppcd_PowerPolicyAssoMsg2 {
            get {
                return ResourceManager.GetString("tag_ppcd_PowerPolicyAssoMsg2", resourceCulture);
            }
        }
        
        internal static string tag_ppced_AlternateShutDownCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_AlternateShutDownCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_AlternateShutDownLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_AlternateShutDownLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_CPUUtilizationCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_CPUUtilizationCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_CPUUtilizationLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_CPUUtilizationLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_CreatePowerPolicyDlgText {
            get {
                return ResourceManager.GetString("tag_ppced_CreatePowerPolicyDlgText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_DiskUtilizationCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_DiskUtilizationCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_DiskUtilizationLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_DiskUtilizationLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_EditPowerPolicyDlgText {
            get {
                return ResourceManager.GetString("tag_ppced_EditPowerPolicyDlgText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_EnterPowerPolicyName {
            get {
                return ResourceManager.GetString("tag_ppced_EnterPowerPolicyName", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_AtLeastOneAppMsg {
            get {
                return ResourceManager.GetString("tag_ppced_Error_AtLeastOneAppMsg", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_ChangePowerPolicy1 {
            get {
                return ResourceManager.GetString("tag_ppced_Error_ChangePowerPolicy1", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_ChangePowerPolicy2 {
            get {
                return ResourceManager.GetString("tag_ppced_Error_ChangePowerPolicy2", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_EnterPolicyName {
            get {
                return ResourceManager.GetString("tag_ppced_Error_EnterPolicyName", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_HDDBattaryValueDiff {
            get {
                return ResourceManager.GetString("tag_ppced_Error_HDDBattaryValueDiff", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_HDDPluggedInValueDiff {
            get {
                return ResourceManager.GetString("tag_ppced_Error_HDDPluggedInValueDiff", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_InvalidAppName {
            get {
                return ResourceManager.GetString("tag_ppced_Error_InvalidAppName", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_MonitorBattaryValueDiff {
            get {
                return ResourceManager.GetString("tag_ppced_Error_MonitorBattaryValueDiff", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_MonitorPluggedInValueDiff {
            get {
                return ResourceManager.GetString("tag_ppced_Error_MonitorPluggedInValueDiff", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_PolicyNameAlreadyExists {
            get {
                return ResourceManager.GetString("tag_ppced_Error_PolicyNameAlreadyExists", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_PolicyNameInvalidCharacters {
            get {
                return ResourceManager.GetString("tag_ppced_Error_PolicyNameInvalidCharacters", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Error_ReservedPolicyName {
            get {
                return ResourceManager.GetString("tag_ppced_Error_ReservedPolicyName", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Hibernate {
            get {
                return ResourceManager.GetString("tag_ppced_Hibernate", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Hours {
            get {
                return ResourceManager.GetString("tag_ppced_Hours", resourceCulture);
            }
        }
        
        internal static string tag_ppced_IncludeRunnigAppsCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_IncludeRunnigAppsCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_IncludeRunnigAppsLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_IncludeRunnigAppsLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_ManageMonitorPowerCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_ManageMonitorPowerCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_ManageMonitorPowerLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_ManageMonitorPowerLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_ManagerPowerAfterCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_ManagerPowerAfterCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_ManagerPowerAfterLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_ManagerPowerAfterLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Minutes {
            get {
                return ResourceManager.GetString("tag_ppced_Minutes", resourceCulture);
            }
        }
        
        internal static string tag_ppced_NetworkUtilizationCheckBoxText {
            get {
                return ResourceManager.GetString("tag_ppced_NetworkUtilizationCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_NetworkUtilizationLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_NetworkUtilizationLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_NoteLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_NoteLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_NoteMessageLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_NoteMessageLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_OldPowerPlan {
            get {
                return ResourceManager.GetString("tag_ppced_OldPowerPlan", resourceCulture);
            }
        }
        
        internal static string tag_ppced_OldPowerPolicy {
            get {
                return ResourceManager.GetString("tag_ppced_OldPowerPolicy", resourceCulture);
            }
        }
        
        internal static string tag_ppced_PercentLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_PercentLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_PowerPolicyDlgCaption {
            get {
                return ResourceManager.GetString("tag_ppced_PowerPolicyDlgCaption", resourceCulture);
            }
        }
        
        internal static string tag_ppced_SampleEveryLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_SampleEveryLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_SampleRateLabelText {
            get {
                return ResourceManager.GetString("tag_ppced_SampleRateLabelText", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Shutdown {
            get {
                return ResourceManager.GetString("tag_ppced_Shutdown", resourceCulture);
            }
        }
        
        internal static string tag_ppced_Standby {
            get {
                return ResourceManager.GetString("tag_ppced_Standby", resourceCulture);
            }
        }
        
        internal static string tag_ppced_TurnOffHardDisk {
            get {
                return ResourceManager.GetString("tag_ppced_TurnOffHardDisk", resourceCulture);
            }
        }
        
        internal static string tag_ppced_TurnOffMonitor {
            get {
                return ResourceManager.GetString("tag_ppced_TurnOffMonitor", resourceCulture);
            }
        }
        
        internal static string tag_ppd_AssignPlan {
            get {
                return ResourceManager.GetString("tag_ppd_AssignPlan", resourceCulture);
            }
        }
        
        internal static string tag_ppd_Help_btnViewPolicy {
            get {
                return ResourceManager.GetString("tag_ppd_Help_btnViewPolicy", resourceCulture);
            }
        }
        
        internal static string tag_ppd_Help_clvScheduleEvents {
            get {
                return ResourceManager.GetString("tag_ppd_Help_clvScheduleEvents", resourceCulture);
            }
        }
        
        internal static string tag_ppd_Help_cmbPowerPlanName {
            get {
                return ResourceManager.GetString("tag_ppd_Help_cmbPowerPlanName", resourceCulture);
            }
        }
        
        internal static string tag_ppd_PoliciesToPlanDesc {
            get {
                return ResourceManager.GetString("tag_ppd_PoliciesToPlanDesc", resourceCulture);
            }
        }
        
        internal static string tag_ppd_PowerPlan {
            get {
                return ResourceManager.GetString("tag_ppd_PowerPlan", resourceCulture);
            }
        }
        
        internal static string tag_ppd_PowerPlanModificationHelpString {
            get {
                return ResourceManager.GetString("tag_ppd_PowerPlanModificationHelpString", resourceCulture);
            }
        }
        
        internal static string tag_PreviousButtonText {
            get {
                return ResourceManager.GetString("tag_PreviousButtonText", resourceCulture);
            }
        }
        
        internal static string tag_Product {
            get {
                return ResourceManager.GetString("tag_Product", resourceCulture);
            }
        }
        
        internal static string tag_ps_ActionExportReportDescription {
            get {
                return ResourceManager.GetString("tag_ps_ActionExportReportDescription", resourceCulture);
            }
        }
        
        internal static string tag_ps_ActionExportReportDisplayName {
            get {
                return ResourceManager.GetString("tag_ps_ActionExportReportDisplayName", resourceCulture);
            }
        }
        
        internal static string tag_ps_InvalidExportFormatMessage {
            get {
                return ResourceManager.GetString("tag_ps_InvalidExportFormatMessage", resourceCulture);
            }
        }
        
        internal static string tag_ps_InvalidExportFormatTitle {
            get {
                return ResourceManager.GetString("tag_ps_InvalidExportFormatTitle", resourceCulture);
            }
        }
        
        internal static string tag_ps_PlsSelectCriticalAppToRemove {
            get {
                return ResourceManager.GetString("tag_ps_PlsSelectCriticalAppToRemove", resourceCulture);
            }
        }
        
        internal static string tag_ps_PlsSelectNonCriticalAppToRemove {
            get {
                return ResourceManager.GetString("tag_ps_PlsSelectNonCriticalAppToRemove", resourceCulture);
            }
        }
        
        internal static string tag_ps_ProductDesctription {
            get {
                return ResourceManager.GetString("tag_ps_ProductDesctription", resourceCulture);
            }
        }
        
        internal static string tag_pscd_InvalidPsConfigXml {
            get {
                return ResourceManager.GetString("tag_pscd_InvalidPsConfigXml", resourceCulture);
            }
        }
        
        internal static string tag_pscs_CpuSamplingTimeNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_CpuSamplingTimeNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_CpuUsageNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_CpuUsageNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_DFTimeNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_DFTimeNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_DiskSampleTimeNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_DiskSampleTimeNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_DiskUsageTimeNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_DiskUsageTimeNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_InactivityIntervalTooBig {
            get {
                return ResourceManager.GetString("tag_pscs_InactivityIntervalTooBig", resourceCulture);
            }
        }
        
        internal static string tag_pscs_InactivityIntervalTooShort {
            get {
                return ResourceManager.GetString("tag_pscs_InactivityIntervalTooShort", resourceCulture);
            }
        }
        
        internal static string tag_pscs_LessThanSixteenChar {
            get {
                return ResourceManager.GetString("tag_pscs_LessThanSixteenChar", resourceCulture);
            }
        }
        
        internal static string tag_pscs_MonitorOffTimeoutNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_MonitorOffTimeoutNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_NewAndConfirmPwdNotSame {
            get {
                return ResourceManager.GetString("tag_pscs_NewAndConfirmPwdNotSame", resourceCulture);
            }
        }
        
        internal static string tag_pscs_PowerOffTimeoutNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_PowerOffTimeoutNotInRange", resourceCulture);
            }
        }
        
        internal static string tag_pscs_UserNotifTimeNotLessThanTimeout {
            get {
                return ResourceManager.GetString("tag_pscs_UserNotifTimeNotLessThanTimeout", resourceCulture);
            }
        }
        
        internal static string tag_pscs_UserNotifTimespanNotInRange {
            get {
                return ResourceManager.GetString("tag_pscs_UserNotifTimespanNotInRange", resourceCulture);
            }
        }
    }
}
