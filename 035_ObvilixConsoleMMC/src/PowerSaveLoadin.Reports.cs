/*
 * Feeds workstation power-save status into the reporting database, keeps an encrypted install
 * record and derives license state from it, and drives report creation from the console. Status
 * updates go through UpdateReportingDatabaseFromStatusData, which resolves policy and consumption
 * profile ids and writes any defaulted profile id back to the subscriber datastore before one
 * batched reporting-database write. SaveLicenseDetails relies on GetInstallDate for the install
 * time and for whether the assembly version moved forward, then stores license info in
 * PowerSaveServerConfiguration under a server lock. GenerateReport maps the selected workstations
 * to server ids and checks data migration and currency agreement. It then shows the new-report
 * dialog until a name is accepted or the user cancels, and hands off to ServerBasedReportHandler,
 * while configuration-settings reports go to ConfigurationReportReportHandler and the group
 * helpers build the server-to-workstation map from custom groups.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using System.Reflection;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;
using System.Collections.Generic;
using System.Globalization;

namespace Obvilix.Console.MMC
{
    public partial class PowerSaveLoadin : Loadin, IActionHandler
    {
        #region Private methods

        /// <summary>
        /// Builds one RDBWorkstationInfo per workstation that reports a policy id or a consumption
        /// profile id, and sends them all to the reporting database in one batch at the end.
        /// Workstations reporting neither item get no row. A missing or "-1" profile is resolved to
        /// a concrete id and written back to the subscriber datastore through
        /// UpdateWksConsumptionProfileIdInODB, so the datastore and the reporting database end up
        /// holding the same id.
        /// </summary>
        private void UpdateReportingDatabaseFromStatusData(Dictionary<WorkstationId, WorkstationStatus> status)
        {
            List<RDBWorkstationInfo> lrdbwsi = new List<RDBWorkstationInfo>();
            List<WorkstationId> lstWks = new List<WorkstationId>(status.Keys);

            // One handler, built from the owner server's connection string, serves every lookup in
            // the loop and the final batched write.
            ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(this.OwnerServer.RDBConnectionString);

            foreach (WorkstationId wsi in lstWks)
            {
                WorkstationStatus ws = status[wsi];
                object oPolicy = ws.GetStatusItemValue(m_sidPsPolicyId);
                object oConsumptionProfile = ws.GetStatusItemValue(m_sidPsConsumptionProfile);

                // Either status item is enough to produce a row; whichever one is absent falls
                // back to a default below.
                if (oPolicy != null || oConsumptionProfile != null)
                {
                    int policyId;
                    // A missing value, non-integer text or a negative number all fall back to the
                    // id that the reporting database holds for the policy named "Default".
                    // Example: "7" gives 7, while "-3" or "abc" give the Default policy id.
                    if (oPolicy == null || !int.TryParse(oPolicy.ToString(), out policyId) || policyId < 0)
                    {
                        policyId = rdbHandler.GetPolicyIdFromName("Default");
                    }

                    int ecpId;//ecp id => consumption profile id in database
                    // Three cases for the profile. Null maps to 0 and is written back. "-1" is
                    // looked up in the reporting database, falls back to 0, and the result is
                    // written back. Any other integer is used as parsed, with no write-back. If
                    // the text does not parse at all, TryParse leaves ecpId at 0 and nothing is
                    // written back.
                    if (oConsumptionProfile == null)
                    {
                        ecpId = 0;//ecp id of device default
                        UpdateWksConsumptionProfileIdInODB(wsi,ecpId);
                    }
                    else if (int.TryParse(oConsumptionProfile.ToString(), out ecpId) && ecpId == -1)//Device Default
                    {
                        // Reuses the profile id already stored for this workstation in the
                        // reporting database; 0 is used only when none is found there.
                        if (!rdbHandler.GetWorkstationECPId(wsi, out ecpId))
                        {
                            ecpId = 0;//ecp id of device default
                        }
                        UpdateWksConsumptionProfileIdInODB(wsi,ecpId);
                    }

                    // Translates the datastore ecp id into the reporting database's own profile
                    // row id, which is the value RDBWorkstationInfo carries.
                    int profileId = rdbHandler.GetIdFromEcpId(ecpId);

                    RDBWorkstationInfo rdbwsi = new RDBWorkstationInfo(wsi.guid, policyId, profileId);
                    lrdbwsi.Add(rdbwsi);
                }
            }
            // Single batched write after the loop; it is reached even when no workstation
            // qualified and the list is empty.
            rdbHandler.InsertOrUpdateWorkstationStatus(lrdbwsi);
        }

        /// <summary>
        /// Sends one Number status item, "ConsumptionProfileId" under the power-save product id,
        /// for a single workstation to the subscriber datastore. Later status reads then see the
        /// resolved id instead of null or -1.
        /// </summary>
        private void UpdateWksConsumptionProfileIdInODB(WorkstationId wksId, int ecpId)
        {
            List<StatusItem> listWksStatus = new List<StatusItem>();
            StatusItemId powerSaveCPId = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
            StatusItem cpIdfromWks = new StatusItem(powerSaveCPId, StatusItemType.Number, ecpId);
            listWksStatus.Add(cpIdfromWks);

            WorkstationStatus wksStatus = new WorkstationStatus(wksId, listWksStatus);
            m_subscriberDataStore.UpdateStatus(wksStatus);
        }

        /// <summary>
        /// Returns the install time kept in an encrypted registry value of the form
        /// "ticks|version". It sets bLoadinHasUpgraded when the running assembly version is newer
        /// than the stored one. If the value cannot be decrypted or parsed, it returns a time 31
        /// days before now. SaveLicenseDetails adds 29 days to this result for an evaluation
        /// expiry, so such a case yields an expiry 2 days in the past. When the key is absent, the
        /// key is created and the current time is recorded.
        /// </summary>
        private DateTime GetInstallDate(out bool bLoadinHasUpgraded)
        {
            bLoadinHasUpgraded = false;
            string sEncryptedString = "";
            DateTime dtInstall = DateTime.Now.Subtract(new TimeSpan(31, 0, 0, 0));
            // Opened writable because an upgrade rewrites the default value of this key in place.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\{14DFA1D6-2BD1-462d-AAFE-315A2280DAF0}", true);
            if (regKey != null)
            {
                object sKey = regKey.GetValue("");

                if (sKey != null)
                {
                    sEncryptedString = sKey.ToString();
                }

                string decryptedString="";

                // An absent default value leaves the input empty, which fails here as well and
                // returns the 31-day-old default.
                if (!Obvilix.Console.Common.MsiHelper.DecryptString(sEncryptedString, ref decryptedString)
                    || string.IsNullOrEmpty(decryptedString))
                {
                    return dtInstall;
                }

                try
                {
                    // Install Date | Version Number Concatenated by | and Encrypted using MSI encryption
                    string[] sDecryptedString_Strings = decryptedString.Split(new char[] { '|' });

                    // Index 1 is the version part. A value without a pipe throws here, and the
                    // catch below falls back to the 31-day-old default.
                    VersionNumber oLatestVersion = new VersionNumber(sDecryptedString_Strings[1]);

                    VersionNumber oCurrentVersion = new VersionNumber(PowerSaveConstants.AssemblyVersion);

                    // Compares Major, then Minor, then Hotfix, and only a strictly newer current
                    // version counts as an upgrade. Example: stored 3.1.2 with current 3.2.0 takes
                    // the Minor branch and upgrades. Stored 3.2.0 with current 3.1.9 does not, and
                    // neither do equal versions; both use the stored ticks.
                    if (oCurrentVersion.Major > oLatestVersion.Major
                        || (oCurrentVersion.Major == oLatestVersion.Major
                            && oCurrentVersion.Minor > oLatestVersion.Minor)
                        || (oCurrentVersion.Major == oLatestVersion.Major
                            && oCurrentVersion.Minor == oLatestVersion.Minor
                            && oCurrentVersion.Hotfix > oLatestVersion.Hotfix))
                    {
                        // On upgrade the install time restarts at now and the record is rewritten
                        // with the current version, so the next call sees equal versions and
                        // returns this same time. If encryption fails, the old record stays in the
                        // registry but the upgrade flag is still set.
                        dtInstall = DateTime.Now;
                        string decryptedNewString = dtInstall.Ticks.ToString() + "|" + PowerSaveConstants.AssemblyVersion;
                        string encryptedNewString = "";
                        if (Obvilix.Console.Common.MsiHelper.EncryptString(decryptedNewString, out encryptedNewString))
                        {
                            regKey.SetValue("", encryptedNewString);
                        }

                        bLoadinHasUpgraded = true;
                    }
                    else
                    {
                        // Index 0 holds DateTime.Ticks as decimal text, matching how the value is
                        // written in both write paths.
                        dtInstall = new DateTime(long.Parse(sDecryptedString_Strings[0]));
                    }
                }
                catch (Exception)
                {
                    // Default date if unable to read the stored value
                    dtInstall = (DateTime.Now).Subtract(new TimeSpan(31, 0, 0, 0));
                }
                regKey.Close();
            }
            else
            {
                // First run: now becomes the install time and a new record is created, while
                // bLoadinHasUpgraded stays false.
                dtInstall = DateTime.Now;
                string sNewString = dtInstall.Ticks.ToString() + "|" + PowerSaveConstants.AssemblyVersion; // Separated Install Date and Version Number with a pipe
                string sEncryptedNewString = "";
                regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Classes\\{14DFA1D6-2BD1-462d-AAFE-315A2280DAF0}");
                if (regKey != null)
                {
                    if (Obvilix.Console.Common.MsiHelper.EncryptString(sNewString, out sEncryptedNewString))
                    {
                        regKey.SetValue("", sEncryptedNewString);
                    }
                    regKey.Close();
                }
            }

            return dtInstall;
        }

        /// <summary>
        /// Rebuilds and saves license info only when GetInstallDate reports an upgrade, or when the
        /// configuration's stored InstalledDate is empty or differs from the install ticks;
        /// otherwise the existing license info is left as is. When it does run, it restores
        /// energy-cost data only if the country list is empty and always restores Mac ECP data. It
        /// then sets SyncWksSettingsPeriod and saves the whole configuration.
        /// </summary>
        private void SaveLicenseDetails()
        {
            bool bLoadinHasUpgraded;
            DateTime dtInstalled = GetInstallDate(out bLoadinHasUpgraded);
            if (bLoadinHasUpgraded
                || string.IsNullOrEmpty(PowerSaveServerConfiguration.LicenseInfoDetails.InstalledDate)
                || !PowerSaveServerConfiguration.LicenseInfoDetails.InstalledDate.Equals(dtInstalled.Ticks.ToString()))
            {
                if (PowerSaveServerConfiguration.CountryToCountryDetailsList.Count <= 0)
                {
                    PowerSaveXmlGenerator.RestoreEnergyCostsFromXml(PowerSaveServerConfiguration);
                }
                PowerSaveXmlGenerator.RestoreMacECPFromXML(PowerSaveServerConfiguration);

                string encryptedKey = "";
                string licenseKey = "";
                long lExpiry=0;

                // The configuration holds the key in encrypted form, so it is decrypted before
                // validation. A LicenseKey value in the registry, when present, replaces it.
                if (!string.IsNullOrEmpty(PowerSaveServerConfiguration.LicenseInfoDetails.Key))
                {
                    Obvilix.Console.Common.MsiHelper.DecryptString(PowerSaveServerConfiguration.LicenseInfoDetails.Key, ref licenseKey);
                }

                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    "Software\\Obvilix\\Obvilix Core 3 Console\\Loadins\\Power Save", false);
                if (regKey != null)
                {
                    object licKey = regKey.GetValue("LicenseKey");
                    if (licKey != null)
                    {
                        licenseKey = licKey.ToString();
                    }
                }

                PowerSaveLicnseType eLicType = PowerSaveLicnseType.LicenseType_First;
                // A valid key without bBigExpiry takes its type from the validator. Standard and
                // NotForResale leave lExpiry at 0, and any other type expires iExpiryDays from
                // now. An invalid key, a bBigExpiry result or no key at all gives Eval, an empty
                // stored key, and an expiry 29 days after install. Example: installed 10 days ago
                // with no key, the license expires in 19 days.
                if (!string.IsNullOrEmpty(licenseKey))
                {
                    bool bBigExpiry = false;
                    int iExpiryDays = 0;
                    int iLicType = 0;
                    bool bRetVal = PowerSaveLiscenseManager._ValidateLicense(licenseKey, ref bBigExpiry, ref iLicType, ref iExpiryDays);
                    if (bRetVal && !bBigExpiry)
                    {
                        eLicType = (PowerSaveLicnseType)iLicType;
                        // The stored key is the encrypted form of the key that validated, which
                        // may have come from the registry rather than the configuration.
                        Obvilix.Console.Common.MsiHelper.EncryptString(licenseKey, out encryptedKey);

                        if(eLicType == PowerSaveLicnseType.LicenseType_Standard ||
                            eLicType == PowerSaveLicnseType.LicenseType_NotForResale)
                        {

                        }
                        else//Eval
                        {
                            // Here the evaluation period counts from the current time, not from
                            // the install date.
                            DateTime dtExpire = DateTime.Now.AddDays(iExpiryDays);
                            lExpiry = dtExpire.Ticks;
                        }
                    }
                    else
                    {
                        DateTime dtExpire = dtInstalled.AddDays(29);
                        lExpiry = dtExpire.Ticks;
                        eLicType = PowerSaveLicnseType.LicenseType_Eval;
                        encryptedKey = "";
                    }
                }
                else
                {
                    DateTime dtExpire = dtInstalled.AddDays(29);
                    lExpiry = dtExpire.Ticks;
                    eLicType = PowerSaveLicnseType.LicenseType_Eval;
                    encryptedKey = "";
                }

                LicenseInfo licenseInfo = new LicenseInfo();
                licenseInfo.Key = encryptedKey;
                licenseInfo.Type = (int)eLicType;
                licenseInfo.InstalledDate = dtInstalled.Ticks.ToString();
                licenseInfo.ExpiryDate = lExpiry;
                PowerSaveServerConfiguration.LicenseInfoDetails = licenseInfo;
                // Sets the workstation settings sync period to two hours whenever license info is
                // rebuilt.
                PowerSaveServerConfiguration.SyncWksSettingsPeriod = new TimeSpan(2, 0, 0);

                //Apply Settings to Database
                LockId lid = null;
                // Saves only when the configuration is not already locked; if it is, the changes
                // above are not saved by this call. The finally block unlocks only when this
                // method took the lock, so a failing SaveConfiguration still releases it.
                try
                {
                    if (!OwnerServer.IsLocked(PowerSaveServerConfiguration))
                    {
                        lid = OwnerServer.Lock(PowerSaveServerConfiguration);
                        OwnerServer.SaveConfiguration(lid, PowerSaveServerConfiguration);
                    }
                }
                finally
                {
                    if (lid != null)
                    {
                        OwnerServer.Unlock(lid, PowerSaveServerConfiguration);
                    }
                }
            }
        }
        #endregion


        #region Public methods

        public override void Initialize(ICoreConsoleMultiServer multiServerOwnerConsole)
        {
            base.Initialize(multiServerOwnerConsole);
        }

        /// <summary>
        /// Validates the selection, builds a map from server id to selected workstations, and
        /// creates a report entry through the new-report dialog. It then passes everything to
        /// ServerBasedReportHandler. Configuration-settings reports take a separate path that skips
        /// the dialog.
        /// </summary>
        public override void GenerateReport(ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {
            // With neither a single-server nor a multi-server owner console there is nothing to
            // show messages on, so the call does nothing.
            if (MultiServerOwnerConsole == null && OwnerConsole == null)
            {
                return;
            }

            ICoreConsole ownerConsole = null;
            if (MultiServerOwnerConsole != null)
            {
                // In multi-server mode the first connection is used for dialogs, messages and
                // report creation.
                ownerConsole = MultiServerOwnerConsole.CurrentServerConnections[0];
            }
            else
            {
                ownerConsole = OwnerConsole;
            }

            if (selectedWorkstations.Count <= 0)
            {
                ownerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_NoWorkstationReportingError"), PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            //check if Data migration is done
            if (PowerSaveConstants.powerSaveAuditOnlyReport == reportType || PowerSaveConstants.powerSaveFullReport == reportType)
            {
                ICoreConsole serverConsole = null;
                if (MultiServerOwnerConsole != null)
                {
                    foreach (ICoreConsole cnsl in MultiServerOwnerConsole.CurrentServerConnections)
                    {
                        if (cnsl.HasLoadin(PowerSaveConstants.ProductId))
                        {
                            serverConsole = cnsl;
                            break;
                        }
                    }
                }
                else if (ownerConsole.HasLoadin(PowerSaveConstants.ProductId))
                {
                    serverConsole = ownerConsole;
                }

                if (serverConsole != null)
                {
                    PowerSaveServerConfiguration ssConfiguration = (PowerSaveServerConfiguration)serverConsole.GetServerLoadinConfiguration(PowerSaveConstants.ProductId);
                    if (!ssConfiguration.DoneDataMigration)
                    {
                        ownerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_report_DataMigrationInProgress"), PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
            }
            // Dictionary to store the collection of workstations to be added to the final report
            // Key is the console server id
            // Key Value is the collection of workstations corresponding to this server console id

            Dictionary<string, List<WorkstationId>> serverIdToWorkstations = new Dictionary<string, List<WorkstationId>>();
            // Each server with the power-save loadin files the selected workstations found in its
            // datastore under its own server id. Servers without the loadin, and workstations not
            // found on any server, are left out of the map.
            if (MultiServerOwnerConsole != null)
            {
                //validate currency symbol
                string sCurrSymbol = "";
                // Re-reads the first connection, the same one chosen above.
                ownerConsole = MultiServerOwnerConsole.CurrentServerConnections[0];

                List<WorkstationId> lstSelectedWorkstations = new List<WorkstationId>();
                foreach (WorkstationInfo wi in selectedWorkstations)
                {
                    lstSelectedWorkstations.Add(wi.Id);
                }

                foreach (ICoreConsole serverConsole in MultiServerOwnerConsole.CurrentServerConnections)
                {
                    //if current server contains powersave loadin then only check current workstation
                    //else ignore
                    if (serverConsole.HasLoadin(PowerSaveConstants.ProductId))
                    {
                        DataStoreAccessHelper dsaHelper = serverConsole.CreateDataStoreAccessHelper();
                        List<WorkstationId> lstAllWs = dsaHelper.GetAllWorkstations();
                        if (lstAllWs.Count > 0)
                        {
                            //Compare current workstations with all the workstations in this database
                            // remove the workstations in this database from the parent collection and 
                            //add them under the current console
                            //if parent collection becomes empty i.e all workstations are accounted for then break
                            List<WorkstationId> lstTemp = new List<WorkstationId>(lstSelectedWorkstations);
                            // Contains and Remove rely on WorkstationId equality to match
                            // datastore entries against the selection.
                            foreach (WorkstationId allWsId in lstAllWs)
                            {
                                if (lstTemp.Contains(allWsId))
                                {
                                    lstTemp.Remove(allWsId);
                                    if (!serverIdToWorkstations.ContainsKey(serverConsole.ServerId.ToString()))
                                    {
                                        serverIdToWorkstations.Add(serverConsole.ServerId.ToString(), new List<WorkstationId>());
                                    }
                                    serverIdToWorkstations[serverConsole.ServerId.ToString()].Add(allWsId);
                                }
                            }
                            // lstTemp starts from the full selection for every server, so this
                            // exit happens only when one server holds every selected workstation,
                            // and that server's currency is not compared.
                            if (lstTemp.Count <= 0)
                            {
                                break;
                            }
                            // Runs for servers that hold some but not all of the selected
                            // workstations. Each such server's culture currency symbol must match
                            // the first one seen, otherwise the method shows an error and stops.
                            // Example: one server using "$" and another using "€" aborts the
                            // report.
                            if (lstTemp.Count != lstSelectedWorkstations.Count)
                            {
                                PowerSaveServerConfiguration ssConfiguration = (PowerSaveServerConfiguration)serverConsole.GetServerLoadinConfiguration(PowerSaveConstants.ProductId);

                                if (ssConfiguration != null)
                                {
                                    CultureInfo cInfo = new CultureInfo(ssConfiguration.CultureName);
                                    if (string.IsNullOrEmpty(sCurrSymbol))
                                    {
                                        sCurrSymbol = cInfo.NumberFormat.CurrencySymbol;
                                    }
                                    else
                                    {
                                        if (!sCurrSymbol.Equals(cInfo.NumberFormat.CurrencySymbol))
                                        {
                                            ownerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_currencySymbolDoesNotMatchError"), PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Single server: the whole selection goes under its server id without checking its
                // datastore.
                List<WorkstationId> lstSelectedWorkstations = new List<WorkstationId>();
                foreach (WorkstationInfo wi in selectedWorkstations)
                {
                    lstSelectedWorkstations.Add(wi.Id);
                }
                serverIdToWorkstations.Add(ownerConsole.ServerId.ToString(), lstSelectedWorkstations);
            }

            #region Create empty report

            // Maps the action id to a report type and to the ActionInfo attached to the report as
            // its own action; any unrecognised id becomes a detailed full report.
            // Configuration-settings reports are handed off and return before the dialog.
            PSReportType currentReportType = PSReportType.detailedFull;
            ActionInfo targetedInfo = null;

            if (reportType.Equals(PowerSaveConstants.powerSaveSummaryFullOperationReport))
            {
                currentReportType = PSReportType.summaryFull;
                targetedInfo = m_PowerSaveSummaryFullReportActionInfo;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveDetailedAuditReport))
            {
                currentReportType = PSReportType.detailedAudit;
                targetedInfo = m_PowerSaveDetailedAuditReportActionInfo;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveSummaryAuditReport))
            {
                currentReportType = PSReportType.summaryAudit;
                targetedInfo = m_PowerSaveSummaryAuditReportActionInfo;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveConfigSettingsReport))
            {
                ConfigurationReportReportHandler(ownerConsole, selectedWorkstations);
                return;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveSystemActivityReport))
            {
                currentReportType = PSReportType.systemActivity;
                targetedInfo = m_PowerSaveSystemActivityReportActionInfo;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveFullReport))
            {
                currentReportType = PSReportType.fullOperation;
                targetedInfo = m_PowerSaveFullOperationReportActionInfo;
            }
            else if (reportType.Equals(PowerSaveConstants.powerSaveAuditOnlyReport))
            {
                currentReportType = PSReportType.auditOnly;
                targetedInfo = m_PowerSaveAuditOnlyReportActionInfo;
            }
            else // Detailed Full Report
            {
                currentReportType = PSReportType.detailedFull;
                targetedInfo = m_PowerSaveDetailedFullReportActionInfo;
            }

            ReportGenerationArgs argReportGeneration = new ReportGenerationArgs();
            ReportInfo configurationReportInfo = null;

            List<ConsoleGroupInfo> lstAllGroupInfo = GetAllConsoleGroupInfo();
            // The dialog receives the existing reports, the report type and every console group.
            // It fills argReportGeneration, which is passed by ref.
            NewReportDialog dialogNewReport = new NewReportDialog(ownerConsole.CurrentReports, currentReportType, ref argReportGeneration, lstAllGroupInfo);
            List<string> lstAllUserGroupNames = new List<string>();

            bool bShowDialog;
            System.Windows.Forms.DialogResult result;
            ReportId configurationReportId = null;
            // Each pass resets bShowDialog to true. A ConsoleException while creating the report,
            // treated as a duplicate name, sets it to false so the same dialog is shown again. The
            // loop ends on Cancel or after a report is created.
            do
            {
                bShowDialog = true;
                result = ownerConsole.ShowDialog(dialogNewReport);
                if (result != DialogResult.Cancel)
                {
                    //if report is for custom workstation group, get the workstations of the selected groups
                    if (argReportGeneration.m_ePSCustomReportType == PSCustomReportType.customWorkstationGroup)
                    {
                        List<ConsoleGroupInfo> lstServerGroupInfo = dialogNewReport.GetSelectedGroupsInfo;

                        serverIdToWorkstations = GetCustomGroupWorkstations(lstServerGroupInfo, ref lstAllUserGroupNames);

                        if (serverIdToWorkstations.Count <= 0)
                        {
                            ownerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_rn_NoWksInCustomGroup"), PowerSaveResourceMgr.GetString("tag_rn_GeneratingReport_Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    string sReportPendingTitle = PowerSaveResourceMgr.GetString("tag_rn_GeneratingReport_Title");
                    string sReportPendingMessage = PowerSaveResourceMgr.GetString("tag_rn_GeneratingReport_Message");

                    try
                    {
                        // XML and HTML export are always allowed, while CSV and text export depend
                        // on the detailed-report option. The report's actions are its own action
                        // plus print and email, and its icon is the first product icon's tag.
                        configurationReportInfo = new ReportInfo(PowerSaveConstants.ProductId, new VersionNumber(PowerSaveConstants.AssemblyVersion), true, dialogNewReport.ReportName, ((List<IconInfo>)ProductIcons)[0].tag, RepositoryLocation.Reporting);
                        configurationReportInfo.Attributes.Add("canExportToXml", "true");
                        configurationReportInfo.Attributes.Add("canExportToHtml", "true");
                        if (argReportGeneration.m_bIncludeDetailedReport)
                        {
                            configurationReportInfo.Attributes.Add("canExportToCsv", "true");
                            configurationReportInfo.Attributes.Add("canExportToText", "true");
                        }
                        configurationReportInfo.Actions.Add(targetedInfo.ActionId);
                        configurationReportInfo.Actions.Add(ObvilixCoreConstants.printReportActionId);
                        configurationReportInfo.Actions.Add(ObvilixCoreConstants.emailReportActionId);
                        // CreateReport takes the info by ref, so it can replace the object; the
                        // result is then passed to BeginNewReport, which returns the id handed to
                        // the report handler.
                        ownerConsole.ReportManager.CreateReport(ref configurationReportInfo);
                        configurationReportId = ownerConsole.BeginNewReport(dialogNewReport.ReportName, configurationReportInfo, sReportPendingTitle, sReportPendingMessage);
                    }
                    catch (ConsoleException)
                    {
                        bShowDialog = false;
                        string sErrorMessage = string.Format(PowerSaveResourceMgr.GetString("tag_ReportNameExistsAlready"), dialogNewReport.ReportName);
                        ownerConsole.ShowMessageBox(sErrorMessage, PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            } while (result != DialogResult.Cancel && !bShowDialog);

            #endregion
            // Cancel leaves without starting generation; otherwise the report type, id and info
            // are copied into the arguments first.
            if (result != DialogResult.Cancel)
            {
                argReportGeneration.m_psReportType = currentReportType;
                argReportGeneration.m_reportId = configurationReportId;
                argReportGeneration.m_reportInfo = configurationReportInfo;

                ServerBasedReportHandler reportHandler = new ServerBasedReportHandler(ownerConsole, MultiServerOwnerConsole, argReportGeneration, serverIdToWorkstations, lstAllUserGroupNames);
                reportHandler.StartReportGeneration();
            }
        }

        /// <summary>
        /// Creates a configuration-settings report named "yyyy-MM-dd - " plus a localised title,
        /// with zero-padded month and day, and starts its generation. A ConsoleException is
        /// reported as an existing-name error through base.OwnerConsole.
        /// </summary>
        void ConfigurationReportReportHandler(ICoreConsole console, List<WorkstationInfo> selectedWorkstations)
        {
            //  Report Generation Code
            string sReportPendingTitle = PowerSaveResourceMgr.GetString("tag_rn_GeneratingReport_Title");
            string sReportPendingMessage = PowerSaveResourceMgr.GetString("tag_rn_GeneratingReport_Message");

            Obvilix.Console.SDK.ActionInfo targetedInfo = m_PowerSaveConfigSettingsReportActionInfo;
            Obvilix.Console.SDK.ReportInfo configurationSettingsReportInfo = null;
            Obvilix.Console.SDK.ReportId configurationSettingsReportId = null;

            try
            {
                DateTime dtCurrentTime = DateTime.Now;
                Obvilix.Console.SDK.RepositoryLocation reportLocation = RepositoryLocation.Reporting;
                string sStr = dtCurrentTime.Year + "-"
                                        + dtCurrentTime.Month.ToString().PadLeft(2, '0') + "-"
                                        + dtCurrentTime.Day.ToString().PadLeft(2, '0') + " - "
                                        + PowerSaveResourceMgr.GetString("tag_wlv_ConfigurationSettingsReport");

                // avoid duplicate naming
                string sDateSensitiveReportName = sStr;
                int iNextVal = 1;
                // Appends a counter until the name matches no current report's DisplayName.
                // Example: if the base name exists, " (1)" is tried next; if that also exists, "
                // (2)" is used.
                while (true)
                {
                    bool matchFound = false;
                    foreach (ReportInfo newRI in console.CurrentReports)
                    {
                        if (sDateSensitiveReportName.Equals(newRI.DisplayName))
                        {
                            matchFound = true;
                            break;
                        }
                    }

                    if (!matchFound)
                    {
                        break;
                    }

                    sDateSensitiveReportName = string.Concat(sStr, " (", iNextVal, ")");
                    ++iNextVal;
                }
                sStr = sDateSensitiveReportName;

                configurationSettingsReportInfo = new ReportInfo(PowerSaveConstants.ProductId, new VersionNumber(PowerSaveConstants.AssemblyVersion), true, sStr, ((List<IconInfo>)ProductIcons)[0].tag, reportLocation);
                configurationSettingsReportInfo.Attributes.Add("canExportToXml", "true");
                configurationSettingsReportInfo.Attributes.Add("canExportToHtml", "true");
                configurationSettingsReportInfo.Actions.Add(targetedInfo.ActionId);
                configurationSettingsReportInfo.Actions.Add(ObvilixCoreConstants.emailReportActionId);
                configurationSettingsReportInfo.Actions.Add(ObvilixCoreConstants.printReportActionId);
                console.ReportManager.CreateReport(ref configurationSettingsReportInfo);
                configurationSettingsReportId = console.BeginNewReport(sStr, configurationSettingsReportInfo, sReportPendingTitle, sReportPendingMessage);

                // Generation is started asynchronously with the server configuration and policy
                // manager; this method returns without waiting for it.
                ReportGenerator reportHandler = new ReportGenerator(console, PowerSaveServerConfiguration, _PolicyManager);
                reportHandler.StartConfigSettingsReportGenerationAsync(selectedWorkstations,
                                                                        sStr, configurationSettingsReportId,
                                                                        configurationSettingsReportInfo,
                                                                        base.MultiServerOwnerConsole);
            }
            catch (ConsoleException)
            {
                string sErrorMessage = string.Format(PowerSaveResourceMgr.GetString("tag_ReportNameExistsAlready"), "Configuration Settings");
                base.OwnerConsole.ShowMessageBox(sErrorMessage, PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Narrows each server's workstation list in place to the workstations that belong to at
        /// least one group under that server's custom group root. A server's entry is dropped when
        /// it has no such groups, no workstations, or no workstation left. The group names found on
        /// each server are appended to allUserGroupNames.
        /// </summary>
        private void RemoveWksNotPresentInAnyCustomGroup(Dictionary<string, List<WorkstationId>> serverIdToWorkstations, ref List<string> allUserGroupNames)
        {
            List<ICoreConsole> lstAllConsoles = new List<ICoreConsole>();
            if (base.MultiServerOwnerConsole != null)
            {
                lstAllConsoles.AddRange(base.MultiServerOwnerConsole.CurrentServerConnections);
            }
            else
            {
                lstAllConsoles.Add(base.OwnerConsole);
            }

            foreach (ICoreConsole cnsl in lstAllConsoles)
            {
                if (serverIdToWorkstations.ContainsKey(cnsl.ServerId.ToString()))
                {
                    List<WorkstationId> lstCurrServerWksId = serverIdToWorkstations[cnsl.ServerId.ToString()];
                    List<string> lstCurrUserGroups = GetUserGroupNames(cnsl);

                    if (lstCurrUserGroups.Count == 0 || lstCurrServerWksId.Count == 0)
                    {
                        serverIdToWorkstations.Remove(cnsl.ServerId.ToString());
                        continue;
                    }

                    List<WorkstationId> lstCurrServerWksInfo = new List<WorkstationId>(lstCurrServerWksId);

                    // Iterates a copy because removing from a List while a foreach runs over it
                    // throws InvalidOperationException.
                    foreach (WorkstationId wsId in lstCurrServerWksInfo)
                    {
                        List<GroupId> lstGroupInfo = cnsl.GroupsManager.GetAllGroups(wsId);
                        bool bRemoveWksInfo = true;
                        foreach (Obvilix.Console.SDK.Groups.GroupId gInfo in lstGroupInfo)
                        {
                            Obvilix.Console.SDK.Groups.GroupInfo gInfo1 = cnsl.GroupsManager.GetGroupInfo(gInfo);
                            // A single matching group name keeps the workstation; groups with an
                            // empty name never match.
                            if (!string.IsNullOrEmpty(gInfo1.Name) && lstCurrUserGroups.Contains(gInfo1.Name))
                            {
                                bRemoveWksInfo = false;
                                break;
                            }
                        }
                        if (bRemoveWksInfo)
                        {
                            lstCurrServerWksId.Remove(wsId);
                            // Once the last workstation is removed the server entry goes. The loop
                            // continues over the copy and keeps removing from the detached list.
                            if (lstCurrServerWksId.Count == 0)
                            {
                                serverIdToWorkstations.Remove(cnsl.ServerId.ToString());
                            }
                        }
                    }
                    allUserGroupNames.AddRange(lstCurrUserGroups);
                }
            }
        }


        /// <summary>
        /// Finds the root group whose id text equals the fixed id below and returns the names of
        /// all child nodes under it. The result is empty when no root group matches.
        /// </summary>
        private List<string> GetUserGroupNames(ICoreConsole console)
        {
            List<string> lstAllUserGroupNames = new List<string>();

            List<Obvilix.Console.SDK.Groups.GroupId> rootGroup = console.GroupsManager.GetAllGroups();
            Obvilix.Console.SDK.Groups.GroupId customGroup = null;

            foreach (Obvilix.Console.SDK.Groups.GroupId tmp in rootGroup)
            {
                if (tmp.ToString().Equals("{ccb9643a-4afb-457a-b463-9eb2a2e85f73}"))
                {
                    customGroup = tmp;
                    break;
                }
            }
            if (customGroup != null)
            {
                lstAllUserGroupNames.AddRange(GetAllChildNodeNames(customGroup, console));
            }

            return lstAllUserGroupNames;
        }

        /// <summary>
        /// Get the workstations of the selected custom groups, collected per console server id
        /// </summary>
        /// <param name="lstServerGroupInfo"></param>
        /// <param name="allUserGroupNames"></param>
        /// <returns></returns>
        private Dictionary<string, List<WorkstationId>> GetCustomGroupWorkstations(List<ConsoleGroupInfo> lstServerGroupInfo, ref List<string> allUserGroupNames)
        {
            Dictionary<string, List<WorkstationId>> serverIdToWorkstations = new Dictionary<string, List<WorkstationId>>();

            foreach (ConsoleGroupInfo cgi in lstServerGroupInfo)
            {
                string sServerId = cgi.Console.ServerId.ToString();
                // A group whose contents come back null adds nothing, not even its name.
                Obvilix.Console.SDK.Groups.GroupContents lstWks = cgi.Console.GroupsManager.GetGroupContents(cgi.GroupId);

                if (lstWks != null)
                {
                    // The name is recorded once, even when the group has no workstations.
                    if (!allUserGroupNames.Contains(cgi.GroupName))
                    {
                        allUserGroupNames.Add(cgi.GroupName);
                    }
                    List<WorkstationId> wksIds = lstWks.Workstations;
                    if (wksIds != null && wksIds.Count > 0)
                    {
                        // Merges workstations from several groups on the same server without
                        // duplicates. The first group for a server supplies the list stored as the
                        // entry, and later groups append to that list.
                        if (serverIdToWorkstations.ContainsKey(sServerId))
                        {
                            foreach (WorkstationId wksId in wksIds)
                            {
                                if (!serverIdToWorkstations[sServerId].Contains(wksId))
                                {
                                    serverIdToWorkstations[sServerId].Add(wksId);
                                }
                            }
                        }
                        else
                        {
                            serverIdToWorkstations.Add(sServerId, wksIds);
                        }
                    }
                }
            }

            return serverIdToWorkstations;

        }

        /// <summary>
        /// Collects group info from every connected server in multi-server mode, otherwise from the
        /// owner console only, in connection order. The result feeds the new-report dialog.
        /// </summary>
        private List<ConsoleGroupInfo> GetAllConsoleGroupInfo()
        {
            List<ConsoleGroupInfo> lstAllGroupInfo = new List<ConsoleGroupInfo>();
            List<ICoreConsole> lstAllConsoles = new List<ICoreConsole>();
            if (base.MultiServerOwnerConsole != null)
            {
                lstAllConsoles.AddRange(base.MultiServerOwnerConsole.CurrentServerConnections);
            }
            else
            {
                lstAllConsoles.Add(base.OwnerConsole);
            }

            foreach (ICoreConsole c in lstAllConsoles)
            {
                lstAllGroupInfo.AddRange(GetConsoleGroupsInfo(c));
            }

            return lstAllGroupInfo;
        }
        #endregion
    }
}
