namespace Obvilix.Console.MMC.PolicyMaintenance
{
    partial class CopyPolicyDlg
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSourcePolicy;
        private System.Windows.Forms.Label lblDefault;
        private System.Windows.Forms.Label lblDestPolicy;
        private System.Windows.Forms.ComboBox comboDestination;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnCopyPolicy;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyPolicyDlg));
            this.lblSourcePolicy = new System.Windows.Forms.Label();
            this.lblDefault = new System.Windows.Forms.Label();
            this.lblDestPolicy = new System.Windows.Forms.Label();
            this.comboDestination = new System.Windows.Forms.ComboBox();
            this.btnNew = new System.Windows.Forms.Button();
            this.lblNote = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnCopyPolicy = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblSourcePolicy
            // 
            this.lblSourcePolicy.AutoSize = true;
            this.lblSourcePolicy.Location = new System.Drawing.Point(9, 15);
            this.lblSourcePolicy.Name = "lblSourcePolicy";
            this.lblSourcePolicy.Size = new System.Drawing.Size(75, 13);
            this.lblSourcePolicy.TabIndex = 6;
            this.lblSourcePolicy.Text = "Source Policy:";
            // 
            // lblDefault
            // 
            this.lblDefault.AutoSize = true;
            this.lblDefault.Location = new System.Drawing.Point(135, 15);
            this.lblDefault.Name = "lblDefault";
            this.lblDefault.Size = new System.Drawing.Size(41, 13);
            this.lblDefault.TabIndex = 7;
            this.lblDefault.Text = "Default";
            // 
            // lblDestPolicy
            // 
            this.lblDestPolicy.AutoSize = true;
            this.lblDestPolicy.Location = new System.Drawing.Point(9, 40);
            this.lblDestPolicy.Name = "lblDestPolicy";
            this.lblDestPolicy.Size = new System.Drawing.Size(94, 13);
            this.lblDestPolicy.TabIndex = 8;
            this.lblDestPolicy.Text = "Destination Policy:";
            // 
            // comboDestination
            // 
            this.comboDestination.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDestination.FormattingEnabled = true;
            this.comboDestination.Location = new System.Drawing.Point(135, 35);
            this.comboDestination.Name = "comboDestination";
            this.comboDestination.Size = new System.Drawing.Size(231, 21);
            this.comboDestination.TabIndex = 9;
            this.comboDestination.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(377, 35);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(67, 23);
            this.btnNew.TabIndex = 10;
            this.btnNew.Text = "New";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(9, 68);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(308, 13);
            this.lblNote.TabIndex = 11;
            this.lblNote.Text = "Note: This operation will overwrite the data in the existing policy.";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.Control;
            this.label2.Location = new System.Drawing.Point(8, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(442, 15);
            this.label2.TabIndex = 12;
            this.label2.Text = "______________________________________________________________________________________________";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(377, 105);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(67, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnCopyPolicy
            // 
            this.btnCopyPolicy.Location = new System.Drawing.Point(235, 105);
            this.btnCopyPolicy.Name = "btnCopyPolicy";
            this.btnCopyPolicy.Size = new System.Drawing.Size(136, 23);
            this.btnCopyPolicy.TabIndex = 14;
            this.btnCopyPolicy.Text = "Copy Policy Data Now";
            this.btnCopyPolicy.UseVisualStyleBackColor = true;
            this.btnCopyPolicy.Click += new System.EventHandler(this.btnCopyPolicy_Click);
            // 
            // CopyPolicyDlg
            // 
            this.AcceptButton = this.btnCopyPolicy;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(458, 137);
            this.Controls.Add(this.btnCopyPolicy);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.comboDestination);
            this.Controls.Add(this.lblDestPolicy);
            this.Controls.Add(this.lblDefault);
            this.Controls.Add(this.lblSourcePolicy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyPolicyDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy Policy";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
