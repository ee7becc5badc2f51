namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    partial class WindowsPowerOptionsDlg
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Initialize Child components
        /// </summary>
        private void InitializeComponent()
        {
            this.lbLogoffBeforePoweroffDesc = new System.Windows.Forms.Label();
            this.cbLogoffBeforePoweroff = new System.Windows.Forms.CheckBox();
            this.lbResumePasswordChallengeDesc = new System.Windows.Forms.Label();
            this.cbResumePasswordChallenge = new System.Windows.Forms.CheckBox();
            this.lbOverrideWindowsOptionsDesc = new System.Windows.Forms.Label();
            this.cbOverrideWindowsOptions = new System.Windows.Forms.CheckBox();
            this.lblWPO = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbLogoffBeforePoweroffDesc
            // 
            this.lbLogoffBeforePoweroffDesc.Location = new System.Drawing.Point(32, 186);
            this.lbLogoffBeforePoweroffDesc.Name = "lbLogoffBeforePoweroffDesc";
            this.lbLogoffBeforePoweroffDesc.Size = new System.Drawing.Size(502, 30);
            this.lbLogoffBeforePoweroffDesc.TabIndex = 11;
            this.lbLogoffBeforePoweroffDesc.Text = "Logoff the user before placing the computer in standby or hibernate state.";
            // 
            // cbLogoffBeforePoweroff
            // 
            this.cbLogoffBeforePoweroff.AutoSize = true;
            this.cbLogoffBeforePoweroff.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbLogoffBeforePoweroff.Location = new System.Drawing.Point(16, 163);
            this.cbLogoffBeforePoweroff.Name = "cbLogoffBeforePoweroff";
            this.cbLogoffBeforePoweroff.Size = new System.Drawing.Size(216, 17);
            this.cbLogoffBeforePoweroff.TabIndex = 10;
            this.cbLogoffBeforePoweroff.Text = "&Logoff Before Powering Down Computer";
            this.cbLogoffBeforePoweroff.UseVisualStyleBackColor = true;
            this.cbLogoffBeforePoweroff.CheckedChanged += new System.EventHandler(this.cbOverrideWindowsOptions_CheckedChanged);
            // 
            // lbResumePasswordChallengeDesc
            // 
            this.lbResumePasswordChallengeDesc.Location = new System.Drawing.Point(32, 125);
            this.lbResumePasswordChallengeDesc.Name = "lbResumePasswordChallengeDesc";
            this.lbResumePasswordChallengeDesc.Size = new System.Drawing.Size(502, 35);
            this.lbResumePasswordChallengeDesc.TabIndex = 9;
            this.lbResumePasswordChallengeDesc.Text = "Require the user to enter their Windows password when the computer resumes from s" +
    "tandby or hibernate.";
            // 
            // cbResumePasswordChallenge
            // 
            this.cbResumePasswordChallenge.AutoSize = true;
            this.cbResumePasswordChallenge.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbResumePasswordChallenge.Location = new System.Drawing.Point(16, 105);
            this.cbResumePasswordChallenge.Name = "cbResumePasswordChallenge";
            this.cbResumePasswordChallenge.Size = new System.Drawing.Size(232, 17);
            this.cbResumePasswordChallenge.TabIndex = 8;
            this.cbResumePasswordChallenge.Text = "&Resume From Standby Password Challenge";
            this.cbResumePasswordChallenge.UseVisualStyleBackColor = true;
            this.cbResumePasswordChallenge.CheckedChanged += new System.EventHandler(this.cbOverrideWindowsOptions_CheckedChanged);
            // 
            // lbOverrideWindowsOptionsDesc
            // 
            this.lbOverrideWindowsOptionsDesc.Location = new System.Drawing.Point(32, 67);
            this.lbOverrideWindowsOptionsDesc.Name = "lbOverrideWindowsOptionsDesc";
            this.lbOverrideWindowsOptionsDesc.Size = new System.Drawing.Size(502, 35);
            this.lbOverrideWindowsOptionsDesc.TabIndex = 7;
            this.lbOverrideWindowsOptionsDesc.Text = "Prevent the Windows operating system Power Options from interfering with Obvilix" +
    " Power Save\'s power management.";
            // 
            // cbOverrideWindowsOptions
            // 
            this.cbOverrideWindowsOptions.AutoSize = true;
            this.cbOverrideWindowsOptions.Checked = true;
            this.cbOverrideWindowsOptions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbOverrideWindowsOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbOverrideWindowsOptions.Location = new System.Drawing.Point(16, 45);
            this.cbOverrideWindowsOptions.Name = "cbOverrideWindowsOptions";
            this.cbOverrideWindowsOptions.Size = new System.Drawing.Size(185, 17);
            this.cbOverrideWindowsOptions.TabIndex = 6;
            this.cbOverrideWindowsOptions.Text = "Override &Windows Power Options";
            this.cbOverrideWindowsOptions.UseVisualStyleBackColor = true;
            this.cbOverrideWindowsOptions.CheckedChanged += new System.EventHandler(this.cbOverrideWindowsOptions_CheckedChanged);
            // 
            // lblWPO
            // 
            this.lblWPO.AutoSize = true;
            this.lblWPO.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWPO.Location = new System.Drawing.Point(12, 9);
            this.lblWPO.Name = "lblWPO";
            this.lblWPO.Size = new System.Drawing.Size(213, 20);
            this.lblWPO.TabIndex = 79;
            this.lblWPO.Text = "Windows Power Options";
            // 
            // WindowsPowerOptionsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(559, 225);
            this.ControlBox = false;
            this.Controls.Add(this.lblWPO);
            this.Controls.Add(this.lbLogoffBeforePoweroffDesc);
            this.Controls.Add(this.cbLogoffBeforePoweroff);
            this.Controls.Add(this.lbResumePasswordChallengeDesc);
            this.Controls.Add(this.cbResumePasswordChallenge);
            this.Controls.Add(this.lbOverrideWindowsOptionsDesc);
            this.Controls.Add(this.cbOverrideWindowsOptions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WindowsPowerOptionsDlg";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label lbLogoffBeforePoweroffDesc;
        private System.Windows.Forms.CheckBox cbLogoffBeforePoweroff;
        private System.Windows.Forms.Label lbResumePasswordChallengeDesc;
        private System.Windows.Forms.CheckBox cbResumePasswordChallenge;
        private System.Windows.Forms.Label lbOverrideWindowsOptionsDesc;
        private System.Windows.Forms.CheckBox cbOverrideWindowsOptions;
        private System.Windows.Forms.Label lblWPO;

    }
}
