/*
 * Keeps three Windows power flags of a policy in step with check boxes. LoadConfigSettings copies
 * each Enabled flag from the policy's WindowsPowerOptions into its check box, and
 * SaveConfigSettings copies the check boxes back into the policy given to the constructor. Any
 * check box change marks the page dirty. The dirty flag is passed on to the hosting main dialog's
 * Apply setting.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.MMC.DataBroker;


namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public partial class WindowsPowerOptionsDlg : Form, IPowerSaveConfigHelper
    {
        private bool m_bIsPageDirty;
        private Policy m_powerSavePolicyConfig { get; set; }

        /// <summary>
        /// Constructor child window
        /// </summary>
        public WindowsPowerOptionsDlg(Policy policyToUse)
        {
            // The localized texts replace the designer defaults, so they can only be set after
            // InitializeComponent has created the controls.
            InitializeComponent();
            SetLocalizedStrings();
            m_powerSavePolicyConfig = policyToUse;
        }

        /// <summary>
        /// Set text of controls
        /// </summary>
        private void SetLocalizedStrings()
        {
            lblWPO.Text = PowerSaveResourceMgr.GetString("tag_wod_WindowsPowerOptions");
            cbOverrideWindowsOptions.Text = PowerSaveResourceMgr.GetString("tag_wod_OverrideWindowsOptions");
            lbOverrideWindowsOptionsDesc.Text = PowerSaveResourceMgr.GetString("tag_wod_OverrideWindowsOptionsDesc");
            cbLogoffBeforePoweroff.Text = PowerSaveResourceMgr.GetString("tag_wod_LogoffBeforePoweroff");
            lbLogoffBeforePoweroffDesc.Text = PowerSaveResourceMgr.GetString("tag_wod_LogoffBeforePoweroffDesc");
            cbResumePasswordChallenge.Text = PowerSaveResourceMgr.GetString("tag_wod_ResumePasswordChallenge");
            lbResumePasswordChallengeDesc.Text = PowerSaveResourceMgr.GetString("tag_wod_ResumePasswordChallengeDesc");
        }

        /// <summary>
        /// Update the status of the controls, and save it
        /// </summary>
        public bool SaveConfigSettings()
        {
            // Nothing here can fail, so the result is always true; the three flags are written
            // into the WindowsPowerOptions of the policy passed to the constructor.
            WindowsPowerOptions WindowsPowerOptions = m_powerSavePolicyConfig.ConfigurationSettings.WindowsPowerOptions;
            WindowsPowerOptions.LogoffBeforePowerOff.Enabled = cbLogoffBeforePoweroff.Checked;
            WindowsPowerOptions.OverrideWindowsPowerOptions.Enabled = cbOverrideWindowsOptions.Checked;
            WindowsPowerOptions.ResumePasswordChallenge.Enabled = cbResumePasswordChallenge.Checked;

            return true;
        }

        /// <summary>
        /// Load the policy configuration, and update the status of the controls
        /// </summary>
        public bool LoadConfigSettings()
        {
            WindowsPowerOptions WindowsPowerOptions = m_powerSavePolicyConfig.ConfigurationSettings.WindowsPowerOptions;
            // Setting Checked raises CheckedChanged when the value differs, which runs the
            // IsPageDirty setter; that setter only records the change while this page's tree node
            // is current.
            cbLogoffBeforePoweroff.Checked = WindowsPowerOptions.LogoffBeforePowerOff.Enabled;
            cbOverrideWindowsOptions.Checked = WindowsPowerOptions.OverrideWindowsPowerOptions.Enabled;
            cbResumePasswordChallenge.Checked = WindowsPowerOptions.ResumePasswordChallenge.Enabled;
            return true;
        }

        /// <summary>
        /// validates the page input values
        /// </summary>
        /// <returns>always true</returns>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            get
            {
                return m_bIsPageDirty;
            }
            set
            {                
                string sTitle = PowerSaveResourceMgr.GetString("tag_wod_WindowsPowerOptions");
                // The form must sit four Parent levels below a PowerSaveMainConfigDlg. If the main
                // dialog's current node text differs from this page's localized title, the value
                // is dropped and ApplyEnabled is left as it was.
                if (((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).CurrentTreeNode != sTitle)
                    return;
                m_bIsPageDirty = value;
                ((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).ApplyEnabled = value;
            }
        }

        /// <summary>
        /// InitializeComponent wires this one handler to all three check boxes, so any toggle, on
        /// or off, marks the page dirty.
        /// </summary>
        private void cbOverrideWindowsOptions_CheckedChanged(object sender, EventArgs e)
        {
            IsPageDirty = true;
        }
    }
}
