using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Microsoft.ManagementConsole;
using MSIGlobals = Obvilix.Console.Common.MsiHelper;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// 	Property page hosting the PowerSavePropertyPageControl for the server configuration.
    /// </summary>
    public class ReportValuesPropertyPage : CoreServerPropertyPage
    {
        public delegate void ApplyBtnStatusHandler(bool isDirty);
        private PowerSavePropertyPageControl m_PSPropertyPageControl;
        private ICoreConsole m_OwnerConsole;
        private PowerSaveServerConfiguration m_ServerConfig;
        public ApplyBtnStatusHandler m_applyBtnStatusHandler;
        private LockId m_lockId;


        private PowerSaveServerConfiguration PowerSaveSettings
        {
            get
            {
                return (PowerSaveServerConfiguration)ConfigurationData;
            }
        }


        /// <summary>
        /// This constructor creates no page control and sets no privileges; OnApply and
        /// EnqueSyncWksLicense use m_PSPropertyPageControl and would fail when Dirty is set on a
        /// page built this way. The given lockId is stored but OnApply never uses it.
        /// </summary>
        public ReportValuesPropertyPage(ICoreConsole OwnerConsole, PowerSaveServerConfiguration configData, LockId lockId)
            : base(configData)
        {
            Title = PowerSaveResourceMgr.GetString("tag_pspp_Reports_title");
            m_OwnerConsole = OwnerConsole; 
            m_ServerConfig = configData;
            m_lockId = lockId;
        }

        /// <summary>
        ///   Creates the Property Page control and assigns it to this page
        /// </summary>
        public ReportValuesPropertyPage(ICoreConsole ownerConsole, PowerSaveServerConfiguration configData,
                                   List<Privilege> viewPrivs, List<Privilege> editPrivs) : base(configData)
        {
            Title = PowerSaveResourceMgr.GetString("tag_pspp_Reports_title");
            m_PSPropertyPageControl = new PowerSavePropertyPageControl(this, ownerConsole, ref configData);
            m_OwnerConsole = ownerConsole;
            m_ServerConfig = configData;
            m_requiredEditPrivileges = editPrivs;
            m_requiredViewPrivileges = viewPrivs;
            Control = m_PSPropertyPageControl;
        }


        #region Property Page Overrides
        protected override void OnInitialize()
        {
            base.OnInitialize();
        }
        /// <summary>
        ///   User has clicked OK or Apply on the page.
        ///   Save the license info and the server configuration
        /// </summary>
        /// <returns>Apply </returns>
        protected override bool OnApply()
        {
            bool res = true;
            // With no pending changes, Apply succeeds without locking, saving or queuing anything.
            if (Dirty)
            {
                LicenseInfo licenseInfo = m_PSPropertyPageControl.GetLicenseInfo();

                // GetLicenseInfo returns null for an invalid key and has already shown its own
                // message, so Apply fails silently and nothing is saved or locked.
                if (licenseInfo == null)
                {
                    //A message box is already displayed, since the user tried to enter an invalid license key. No need to display a message again here.
                    res = false;
                    return false;
                }
                // The license goes onto the configuration before the lock check, so a refused save
                // still leaves the new license in memory.
                m_ServerConfig.LicenseInfoDetails = licenseInfo;

                LockId lockId = null;
                try
                {
                    if (!m_OwnerConsole.IsLocked(m_ServerConfig))
                    {
                        // Only a lock taken here is kept in lockId; if the configuration is
                        // already locked, lockId stays null and the save is refused, even when the
                        // lock is this console's own.
                        lockId = m_OwnerConsole.Lock(m_ServerConfig);
                    }

                    // A null lockId covers both cases: the configuration was already locked, or
                    // Lock returned no id. The user sees the "already in use" message and Apply
                    // returns false, so the page stays open.
                    if (lockId == null)
                    {
                        m_OwnerConsole.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_ErrorConfigAlreadyInUse"),
                            PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"),
                                         System.Windows.Forms.MessageBoxButtons.OK,
                                         System.Windows.Forms.MessageBoxIcon.Information);
                        res = false;
                    }
                    else
                    {
                        m_OwnerConsole.SaveConfiguration(lockId, m_ServerConfig);
                        // OK was pressed on Property Page, Save the Configuration data
                        m_ServerConfig.UpdatePowerSaveLicenseGroupFilter(m_OwnerConsole.GroupsManager);

                        // Change in license means we need to push new config to pre-existing wksations
                        EnqueSyncWksLicense();
                    }
                }
                finally
                {
                    // Releases only a lock this method took; the finally block also releases it
                    // when saving or queuing the task throws.
                    if (lockId != null)
                    {
                        m_OwnerConsole.Unlock(lockId, m_ServerConfig);
                    }
                }
            }
            return (res);
        }
        protected override bool OnOK()
        {
            // OK does the same work as Apply, and a failed save keeps the page open.
            return (OnApply());
        }

        protected override bool QueryCancel()
        {
            return (true);
        }

        /// <summary>
        ///   User has clicked Cancel on the page
        /// </summary>
        protected override void OnCancel()
        {
        }

        protected override void OnDestroy()
        {
        }

        #endregion

        /// <summary>
        ///   Overriden CoreConfigPage method to notify derived pages that the
        ///   configuration data changed.
        /// </summary>
        protected override void ConfigChanged()
        {
        }

        private void EnqueSyncWksLicense()
        {
            string licenseKey = m_PSPropertyPageControl.LicenseKey;

            // An empty license key queues nothing.
            if (String.IsNullOrEmpty(licenseKey))
            {
                return;
            }

            // Decrypt it so our modules don't need to worry about it.
            string decryptedLicenseKey = "";
            // A key that fails to decrypt is passed on as entered, so workstations receive either
            // the decrypted text or the original string.
            if (!MSIGlobals.DecryptString(licenseKey, ref decryptedLicenseKey))
            {
                decryptedLicenseKey = licenseKey;
            }

            GroupId licGroupId = m_ServerConfig.GetHiddenGroup(m_OwnerConsole.GroupsManager, PowerSaveConstants.powerSaveLicenseGroupName);
            // When the hidden license group is missing or has no workstations, nothing is queued
            // and no message is shown.
            if (licGroupId == null)
            {
                return;
            }

            GroupContents licGroupContents = m_OwnerConsole.GroupsManager.GetGroupContents(licGroupId);
            if (licGroupContents == null || licGroupContents.Workstations.Count <= 0)
            {
                return;
            }

            // Tasks, in process module required to talk to workstation
            TaskWorkstations tasknWkstns = m_OwnerConsole.TaskProcessor.Factory.CreateTaskWorkstations(licGroupContents.Workstations);
            SetPSLicenseInfoActionParams taskParm = new SetPSLicenseInfoActionParams();
            taskParm.LicenseKey = decryptedLicenseKey;
            taskParm.TaskName = PowerSaveResourceMgr.GetString("tag_wlv_ApplyWksLicenseDisplayName");
            // ETaskTense.NOW is passed so the task is created to run right away. A null task is
            // skipped without any message.
            Task SyncWksLicenseTask = m_OwnerConsole.TaskProcessor.Factory.CreateTask(taskParm, tasknWkstns, ETaskTense.NOW);
            if (SyncWksLicenseTask != null)
            {
                m_OwnerConsole.TaskProcessor.EnqueueTask(SyncWksLicenseTask);
            }
        }
    }
}
