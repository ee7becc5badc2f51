namespace Obvilix.Console.MMC {
    using System;
    
    
    internal partial class PowerSaveResources {
        
        internal static string tag_psle_Never {
            get {
                return ResourceManager.GetString("tag_psle_Never", resourceCulture);
            }
        }
        
        internal static string tag_psle_NotAllowed {
            get {
                return ResourceManager.GetString("tag_psle_NotAllowed", resourceCulture);
            }
        }
        
        internal static string tag_psle_ThirtyDayEval {
            get {
                return ResourceManager.GetString("tag_psle_ThirtyDayEval", resourceCulture);
            }
        }
        
        internal static string tag_pslt_Eval {
            get {
                return ResourceManager.GetString("tag_pslt_Eval", resourceCulture);
            }
        }
        
        internal static string tag_pslt_Full {
            get {
                return ResourceManager.GetString("tag_pslt_Full", resourceCulture);
            }
        }
        
        internal static string tag_pslt_None {
            get {
                return ResourceManager.GetString("tag_pslt_None", resourceCulture);
            }
        }
        
        internal static string tag_pslt_NotForResale {
            get {
                return ResourceManager.GetString("tag_pslt_NotForResale", resourceCulture);
            }
        }
        
        internal static string tag_pslt_Subscription {
            get {
                return ResourceManager.GetString("tag_pslt_Subscription", resourceCulture);
            }
        }
        
        internal static string tag_pslt_SubscriptionEval {
            get {
                return ResourceManager.GetString("tag_pslt_SubscriptionEval", resourceCulture);
            }
        }
        
        internal static string tag_pslt_SubscriptionNotForResale {
            get {
                return ResourceManager.GetString("tag_pslt_SubscriptionNotForResale", resourceCulture);
            }
        }
        
        internal static string tag_psmf_prePopulatedMacProfiles {
            get {
                return ResourceManager.GetString("tag_psmf_prePopulatedMacProfiles", resourceCulture);
            }
        }
        
        internal static string tag_psmf_psMacClickHere {
            get {
                return ResourceManager.GetString("tag_psmf_psMacClickHere", resourceCulture);
            }
        }
        
        internal static string tag_psmf_psMacFunctionalityMsg {
            get {
                return ResourceManager.GetString("tag_psmf_psMacFunctionalityMsg", resourceCulture);
            }
        }
        
        internal static string tag_psmf_psMacFunctionalityTitle {
            get {
                return ResourceManager.GetString("tag_psmf_psMacFunctionalityTitle", resourceCulture);
            }
        }
        
        internal static string tag_pspc_ECPImageButtonText {
            get {
                return ResourceManager.GetString("tag_pspc_ECPImageButtonText", resourceCulture);
            }
        }
        
        internal static string tag_pspc_PowerPlansImageButtonText {
            get {
                return ResourceManager.GetString("tag_pspc_PowerPlansImageButtonText", resourceCulture);
            }
        }
        
        internal static string tag_pspp_Reports_title {
            get {
                return ResourceManager.GetString("tag_pspp_Reports_title", resourceCulture);
            }
        }
        
        internal static string tag_pspp_Reports_title1 {
            get {
                return ResourceManager.GetString("tag_pspp_Reports_title1", resourceCulture);
            }
        }
        
        internal static string tag_psr_containsWksInfoOnlyIfPSInstalled {
            get {
                return ResourceManager.GetString("tag_psr_containsWksInfoOnlyIfPSInstalled", resourceCulture);
            }
        }
        
        internal static string tag_psr_noneOfTheWksHasPSInstalledMsg {
            get {
                return ResourceManager.GetString("tag_psr_noneOfTheWksHasPSInstalledMsg", resourceCulture);
            }
        }
        
        internal static string tag_pstd_AboutLicenseKey {
            get {
                return ResourceManager.GetString("tag_pstd_AboutLicenseKey", resourceCulture);
            }
        }
        
        internal static string tag_pstd_DeselectAll {
            get {
                return ResourceManager.GetString("tag_pstd_DeselectAll", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Export {
            get {
                return ResourceManager.GetString("tag_pstd_Export", resourceCulture);
            }
        }
        
        internal static string tag_pstd_ExportDescMsg {
            get {
                return ResourceManager.GetString("tag_pstd_ExportDescMsg", resourceCulture);
            }
        }
        
        internal static string tag_pstd_ExportWithHotKeySyb {
            get {
                return ResourceManager.GetString("tag_pstd_ExportWithHotKeySyb", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Help_btnDeselectAll {
            get {
                return ResourceManager.GetString("tag_pstd_Help_btnDeselectAll", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Help_btnExport {
            get {
                return ResourceManager.GetString("tag_pstd_Help_btnExport", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Help_btnImport {
            get {
                return ResourceManager.GetString("tag_pstd_Help_btnImport", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Help_btnSelectAll {
            get {
                return ResourceManager.GetString("tag_pstd_Help_btnSelectAll", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Help_tvPowerSaveTemplates {
            get {
                return ResourceManager.GetString("tag_pstd_Help_tvPowerSaveTemplates", resourceCulture);
            }
        }
        
        internal static string tag_pstd_Import {
            get {
                return ResourceManager.GetString("tag_pstd_Import", resourceCulture);
            }
        }
        
        internal static string tag_pstd_ImportWithHotKeySyb {
            get {
                return ResourceManager.GetString("tag_pstd_ImportWithHotKeySyb", resourceCulture);
            }
        }
        
        internal static string tag_pstd_PowerSaveTemplates {
            get {
                return ResourceManager.GetString("tag_pstd_PowerSaveTemplates", resourceCulture);
            }
        }
        
        internal static string tag_pstd_SelectAll {
            get {
                return ResourceManager.GetString("tag_pstd_SelectAll", resourceCulture);
            }
        }
        
        internal static string tag_ReassignPolicyDescription {
            get {
                return ResourceManager.GetString("tag_ReassignPolicyDescription", resourceCulture);
            }
        }
        
        internal static string tag_ReassignPolicyDlg_Assignpolicy {
            get {
                return ResourceManager.GetString("tag_ReassignPolicyDlg_Assignpolicy", resourceCulture);
            }
        }
        
        internal static string tag_ReassignPolicyDlg_ChosenWks {
            get {
                return ResourceManager.GetString("tag_ReassignPolicyDlg_ChosenWks", resourceCulture);
            }
        }
        
        internal static string tag_ReassignPolicyDlg_Title {
            get {
                return ResourceManager.GetString("tag_ReassignPolicyDlg_Title", resourceCulture);
            }
        }
        
        internal static string tag_RemoveButtonText {
            get {
                return ResourceManager.GetString("tag_RemoveButtonText", resourceCulture);
            }
        }
        
        internal static string tag_RenamePolicyDescription {
            get {
                return ResourceManager.GetString("tag_RenamePolicyDescription", resourceCulture);
            }
        }
        
        internal static string tag_RenPolicyDlg_lblExistPolicyName {
            get {
                return ResourceManager.GetString("tag_RenPolicyDlg_lblExistPolicyName", resourceCulture);
            }
        }
        
        internal static string tag_RenPolicyDlg_lblNewPolicyName {
            get {
                return ResourceManager.GetString("tag_RenPolicyDlg_lblNewPolicyName", resourceCulture);
            }
        }
        
        internal static string tag_RenPolicyDlg_TitleTxt {
            get {
                return ResourceManager.GetString("tag_RenPolicyDlg_TitleTxt", resourceCulture);
            }
        }
        
        internal static string tag_rep_Day {
            get {
                return ResourceManager.GetString("tag_rep_Day", resourceCulture);
            }
        }
        
        internal static string tag_rep_Days {
            get {
                return ResourceManager.GetString("tag_rep_Days", resourceCulture);
            }
        }
        
        internal static string tag_rep_Hrs {
            get {
                return ResourceManager.GetString("tag_rep_Hrs", resourceCulture);
            }
        }
        
        internal static string tag_rep_TotalSavings {
            get {
                return ResourceManager.GetString("tag_rep_TotalSavings", resourceCulture);
            }
        }
        
        internal static string tag_Report_AuditModeReportTitle {
            get {
                return ResourceManager.GetString("tag_Report_AuditModeReportTitle", resourceCulture);
            }
        }
        
        internal static string tag_Report_consumptionInKWH {
            get {
                return ResourceManager.GetString("tag_Report_consumptionInKWH", resourceCulture);
            }
        }
        
        internal static string tag_Report_ConsumptionProfile {
            get {
                return ResourceManager.GetString("tag_Report_ConsumptionProfile", resourceCulture);
            }
        }
        
        internal static string tag_report_DataMigrationInProgress {
            get {
                return ResourceManager.GetString("tag_report_DataMigrationInProgress", resourceCulture);
            }
        }
        
        internal static string tag_Report_FullOperationReportTitle {
            get {
                return ResourceManager.GetString("tag_Report_FullOperationReportTitle", resourceCulture);
            }
        }
        
        internal static string tag_Report_index {
            get {
                return ResourceManager.GetString("tag_Report_index", resourceCulture);
            }
        }
        
        internal static string tag_Report_IPAddress {
            get {
                return ResourceManager.GetString("tag_Report_IPAddress", resourceCulture);
            }
        }
        
        internal static string tag_Report_MACAddress {
            get {
                return ResourceManager.GetString("tag_Report_MACAddress", resourceCulture);
            }
        }
        
        internal static string tag_Report_monitorOff_days {
            get {
                return ResourceManager.GetString("tag_Report_monitorOff_days", resourceCulture);
            }
        }
        
        internal static string tag_Report_name {
            get {
                return ResourceManager.GetString("tag_Report_name", resourceCulture);
            }
        }
        
        internal static string tag_Report_pcOff_days {
            get {
                return ResourceManager.GetString("tag_Report_pcOff_days", resourceCulture);
            }
        }
        
        internal static string tag_Report_pcStandby_days {
            get {
                return ResourceManager.GetString("tag_Report_pcStandby_days", resourceCulture);
            }
        }
        
        internal static string tag_Report_Policy {
            get {
                return ResourceManager.GetString("tag_Report_Policy", resourceCulture);
            }
        }
        
        internal static string tag_Report_reportingServerName {
            get {
                return ResourceManager.GetString("tag_Report_reportingServerName", resourceCulture);
            }
        }
        
        internal static string tag_Report_Savings {
            get {
                return ResourceManager.GetString("tag_Report_Savings", resourceCulture);
            }
        }
        
        internal static string tag_Report_savingsInKWH {
            get {
                return ResourceManager.GetString("tag_Report_savingsInKWH", resourceCulture);
            }
        }
        
        internal static string tag_Report_SelectGroups {
            get {
                return ResourceManager.GetString("tag_Report_SelectGroups", resourceCulture);
            }
        }
        
        internal static string tag_Report_SelectWorkgroups {
            get {
                return ResourceManager.GetString("tag_Report_SelectWorkgroups", resourceCulture);
            }
        }
        
        internal static string tag_Report_WorkStationsGroup {
            get {
                return ResourceManager.GetString("tag_Report_WorkStationsGroup", resourceCulture);
            }
        }
        
        internal static string tag_ReportNameExistsAlready {
            get {
                return ResourceManager.GetString("tag_ReportNameExistsAlready", resourceCulture);
            }
        }
        
        internal static string tag_ReportNameHasBadChar {
            get {
                return ResourceManager.GetString("tag_ReportNameHasBadChar", resourceCulture);
            }
        }
        
        internal static string tag_ReprotValuesPropPageGroupBoxText {
            get {
                return ResourceManager.GetString("tag_ReprotValuesPropPageGroupBoxText", resourceCulture);
            }
        }
        
        internal static string tag_RetrieveButtonText {
            get {
                return ResourceManager.GetString("tag_RetrieveButtonText", resourceCulture);
            }
        }
        
        internal static string tag_rn_AccessDenied {
            get {
                return ResourceManager.GetString("tag_rn_AccessDenied", resourceCulture);
            }
        }
        
        internal static string tag_rn_CommonErrorMsg {
            get {
                return ResourceManager.GetString("tag_rn_CommonErrorMsg", resourceCulture);
            }
        }
        
        internal static string tag_rn_disclaimerReportIsEstimate {
            get {
                return ResourceManager.GetString("tag_rn_disclaimerReportIsEstimate", resourceCulture);
            }
        }
        
        internal static string tag_rn_DlgCaption {
            get {
                return ResourceManager.GetString("tag_rn_DlgCaption", resourceCulture);
            }
        }
        
        internal static string tag_rn_GeneratingReport_Message {
            get {
                return ResourceManager.GetString("tag_rn_GeneratingReport_Message", resourceCulture);
            }
        }
        
        internal static string tag_rn_GeneratingReport_Title {
            get {
                return ResourceManager.GetString("tag_rn_GeneratingReport_Title", resourceCulture);
            }
        }
        
        internal static string tag_rn_NoWksInCustomGroup {
            get {
                return ResourceManager.GetString("tag_rn_NoWksInCustomGroup", resourceCulture);
            }
        }
        
        internal static string tag_rn_PathOrNameTooLong {
            get {
                return ResourceManager.GetString("tag_rn_PathOrNameTooLong", resourceCulture);
            }
        }
        
        internal static string tag_RunningOnBatteries {
            get {
                return ResourceManager.GetString("tag_RunningOnBatteries", resourceCulture);
            }
        }
        
        internal static string tag_SameECPNameExist {
            get {
                return ResourceManager.GetString("tag_SameECPNameExist", resourceCulture);
            }
        }
        
        internal static string tag_sar_Date {
            get {
                return ResourceManager.GetString("tag_sar_Date", resourceCulture);
            }
        }
        
        internal static string tag_sar_description {
            get {
                return ResourceManager.GetString("tag_sar_description", resourceCulture);
            }
        }
        
        internal static string tag_sar_eventID {
            get {
                return ResourceManager.GetString("tag_sar_eventID", resourceCulture);
            }
        }
        
        internal static string tag_sar_initiatedBy {
            get {
                return ResourceManager.GetString("tag_sar_initiatedBy", resourceCulture);
            }
        }
        
        internal static string tag_sar_noActivityInSpecifiedDatesMsg {
            get {
                return ResourceManager.GetString("tag_sar_noActivityInSpecifiedDatesMsg", resourceCulture);
            }
        }
        
        internal static string tag_sar_powerSaveSystemActivityReport {
            get {
                return ResourceManager.GetString("tag_sar_powerSaveSystemActivityReport", resourceCulture);
            }
        }
        
        internal static string tag_sar_print {
            get {
                return ResourceManager.GetString("tag_sar_print", resourceCulture);
            }
        }
        
        internal static string tag_sar_reportCreated {
            get {
                return ResourceManager.GetString("tag_sar_reportCreated", resourceCulture);
            }
        }
        
        internal static string tag_sar_reportSummery {
            get {
                return ResourceManager.GetString("tag_sar_reportSummery", resourceCulture);
            }
        }
        
        internal static string tag_sar_status {
            get {
                return ResourceManager.GetString("tag_sar_status", resourceCulture);
            }
        }
        
        internal static string tag_sar_systemActivityDetails {
            get {
                return ResourceManager.GetString("tag_sar_systemActivityDetails", resourceCulture);
            }
        }
        
        internal static string tag_sar_Time {
            get {
                return ResourceManager.GetString("tag_sar_Time", resourceCulture);
            }
        }
        
        internal static string tag_sar_to {
            get {
                return ResourceManager.GetString("tag_sar_to", resourceCulture);
            }
        }
        
        internal static string tag_sar_wskIPAddress {
            get {
                return ResourceManager.GetString("tag_sar_wskIPAddress", resourceCulture);
            }
        }
        
        internal static string tag_sar_wskMacAddress {
            get {
                return ResourceManager.GetString("tag_sar_wskMacAddress", resourceCulture);
            }
        }
        
        internal static string tag_sar_wskName {
            get {
                return ResourceManager.GetString("tag_sar_wskName", resourceCulture);
            }
        }
        
        internal static string tag_Saturday {
            get {
                return ResourceManager.GetString("tag_Saturday", resourceCulture);
            }
        }
        
        internal static string tag_SaveButtonText {
            get {
                return ResourceManager.GetString("tag_SaveButtonText", resourceCulture);
            }
        }
        
        internal static string tag_SavingFailed {
            get {
                return ResourceManager.GetString("tag_SavingFailed", resourceCulture);
            }
        }
        
        internal static string tag_ScheduleInstallAndUpgradeWarningMsg {
            get {
                return ResourceManager.GetString("tag_ScheduleInstallAndUpgradeWarningMsg", resourceCulture);
            }
        }
        
        internal static string tag_secd_AddScheduleEventDlgText {
            get {
                return ResourceManager.GetString("tag_secd_AddScheduleEventDlgText", resourceCulture);
            }
        }
        
        internal static string tag_secd_ConflictingScheduleMsg {
            get {
                return ResourceManager.GetString("tag_secd_ConflictingScheduleMsg", resourceCulture);
            }
        }
        
        internal static string tag_secd_DaysLabelText {
            get {
                return ResourceManager.GetString("tag_secd_DaysLabelText", resourceCulture);
            }
        }
        
        internal static string tag_secd_DoNotWakeupClientCheckBoxText {
            get {
                return ResourceManager.GetString("tag_secd_DoNotWakeupClientCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_secd_EditScheduleEventDlgText {
            get {
                return ResourceManager.GetString("tag_secd_EditScheduleEventDlgText", resourceCulture);
            }
        }
        
        internal static string tag_secd_Error_SelectPowerPolicy {
            get {
                return ResourceManager.GetString("tag_secd_Error_SelectPowerPolicy", resourceCulture);
            }
        }
        
        internal static string tag_secd_Error_SelectWeekDay {
            get {
                return ResourceManager.GetString("tag_secd_Error_SelectWeekDay", resourceCulture);
            }
        }
        
        internal static string tag_secd_Error_SheduleStartTime {
            get {
                return ResourceManager.GetString("tag_secd_Error_SheduleStartTime", resourceCulture);
            }
        }
        
        internal static string tag_secd_SelectPowerPolicy {
            get {
                return ResourceManager.GetString("tag_secd_SelectPowerPolicy", resourceCulture);
            }
        }
        
        internal static string tag_secd_StartTimeLabelText {
            get {
                return ResourceManager.GetString("tag_secd_StartTimeLabelText", resourceCulture);
            }
        }
        
        internal static string tag_secd_WakeupClientCheckBoxText {
            get {
                return ResourceManager.GetString("tag_secd_WakeupClientCheckBoxText", resourceCulture);
            }
        }
        
        internal static string tag_SelectCustomGroupErrorMsg {
            get {
                return ResourceManager.GetString("tag_SelectCustomGroupErrorMsg", resourceCulture);
            }
        }
        
        internal static string tag_SelectEdit {
            get {
                return ResourceManager.GetString("tag_SelectEdit", resourceCulture);
            }
        }
        
        internal static string tag_SendButtonText {
            get {
                return ResourceManager.GetString("tag_SendButtonText", resourceCulture);
            }
        }
        
        internal static string tag_ShowAdditionalInactivityDef {
            get {
                return ResourceManager.GetString("tag_ShowAdditionalInactivityDef", resourceCulture);
            }
        }
        
        internal static string tag_Shut_NoSleep {
            get {
                return ResourceManager.GetString("tag_Shut_NoSleep", resourceCulture);
            }
        }
        
        internal static string tag_Shutdown {
            get {
                return ResourceManager.GetString("tag_Shutdown", resourceCulture);
            }
        }
        
        internal static string tag_smd_AllowDeferPMFor {
            get {
                return ResourceManager.GetString("tag_smd_AllowDeferPMFor", resourceCulture);
            }
        }
        
        internal static string tag_smd_DisableHotKey {
            get {
                return ResourceManager.GetString("tag_smd_DisableHotKey", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbAllowLWAndDeferPM {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbAllowLWAndDeferPM", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbDisableHotKey {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbDisableHotKey", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbHideEcoFactsMessage {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbHideEcoFactsMessage", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbHideStartMenuIcon {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbHideStartMenuIcon", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbHideTaskBarNotifIcon {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbHideTaskBarNotifIcon", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cbStayAwakeUserMode {
            get {
                return ResourceManager.GetString("tag_smd_Help_cbStayAwakeUserMode", resourceCulture);
            }
        }
        
        internal static string tag_smd_Help_cmbStayAwakeHours {
            get {
                return ResourceManager.GetString("tag_smd_Help_cmbStayAwakeHours", resourceCulture);
            }
        }
        
        internal static string tag_smd_HideEcoFactsMessage {
            get {
                return ResourceManager.GetString("tag_smd_HideEcoFactsMessage", resourceCulture);
            }
        }
        
        internal static string tag_smd_HideStartMenuIcon {
            get {
                return ResourceManager.GetString("tag_smd_HideStartMenuIcon", resourceCulture);
            }
        }
        
        internal static string tag_smd_HideTaskbarIcon {
            get {
                return ResourceManager.GetString("tag_smd_HideTaskbarIcon", resourceCulture);
            }
        }
        
        internal static string tag_smd_LocalWakeup {
            get {
                return ResourceManager.GetString("tag_smd_LocalWakeup", resourceCulture);
            }
        }
        
        internal static string tag_smd_LocalWakeupDesc {
            get {
                return ResourceManager.GetString("tag_smd_LocalWakeupDesc", resourceCulture);
            }
        }
        
        internal static string tag_smd_StayAwake {
            get {
                return ResourceManager.GetString("tag_smd_StayAwake", resourceCulture);
            }
        }
        
        internal static string tag_smd_StayAwakeDesc {
            get {
                return ResourceManager.GetString("tag_smd_StayAwakeDesc", resourceCulture);
            }
        }
        
        internal static string tag_smd_StayAwakeUserMsg1 {
            get {
                return ResourceManager.GetString("tag_smd_StayAwakeUserMsg1", resourceCulture);
            }
        }
        
        internal static string tag_smd_StayAwakeUserMsg2 {
            get {
                return ResourceManager.GetString("tag_smd_StayAwakeUserMsg2", resourceCulture);
            }
        }
        
        internal static string tag_smd_StealthMode {
            get {
                return ResourceManager.GetString("tag_smd_StealthMode", resourceCulture);
            }
        }
        
        internal static string tag_smd_StealthModeDesc {
            get {
                return ResourceManager.GetString("tag_smd_StealthModeDesc", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Change {
            get {
                return ResourceManager.GetString("tag_sodd_Change", resourceCulture);
            }
        }
        
        internal static string tag_sodd_EnableSaveOpenDocuments {
            get {
                return ResourceManager.GetString("tag_sodd_EnableSaveOpenDocuments", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Help_btnChange {
            get {
                return ResourceManager.GetString("tag_sodd_Help_btnChange", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Help_btnRestoreDefault {
            get {
                return ResourceManager.GetString("tag_sodd_Help_btnRestoreDefault", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Help_cbEnableAutoSave {
            get {
                return ResourceManager.GetString("tag_sodd_Help_cbEnableAutoSave", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Help_cbNotifyUserDocSaved {
            get {
                return ResourceManager.GetString("tag_sodd_Help_cbNotifyUserDocSaved", resourceCulture);
            }
        }
        
        internal static string tag_sodd_Help_tbSaveLocation {
            get {
                return ResourceManager.GetString("tag_sodd_Help_tbSaveLocation", resourceCulture);
            }
        }
        
        internal static string tag_sodd_msg_InvalidPath {
            get {
                return ResourceManager.GetString("tag_sodd_msg_InvalidPath", resourceCulture);
            }
        }
        
        internal static string tag_sodd_NotifyUserDocSaved {
            get {
                return ResourceManager.GetString("tag_sodd_NotifyUserDocSaved", resourceCulture);
            }
        }
        
        internal static string tag_sodd_RestoreDefault {
            get {
                return ResourceManager.GetString("tag_sodd_RestoreDefault", resourceCulture);
            }
        }
        
        internal static string tag_sodd_SaveOpenDocuments {
            get {
                return ResourceManager.GetString("tag_sodd_SaveOpenDocuments", resourceCulture);
            }
        }
        
        internal static string tag_StatusGroupBoxText {
            get {
                return ResourceManager.GetString("tag_StatusGroupBoxText", resourceCulture);
            }
        }
        
        internal static string tag_stfd_comments {
            get {
                return ResourceManager.GetString("tag_stfd_comments", resourceCulture);
            }
        }
        
        internal static string tag_stfd_email {
            get {
                return ResourceManager.GetString("tag_stfd_email", resourceCulture);
            }
        }
        
        internal static string tag_stfd_invalidEmailMessage {
            get {
                return ResourceManager.GetString("tag_stfd_invalidEmailMessage", resourceCulture);
            }
        }
        
        internal static string tag_stfd_message {
            get {
                return ResourceManager.GetString("tag_stfd_message", resourceCulture);
            }
        }
        
        internal static string tag_stfd_name {
            get {
                return ResourceManager.GetString("tag_stfd_name", resourceCulture);
            }
        }
        
        internal static string tag_stfd_phoneNo {
            get {
                return ResourceManager.GetString("tag_stfd_phoneNo", resourceCulture);
            }
        }
        
        internal static string tag_stfd_title {
            get {
                return ResourceManager.GetString("tag_stfd_title", resourceCulture);
            }
        }
        
        internal static string tag_stfd_tkNumber {
            get {
                return ResourceManager.GetString("tag_stfd_tkNumber", resourceCulture);
            }
        }
        
        internal static string tag_Sunday {
            get {
                return ResourceManager.GetString("tag_Sunday", resourceCulture);
            }
        }
        
        internal static string tag_Sure_Delete {
            get {
                return ResourceManager.GetString("tag_Sure_Delete", resourceCulture);
            }
        }
        
        internal static string tag_tar_accessDenied {
            get {
                return ResourceManager.GetString("tag_tar_accessDenied", resourceCulture);
            }
        }
        
        internal static string tag_tar_ErrPolicyNameContainsInvalidChar {
            get {
                return ResourceManager.GetString("tag_tar_ErrPolicyNameContainsInvalidChar", resourceCulture);
            }
        }
        
        internal static string tag_tar_ExpiredLicenseKey {
            get {
                return ResourceManager.GetString("tag_tar_ExpiredLicenseKey", resourceCulture);
            }
        }
        
        internal static string tag_tar_failed {
            get {
                return ResourceManager.GetString("tag_tar_failed", resourceCulture);
            }
        }
        
        internal static string tag_tar_invalid {
            get {
                return ResourceManager.GetString("tag_tar_invalid", resourceCulture);
            }
        }
        
        internal static string tag_tar_invalidLicenseKey {
            get {
                return ResourceManager.GetString("tag_tar_invalidLicenseKey", resourceCulture);
            }
        }
        
        internal static string tag_tar_no_failure {
            get {
                return ResourceManager.GetString("tag_tar_no_failure", resourceCulture);
            }
        }
        
        internal static string tag_tar_notFound {
            get {
                return ResourceManager.GetString("tag_tar_notFound", resourceCulture);
            }
        }
        
        internal static string tag_tar_passwordWithSpacesErrMsg {
            get {
                return ResourceManager.GetString("tag_tar_passwordWithSpacesErrMsg", resourceCulture);
            }
        }
        
        internal static string tag_tar_platformNotSupported {
            get {
                return ResourceManager.GetString("tag_tar_platformNotSupported", resourceCulture);
            }
        }
        
        internal static string tag_tar_sameVersionAlreadyInstalled {
            get {
                return ResourceManager.GetString("tag_tar_sameVersionAlreadyInstalled", resourceCulture);
            }
        }
        
        internal static string tag_tar_StatusNotMatched {
            get {
                return ResourceManager.GetString("tag_tar_StatusNotMatched", resourceCulture);
            }
        }
        
        internal static string tag_tar_systemMgmtException {
            get {
                return ResourceManager.GetString("tag_tar_systemMgmtException", resourceCulture);
            }
        }
        
        internal static string tag_tar_taskCancelled {
            get {
                return ResourceManager.GetString("tag_tar_taskCancelled", resourceCulture);
            }
        }
        
        internal static string tag_tar_Timeout {
            get {
                return ResourceManager.GetString("tag_tar_Timeout", resourceCulture);
            }
        }
        
        internal static string tag_tar_trialExpired {
            get {
                return ResourceManager.GetString("tag_tar_trialExpired", resourceCulture);
            }
        }
        
        internal static string tag_tar_wksNeedToUpgrade {
            get {
                return ResourceManager.GetString("tag_tar_wksNeedToUpgrade", resourceCulture);
            }
        }
        
        internal static string tag_TemplateExportedSucess {
            get {
                return ResourceManager.GetString("tag_TemplateExportedSucess", resourceCulture);
            }
        }
        
        internal static string tag_TemplateExportFailed {
            get {
                return ResourceManager.GetString("tag_TemplateExportFailed", resourceCulture);
            }
        }
        
        internal static string tag_Thursday {
            get {
                return ResourceManager.GetString("tag_Thursday", resourceCulture);
            }
        }
        
        internal static string tag_TimeoutActionsGroupBoxText {
            get {
                return ResourceManager.GetString("tag_TimeoutActionsGroupBoxText", resourceCulture);
            }
        }
        
        internal static string tag_Tuesday {
            get {
                return ResourceManager.GetString("tag_Tuesday", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffHDDAfter {
            get {
                return ResourceManager.GetString("tag_TurnoffHDDAfter", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffHDDAfterLabel {
            get {
                return ResourceManager.GetString("tag_TurnoffHDDAfterLabel", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffHDDFor {
            get {
                return ResourceManager.GetString("tag_TurnoffHDDFor", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffMonitorAfter {
            get {
                return ResourceManager.GetString("tag_TurnoffMonitorAfter", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffMonitorAfterLabel {
            get {
                return ResourceManager.GetString("tag_TurnoffMonitorAfterLabel", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffMonitorFor {
            get {
                return ResourceManager.GetString("tag_TurnoffMonitorFor", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffPCAfter {
            get {
                return ResourceManager.GetString("tag_TurnoffPCAfter", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffPCAfterLabel {
            get {
                return ResourceManager.GetString("tag_TurnoffPCAfterLabel", resourceCulture);
            }
        }
        
        internal static string tag_TurnoffPCFor {
            get {
                return ResourceManager.GetString("tag_TurnoffPCFor", resourceCulture);
            }
        }
        
        internal static string tag_und_BrowseFolderTitle {
            get {
                return ResourceManager.GetString("tag_und_BrowseFolderTitle", resourceCulture);
            }
        }
        
        internal static string tag_und_Change {
            get {
                return ResourceManager.GetString("tag_und_Change", resourceCulture);
            }
        }
        
        internal static string tag_und_Default {
            get {
                return ResourceManager.GetString("tag_und_Default", resourceCulture);
            }
        }
        
        internal static string tag_und_Help_btnChange {
            get {
                return ResourceManager.GetString("tag_und_Help_btnChange", resourceCulture);
            }
        }
        
        internal static string tag_und_Help_btnDefault {
            get {
                return ResourceManager.GetString("tag_und_Help_btnDefault", resourceCulture);
            }
        }
    }
}
