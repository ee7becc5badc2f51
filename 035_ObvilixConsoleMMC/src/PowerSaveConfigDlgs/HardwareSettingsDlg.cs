/*
 * A borderless WinForms page that edits the hardware part of a power-save policy: which devices
 * may wake the computer, and whether to skip sleep on a WOL relay or power management on a
 * wireless connection. LoadConfigSettings copies the policy into the checkboxes, and
 * SaveConfigSettings copies them back. ValidatePage gates saving on at least one wake device being
 * checked. Every checkbox change routes to IsPageDirty, which updates state only while the host
 * dialog four parents up shows this page's node.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvilix.SDKSynchronous;
using Microsoft.ManagementConsole;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public class HardwareSettingsDlg : Form,IPowerSaveConfigHelper
    {
        /// <summary>
        /// Changed only through the IsPageDirty setter, and only when the host's current node
        /// matches this page.
        /// </summary>
        private bool m_bIsPageDirty;
        private IContainer components;
        private Policy m_powerSavePolicyConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Captions are localized after the designer sets its English defaults, so the localized
        /// text wins; the policy is stored but not shown until LoadConfigSettings runs.
        /// </summary>
        public HardwareSettingsDlg(Policy policyToUse)
        {
            InitializeComponent();
            SetLocalizedStrings();
            m_powerSavePolicyConfig = policyToUse;
        }

        void SetLocalizedStrings()
        {
            lblHWSettings.Text = PowerSaveResourceMgr.GetString("tag_HW_Settings");


            lbAllowWakeup.Text = PowerSaveResourceMgr.GetString("tag_wod_AllowDevicesWakeupPC");
            gbWakeUpDevice.Text = PowerSaveResourceMgr.GetString("tag_wod_WakebyDevice");
            cbKeyboard.Text = PowerSaveResourceMgr.GetString("tag_wod_Keyboard");
            cbMouse.Text = PowerSaveResourceMgr.GetString("tag_wod_Mouse");
            cbNIC.Text = PowerSaveResourceMgr.GetString("tag_wod_NetworkInterfaceCard");
            cbWOL.Text = PowerSaveResourceMgr.GetString("tag_WOL_Relay");
            cbWireless.Text = PowerSaveResourceMgr.GetString("tag_Wireless_NetCon");

        }


        /// <summary>
        /// Validation is left to ValidatePage; this always returns true.
        /// </summary>
        public bool SaveConfigSettings()
        {
            //Save the actual settings
            var objHWSettings = m_powerSavePolicyConfig.ConfigurationSettings.HardwareSettings;
            objHWSettings.WakeByDevice.KeyboardWakeupEnabled = cbKeyboard.Checked;
            objHWSettings.WakeByDevice.MouseWakeupEnabled = cbMouse.Checked;
            objHWSettings.WakeByDevice.NICWakeupEnabled = cbNIC.Checked;

            objHWSettings.NoPcoffIfWolEnabled.Enabled = cbWOL.Checked;
            objHWSettings.NoPowersaveIfWirelessNetwork.Enabled = cbWireless.Checked;
            return true;
        }

        /// <summary>
        /// A checkbox whose value changes here raises CheckedChanged, which runs the IsPageDirty
        /// setter and so needs the Parent chain to exist.
        /// </summary>
        public bool LoadConfigSettings()
        {
            //Load the actual settings
            var objHWSettings = m_powerSavePolicyConfig.ConfigurationSettings.HardwareSettings;
            cbKeyboard.Checked = objHWSettings.WakeByDevice.KeyboardWakeupEnabled;
            cbMouse.Checked = objHWSettings.WakeByDevice.MouseWakeupEnabled;
            cbNIC.Checked = objHWSettings.WakeByDevice.NICWakeupEnabled;

            cbWOL.Checked = objHWSettings.NoPcoffIfWolEnabled.Enabled;
            cbWireless.Checked = objHWSettings.NoPowersaveIfWirelessNetwork.Enabled;
            return true;
        }

        /// <summary>
        /// Only the three wake devices count; with keyboard, mouse and NIC all unchecked, a message
        /// box appears and false is returned, whatever the WOL and wireless boxes hold.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            if ((cbKeyboard.Checked == false) && (cbMouse.Checked == false) && (cbNIC.Checked == false))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_wo_AtLeastOneDeviceEnabled"), PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), 
                                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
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
                // The host's current node is compared with this page's localized caption. If
                // another node is selected, the value is dropped, leaving both the flag and the
                // host's Apply state unchanged.
                string strNodeName = PowerSaveResourceMgr.GetString("tag_HW_Settings");
                if (((PowerSaveMainConfigDlg)(Parent.Parent.Parent.Parent)).CurrentTreeNode == strNodeName)
                {
                    m_bIsPageDirty = value;
                    ((PowerSaveMainConfigDlg)(Parent.Parent.Parent.Parent)).ApplyEnabled = value;
                }
            }
        }

        /// <summary>
        /// All five checkboxes share this handler.
        /// </summary>
        private void checkbox_CheckedChanged(object sender, EventArgs e)
        {
            IsPageDirty = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

       private void InitializeComponent()
        {
            cbWireless = new System.Windows.Forms.CheckBox();
            cbWOL = new System.Windows.Forms.CheckBox();
            lblHWSettings = new System.Windows.Forms.Label();
            gbWakeUpDevice = new System.Windows.Forms.GroupBox();
            cbNIC = new System.Windows.Forms.CheckBox();
            cbMouse = new System.Windows.Forms.CheckBox();
            cbKeyboard = new System.Windows.Forms.CheckBox();
            lbAllowWakeup = new System.Windows.Forms.Label();
            this.gbWakeUpDevice.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbWireless
            // 
            this.cbWireless.AutoSize = true;
            this.cbWireless.Location = new System.Drawing.Point(13, 178);
            this.cbWireless.Name = "cbWireless";
            this.cbWireless.Size = new System.Drawing.Size(385, 17);
            this.cbWireless.TabIndex = 12;
            this.cbWireless.Text = "Do not manage power if the workstation is on a wireless network connection";
            this.cbWireless.UseVisualStyleBackColor = true;
            this.cbWireless.CheckedChanged += new System.EventHandler(this.checkbox_CheckedChanged);
            // 
            // cbWOL
            // 
            this.cbWOL.AutoSize = true;
            this.cbWOL.Location = new System.Drawing.Point(13, 155);
            this.cbWOL.Name = "cbWOL";
            this.cbWOL.Size = new System.Drawing.Size(332, 17);
            this.cbWOL.TabIndex = 11;
            this.cbWOL.Text = "Do not sleep/standby if computer  is designated as a WOL Relay";
            this.cbWOL.UseVisualStyleBackColor = true;
            this.cbWOL.CheckedChanged += new System.EventHandler(this.checkbox_CheckedChanged);
            // 
            // lblHWSettings
            // 
            this.lblHWSettings.AutoSize = true;
            this.lblHWSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHWSettings.Location = new System.Drawing.Point(12, 9);
            this.lblHWSettings.Name = "lblHWSettings";
            this.lblHWSettings.Size = new System.Drawing.Size(165, 20);
            this.lblHWSettings.TabIndex = 79;
            this.lblHWSettings.Text = "Hardware Settings";
            // 
            // gbWakeUpDevice
            // 
            this.gbWakeUpDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.gbWakeUpDevice.Controls.Add(this.cbNIC);
            this.gbWakeUpDevice.Controls.Add(this.cbMouse);
            this.gbWakeUpDevice.Controls.Add(this.cbKeyboard);
            this.gbWakeUpDevice.Controls.Add(this.lbAllowWakeup);
            this.gbWakeUpDevice.Location = new System.Drawing.Point(13, 39);
            this.gbWakeUpDevice.Name = "gbWakeUpDevice";
            this.gbWakeUpDevice.Size = new System.Drawing.Size(422, 110);
            this.gbWakeUpDevice.TabIndex = 80;
            this.gbWakeUpDevice.TabStop = false;
            this.gbWakeUpDevice.Text = "Wake By Device";
            // 
            // cbNIC
            // 
            this.cbNIC.AutoSize = true;
            this.cbNIC.Location = new System.Drawing.Point(21, 85);
            this.cbNIC.Name = "cbNIC";
            this.cbNIC.Size = new System.Drawing.Size(163, 17);
            this.cbNIC.TabIndex = 14;
            this.cbNIC.Text = "&Network Interface Card (NIC)";
            this.cbNIC.UseVisualStyleBackColor = true;
            this.cbNIC.CheckedChanged += new System.EventHandler(this.checkbox_CheckedChanged);
            // 
            // cbMouse
            // 
            this.cbMouse.AutoSize = true;
            this.cbMouse.Location = new System.Drawing.Point(21, 62);
            this.cbMouse.Name = "cbMouse";
            this.cbMouse.Size = new System.Drawing.Size(58, 17);
            this.cbMouse.TabIndex = 13;
            this.cbMouse.Text = "&Mouse";
            this.cbMouse.UseVisualStyleBackColor = true;
            this.cbMouse.CheckedChanged += new System.EventHandler(this.checkbox_CheckedChanged);
            // 
            // cbKeyboard
            // 
            this.cbKeyboard.AutoSize = true;
            this.cbKeyboard.Location = new System.Drawing.Point(21, 39);
            this.cbKeyboard.Name = "cbKeyboard";
            this.cbKeyboard.Size = new System.Drawing.Size(71, 17);
            this.cbKeyboard.TabIndex = 12;
            this.cbKeyboard.Text = "&Keyboard";
            this.cbKeyboard.UseVisualStyleBackColor = true;
            this.cbKeyboard.CheckedChanged += new System.EventHandler(this.checkbox_CheckedChanged);
            // 
            // lbAllowWakeup
            // 
            this.lbAllowWakeup.AutoSize = true;
            this.lbAllowWakeup.Location = new System.Drawing.Point(9, 21);
            this.lbAllowWakeup.Name = "lbAllowWakeup";
            this.lbAllowWakeup.Size = new System.Drawing.Size(288, 13);
            this.lbAllowWakeup.TabIndex = 11;
            this.lbAllowWakeup.Text = "Allow the following checked devices to wake the computer:";
            // 
            // HardwareSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(447, 204);
            this.ControlBox = false;
            this.Controls.Add(this.gbWakeUpDevice);
            this.Controls.Add(this.lblHWSettings);
            this.Controls.Add(this.cbWireless);
            this.Controls.Add(this.cbWOL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HardwareSettingsDlg";
            this.gbWakeUpDevice.ResumeLayout(false);
            this.gbWakeUpDevice.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox cbWireless;
        private System.Windows.Forms.CheckBox cbWOL;
        private System.Windows.Forms.Label lblHWSettings;
        private System.Windows.Forms.GroupBox gbWakeUpDevice;
        private System.Windows.Forms.CheckBox cbNIC;
        private System.Windows.Forms.CheckBox cbMouse;
        private System.Windows.Forms.CheckBox cbKeyboard;
        private System.Windows.Forms.Label lbAllowWakeup;

    }
} 
