/*
 * Hosts the administrator page of the power-save configuration window as a borderless form. It
 * edits two groups of settings in the supplied policy's Administrator section: saving open
 * documents and password protection. LoadConfigSettings copies policy values into the controls,
 * ValidatePage checks the password pair, and SaveConfigSettings writes the controls back to the
 * same policy object. Control events set IsPageDirty, which reaches up the parent chain to the
 * hosting PowerSaveMainConfigDlg to switch its Apply button. The policy must be assigned before
 * either load or save is called, and the form must already sit inside that host.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public class AdminSettingsDlg : Form, IPowerSaveConfigHelper
    {
        /// <summary>
        /// Backing value for IsPageDirty; it changes only when the setter finds this page selected
        /// in the host's tree.
        /// </summary>
        private bool m_bIsPageDirty;
        private IContainer components;
        private GroupBox gbPasswordProtection;
        private Label lbEnablePasswordDesc;
        private CheckBox cbEnablePasswordProtection;
        private GroupBox gbSaveOpenDocuments;
        private CheckBox cbEnableAutoSave;
        private Label lblAdminSettings;
        private Panel panelPassword;
        private TextBox tbConfirmNewPassword;
        private TextBox tbNewPassword;
        private Label lbConfirmNewPassword;
        private Label lbNewPassword;
        private Panel panelSaveDoc;
        private CheckBox cbNotifyUserDocSaved;
        private Button btnRestoreDefault;
        private Button btnChange;
        private TextBox tbSaveLocation;
        private TableLayoutPanel tblLayoutPanelPasswordProtection;

        /// <summary>
        /// The policy whose Administrator section is read and written in place; it is set once by
        /// the constructor.
        /// </summary>
        private Policy m_powerSavePolicyConfig
        {
            get;
            set;
        }

        /// <summary>
        /// InitializeComponent must run first because SetLocalizedStrings writes to controls it
        /// creates.
        /// </summary>
        public AdminSettingsDlg(Policy policyToUse)
        {
            InitializeComponent();
            SetLocalizedStrings();
            m_powerSavePolicyConfig = policyToUse;
        }

        /// <summary>
        /// Replaces the designer's built-in English captions with resource strings, so the
        /// InitializeComponent texts only show if no resource is found.
        /// </summary>
        private void SetLocalizedStrings()
        {
            lblAdminSettings.Text = PowerSaveResourceMgr.GetString("tag_Admin_Settings");

            gbSaveOpenDocuments.Text = PowerSaveResourceMgr.GetString("tag_sodd_SaveOpenDocuments");
            cbEnableAutoSave.Text = PowerSaveResourceMgr.GetString("tag_sodd_EnableSaveOpenDocuments");
            btnChange.Text = PowerSaveResourceMgr.GetString("tag_sodd_Change");
            btnRestoreDefault.Text = PowerSaveResourceMgr.GetString("tag_sodd_RestoreDefault");
            cbNotifyUserDocSaved.Text = PowerSaveResourceMgr.GetString("tag_sodd_NotifyUserDocSaved");

            gbPasswordProtection.Text = PowerSaveResourceMgr.GetString("tag_ad_PasswordProtection");
            cbEnablePasswordProtection.Text = PowerSaveResourceMgr.GetString("tag_ad_EnablePasswordProtection");
            lbEnablePasswordDesc.Text = PowerSaveResourceMgr.GetString("tag_ad_EnablePasswordProtection_Desc");
            lbNewPassword.Text = PowerSaveResourceMgr.GetString("tag_ad_NewPassword");
            lbConfirmNewPassword.Text = PowerSaveResourceMgr.GetString("tag_ad_ConfirmNewPassword");
        }

        /// <summary>
        /// True when the first or last character is a space, e.g. " abc" or "abc " give true, while
        /// "a b" gives false; null or empty gives false.
        /// </summary>
        private bool IsPasswordHavingSpace(string i_strPassword)
        {
            if(!string.IsNullOrEmpty(i_strPassword))
            {
                if((i_strPassword[0].Equals(' ')) || (i_strPassword[i_strPassword.Length - 1].Equals(' ')))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the new password passes every check, despite the name. The checks run
        /// in order and the first failure picks the message, e.g. "abc" against "abd" passes the
        /// length test and fails on mismatch.
        /// </summary>
        private bool IsPasswordInvalid()
        {
            bool bValid = false;
            string message = null;
            string strNewPassword = tbNewPassword.Text;
            string strConfirmNewPassword = tbConfirmNewPassword.Text;
            //If password is longer than 15 then an error message is shown:
            if (strNewPassword.Length > 15)
            {
                message = PowerSaveResourceMgr.GetString("tag_pscs_LessThanSixteenChar");                
            }
            else if(!(strNewPassword.Equals(strConfirmNewPassword)))
            {
                message = PowerSaveResourceMgr.GetString("tag_pscs_NewAndConfirmPwdNotSame");                
            }
            else if(IsPasswordHavingSpace(strNewPassword) || IsPasswordHavingSpace(strConfirmNewPassword))
            {
                message = PowerSaveResourceMgr.GetString("tag_tar_passwordWithSpacesErrMsg");
            }
            else
            {
                bValid = true;
            }
            // On failure the error box is shown and focus returns to the new-password box with its
            // text selected, so the user can retype it at once.
            if ( !bValid )	//Disallow exiting the password box until an valid password		
            {									
                MessageBox.Show(message,
                    PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                tbNewPassword.Focus();
                tbNewPassword.SelectAll();
            }
            return bValid;
        }

        private void ValidatePassword()
        {
            if (cbEnablePasswordProtection.Checked)
            {
                if (!String.IsNullOrEmpty(tbNewPassword.Text.Trim()))
                {
                    if (String.Equals(tbNewPassword.Text.Trim(), tbConfirmNewPassword.Text.Trim()))
                    {
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes the untrimmed text of the password box, and stores it even when protection is
        /// unchecked; it always reports success.
        /// </summary>
        public bool SaveConfigSettings()
        {
            Administrator adminCfgSettings = m_powerSavePolicyConfig.ConfigurationSettings.Administrator;
            adminCfgSettings.SaveOpenDocuments.Enabled = cbEnableAutoSave.Checked;
            adminCfgSettings.SaveOpenDocuments.Location = tbSaveLocation.Text;
            adminCfgSettings.SaveOpenDocuments.NotifyOnceCopySaved = cbNotifyUserDocSaved.Checked;
            adminCfgSettings.PasswordProtection.Enabled = cbEnablePasswordProtection.Checked;
            adminCfgSettings.PasswordProtection.Value = tbNewPassword.Text;

            return true;
        }

        /// <summary>
        /// Fills both password boxes with the stored value so a freshly loaded page passes
        /// ValidatePage. Changing Checked here fires the CheckedChanged handlers, which enable the
        /// matching panel and mark the page dirty.
        /// </summary>
        public bool LoadConfigSettings()
        {
            Administrator adminCfgSettings = m_powerSavePolicyConfig.ConfigurationSettings.Administrator;
            cbEnableAutoSave.Checked = adminCfgSettings.SaveOpenDocuments.Enabled;
            tbSaveLocation.Text = adminCfgSettings.SaveOpenDocuments.Location;       
            cbNotifyUserDocSaved.Checked = adminCfgSettings.SaveOpenDocuments.NotifyOnceCopySaved;

            cbEnablePasswordProtection.Checked = adminCfgSettings.PasswordProtection.Enabled;
            tbNewPassword.Text = adminCfgSettings.PasswordProtection.Value;
            tbConfirmNewPassword.Text = adminCfgSettings.PasswordProtection.Value;

            return true;
        }

        /// <summary>
        /// Only the password pair is checked, and only while protection is enabled.
        /// </summary>
        public bool ValidatePage( bool i_bIsCancel )
        {
            if (cbEnablePasswordProtection.Checked)
            {
                // Two blank boxes count as valid, so protection can be enabled without a password.
                if (string.IsNullOrEmpty(tbNewPassword.Text.Trim()) && string.IsNullOrEmpty(tbConfirmNewPassword.Text.Trim()))
                {
                    return true;
                }
                else if (string.Equals(tbNewPassword.Text.Trim(), tbConfirmNewPassword.Text.Trim()))
                {
                    return true;
                }
                else
                {
                    // For a mismatch, IsPasswordInvalid shows the error and refocuses the box; the
                    // page is reported invalid whatever it returns.
                    ValidatePassword();
                    IsPasswordInvalid();                    
                    return false;
                }
            }            
            return true;
        }

        /// <summary>
        /// The setter casts the fourth parent up to PowerSaveMainConfigDlg, so the form must be
        /// nested exactly that deep before any handler that sets this property fires.
        /// </summary>
        public bool IsPageDirty
        {   
            get { return m_bIsPageDirty; }
            set 
            {
                string adminSettingsPageName = PowerSaveResourceMgr.GetString("tag_Admin_Settings");
                // The value is ignored unless the host's current tree node equals the localized
                // page title, so events from a page that is not shown do not enable Apply.
                if (((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).CurrentTreeNode == adminSettingsPageName)
                {
                    m_bIsPageDirty = value;
                    ((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).ApplyEnabled = value;
                }
            }
        }
        
        /// <summary>
        /// The text box changes only when the user confirms with OK; cancelling keeps the old
        /// location.
        /// </summary>
        private void btnChange_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog BrowseFolderAndForDB = new FolderBrowserDialog();
            BrowseFolderAndForDB.Description = PowerSaveResourceMgr.GetString("tag_und_BrowseFolderTitle");
            BrowseFolderAndForDB.RootFolder = Environment.SpecialFolder.MyComputer;

            if( BrowseFolderAndForDB.ShowDialog ( ) == DialogResult.OK )
            {
                tbSaveLocation.Text = BrowseFolderAndForDB.SelectedPath;                
            }
        }

        /// <summary>
        /// Stores the path with the environment variable unexpanded; the TextChanged handler then
        /// marks the page dirty.
        /// </summary>
        private void btnRestoreDefault_Click(object sender, EventArgs e)
        {
            tbSaveLocation.Text = "%UserProfile%\\My Documents\\Files Saved by Power Save";
        }

        /// <summary>
        /// The location, buttons and notify box are usable only while saving is enabled; the
        /// designer starts this panel disabled.
        /// </summary>
        private void cbEnableAutoSave_CheckedChanged(object sender, EventArgs e)
        {
            panelSaveDoc.Enabled = cbEnableAutoSave.Checked;
            IsPageDirty = true;
        }        

        /// <summary>
        /// The password panel also starts disabled in the designer and follows this checkbox.
        /// </summary>
        private void cbEnablePasswordProtection_CheckedChanged(object sender, EventArgs e)
        {
            panelPassword.Enabled = cbEnablePasswordProtection.Checked;
            IsPageDirty = true;
        }        

        private void cbNotifyUserDocSaved_CheckedChanged(object sender, EventArgs e)
        {
            IsPageDirty = true;
        }        

        private void tbSaveLocation_TextChanged(object sender, EventArgs e)
        {
            IsPageDirty = true;
        }
        
        private void tbConfirmNewPassword_Validating(object sender, CancelEventArgs e)
        {
            ValidatePassword();
        }

        private void tbConfirmNewPassword_TextChanged(object sender, EventArgs e)
        {
            IsPageDirty = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both password boxes limit typing to 15 characters and mask input; the new-password box
        /// shares the save-location TextChanged handler, so typing in it marks the page dirty.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPasswordProtection = new GroupBox();
            this.panelPassword = new Panel();
            this.tbConfirmNewPassword = new TextBox();
            this.tbNewPassword = new TextBox();
            this.lbConfirmNewPassword = new Label();
            this.lbNewPassword = new Label();
            this.lbEnablePasswordDesc = new Label();
            this.cbEnablePasswordProtection = new CheckBox();
            this.gbSaveOpenDocuments = new GroupBox();
            this.panelSaveDoc = new Panel();
            this.cbNotifyUserDocSaved = new CheckBox();
            this.btnRestoreDefault = new Button();
            this.btnChange = new Button();
            this.tbSaveLocation = new TextBox();
            this.cbEnableAutoSave = new CheckBox();
            this.lblAdminSettings = new Label();
            this.tblLayoutPanelPasswordProtection = new TableLayoutPanel();
            this.gbPasswordProtection.SuspendLayout();
            this.panelPassword.SuspendLayout();
            this.gbSaveOpenDocuments.SuspendLayout();
            this.panelSaveDoc.SuspendLayout();
            this.tblLayoutPanelPasswordProtection.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbPasswordProtection
            // 
            this.gbPasswordProtection.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.gbPasswordProtection.Controls.Add(this.panelPassword);
            this.gbPasswordProtection.Controls.Add(this.lbEnablePasswordDesc);
            this.gbPasswordProtection.Controls.Add(this.cbEnablePasswordProtection);
            this.gbPasswordProtection.Location = new Point(12, 204);
            this.gbPasswordProtection.Name = "gbPasswordProtection";
            this.gbPasswordProtection.Size = new Size(579, 160);
            this.gbPasswordProtection.TabIndex = 2;
            this.gbPasswordProtection.TabStop = false;
            this.gbPasswordProtection.Text = "Password Protection";
            // 
            // panelPassword
            // 
            this.panelPassword.Controls.Add(this.tblLayoutPanelPasswordProtection);
            this.panelPassword.Enabled = false;
            this.panelPassword.Location = new Point(12, 80);
            this.panelPassword.Name = "panelPassword";
            this.panelPassword.Size = new Size(561, 74);
            this.panelPassword.TabIndex = 6;
            // 
            // tbConfirmNewPassword
            // 
            this.tbConfirmNewPassword.Location = new Point(128, 29);
            this.tbConfirmNewPassword.MaxLength = 15;
            this.tbConfirmNewPassword.Name = "tbConfirmNewPassword";
            this.tbConfirmNewPassword.Size = new Size(222, 20);
            this.tbConfirmNewPassword.TabIndex = 8;
            this.tbConfirmNewPassword.UseSystemPasswordChar = true;
            this.tbConfirmNewPassword.TextChanged += new EventHandler(this.tbConfirmNewPassword_TextChanged);
            this.tbConfirmNewPassword.Validating += new CancelEventHandler(this.tbConfirmNewPassword_Validating);
            // 
            // tbNewPassword
            // 
            this.tbNewPassword.Location = new Point(128, 3);
            this.tbNewPassword.MaxLength = 15;
            this.tbNewPassword.Name = "tbNewPassword";
            this.tbNewPassword.Size = new Size(222, 20);
            this.tbNewPassword.TabIndex = 7;
            this.tbNewPassword.UseSystemPasswordChar = true;
            this.tbNewPassword.TextChanged += new EventHandler(this.tbSaveLocation_TextChanged);
            // 
            // lbConfirmNewPassword
            // 
            this.lbConfirmNewPassword.Anchor = AnchorStyles.Left;
            this.lbConfirmNewPassword.AutoSize = true;
            this.lbConfirmNewPassword.Location = new Point(3, 32);
            this.lbConfirmNewPassword.Name = "lbConfirmNewPassword";
            this.lbConfirmNewPassword.Size = new Size(119, 13);
            this.lbConfirmNewPassword.TabIndex = 6;
            this.lbConfirmNewPassword.Text = "Confirm New Password:";
            // 
            // lbNewPassword
            // 
            this.lbNewPassword.Anchor = AnchorStyles.Left;
            this.lbNewPassword.AutoSize = true;
            this.lbNewPassword.Location = new Point(3, 6);
            this.lbNewPassword.Name = "lbNewPassword";
            this.lbNewPassword.Size = new Size(81, 13);
            this.lbNewPassword.TabIndex = 5;
            this.lbNewPassword.Text = "New Password:";
            // 
            // lbEnablePasswordDesc
            // 
            this.lbEnablePasswordDesc.Location = new Point(27, 50);
            this.lbEnablePasswordDesc.Name = "lbEnablePasswordDesc";
            this.lbEnablePasswordDesc.Size = new Size(546, 40);
            this.lbEnablePasswordDesc.TabIndex = 5;
            this.lbEnablePasswordDesc.Text = "The Obvilix Power Save client can be deployed and managed via command line control. For greater security, you may wish to enable a password.";
            // 
            // cbEnablePasswordProtection
            // 
            this.cbEnablePasswordProtection.AutoSize = true;
            this.cbEnablePasswordProtection.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbEnablePasswordProtection.Location = new Point(11, 29);
            this.cbEnablePasswordProtection.Name = "cbEnablePasswordProtection";
            this.cbEnablePasswordProtection.Size = new Size(239, 17);
            this.cbEnablePasswordProtection.TabIndex = 2;
            this.cbEnablePasswordProtection.Text = "&Enable Obvilix Power Save client password";
            this.cbEnablePasswordProtection.UseVisualStyleBackColor = true;
            this.cbEnablePasswordProtection.CheckedChanged += new EventHandler(this.cbEnablePasswordProtection_CheckedChanged);
            // 
            // gbSaveOpenDocuments
            // 
            this.gbSaveOpenDocuments.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.gbSaveOpenDocuments.Controls.Add(this.panelSaveDoc);
            this.gbSaveOpenDocuments.Controls.Add(this.cbEnableAutoSave);
            this.gbSaveOpenDocuments.Location = new Point(12, 48);
            this.gbSaveOpenDocuments.Name = "gbSaveOpenDocuments";
            this.gbSaveOpenDocuments.Size = new Size(579, 150);
            this.gbSaveOpenDocuments.TabIndex = 3;
            this.gbSaveOpenDocuments.TabStop = false;
            this.gbSaveOpenDocuments.Text = "Save Open Documents";
            // 
            // panelSaveDoc
            // 
            this.panelSaveDoc.Controls.Add(this.cbNotifyUserDocSaved);
            this.panelSaveDoc.Controls.Add(this.btnRestoreDefault);
            this.panelSaveDoc.Controls.Add(this.btnChange);
            this.panelSaveDoc.Controls.Add(this.tbSaveLocation);
            this.panelSaveDoc.Enabled = false;
            this.panelSaveDoc.Location = new Point(12, 59);
            this.panelSaveDoc.Name = "panelSaveDoc";
            this.panelSaveDoc.Size = new Size(561, 85);
            this.panelSaveDoc.TabIndex = 5;
            // 
            // cbNotifyUserDocSaved
            // 
            this.cbNotifyUserDocSaved.AutoSize = true;
            this.cbNotifyUserDocSaved.Location = new Point(18, 64);
            this.cbNotifyUserDocSaved.Name = "cbNotifyUserDocSaved";
            this.cbNotifyUserDocSaved.Size = new Size(253, 17);
            this.cbNotifyUserDocSaved.TabIndex = 8;
            this.cbNotifyUserDocSaved.Text = "&Notify user if a copy of the document was saved";
            this.cbNotifyUserDocSaved.UseVisualStyleBackColor = true;
            this.cbNotifyUserDocSaved.CheckedChanged += new EventHandler(this.cbNotifyUserDocSaved_CheckedChanged);
            // 
            // btnRestoreDefault
            // 
            this.btnRestoreDefault.Location = new Point(107, 32);
            this.btnRestoreDefault.Name = "btnRestoreDefault";
            this.btnRestoreDefault.Size = new Size(114, 22);
            this.btnRestoreDefault.TabIndex = 7;
            this.btnRestoreDefault.Text = "&Restore Default";
            this.btnRestoreDefault.UseVisualStyleBackColor = true;
            this.btnRestoreDefault.Click += new EventHandler(this.btnRestoreDefault_Click);
            // 
            // btnChange
            // 
            this.btnChange.Location = new Point(18, 32);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new Size(83, 22);
            this.btnChange.TabIndex = 6;
            this.btnChange.Text = "Chan&ge";
            this.btnChange.UseVisualStyleBackColor = true;
            this.btnChange.Click += new EventHandler(this.btnChange_Click);
            // 
            // tbSaveLocation
            // 
            this.tbSaveLocation.Location = new Point(18, 3);
            this.tbSaveLocation.Name = "tbSaveLocation";
            this.tbSaveLocation.Size = new Size(404, 20);
            this.tbSaveLocation.TabIndex = 5;
            this.tbSaveLocation.TextChanged += new EventHandler(this.tbSaveLocation_TextChanged);
            // 
            // cbEnableAutoSave
            // 
            this.cbEnableAutoSave.Location = new Point(11, 22);
            this.cbEnableAutoSave.Name = "cbEnableAutoSave";
            this.cbEnableAutoSave.Size = new Size(562, 31);
            this.cbEnableAutoSave.TabIndex = 0;
            this.cbEnableAutoSave.Text = "A&ttempt to save a copy of any open document(s) in the following location:";
            this.cbEnableAutoSave.UseVisualStyleBackColor = true;
            this.cbEnableAutoSave.CheckedChanged += new EventHandler(this.cbEnableAutoSave_CheckedChanged);
            // 
            // lblAdminSettings
            // 
            this.lblAdminSettings.AutoSize = true;
            this.lblAdminSettings.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblAdminSettings.Location = new Point(8, 9);
            this.lblAdminSettings.Name = "lblAdminSettings";
            this.lblAdminSettings.Size = new Size(205, 20);
            this.lblAdminSettings.TabIndex = 80;
            this.lblAdminSettings.Text = "Administration Settings";
            // 
            // tblLayoutPanelPasswordProtection
            // 
            this.tblLayoutPanelPasswordProtection.AutoSize = true;
            this.tblLayoutPanelPasswordProtection.ColumnCount = 2;
            this.tblLayoutPanelPasswordProtection.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanelPasswordProtection.ColumnStyles.Add(new ColumnStyle());
            this.tblLayoutPanelPasswordProtection.Controls.Add(this.lbNewPassword, 0, 0);
            this.tblLayoutPanelPasswordProtection.Controls.Add(this.tbConfirmNewPassword, 1, 1);
            this.tblLayoutPanelPasswordProtection.Controls.Add(this.lbConfirmNewPassword, 0, 1);
            this.tblLayoutPanelPasswordProtection.Controls.Add(this.tbNewPassword, 1, 0);
            this.tblLayoutPanelPasswordProtection.Location = new Point(12, 10);
            this.tblLayoutPanelPasswordProtection.Name = "tblLayoutPanelPasswordProtection";
            this.tblLayoutPanelPasswordProtection.RowCount = 2;
            this.tblLayoutPanelPasswordProtection.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblLayoutPanelPasswordProtection.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tblLayoutPanelPasswordProtection.Size = new Size(410, 52);
            this.tblLayoutPanelPasswordProtection.TabIndex = 9;
            // 
            // AdminSettingsDlg
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(603, 376);
            this.ControlBox = false;
            this.Controls.Add(this.lblAdminSettings);
            this.Controls.Add(this.gbSaveOpenDocuments);
            this.Controls.Add(this.gbPasswordProtection);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdminSettingsDlg";
            this.Text = "s";
            this.gbPasswordProtection.ResumeLayout(false);
            this.gbPasswordProtection.PerformLayout();
            this.panelPassword.ResumeLayout(false);
            this.panelPassword.PerformLayout();
            this.gbSaveOpenDocuments.ResumeLayout(false);
            this.panelSaveDoc.ResumeLayout(false);
            this.panelSaveDoc.PerformLayout();
            this.tblLayoutPanelPasswordProtection.ResumeLayout(false);
            this.tblLayoutPanelPasswordProtection.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
