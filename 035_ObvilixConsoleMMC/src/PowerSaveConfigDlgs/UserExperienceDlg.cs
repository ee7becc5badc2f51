/*
 * Binds the user experience part of a policy to the form. LoadConfigSettings copies the
 * notification, stealth and user input settings into the controls, and SaveConfigSettings copies
 * them back. Every control change goes through Setting_Changed. It enables each numeric box, and
 * the message box, only while its check box is ticked. It also marks the page dirty, which turns
 * on the main dialog's Apply button while this page is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    /// <summary>
    /// The policy's user experience page: the notice shown before a power action, stealth mode
    /// and the user's stay awake and local wake up choices.
    /// </summary>
    public class UserExperienceDlg : Form, IPowerSaveConfigHelper
    {
        private bool m_bIsPageDirty;
        private Label lblUserExperience;
        private GroupBox gbUserNotification;
        private CheckBox cbNotifyUser;
        private NumericUpDown nudNotifyUserInAdvanceSec;
        private Label lblSecondsInAdvance;
        private Label lblNotificationMessage;
        private TextBox tbNotificationMsg;
        private GroupBox gbStealthMode;
        private CheckBox cbHideTaskBarNotifIcon;
        private CheckBox cbHideEcoFactsMessage;
        private CheckBox cbStayAwakeUserMode;
        private NumericUpDown nudStayAwakeHours;
        private CheckBox cbAllowLocalWakeup;
        private NumericUpDown nudDeferPMHours;

        private Policy m_powerSavePolicyConfig
        {
            get;
            set;
        }

        public UserExperienceDlg(Policy policyToUse)
        {
            // InitializeComponent wires the change handlers before the policy is stored.
            // Setting_Changed reads only controls, so the policy does not need to be set yet.
            InitializeComponent();
            SetLocalizedStrings();
            m_powerSavePolicyConfig = policyToUse;
        }

        private void SetLocalizedStrings()
        {
            lblUserExperience.Text = PowerSaveResourceMgr.GetString("tag_User_Experience");
            gbUserNotification.Text = PowerSaveResourceMgr.GetString("tag_und_UserNotification");
            cbNotifyUser.Text = PowerSaveResourceMgr.GetString("tag_und_Notifyuser");
            lblSecondsInAdvance.Text = PowerSaveResourceMgr.GetString("tag_und_secondsInAdvance");
            lblNotificationMessage.Text = PowerSaveResourceMgr.GetString("tag_und_NotificationMessage");
            gbStealthMode.Text = PowerSaveResourceMgr.GetString("tag_smd_StealthMode");
            cbHideTaskBarNotifIcon.Text = PowerSaveResourceMgr.GetString("tag_smd_HideTaskbarIcon");
            cbHideEcoFactsMessage.Text = PowerSaveResourceMgr.GetString("tag_smd_HideEcoFactsMessage");
            cbStayAwakeUserMode.Text = PowerSaveResourceMgr.GetString("tag_smd_StayAwake");
            cbAllowLocalWakeup.Text = PowerSaveResourceMgr.GetString("tag_smd_LocalWakeup");
        }

        public bool SaveConfigSettings()
        {
            // Each numeric box's decimal Value is cast to int. The box ranges, 1 to 3600 seconds
            // and 0 to 24 hours, fit well inside int.
            UserExperience userExperience = m_powerSavePolicyConfig.ConfigurationSettings.UserExperience;
            userExperience.UserNotification.Enabled = cbNotifyUser.Checked;
            userExperience.UserNotification.Timespan = (int)nudNotifyUserInAdvanceSec.Value;
            userExperience.UserNotification.NotificationMessage = tbNotificationMsg.Text;
            userExperience.StealthMode.HideSystemTrayIcon.Enabled = cbHideTaskBarNotifIcon.Checked;
            userExperience.StealthMode.HideEcoFactsMessage.Enabled = cbHideEcoFactsMessage.Checked;
            userExperience.UserInput.StayAwake.Enabled = cbStayAwakeUserMode.Checked;
            userExperience.UserInput.StayAwake.AwakeHours = (int)nudStayAwakeHours.Value;
            userExperience.UserInput.LocalWakeup.Enabled = cbAllowLocalWakeup.Checked;
            userExperience.UserInput.LocalWakeup.DeferPowerMgmtHours = (int)nudDeferPMHours.Value;
            return true;
        }

        public bool LoadConfigSettings()
        {
            UserExperience userExperience = m_powerSavePolicyConfig.ConfigurationSettings.UserExperience;
            // Each assignment that changes a control raises Setting_Changed, which refreshes the
            // enabled states as the values load.
            cbNotifyUser.Checked = userExperience.UserNotification.Enabled;
            // Stored values are clamped into the box's range before assignment, because
            // NumericUpDown throws on an out-of-range Value. A Timespan of 0 loads as 1, and 5000
            // loads as 3600.
            nudNotifyUserInAdvanceSec.Value = Math.Max(nudNotifyUserInAdvanceSec.Minimum, Math.Min(nudNotifyUserInAdvanceSec.Maximum, userExperience.UserNotification.Timespan));
            tbNotificationMsg.Text = userExperience.UserNotification.NotificationMessage;
            cbHideTaskBarNotifIcon.Checked = userExperience.StealthMode.HideSystemTrayIcon.Enabled;
            cbHideEcoFactsMessage.Checked = userExperience.StealthMode.HideEcoFactsMessage.Enabled;
            cbStayAwakeUserMode.Checked = userExperience.UserInput.StayAwake.Enabled;
            // The hour boxes keep the default minimum of 0 and have a maximum of 24, so 30 awake
            // hours loads as 24 and -1 loads as 0.
            nudStayAwakeHours.Value = Math.Max(nudStayAwakeHours.Minimum, Math.Min(nudStayAwakeHours.Maximum, userExperience.UserInput.StayAwake.AwakeHours));
            cbAllowLocalWakeup.Checked = userExperience.UserInput.LocalWakeup.Enabled;
            nudDeferPMHours.Value = Math.Max(nudDeferPMHours.Minimum, Math.Min(nudDeferPMHours.Maximum, userExperience.UserInput.LocalWakeup.DeferPowerMgmtHours));
            return true;
        }

        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        /// <summary>
        /// Like the other pages, the flag and the Apply button change only while this page is the
        /// tree node shown in the main dialog.
        /// </summary>
        public bool IsPageDirty
        {
            get { return m_bIsPageDirty; }
            set
            {
                // Walks four Parent levels up to the main dialog; if the result is not a
                // PowerSaveMainConfigDlg, the value is dropped.
                PowerSaveMainConfigDlg mainDlg = this.Parent.Parent.Parent.Parent as PowerSaveMainConfigDlg;
                // The current node is compared with the same localized text used for this page's
                // title label.
                if (mainDlg != null && mainDlg.CurrentTreeNode == PowerSaveResourceMgr.GetString("tag_User_Experience"))
                {
                    m_bIsPageDirty = value;
                    mainDlg.ApplyEnabled = value;
                }
            }
        }

        private void Setting_Changed(object sender, EventArgs e)
        {
            // The seconds box and the message box both follow the notify check box, so unticking
            // it disables both.
            nudNotifyUserInAdvanceSec.Enabled = tbNotificationMsg.Enabled = cbNotifyUser.Checked;
            nudStayAwakeHours.Enabled = cbStayAwakeUserMode.Checked;
            nudDeferPMHours.Enabled = cbAllowLocalWakeup.Checked;
            // Parent is null until the page is hosted, so changes made before then leave the dirty
            // flag alone.
            if (Parent != null)
            {
                IsPageDirty = true;
            }
        }

        /// <summary>
        /// Sets the ranges that the load clamps to. It subscribes all five check boxes, three
        /// numeric boxes and the message box to Setting_Changed.
        /// </summary>
        private void InitializeComponent()
        {
            lblUserExperience = new Label();
            gbUserNotification = new GroupBox();
            cbNotifyUser = new CheckBox();
            nudNotifyUserInAdvanceSec = new NumericUpDown();
            lblSecondsInAdvance = new Label();
            lblNotificationMessage = new Label();
            tbNotificationMsg = new TextBox();
            gbStealthMode = new GroupBox();
            cbHideTaskBarNotifIcon = new CheckBox();
            cbHideEcoFactsMessage = new CheckBox();
            cbStayAwakeUserMode = new CheckBox();
            nudStayAwakeHours = new NumericUpDown();
            cbAllowLocalWakeup = new CheckBox();
            nudDeferPMHours = new NumericUpDown();
            SuspendLayout();

            lblUserExperience.Location = new Point(8, 8);
            lblUserExperience.Size = new Size(400, 20);
            lblUserExperience.Font = new Font(Font, FontStyle.Bold);

            gbUserNotification.Location = new Point(8, 34);
            gbUserNotification.Size = new Size(440, 130);
            cbNotifyUser.Location = new Point(10, 20);
            cbNotifyUser.Size = new Size(260, 20);
            nudNotifyUserInAdvanceSec.Location = new Point(276, 20);
            nudNotifyUserInAdvanceSec.Size = new Size(60, 20);
            nudNotifyUserInAdvanceSec.Minimum = 1;
            nudNotifyUserInAdvanceSec.Maximum = 3600;
            lblSecondsInAdvance.Location = new Point(340, 22);
            lblSecondsInAdvance.Size = new Size(95, 20);
            lblNotificationMessage.Location = new Point(10, 50);
            lblNotificationMessage.Size = new Size(420, 18);
            tbNotificationMsg.Location = new Point(10, 70);
            tbNotificationMsg.Size = new Size(420, 50);
            tbNotificationMsg.Multiline = true;
            gbUserNotification.Controls.AddRange(new Control[] { cbNotifyUser, nudNotifyUserInAdvanceSec, lblSecondsInAdvance, lblNotificationMessage, tbNotificationMsg });

            gbStealthMode.Location = new Point(8, 172);
            gbStealthMode.Size = new Size(440, 130);
            cbHideTaskBarNotifIcon.Location = new Point(10, 20);
            cbHideTaskBarNotifIcon.Size = new Size(420, 20);
            cbHideEcoFactsMessage.Location = new Point(10, 44);
            cbHideEcoFactsMessage.Size = new Size(420, 20);
            cbStayAwakeUserMode.Location = new Point(10, 70);
            cbStayAwakeUserMode.Size = new Size(330, 20);
            nudStayAwakeHours.Location = new Point(346, 70);
            nudStayAwakeHours.Size = new Size(60, 20);
            nudStayAwakeHours.Maximum = 24;
            cbAllowLocalWakeup.Location = new Point(10, 96);
            cbAllowLocalWakeup.Size = new Size(330, 20);
            nudDeferPMHours.Location = new Point(346, 96);
            nudDeferPMHours.Size = new Size(60, 20);
            nudDeferPMHours.Maximum = 24;
            gbStealthMode.Controls.AddRange(new Control[] { cbHideTaskBarNotifIcon, cbHideEcoFactsMessage, cbStayAwakeUserMode, nudStayAwakeHours, cbAllowLocalWakeup, nudDeferPMHours });

            foreach (CheckBox cb in new CheckBox[] { cbNotifyUser, cbHideTaskBarNotifIcon, cbHideEcoFactsMessage, cbStayAwakeUserMode, cbAllowLocalWakeup })
                cb.CheckedChanged += new EventHandler(Setting_Changed);
            foreach (NumericUpDown nud in new NumericUpDown[] { nudNotifyUserInAdvanceSec, nudStayAwakeHours, nudDeferPMHours })
                nud.ValueChanged += new EventHandler(Setting_Changed);
            tbNotificationMsg.TextChanged += new EventHandler(Setting_Changed);

            ClientSize = new Size(460, 320);
            Controls.AddRange(new Control[] { lblUserExperience, gbUserNotification, gbStealthMode });
            FormBorderStyle = FormBorderStyle.None;
            ResumeLayout(false);
        }
    }
}
