namespace Obvilix.Console.MMC
{
    partial class LookupEnergyCostDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LookupEnergyCostDlg));
            this.lbLookupDlgHeader = new System.Windows.Forms.Label();
            this.lbCountryRegion = new System.Windows.Forms.Label();
            this.cmbCountry = new System.Windows.Forms.ComboBox();
            this.cmbRegion = new System.Windows.Forms.ComboBox();
            this.lbEstimatedPowerCost = new System.Windows.Forms.Label();
            this.lbEstimatedPowerCostValue = new System.Windows.Forms.Label();
            this.lbEstimatedPowerCostNote = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnUpdateData = new System.Windows.Forms.Button();
            this.gbEnergyCostLookup = new System.Windows.Forms.GroupBox();
            this.lbEstimatedPowerCostNote2 = new System.Windows.Forms.Label();
            this.lbEstimatedPowerCostNote1 = new System.Windows.Forms.Label();
            this.lblUpdateStatus = new System.Windows.Forms.Label();
            this.gbEnergyCostLookup.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbLookupDlgHeader
            // 
            this.lbLookupDlgHeader.Location = new System.Drawing.Point(8, 20);
            this.lbLookupDlgHeader.Name = "lbLookupDlgHeader";
            this.lbLookupDlgHeader.Size = new System.Drawing.Size(511, 27);
            this.lbLookupDlgHeader.TabIndex = 0;
            this.lbLookupDlgHeader.Text = "label1";
            // 
            // lbCountryRegion
            // 
            this.lbCountryRegion.AutoSize = true;
            this.lbCountryRegion.Location = new System.Drawing.Point(8, 70);
            this.lbCountryRegion.Name = "lbCountryRegion";
            this.lbCountryRegion.Size = new System.Drawing.Size(35, 13);
            this.lbCountryRegion.TabIndex = 1;
            this.lbCountryRegion.Text = "label2";
            // 
            // cmbCountry
            // 
            this.cmbCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCountry.FormattingEnabled = true;
            this.cmbCountry.Location = new System.Drawing.Point(152, 67);
            this.cmbCountry.Name = "cmbCountry";
            this.cmbCountry.Size = new System.Drawing.Size(168, 21);
            this.cmbCountry.TabIndex = 2;
            this.cmbCountry.SelectedIndexChanged += new System.EventHandler(this.cmbCountry_SelectedIndexChanged);
            // 
            // cmbRegion
            // 
            this.cmbRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRegion.FormattingEnabled = true;
            this.cmbRegion.Location = new System.Drawing.Point(369, 67);
            this.cmbRegion.Name = "cmbRegion";
            this.cmbRegion.Size = new System.Drawing.Size(121, 21);
            this.cmbRegion.TabIndex = 3;
            this.cmbRegion.SelectedIndexChanged += new System.EventHandler(this.cmbRegion_SelectedIndexChanged);
            // 
            // lbEstimatedPowerCost
            // 
            this.lbEstimatedPowerCost.AutoSize = true;
            this.lbEstimatedPowerCost.Location = new System.Drawing.Point(8, 105);
            this.lbEstimatedPowerCost.Name = "lbEstimatedPowerCost";
            this.lbEstimatedPowerCost.Size = new System.Drawing.Size(35, 13);
            this.lbEstimatedPowerCost.TabIndex = 4;
            this.lbEstimatedPowerCost.Text = "label3";
            // 
            // lbEstimatedPowerCostValue
            // 
            this.lbEstimatedPowerCostValue.Location = new System.Drawing.Point(102, 105);
            this.lbEstimatedPowerCostValue.Name = "lbEstimatedPowerCostValue";
            this.lbEstimatedPowerCostValue.Size = new System.Drawing.Size(388, 31);
            this.lbEstimatedPowerCostValue.TabIndex = 5;
            this.lbEstimatedPowerCostValue.Text = "label4";
            // 
            // lbEstimatedPowerCostNote
            // 
            this.lbEstimatedPowerCostNote.AutoSize = true;
            this.lbEstimatedPowerCostNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbEstimatedPowerCostNote.Location = new System.Drawing.Point(8, 140);
            this.lbEstimatedPowerCostNote.Name = "lbEstimatedPowerCostNote";
            this.lbEstimatedPowerCostNote.Size = new System.Drawing.Size(35, 13);
            this.lbEstimatedPowerCostNote.TabIndex = 6;
            this.lbEstimatedPowerCostNote.Text = "label5";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(374, 214);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "button1";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(455, 214);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(82, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "button2";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnUpdateData
            // 
            this.btnUpdateData.AutoSize = true;
            this.btnUpdateData.Location = new System.Drawing.Point(5, 215);
            this.btnUpdateData.Name = "btnUpdateData";
            this.btnUpdateData.Size = new System.Drawing.Size(142, 23);
            this.btnUpdateData.TabIndex = 1;
            this.btnUpdateData.Text = "button1";
            this.btnUpdateData.UseVisualStyleBackColor = true;
            this.btnUpdateData.Click += new System.EventHandler(this.btnUpdateData_Click);
            // 
            // gbEnergyCostLookup
            // 
            this.gbEnergyCostLookup.Controls.Add(this.lbEstimatedPowerCostNote2);
            this.gbEnergyCostLookup.Controls.Add(this.lbEstimatedPowerCostNote1);
            this.gbEnergyCostLookup.Controls.Add(this.lbLookupDlgHeader);
            this.gbEnergyCostLookup.Controls.Add(this.lbCountryRegion);
            this.gbEnergyCostLookup.Controls.Add(this.cmbCountry);
            this.gbEnergyCostLookup.Controls.Add(this.lbEstimatedPowerCost);
            this.gbEnergyCostLookup.Controls.Add(this.cmbRegion);
            this.gbEnergyCostLookup.Controls.Add(this.lbEstimatedPowerCostNote);
            this.gbEnergyCostLookup.Controls.Add(this.lbEstimatedPowerCostValue);
            this.gbEnergyCostLookup.Location = new System.Drawing.Point(5, 4);
            this.gbEnergyCostLookup.Name = "gbEnergyCostLookup";
            this.gbEnergyCostLookup.Size = new System.Drawing.Size(532, 203);
            this.gbEnergyCostLookup.TabIndex = 0;
            this.gbEnergyCostLookup.TabStop = false;
            this.gbEnergyCostLookup.Text = "groupBox1";
            // 
            // lbEstimatedPowerCostNote2
            // 
            this.lbEstimatedPowerCostNote2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbEstimatedPowerCostNote2.Location = new System.Drawing.Point(46, 158);
            this.lbEstimatedPowerCostNote2.Name = "lbEstimatedPowerCostNote2";
            this.lbEstimatedPowerCostNote2.Size = new System.Drawing.Size(473, 39);
            this.lbEstimatedPowerCostNote2.TabIndex = 8;
            this.lbEstimatedPowerCostNote2.Text = "To ensure accurate reporting, please verify that your Core Console locale matches" +
                " your Core Server locale";
            // 
            // lbEstimatedPowerCostNote1
            // 
            this.lbEstimatedPowerCostNote1.AutoSize = true;
            this.lbEstimatedPowerCostNote1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbEstimatedPowerCostNote1.Location = new System.Drawing.Point(46, 140);
            this.lbEstimatedPowerCostNote1.Name = "lbEstimatedPowerCostNote1";
            this.lbEstimatedPowerCostNote1.Size = new System.Drawing.Size(35, 13);
            this.lbEstimatedPowerCostNote1.TabIndex = 7;
            this.lbEstimatedPowerCostNote1.Text = "label6";
            // 
            // lblUpdateStatus
            // 
            this.lblUpdateStatus.Location = new System.Drawing.Point(154, 210);
            this.lblUpdateStatus.Name = "lblUpdateStatus";
            this.lblUpdateStatus.Size = new System.Drawing.Size(201, 35);
            this.lblUpdateStatus.TabIndex = 4;
            this.lblUpdateStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LookupEnergyCostDlg
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(544, 249);
            this.Controls.Add(this.lblUpdateStatus);
            this.Controls.Add(this.gbEnergyCostLookup);
            this.Controls.Add(this.btnUpdateData);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LookupEnergyCostDlg";
            this.Text = "LookupEnergyCost";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LookupEnergyCostDlg_FormClosing);
            this.Load += new System.EventHandler(this.LookupEnergyCostDlg_Load);
            this.gbEnergyCostLookup.ResumeLayout(false);
            this.gbEnergyCostLookup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbLookupDlgHeader;
        private System.Windows.Forms.Label lbCountryRegion;
        private System.Windows.Forms.ComboBox cmbCountry;
        private System.Windows.Forms.ComboBox cmbRegion;
        private System.Windows.Forms.Label lbEstimatedPowerCost;
        private System.Windows.Forms.Label lbEstimatedPowerCostValue;
        private System.Windows.Forms.Label lbEstimatedPowerCostNote;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnUpdateData;
        private System.Windows.Forms.GroupBox gbEnergyCostLookup;
        private System.Windows.Forms.Label lblUpdateStatus;
        private System.Windows.Forms.Label lbEstimatedPowerCostNote2;
        private System.Windows.Forms.Label lbEstimatedPowerCostNote1;
    }
}
