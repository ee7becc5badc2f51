namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    partial class ConfigSettingsDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gbWorkstationSettings = new System.Windows.Forms.GroupBox();
            this.lblConfigSettings = new System.Windows.Forms.Label();
            this.linkAppCtrl = new System.Windows.Forms.LinkLabel();
            this.linkWPO = new System.Windows.Forms.LinkLabel();
            this.linkHWSettings = new System.Windows.Forms.LinkLabel();
            this.linkUserExperience = new System.Windows.Forms.LinkLabel();
            this.linkAppSettings = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // gbWorkstationSettings
            // 
            this.gbWorkstationSettings.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gbWorkstationSettings.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.gbWorkstationSettings.Location = new System.Drawing.Point(12, 33);
            this.gbWorkstationSettings.Name = "gbWorkstationSettings";
            this.gbWorkstationSettings.Size = new System.Drawing.Size(550, 1);
            this.gbWorkstationSettings.TabIndex = 84;
            this.gbWorkstationSettings.TabStop = false;
            this.gbWorkstationSettings.Text = " ";
            // 
            // lblConfigSettings
            // 
            this.lblConfigSettings.AutoSize = true;
            this.lblConfigSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConfigSettings.Location = new System.Drawing.Point(8, 9);
            this.lblConfigSettings.Name = "lblConfigSettings";
            this.lblConfigSettings.Size = new System.Drawing.Size(196, 20);
            this.lblConfigSettings.TabIndex = 78;
            this.lblConfigSettings.Text = "Configuration Settings";
            // 
            // linkAppCtrl
            // 
            this.linkAppCtrl.ActiveLinkColor = System.Drawing.Color.Black;
            this.linkAppCtrl.AutoSize = true;
            this.linkAppCtrl.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkAppCtrl.LinkColor = System.Drawing.Color.Black;
            this.linkAppCtrl.Location = new System.Drawing.Point(12, 50);
            this.linkAppCtrl.Name = "linkAppCtrl";
            this.linkAppCtrl.Size = new System.Drawing.Size(95, 13);
            this.linkAppCtrl.TabIndex = 86;
            this.linkAppCtrl.TabStop = true;
            this.linkAppCtrl.Text = "Application Control";
            this.linkAppCtrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAppCtrl_LinkClicked);
            this.linkAppCtrl.MouseEnter += new System.EventHandler(this.link_MouseEnter);
            this.linkAppCtrl.MouseLeave += new System.EventHandler(this.link_MouseLeave);
            // 
            // linkWPO
            // 
            this.linkWPO.ActiveLinkColor = System.Drawing.Color.Black;
            this.linkWPO.AutoSize = true;
            this.linkWPO.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkWPO.LinkColor = System.Drawing.Color.Black;
            this.linkWPO.Location = new System.Drawing.Point(12, 72);
            this.linkWPO.Name = "linkWPO";
            this.linkWPO.Size = new System.Drawing.Size(123, 13);
            this.linkWPO.TabIndex = 87;
            this.linkWPO.TabStop = true;
            this.linkWPO.Text = "Windows Power Options";
            this.linkWPO.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWPO_LinkClicked);
            this.linkWPO.MouseEnter += new System.EventHandler(this.link_MouseEnter);
            this.linkWPO.MouseLeave += new System.EventHandler(this.link_MouseLeave);
            // 
            // linkHWSettings
            // 
            this.linkHWSettings.ActiveLinkColor = System.Drawing.Color.Black;
            this.linkHWSettings.AutoSize = true;
            this.linkHWSettings.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkHWSettings.LinkColor = System.Drawing.Color.Black;
            this.linkHWSettings.Location = new System.Drawing.Point(12, 94);
            this.linkHWSettings.Name = "linkHWSettings";
            this.linkHWSettings.Size = new System.Drawing.Size(94, 13);
            this.linkHWSettings.TabIndex = 88;
            this.linkHWSettings.TabStop = true;
            this.linkHWSettings.Text = "Hardware Settings";
            this.linkHWSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHWSettings_LinkClicked);
            this.linkHWSettings.MouseEnter += new System.EventHandler(this.link_MouseEnter);
            this.linkHWSettings.MouseLeave += new System.EventHandler(this.link_MouseLeave);
            // 
            // linkUserExperience
            // 
            this.linkUserExperience.ActiveLinkColor = System.Drawing.Color.Black;
            this.linkUserExperience.AutoSize = true;
            this.linkUserExperience.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkUserExperience.LinkColor = System.Drawing.Color.Black;
            this.linkUserExperience.Location = new System.Drawing.Point(12, 116);
            this.linkUserExperience.Name = "linkUserExperience";
            this.linkUserExperience.Size = new System.Drawing.Size(85, 13);
            this.linkUserExperience.TabIndex = 89;
            this.linkUserExperience.TabStop = true;
            this.linkUserExperience.Text = "User Experience";
            this.linkUserExperience.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkUserExperience_LinkClicked);
            this.linkUserExperience.MouseEnter += new System.EventHandler(this.link_MouseEnter);
            this.linkUserExperience.MouseLeave += new System.EventHandler(this.link_MouseLeave);
            // 
            // linkAppSettings
            // 
            this.linkAppSettings.ActiveLinkColor = System.Drawing.Color.Black;
            this.linkAppSettings.AutoSize = true;
            this.linkAppSettings.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkAppSettings.LinkColor = System.Drawing.Color.Black;
            this.linkAppSettings.Location = new System.Drawing.Point(12, 138);
            this.linkAppSettings.Name = "linkAppSettings";
            this.linkAppSettings.Size = new System.Drawing.Size(113, 13);
            this.linkAppSettings.TabIndex = 90;
            this.linkAppSettings.TabStop = true;
            this.linkAppSettings.Text = "Administration Settings";
            this.linkAppSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAppSettings_LinkClicked);
            this.linkAppSettings.MouseEnter += new System.EventHandler(this.link_MouseEnter);
            this.linkAppSettings.MouseLeave += new System.EventHandler(this.link_MouseLeave);
            // 
            // ConfigSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(605, 329);
            this.ControlBox = false;
            this.Controls.Add(this.linkAppSettings);
            this.Controls.Add(this.linkUserExperience);
            this.Controls.Add(this.linkHWSettings);
            this.Controls.Add(this.linkWPO);
            this.Controls.Add(this.linkAppCtrl);
            this.Controls.Add(this.gbWorkstationSettings);
            this.Controls.Add(this.lblConfigSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigSettingsDlg";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox gbWorkstationSettings;
        private System.Windows.Forms.Label lblConfigSettings;
        private System.Windows.Forms.LinkLabel linkAppCtrl;
        private System.Windows.Forms.LinkLabel linkWPO;
        private System.Windows.Forms.LinkLabel linkHWSettings;
        private System.Windows.Forms.LinkLabel linkUserExperience;
        private System.Windows.Forms.LinkLabel linkAppSettings;
    }
}
