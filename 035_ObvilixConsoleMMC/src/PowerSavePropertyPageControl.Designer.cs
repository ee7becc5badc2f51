namespace Obvilix.Console.MMC
{
    partial class PowerSavePropertyPageControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictBoxPSBanner = new System.Windows.Forms.PictureBox();
            this.lbLicenseExpiry = new System.Windows.Forms.Label();
            this.btnEdit = new System.Windows.Forms.Button();
            this.tbLicenseKeyValue = new System.Windows.Forms.TextBox();
            this.lbLicenseKey = new System.Windows.Forms.Label();
            this.lbLicenseType = new System.Windows.Forms.Label();
            this.lbVersionValue = new System.Windows.Forms.Label();
            this.lbVersion = new System.Windows.Forms.Label();
            this.lbLicenseExpired = new System.Windows.Forms.Label();
            this.lbLicenseExpiryDate = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxPSBanner)).BeginInit();
            this.SuspendLayout();
            // 
            // pictBoxPSBanner
            // 
            this.pictBoxPSBanner.Image = global::Obvilix.Console.MMC.PowerSaveResources.PowerSaverBanner;
            this.pictBoxPSBanner.Location = new System.Drawing.Point(1, 3);
            this.pictBoxPSBanner.Name = "pictBoxPSBanner";
            this.pictBoxPSBanner.Size = new System.Drawing.Size(445, 100);
            this.pictBoxPSBanner.TabIndex = 0;
            this.pictBoxPSBanner.TabStop = false;
            // 
            // lbLicenseExpiry
            // 
            this.lbLicenseExpiry.AutoSize = true;
            this.lbLicenseExpiry.Location = new System.Drawing.Point(18, 215);
            this.lbLicenseExpiry.Name = "lbLicenseExpiry";
            this.lbLicenseExpiry.Size = new System.Drawing.Size(99, 13);
            this.lbLicenseExpiry.TabIndex = 5;
            this.lbLicenseExpiry.Text = "License Expires on:";
            // 
            // btnEdit
            // 
            this.btnEdit.Location = new System.Drawing.Point(358, 169);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 23);
            this.btnEdit.TabIndex = 7;
            this.btnEdit.Text = "Edit";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // tbLicenseKeyValue
            // 
            this.tbLicenseKeyValue.Enabled = false;
            this.tbLicenseKeyValue.Location = new System.Drawing.Point(140, 170);
            this.tbLicenseKeyValue.Name = "tbLicenseKeyValue";
            this.tbLicenseKeyValue.ReadOnly = true;
            this.tbLicenseKeyValue.Size = new System.Drawing.Size(205, 20);
            this.tbLicenseKeyValue.TabIndex = 4;
            // 
            // lbLicenseKey
            // 
            this.lbLicenseKey.AutoSize = true;
            this.lbLicenseKey.Location = new System.Drawing.Point(18, 173);
            this.lbLicenseKey.Name = "lbLicenseKey";
            this.lbLicenseKey.Size = new System.Drawing.Size(68, 13);
            this.lbLicenseKey.TabIndex = 3;
            this.lbLicenseKey.Text = "License Key:";
            // 
            // lbLicenseType
            // 
            this.lbLicenseType.AutoSize = true;
            this.lbLicenseType.Location = new System.Drawing.Point(225, 133);
            this.lbLicenseType.Name = "lbLicenseType";
            this.lbLicenseType.Size = new System.Drawing.Size(69, 13);
            this.lbLicenseType.TabIndex = 2;
            this.lbLicenseType.Text = "[ Evaluation ]";
            // 
            // lbVersionValue
            // 
            this.lbVersionValue.AutoSize = true;
            this.lbVersionValue.Location = new System.Drawing.Point(140, 133);
            this.lbVersionValue.Name = "lbVersionValue";
            this.lbVersionValue.Size = new System.Drawing.Size(76, 13);
            this.lbVersionValue.TabIndex = 1;
            this.lbVersionValue.Text = "4.20.3220.654";
            // 
            // lbVersion
            // 
            this.lbVersion.AutoSize = true;
            this.lbVersion.Location = new System.Drawing.Point(18, 133);
            this.lbVersion.Name = "lbVersion";
            this.lbVersion.Size = new System.Drawing.Size(45, 13);
            this.lbVersion.TabIndex = 0;
            this.lbVersion.Text = "Version:";
            // 
            // lbLicenseExpired
            // 
            this.lbLicenseExpired.AutoSize = true;
            this.lbLicenseExpired.BackColor = System.Drawing.Color.Transparent;
            this.lbLicenseExpired.ForeColor = System.Drawing.Color.Red;
            this.lbLicenseExpired.Location = new System.Drawing.Point(140, 215);
            this.lbLicenseExpired.Name = "lbLicenseExpired";
            this.lbLicenseExpired.Size = new System.Drawing.Size(48, 13);
            this.lbLicenseExpired.TabIndex = 8;
            this.lbLicenseExpired.Text = "Expired !";
            // 
            // lbLicenseExpiryDate
            // 
            this.lbLicenseExpiryDate.AutoSize = true;
            this.lbLicenseExpiryDate.Location = new System.Drawing.Point(140, 215);
            this.lbLicenseExpiryDate.Name = "lbLicenseExpiryDate";
            this.lbLicenseExpiryDate.Size = new System.Drawing.Size(65, 13);
            this.lbLicenseExpiryDate.TabIndex = 6;
            this.lbLicenseExpiryDate.Text = "17/12/2010";
            // 
            // PowerSavePropertyPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbLicenseExpiry);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.tbLicenseKeyValue);
            this.Controls.Add(this.lbLicenseKey);
            this.Controls.Add(this.lbLicenseType);
            this.Controls.Add(this.lbVersionValue);
            this.Controls.Add(this.lbVersion);
            this.Controls.Add(this.lbLicenseExpired);
            this.Controls.Add(this.lbLicenseExpiryDate);
            this.Controls.Add(this.pictBoxPSBanner);
            this.Name = "PowerSavePropertyPageControl";
            this.Size = new System.Drawing.Size(448, 255);
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxPSBanner)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictBoxPSBanner;
        private System.Windows.Forms.Label lbLicenseExpiryDate;
        private System.Windows.Forms.Label lbLicenseExpiry;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.TextBox tbLicenseKeyValue;
        private System.Windows.Forms.Label lbLicenseKey;
        private System.Windows.Forms.Label lbLicenseType;
        private System.Windows.Forms.Label lbVersionValue;
        private System.Windows.Forms.Label lbVersion;
        private System.Windows.Forms.Label lbLicenseExpired;
    }
}
