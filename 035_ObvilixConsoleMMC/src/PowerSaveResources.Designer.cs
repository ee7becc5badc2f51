namespace Obvilix.Console.MMC {
    using System;
    
    
    internal partial class PowerSaveResources {
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that Management Console received workstation data from a workstation and successfully saved the data..
        /// </summary>
        internal static string tag_event_1206_Description {
            get {
                return ResourceManager.GetString("tag_event_1206_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1206_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1206_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1206_Status {
            get {
                return ResourceManager.GetString("tag_event_1206_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that Management Console received workstation data from a workstation, but did not save the data because the data was invalid..
        /// </summary>
        internal static string tag_event_1207_Description {
            get {
                return ResourceManager.GetString("tag_event_1207_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1207_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1207_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1207_Status {
            get {
                return ResourceManager.GetString("tag_event_1207_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that Reports folder of Call Center was deleted issuing a new tag which will  only aggregate data received from now on..
        /// </summary>
        internal static string tag_event_1208_Description {
            get {
                return ResourceManager.GetString("tag_event_1208_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1208_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1208_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1208_Status {
            get {
                return ResourceManager.GetString("tag_event_1208_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates the creation or deletion if Today&apos;s Events and a new event tag which includes data received from that date..
        /// </summary>
        internal static string tag_event_1209_Description {
            get {
                return ResourceManager.GetString("tag_event_1209_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1209_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1209_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1209_Status {
            get {
                return ResourceManager.GetString("tag_event_1209_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates the receiving of real time activity status of a workstation in recorded to database..
        /// </summary>
        internal static string tag_event_1210_Description {
            get {
                return ResourceManager.GetString("tag_event_1210_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1210_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1210_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1210_Status {
            get {
                return ResourceManager.GetString("tag_event_1210_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates the real time activity status of a workstation was reported as SystemIdle in the database..
        /// </summary>
        internal static string tag_event_1211_Description {
            get {
                return ResourceManager.GetString("tag_event_1211_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1211_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1211_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1211_Status {
            get {
                return ResourceManager.GetString("tag_event_1211_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates the real time activity status of a workstation was reported as SystemSleepingS3 in the database..
        /// </summary>
        internal static string tag_event_1212_Description {
            get {
                return ResourceManager.GetString("tag_event_1212_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Call Center.
        /// </summary>
        internal static string tag_event_1212_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1212_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1212_Status {
            get {
                return ResourceManager.GetString("tag_event_1212_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates the generation of Power save or Power plan report..
        /// </summary>
        internal static string tag_event_1300_Description {
            get {
                return ResourceManager.GetString("tag_event_1300_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1300_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1300_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1300_Status {
            get {
                return ResourceManager.GetString("tag_event_1300_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that a new Consumption profile has been created..
        /// </summary>
        internal static string tag_event_1301_Description {
            get {
                return ResourceManager.GetString("tag_event_1301_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1301_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1301_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1301_Status {
            get {
                return ResourceManager.GetString("tag_event_1301_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that An existing Consumption profile has been edited..
        /// </summary>
        internal static string tag_event_1302_Description {
            get {
                return ResourceManager.GetString("tag_event_1302_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1302_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1302_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1302_Status {
            get {
                return ResourceManager.GetString("tag_event_1302_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that a Custom Consumption profile has been created, edited or deleted..
        /// </summary>
        internal static string tag_event_1303_Description {
            get {
                return ResourceManager.GetString("tag_event_1303_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1303_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1303_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1303_Status {
            get {
                return ResourceManager.GetString("tag_event_1303_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that the Power Save Settings have been applied on workstation..
        /// </summary>
        internal static string tag_event_1304_Description {
            get {
                return ResourceManager.GetString("tag_event_1304_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1304_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1304_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1304_Status {
            get {
                return ResourceManager.GetString("tag_event_1304_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to This event indicates that the Power plans have been applied on workstations..
        /// </summary>
        internal static string tag_event_1305_Description {
            get {
                return ResourceManager.GetString("tag_event_1305_Description", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_event_1305_InitiatedBy {
            get {
                return ResourceManager.GetString("tag_event_1305_InitiatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N/A.
        /// </summary>
        internal static string tag_event_1305_Status {
            get {
                return ResourceManager.GetString("tag_event_1305_Status", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Cost Per Kwh/cent.
        /// </summary>
        internal static string tag_Event_Cost {
            get {
                return ResourceManager.GetString("tag_Event_Cost", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Description of event.
        /// </summary>
        internal static string tag_Event_Desc {
            get {
                return ResourceManager.GetString("tag_Event_Desc", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Event Help.
        /// </summary>
        internal static string tag_EventHelpLabelText {
            get {
                return ResourceManager.GetString("tag_EventHelpLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Export Power Plan Settings have been successfully imported..
        /// </summary>
        internal static string tag_ExportPolicy_SuccessMessage {
            get {
                return ResourceManager.GetString("tag_ExportPolicy_SuccessMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Export the  Power Plan Settings to Common location..
        /// </summary>
        internal static string tag_ExportPolicyDescription {
            get {
                return ResourceManager.GetString("tag_ExportPolicyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to File Download Exception..
        /// </summary>
        internal static string tag_FileDownloadException {
            get {
                return ResourceManager.GetString("tag_FileDownloadException", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to &amp;Finish.
        /// </summary>
        internal static string tag_FinishButtonText {
            get {
                return ResourceManager.GetString("tag_FinishButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Bottom 25% EnergySavers:.
        /// </summary>
        internal static string tag_for_bottomEnergySaversHeader {
            get {
                return ResourceManager.GetString("tag_for_bottomEnergySaversHeader", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Top 25% EnergySavers:.
        /// </summary>
        internal static string tag_for_topEnergySaversHeader {
            get {
                return ResourceManager.GetString("tag_for_topEnergySaversHeader", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to on  stand by (hibernate) after.
        /// </summary>
        internal static string tag_ForStandBy {
            get {
                return ResourceManager.GetString("tag_ForStandBy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Friday.
        /// </summary>
        internal static string tag_Friday {
            get {
                return ResourceManager.GetString("tag_Friday", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Generate Reports.
        /// </summary>
        internal static string tag_GenerateReports {
            get {
                return ResourceManager.GetString("tag_GenerateReports", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Generate the Power plan Compliance and Power save Compliance reports..
        /// </summary>
        internal static string tag_GenerateReportsDescription {
            get {
                return ResourceManager.GetString("tag_GenerateReportsDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Help.
        /// </summary>
        internal static string tag_HelpButtonText {
            get {
                return ResourceManager.GetString("tag_HelpButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Hardware Settings.
        /// </summary>
        internal static string tag_HW_Settings {
            get {
                return ResourceManager.GetString("tag_HW_Settings", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Do you want to install WinPowChecker on all or select workstations?.
        /// </summary>
        internal static string tag_iacd_InstallActionConfirmationMsg {
            get {
                return ResourceManager.GetString("tag_iacd_InstallActionConfirmationMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please select the action you wish to perform on WinPowChecker.
        /// </summary>
        internal static string tag_iacd_InstallActionMsg {
            get {
                return ResourceManager.GetString("tag_iacd_InstallActionMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Install and restart.
        /// </summary>
        internal static string tag_iacd_InstallAndRestart {
            get {
                return ResourceManager.GetString("tag_iacd_InstallAndRestart", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Install without restart.
        /// </summary>
        internal static string tag_iacd_InstallWithoutRestart {
            get {
                return ResourceManager.GetString("tag_iacd_InstallWithoutRestart", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Imports the  Power Plan Settings to the Checkpoint..
        /// </summary>
        internal static string tag_ImportPolicyDescription {
            get {
                return ResourceManager.GetString("tag_ImportPolicyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Consider workstation inactive after (per. only when activity=0%).
        /// </summary>
        internal static string tag_InactivityDefinationsGroupBoxText {
            get {
                return ResourceManager.GetString("tag_InactivityDefinationsGroupBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid Location Path Provided. Please provide a valid path without question marks( &apos;\&apos;, &apos;/&apos;, &apos;?&apos;, &apos;;&apos;, &apos;&quot;&apos;, &apos;&lt;&apos;, &apos;&gt;&apos;, &apos;&amp;&apos;, &apos;%&apos;, &apos;|&apos;).
        /// </summary>
        internal static string tag_InavalidLocation {
            get {
                return ResourceManager.GetString("tag_InavalidLocation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Max. Energy Savings.
        /// </summary>
        internal static string tag_Increased_Savings {
            get {
                return ResourceManager.GetString("tag_Increased_Savings", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Action performed cannot be reversed with WinPowChecker already in operation. Are you sure you want to perform this action?.
        /// </summary>
        internal static string tag_InstallAndUpgradeWarningMsg {
            get {
                return ResourceManager.GetString("tag_InstallAndUpgradeWarningMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power Save Client.
        /// </summary>
        internal static string tag_InstallUpgradeUninstallClient {
            get {
                return ResourceManager.GetString("tag_InstallUpgradeUninstallClient", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Install, Upgrade or Uninstall the Power Save Client.
        /// </summary>
        internal static string tag_InstallUpgradeUninstallClientDescription {
            get {
                return ResourceManager.GetString("tag_InstallUpgradeUninstallClientDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to .
        /// </summary>
        internal static string tag_InvalidApp {
            get {
                return ResourceManager.GetString("tag_InvalidApp", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid Note. Please provide a valid note, note can not be empty.
        /// </summary>
        internal static string tag_InvalidNoteMsg {
            get {
                return ResourceManager.GetString("tag_InvalidNoteMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid Start Time. Start time can not be equal to end time..
        /// </summary>
        internal static string tag_InvalidStartTimeMsg {
            get {
                return ResourceManager.GetString("tag_InvalidStartTimeMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Stop Lookup.
        /// </summary>
        internal static string tag_LEC_CancelLookupConfig {
            get {
                return ResourceManager.GetString("tag_LEC_CancelLookupConfig", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Country/Region.
        /// </summary>
        internal static string tag_LEC_ContryRegionText {
            get {
                return ResourceManager.GetString("tag_LEC_ContryRegionText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to  Caption for Dialog.
        /// </summary>
        internal static string tag_LEC_DialogCaption {
            get {
                return ResourceManager.GetString("tag_LEC_DialogCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to  Text for Dialog.
        /// </summary>
        internal static string tag_LEC_DialogText {
            get {
                return ResourceManager.GetString("tag_LEC_DialogText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Note:.
        /// </summary>
        internal static string tag_LEC_EstimatedCostNote {
            get {
                return ResourceManager.GetString("tag_LEC_EstimatedCostNote", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to For an accurate value, we provide you with preferred rates by country / region.
        /// </summary>
        internal static string tag_LEC_EstimatedCostNote1 {
            get {
                return ResourceManager.GetString("tag_LEC_EstimatedCostNote1", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to You can override the default value and provide a custom cost. Tip: Refer to your electric bill to retrieve your true cost..
        /// </summary>
        internal static string tag_LEC_EstimatedCostNote2 {
            get {
                return ResourceManager.GetString("tag_LEC_EstimatedCostNote2", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Estimated energy cost (kwh).
        /// </summary>
        internal static string tag_LEC_EstimatedCostText {
            get {
                return ResourceManager.GetString("tag_LEC_EstimatedCostText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Update lookup data.
        /// </summary>
        internal static string tag_LEC_UpdateDataButtonText {
            get {
                return ResourceManager.GetString("tag_LEC_UpdateDataButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Checking for updates....
        /// </summary>
        internal static string tag_lecd_CheckingForUpdate {
            get {
                return ResourceManager.GetString("tag_lecd_CheckingForUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to No new updates available..
        /// </summary>
        internal static string tag_lecd_NoNewUpdates {
            get {
                return ResourceManager.GetString("tag_lecd_NoNewUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Lookup data updated successfully..
        /// </summary>
        internal static string tag_lecd_UpdateSuccessfull {
            get {
                return ResourceManager.GetString("tag_lecd_UpdateSuccessfull", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to License Update Warning.
        /// </summary>
        internal static string tag_Lic_ErrorMsgBoxTitle {
            get {
                return ResourceManager.GetString("tag_Lic_ErrorMsgBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Expires on:.
        /// </summary>
        internal static string tag_LicenseExpiresOnWithColon {
            get {
                return ResourceManager.GetString("tag_LicenseExpiresOnWithColon", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Serial Number:.
        /// </summary>
        internal static string tag_LicenseKeyWithColon {
            get {
                return ResourceManager.GetString("tag_LicenseKeyWithColon", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Calculate Cost.
        /// </summary>
        internal static string tag_LookupEneryCostButtonText {
            get {
                return ResourceManager.GetString("tag_LookupEneryCostButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Low workstation disruption.
        /// </summary>
        internal static string tag_Low_Disruption {
            get {
                return ResourceManager.GetString("tag_Low_Disruption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to WinPowChecker Client.
        /// </summary>
        internal static string tag_Manage_Monitor {
            get {
                return ResourceManager.GetString("tag_Manage_Monitor", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Administrator.
        /// </summary>
        internal static string tag_ManagerPrevilage_Administrator {
            get {
                return ResourceManager.GetString("tag_ManagerPrevilage_Administrator", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Guest.
        /// </summary>
        internal static string tag_ManagerPrevilage_Guest {
            get {
                return ResourceManager.GetString("tag_ManagerPrevilage_Guest", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to None.
        /// </summary>
        internal static string tag_ManagerPrevilage_None {
            get {
                return ResourceManager.GetString("tag_ManagerPrevilage_None", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power User.
        /// </summary>
        internal static string tag_ManagerPrevilage_PowerUser {
            get {
                return ResourceManager.GetString("tag_ManagerPrevilage_PowerUser", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to User.
        /// </summary>
        internal static string tag_ManagerPrevilage_User {
            get {
                return ResourceManager.GetString("tag_ManagerPrevilage_User", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The Power Plan can not be deleted as a Power Plan Policy is being using it..
        /// </summary>
        internal static string tag_Message_PolicyInUse {
            get {
                return ResourceManager.GetString("tag_Message_PolicyInUse", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Minutes.
        /// </summary>
        internal static string tag_Minutes {
            get {
                return ResourceManager.GetString("tag_Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Monday.
        /// </summary>
        internal static string tag_Monday {
            get {
                return ResourceManager.GetString("tag_Monday", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to App&amp;ly.
        /// </summary>
        internal static string tag_mpsd_Help_btnApply {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_btnApply", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string tag_mpsd_Help_btnCancel {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_btnCancel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Help.
        /// </summary>
        internal static string tag_mpsd_Help_btnHelp {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_btnHelp", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to OK.
        /// </summary>
        internal static string tag_mpsd_Help_btnOk {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_btnOk", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Retrieve.
        /// </summary>
        internal static string tag_mpsd_Help_btnRetrieve {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_btnRetrieve", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Help.
        /// </summary>
        internal static string tag_mpsd_Help_tvPowerSave {
            get {
                return ResourceManager.GetString("tag_mpsd_Help_tvPowerSave", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Multiple Event.
        /// </summary>
        internal static string tag_MultipleEvent {
            get {
                return ResourceManager.GetString("tag_MultipleEvent", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to N&amp;ew.
        /// </summary>
        internal static string tag_NewButtonText {
            get {
                return ResourceManager.GetString("tag_NewButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Create New Power Save Policy.
        /// </summary>
        internal static string tag_NewECP {
            get {
                return ResourceManager.GetString("tag_NewECP", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Create a new consumption profile.
        /// </summary>
        internal static string tag_NewECPDescription {
            get {
                return ResourceManager.GetString("tag_NewECPDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to  Create a New Policy by customizing existing policies.
        /// </summary>
        internal static string tag_NewPolicyDescription {
            get {
                return ResourceManager.GetString("tag_NewPolicyDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power Save Profile:.
        /// </summary>
        internal static string tag_NewPolicyDlg_lblPolicyName {
            get {
                return ResourceManager.GetString("tag_NewPolicyDlg_lblPolicyName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to New Power Save Profile.
        /// </summary>
        internal static string tag_NewPolicyDlg_TitleTxt {
            get {
                return ResourceManager.GetString("tag_NewPolicyDlg_TitleTxt", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Create New Power Plan Policy.
        /// </summary>
        internal static string tag_NewPowerPlan {
            get {
                return ResourceManager.GetString("tag_NewPowerPlan", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Create a new Power Plan.
        /// </summary>
        internal static string tag_NewPowerPlanDescription {
            get {
                return ResourceManager.GetString("tag_NewPowerPlanDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to &amp;Next &gt;.
        /// </summary>
        internal static string tag_NextButtonText {
            get {
                return ResourceManager.GetString("tag_NextButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Note.
        /// </summary>
        internal static string tag_Note {
            get {
                return ResourceManager.GetString("tag_Note", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The system will begin a shutdown process  during the selected hours.
        /// </summary>
        internal static string tag_Note_Evening {
            get {
                return ResourceManager.GetString("tag_Note_Evening", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The system will use the Power Plan Profile settings to automatically adjust the system state during the day according to the workstation incativity.
        /// </summary>
        internal static string tag_Note_Maintenance {
            get {
                return ResourceManager.GetString("tag_Note_Maintenance", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The policy will be applied to the selected workstation between select days/hours. This would be in addition to the Optimizer start/end time..
        /// </summary>
        internal static string tag_Note_WorkDayPolicy {
            get {
                return ResourceManager.GetString("tag_Note_WorkDayPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Notice.
        /// </summary>
        internal static string tag_NoticeMsgBoxTitle {
            get {
                return ResourceManager.GetString("tag_NoticeMsgBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to No workstations reporting to the server. Please connect the workstations to the server, close & open the node again and then access this functionality.
        /// </summary>
        internal static string tag_NoWorkstationReportingError {
            get {
                return ResourceManager.GetString("tag_NoWorkstationReportingError", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Average daily cost of bottom 25% EnergySavers.
        /// </summary>
        internal static string tag_nrd_aor_SavingsByBottom25Workstation {
            get {
                return ResourceManager.GetString("tag_nrd_aor_SavingsByBottom25Workstation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Average daily cost of top 25% EnergySavers.
        /// </summary>
        internal static string tag_nrd_aor_SavingsByTop25Workstation {
            get {
                return ResourceManager.GetString("tag_nrd_aor_SavingsByTop25Workstation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Audit Only.
        /// </summary>
        internal static string tag_nrd_AuditOnly {
            get {
                return ResourceManager.GetString("tag_nrd_AuditOnly", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The Audit Only reports provides information about energy utilization and costs. It does not apply any settings to workstations..
        /// </summary>
        internal static string tag_nrd_AuditOnlyReportDlgText {
            get {
                return ResourceManager.GetString("tag_nrd_AuditOnlyReportDlgText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to System Activity Report is not available for more than a Workstation..
        /// </summary>
        internal static string tag_nrd_cantGenerateSARforMultipleWksErrorMsg {
            get {
                return ResourceManager.GetString("tag_nrd_cantGenerateSARforMultipleWksErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to at.
        /// </summary>
        internal static string tag_nrd_DateTimeSeparator {
            get {
                return ResourceManager.GetString("tag_nrd_DateTimeSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Start date should be less than or equal to End date..
        /// </summary>
        internal static string tag_nrd_EndDateError {
            get {
                return ResourceManager.GetString("tag_nrd_EndDateError", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to From.
        /// </summary>
        internal static string tag_nrd_From {
            get {
                return ResourceManager.GetString("tag_nrd_From", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Full Operation.
        /// </summary>
        internal static string tag_nrd_FullOperation {
            get {
                return ResourceManager.GetString("tag_nrd_FullOperation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to The Full Operation reports provide information about realized energy savings by applying policies.
        /// </summary>
        internal static string tag_nrd_FullOperationReportDlgText {
            get {
                return ResourceManager.GetString("tag_nrd_FullOperationReportDlgText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Ge&amp;nerate.
        /// </summary>
        internal static string tag_nrd_GenerateButtonText {
            get {
                return ResourceManager.GetString("tag_nrd_GenerateButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please correct following errors:\n\nActivity Percentage must be between 0 to 100..
        /// </summary>
        internal static string tag_nrd_IncludePerfomenceErrorMsg {
            get {
                return ResourceManager.GetString("tag_nrd_IncludePerfomenceErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Include Workstation Power Plans data in the same report.
        /// </summary>
        internal static string tag_nrd_IncWinPowPlanCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_IncWinPowPlanCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to End time should be greater than start time..
        /// </summary>
        internal static string tag_nrd_InvalidEndTimeMsg {
            get {
                return ResourceManager.GetString("tag_nrd_InvalidEndTimeMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please provide value greater than 15 minutes..
        /// </summary>
        internal static string tag_nrd_InvalidTimeDiffMsg {
            get {
                return ResourceManager.GetString("tag_nrd_InvalidTimeDiffMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Select Generate Report:.
        /// </summary>
        internal static string tag_nrd_OnTheseDaysLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_OnTheseDaysLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to &amp;Open the HTML page when done.
        /// </summary>
        internal static string tag_nrd_OpenBrowserCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_OpenBrowserCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Only include workstations with % activity higher than.
        /// </summary>
        internal static string tag_nrd_PerCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_PerCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please correct following errors:\n\nPlease add the workstations in the left pane to generate the report..
        /// </summary>
        internal static string tag_nrd_PowerSaveCustomWksErrorMsg {
            get {
                return ResourceManager.GetString("tag_nrd_PowerSaveCustomWksErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Report na&amp;me:.
        /// </summary>
        internal static string tag_nrd_ReportNameLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_ReportNameLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Generate Report by event.
        /// </summary>
        internal static string tag_nrd_ReportOnEventCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_ReportOnEventCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Report t&amp;ype:.
        /// </summary>
        internal static string tag_nrd_ReportTypeLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_ReportTypeLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Bottom 25% EnergySavers.
        /// </summary>
        internal static string tag_nrd_SavingsByBottom25Workstation {
            get {
                return ResourceManager.GetString("tag_nrd_SavingsByBottom25Workstation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Cost Savings w.r.t. Custom cost.
        /// </summary>
        internal static string tag_nrd_SavingsByEnergy {
            get {
                return ResourceManager.GetString("tag_nrd_SavingsByEnergy", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power Plan Configuration by Workstation.
        /// </summary>
        internal static string tag_nrd_SavingsByPowerPlan {
            get {
                return ResourceManager.GetString("tag_nrd_SavingsByPowerPlan", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Top 25% EnergySavers.
        /// </summary>
        internal static string tag_nrd_SavingsByTop25Workstation {
            get {
                return ResourceManager.GetString("tag_nrd_SavingsByTop25Workstation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Savings By Workstation.
        /// </summary>
        internal static string tag_nrd_SavingsByWorkstation {
            get {
                return ResourceManager.GetString("tag_nrd_SavingsByWorkstation", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Please correct following errors:\n\nPlease select the week days..
        /// </summary>
        internal static string tag_nrd_SelectWeekDayErrorMsg {
            get {
                return ResourceManager.GetString("tag_nrd_SelectWeekDayErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to S&amp;tart time:.
        /// </summary>
        internal static string tag_nrd_StartTimeLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_StartTimeLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Stop time:.
        /// </summary>
        internal static string tag_nrd_StopTimeLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_StopTimeLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to System Activity Report.
        /// </summary>
        internal static string tag_nrd_SystemActivityReport {
            get {
                return ResourceManager.GetString("tag_nrd_SystemActivityReport", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to To.
        /// </summary>
        internal static string tag_nrd_To {
            get {
                return ResourceManager.GetString("tag_nrd_To", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to &amp;Today.
        /// </summary>
        internal static string tag_nrd_TodayLabelText {
            get {
                return ResourceManager.GetString("tag_nrd_TodayLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Work day start time should be less than the work day end time for work day policy..
        /// </summary>
        internal static string tag_nrd_WeekDayStartEndTimeErrorMsg {
            get {
                return ResourceManager.GetString("tag_nrd_WeekDayStartEndTimeErrorMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Workstation IP Address.
        /// </summary>
        internal static string tag_nrd_WksIPAddCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_WksIPAddCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Workstation MAC Address.
        /// </summary>
        internal static string tag_nrd_WksMACAddCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_WksMACAddCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Workstation Name.
        /// </summary>
        internal static string tag_nrd_WksNameCheckBoxText {
            get {
                return ResourceManager.GetString("tag_nrd_WksNameCheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Start date should be less than or equal to System date..
        /// </summary>
        internal static string tag_nrd_wrn_startdate {
            get {
                return ResourceManager.GetString("tag_nrd_wrn_startdate", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to OK.
        /// </summary>
        internal static string tag_OKButtonText {
            get {
                return ResourceManager.GetString("tag_OKButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to On Startup.
        /// </summary>
        internal static string tag_OnStartup {
            get {
                return ResourceManager.GetString("tag_OnStartup", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Password.
        /// </summary>
        internal static string tag_Password {
            get {
                return ResourceManager.GetString("tag_Password", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Admin Settings.
        /// </summary>
        internal static string tag_pc_AdminSettingsFormTitle {
            get {
                return ResourceManager.GetString("tag_pc_AdminSettingsFormTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power Save reset settings complete on all online computers.
        /// </summary>
        internal static string tag_pc_allOnlineWorkstationsCompleted {
            get {
                return ResourceManager.GetString("tag_pc_allOnlineWorkstationsCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to All the selected workstations could not be contacted..
        /// </summary>
        internal static string tag_pc_allWorkstationsOffline {
            get {
                return ResourceManager.GetString("tag_pc_allWorkstationsOffline", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Critical application names with bad character found: 
        ///{0}.
        /// </summary>
        internal static string tag_pc_ApplicationNameHasBadChar {
            get {
                return ResourceManager.GetString("tag_pc_ApplicationNameHasBadChar", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Apply consumption profile.
        /// </summary>
        internal static string tag_pc_ApplyConsumptionProfileTaskName {
            get {
                return ResourceManager.GetString("tag_pc_ApplyConsumptionProfileTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Apply Power Save Client license.
        /// </summary>
        internal static string tag_pc_ApplyLinceseTaskName {
            get {
                return ResourceManager.GetString("tag_pc_ApplyLinceseTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Apply power plan settings.
        /// </summary>
        internal static string tag_pc_ApplyPowerPlanTaskName {
            get {
                return ResourceManager.GetString("tag_pc_ApplyPowerPlanTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Apply settings.
        /// </summary>
        internal static string tag_pc_ApplySettingsTaskName {
            get {
                return ResourceManager.GetString("tag_pc_ApplySettingsTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to App name already exists in Critical Application list: {0},\n.
        /// </summary>
        internal static string tag_pc_AppNameAlreadyInCriticalAppListed {
            get {
                return ResourceManager.GetString("tag_pc_AppNameAlreadyInCriticalAppListed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to App name already exists in Non-Critical Application list: {0}, \n.
        /// </summary>
        internal static string tag_pc_AppNameAlreadyInNonCriticalAppListed {
            get {
                return ResourceManager.GetString("tag_pc_AppNameAlreadyInNonCriticalAppListed", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Application name has bad char
        ///\ \/:*?&quot;&lt;&gt;|
        ///.
        /// </summary>
        internal static string tag_pc_BadCharCaption {
            get {
                return ResourceManager.GetString("tag_pc_BadCharCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Format xml data not matching...
        /// </summary>
        internal static string tag_pc_BadXmlFormat {
            get {
                return ResourceManager.GetString("tag_pc_BadXmlFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Client cancelled settings configuration...
        /// </summary>
        internal static string tag_pc_ConfigCancelInformationMsg {
            get {
                return ResourceManager.GetString("tag_pc_ConfigCancelInformationMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Client Configuration Error.
        /// </summary>
        internal static string tag_pc_ConfigErrorTitle {
            get {
                return ResourceManager.GetString("tag_pc_ConfigErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Configure settings.
        /// </summary>
        internal static string tag_pc_ConfigureSettingsTaskName {
            get {
                return ResourceManager.GetString("tag_pc_ConfigureSettingsTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Are you trying to deploy the settings to workstation(s) already having Windows Power Save Client installed?.
        /// </summary>
        internal static string tag_pc_defaultMsiConfirmationMsg {
            get {
                return ResourceManager.GetString("tag_pc_defaultMsiConfirmationMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Delete Critical Application.
        /// </summary>
        internal static string tag_pc_DeleteAppTitle {
            get {
                return ResourceManager.GetString("tag_pc_DeleteAppTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Are you sure you want to delete {0}? when delete app, workstation will auto sleep/hibernate while the process is active.
        /// </summary>
        internal static string tag_pc_DeleteCriticalAppQuestion {
            get {
                return ResourceManager.GetString("tag_pc_DeleteCriticalAppQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Are you sure you want to delete {0}? when delete app, workstation will auto sleep/hibernate while the process isn\t active.
        /// </summary>
        internal static string tag_pc_DeleteNonCriticalAppQuestion {
            get {
                return ResourceManager.GetString("tag_pc_DeleteNonCriticalAppQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Duplicated File Name.
        /// </summary>
        internal static string tag_pc_DupeNameTitle {
            get {
                return ResourceManager.GetString("tag_pc_DupeNameTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Edit Default Settings.
        /// </summary>
        internal static string tag_pc_EditDefaultSettingsFormTitle {
            get {
                return ResourceManager.GetString("tag_pc_EditDefaultSettingsFormTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Editing Default Settings: {0}.
        /// </summary>
        internal static string tag_pc_EditDefaultSettingsStatusMsg {
            get {
                return ResourceManager.GetString("tag_pc_EditDefaultSettingsStatusMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Edit Defaults.
        /// </summary>
        internal static string tag_pc_EditDefaultsFormTitle {
            get {
                return ResourceManager.GetString("tag_pc_EditDefaultsFormTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Editing Defaults: {0}.
        /// </summary>
        internal static string tag_pc_EditDefaultsStatusMsg {
            get {
                return ResourceManager.GetString("tag_pc_EditDefaultsStatusMsg", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Entered Value is Invalid.
        /// </summary>
        internal static string tag_pc_EnteredValueIsInvalid {
            get {
                return ResourceManager.GetString("tag_pc_EnteredValueIsInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Invalid App Name.
        /// </summary>
        internal static string tag_pc_InvalidAppNameTitle {
            get {
                return ResourceManager.GetString("tag_pc_InvalidAppNameTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to No workstations reporting to the server. Please connect the workstations to the server, close &amp; open the node again and then access this functionality..
        /// </summary>
        internal static string tag_pc_noAvailableWorkstations {
            get {
                return ResourceManager.GetString("tag_pc_noAvailableWorkstations", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Settings.
        /// </summary>
        internal static string tag_pc_NormalFormTitle {
            get {
                return ResourceManager.GetString("tag_pc_NormalFormTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Power Save Client Setup.
        /// </summary>
        internal static string tag_pc_psConfigDlgTitle {
            get {
                return ResourceManager.GetString("tag_pc_psConfigDlgTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Reason:.
        /// </summary>
        internal static string tag_pc_Reason {
            get {
                return ResourceManager.GetString("tag_pc_Reason", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Get Power Save Client License Info.
        /// </summary>
        internal static string tag_pc_RetrieveLicenseInfoTaskName {
            get {
                return ResourceManager.GetString("tag_pc_RetrieveLicenseInfoTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Retrieve settings.
        /// </summary>
        internal static string tag_pc_RetrieveSettingsTaskName {
            get {
                return ResourceManager.GetString("tag_pc_RetrieveSettingsTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Select Critical Application.
        /// </summary>
        internal static string tag_pc_SelectAppTitle {
            get {
                return ResourceManager.GetString("tag_pc_SelectAppTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Windows Power Server Client Offline.
        /// </summary>
        internal static string tag_pc_selectedWorkstationOffline {
            get {
                return ResourceManager.GetString("tag_pc_selectedWorkstationOffline", resourceCulture);
            }
        }
    }
}
