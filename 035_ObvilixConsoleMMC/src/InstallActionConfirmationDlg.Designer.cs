namespace Obvilix.Console.MMC
{
    partial class InstallActionConfirmationDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallActionConfirmationDlg));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbl_ConfirmationMsg = new System.Windows.Forms.Label();
            this.btnInstallAndRestart = new System.Windows.Forms.Button();
            this.lblHowToInstall = new System.Windows.Forms.Label();
            this.btnInstallWithoutRestart = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(34, 34);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lbl_ConfirmationMsg
            // 
            this.lbl_ConfirmationMsg.Location = new System.Drawing.Point(55, 9);
            this.lbl_ConfirmationMsg.Name = "lbl_ConfirmationMsg";
            this.lbl_ConfirmationMsg.Size = new System.Drawing.Size(384, 34);
            this.lbl_ConfirmationMsg.TabIndex = 1;
            this.lbl_ConfirmationMsg.Text = "A workstation restart is required to complete a Power Save installation/upgrade" +
                ". This can be done immediately by Power Save or later by the user.";
            // 
            // btnInstallAndRestart
            // 
            this.btnInstallAndRestart.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnInstallAndRestart.Location = new System.Drawing.Point(34, 91);
            this.btnInstallAndRestart.Name = "btnInstallAndRestart";
            this.btnInstallAndRestart.Size = new System.Drawing.Size(155, 23);
            this.btnInstallAndRestart.TabIndex = 2;
            this.btnInstallAndRestart.Text = "Install and &Restart";
            this.btnInstallAndRestart.UseVisualStyleBackColor = true;
            // 
            // lblHowToInstall
            // 
            this.lblHowToInstall.AutoSize = true;
            this.lblHowToInstall.Location = new System.Drawing.Point(55, 55);
            this.lblHowToInstall.Name = "lblHowToInstall";
            this.lblHowToInstall.Size = new System.Drawing.Size(207, 13);
            this.lblHowToInstall.TabIndex = 3;
            this.lblHowToInstall.Text = "How would you like to install Power Save?";
            // 
            // btnInstallWithoutRestart
            // 
            this.btnInstallWithoutRestart.Location = new System.Drawing.Point(201, 91);
            this.btnInstallWithoutRestart.Name = "btnInstallWithoutRestart";
            this.btnInstallWithoutRestart.Size = new System.Drawing.Size(170, 23);
            this.btnInstallWithoutRestart.TabIndex = 4;
            this.btnInstallWithoutRestart.Text = "Install &without Restart";
            this.btnInstallWithoutRestart.UseVisualStyleBackColor = true;
            this.btnInstallWithoutRestart.Click += new System.EventHandler(this.btnInstallWithoutRestart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(383, 91);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // InstallActionConfirmationDlg
            // 
            this.AcceptButton = this.btnInstallAndRestart;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 127);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnInstallWithoutRestart);
            this.Controls.Add(this.lblHowToInstall);
            this.Controls.Add(this.btnInstallAndRestart);
            this.Controls.Add(this.lbl_ConfirmationMsg);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallActionConfirmationDlg";
            this.Text = "Install Power Save";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbl_ConfirmationMsg;
        private System.Windows.Forms.Button btnInstallAndRestart;
        private System.Windows.Forms.Label lblHowToInstall;
        private System.Windows.Forms.Button btnInstallWithoutRestart;
        private System.Windows.Forms.Button btnCancel;

    }
}
