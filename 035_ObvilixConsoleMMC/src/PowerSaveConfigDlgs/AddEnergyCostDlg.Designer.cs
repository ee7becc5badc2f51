namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    partial class AddEnergyCostDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddEnergyCostDlg));
            this.cmbStartTime = new System.Windows.Forms.ComboBox();
            this.lbStartTime = new System.Windows.Forms.Label();
            this.lbSa = new System.Windows.Forms.Label();
            this.cbSa = new System.Windows.Forms.CheckBox();
            this.lbFr = new System.Windows.Forms.Label();
            this.cbFr = new System.Windows.Forms.CheckBox();
            this.lbTh = new System.Windows.Forms.Label();
            this.cbTh = new System.Windows.Forms.CheckBox();
            this.lbWe = new System.Windows.Forms.Label();
            this.cbWe = new System.Windows.Forms.CheckBox();
            this.lbTu = new System.Windows.Forms.Label();
            this.cbTu = new System.Windows.Forms.CheckBox();
            this.lbMo = new System.Windows.Forms.Label();
            this.cbMo = new System.Windows.Forms.CheckBox();
            this.lbDays = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnLookUp = new System.Windows.Forms.Button();
            this.lblCost = new System.Windows.Forms.Label();
            this.lblCurrency = new System.Windows.Forms.Label();
            this.txtCostPerKwh = new System.Windows.Forms.TextBox();
            this.cbSu = new System.Windows.Forms.CheckBox();
            this.lbSu = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmbStartTime
            // 
            this.cmbStartTime.FormattingEnabled = true;
            this.cmbStartTime.IntegralHeight = false;
            this.cmbStartTime.Location = new System.Drawing.Point(120, 41);
            this.cmbStartTime.Name = "cmbStartTime";
            this.cmbStartTime.Size = new System.Drawing.Size(70, 21);
            this.cmbStartTime.TabIndex = 3;
            this.cmbStartTime.SelectedIndexChanged += new System.EventHandler(this.cmbStartTime_SelectedIndexChanged);
            this.cmbStartTime.TextChanged += new System.EventHandler(this.cmbStartTime_TextChanged);
            this.cmbStartTime.Leave += new System.EventHandler(this.cmbStartTime_Leave);
            // 
            // lbStartTime
            // 
            this.lbStartTime.AutoSize = true;
            this.lbStartTime.Location = new System.Drawing.Point(12, 44);
            this.lbStartTime.Name = "lbStartTime";
            this.lbStartTime.Size = new System.Drawing.Size(58, 13);
            this.lbStartTime.TabIndex = 285;
            this.lbStartTime.Text = "Start Time:";
            // 
            // lbSa
            // 
            this.lbSa.AutoSize = true;
            this.lbSa.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSa.Location = new System.Drawing.Point(291, 70);
            this.lbSa.Name = "lbSa";
            this.lbSa.Size = new System.Drawing.Size(22, 13);
            this.lbSa.TabIndex = 300;
            this.lbSa.Text = "Sa";
            // 
            // cbSa
            // 
            this.cbSa.AutoSize = true;
            this.cbSa.Location = new System.Drawing.Point(297, 89);
            this.cbSa.Name = "cbSa";
            this.cbSa.Size = new System.Drawing.Size(15, 14);
            this.cbSa.TabIndex = 9;
            this.cbSa.UseVisualStyleBackColor = true;
            this.cbSa.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbFr
            // 
            this.lbFr.AutoSize = true;
            this.lbFr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbFr.Location = new System.Drawing.Point(258, 70);
            this.lbFr.Name = "lbFr";
            this.lbFr.Size = new System.Drawing.Size(18, 13);
            this.lbFr.TabIndex = 298;
            this.lbFr.Text = "Fr";
            // 
            // cbFr
            // 
            this.cbFr.AutoSize = true;
            this.cbFr.Location = new System.Drawing.Point(262, 89);
            this.cbFr.Name = "cbFr";
            this.cbFr.Size = new System.Drawing.Size(15, 14);
            this.cbFr.TabIndex = 8;
            this.cbFr.UseVisualStyleBackColor = true;
            this.cbFr.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbTh
            // 
            this.lbTh.AutoSize = true;
            this.lbTh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTh.Location = new System.Drawing.Point(222, 70);
            this.lbTh.Name = "lbTh";
            this.lbTh.Size = new System.Drawing.Size(22, 13);
            this.lbTh.TabIndex = 296;
            this.lbTh.Text = "Th";
            // 
            // cbTh
            // 
            this.cbTh.AutoSize = true;
            this.cbTh.Location = new System.Drawing.Point(227, 89);
            this.cbTh.Name = "cbTh";
            this.cbTh.Size = new System.Drawing.Size(15, 14);
            this.cbTh.TabIndex = 7;
            this.cbTh.UseVisualStyleBackColor = true;
            this.cbTh.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbWe
            // 
            this.lbWe.AutoSize = true;
            this.lbWe.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWe.Location = new System.Drawing.Point(188, 70);
            this.lbWe.Name = "lbWe";
            this.lbWe.Size = new System.Drawing.Size(26, 13);
            this.lbWe.TabIndex = 294;
            this.lbWe.Text = "We";
            // 
            // cbWe
            // 
            this.cbWe.AutoSize = true;
            this.cbWe.Location = new System.Drawing.Point(192, 89);
            this.cbWe.Name = "cbWe";
            this.cbWe.Size = new System.Drawing.Size(15, 14);
            this.cbWe.TabIndex = 6;
            this.cbWe.UseVisualStyleBackColor = true;
            this.cbWe.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbTu
            // 
            this.lbTu.AutoSize = true;
            this.lbTu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTu.Location = new System.Drawing.Point(150, 70);
            this.lbTu.Name = "lbTu";
            this.lbTu.Size = new System.Drawing.Size(22, 13);
            this.lbTu.TabIndex = 292;
            this.lbTu.Text = "Tu";
            // 
            // cbTu
            // 
            this.cbTu.AutoSize = true;
            this.cbTu.Location = new System.Drawing.Point(156, 89);
            this.cbTu.Name = "cbTu";
            this.cbTu.Size = new System.Drawing.Size(15, 14);
            this.cbTu.TabIndex = 5;
            this.cbTu.UseVisualStyleBackColor = true;
            this.cbTu.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbMo
            // 
            this.lbMo.AutoSize = true;
            this.lbMo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMo.Location = new System.Drawing.Point(116, 70);
            this.lbMo.Name = "lbMo";
            this.lbMo.Size = new System.Drawing.Size(24, 13);
            this.lbMo.TabIndex = 290;
            this.lbMo.Text = "Mo";
            // 
            // cbMo
            // 
            this.cbMo.AutoSize = true;
            this.cbMo.Location = new System.Drawing.Point(121, 89);
            this.cbMo.Name = "cbMo";
            this.cbMo.Size = new System.Drawing.Size(15, 14);
            this.cbMo.TabIndex = 4;
            this.cbMo.UseVisualStyleBackColor = true;
            this.cbMo.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbDays
            // 
            this.lbDays.AutoSize = true;
            this.lbDays.Location = new System.Drawing.Point(12, 85);
            this.lbDays.Name = "lbDays";
            this.lbDays.Size = new System.Drawing.Size(34, 13);
            this.lbDays.TabIndex = 287;
            this.lbDays.Text = "Days:";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(238, 120);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(319, 120);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnLookUp
            // 
            this.btnLookUp.Location = new System.Drawing.Point(259, 13);
            this.btnLookUp.Name = "btnLookUp";
            this.btnLookUp.Size = new System.Drawing.Size(140, 23);
            this.btnLookUp.TabIndex = 2;
            this.btnLookUp.Text = "Look up Energy Costs";
            this.btnLookUp.UseVisualStyleBackColor = true;
            this.btnLookUp.Click += new System.EventHandler(this.btnLookUp_Click);
            // 
            // lblCost
            // 
            this.lblCost.AutoSize = true;
            this.lblCost.Location = new System.Drawing.Point(12, 18);
            this.lblCost.Name = "lblCost";
            this.lblCost.Size = new System.Drawing.Size(72, 13);
            this.lblCost.TabIndex = 311;
            this.lblCost.Text = "Cost per KwH";
            // 
            // lblCurrency
            // 
            this.lblCurrency.AutoSize = true;
            this.lblCurrency.Location = new System.Drawing.Point(164, 18);
            this.lblCurrency.Name = "lblCurrency";
            this.lblCurrency.Size = new System.Drawing.Size(13, 13);
            this.lblCurrency.TabIndex = 310;
            this.lblCurrency.Text = "¢";
            // 
            // txtCostPerKwh
            // 
            this.txtCostPerKwh.Location = new System.Drawing.Point(120, 15);
            this.txtCostPerKwh.Name = "txtCostPerKwh";
            this.txtCostPerKwh.Size = new System.Drawing.Size(42, 20);
            this.txtCostPerKwh.TabIndex = 1;
            this.txtCostPerKwh.Text = "0.09";
            this.txtCostPerKwh.TextChanged += new System.EventHandler(this.txtCostPerKwh_TextChanged);
            // 
            // cbSu
            // 
            this.cbSu.AutoSize = true;
            this.cbSu.Location = new System.Drawing.Point(331, 89);
            this.cbSu.Name = "cbSu";
            this.cbSu.Size = new System.Drawing.Size(15, 14);
            this.cbSu.TabIndex = 10;
            this.cbSu.UseVisualStyleBackColor = true;
            this.cbSu.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbSu
            // 
            this.lbSu.AutoSize = true;
            this.lbSu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSu.Location = new System.Drawing.Point(325, 70);
            this.lbSu.Name = "lbSu";
            this.lbSu.Size = new System.Drawing.Size(22, 13);
            this.lbSu.TabIndex = 288;
            this.lbSu.Text = "Su";
            // 
            // AddEnergyCostDlg
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 152);
            this.Controls.Add(this.btnLookUp);
            this.Controls.Add(this.lblCost);
            this.Controls.Add(this.lblCurrency);
            this.Controls.Add(this.txtCostPerKwh);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lbSa);
            this.Controls.Add(this.cbSa);
            this.Controls.Add(this.lbFr);
            this.Controls.Add(this.cbFr);
            this.Controls.Add(this.lbTh);
            this.Controls.Add(this.cbTh);
            this.Controls.Add(this.lbWe);
            this.Controls.Add(this.cbWe);
            this.Controls.Add(this.lbTu);
            this.Controls.Add(this.cbTu);
            this.Controls.Add(this.lbMo);
            this.Controls.Add(this.cbMo);
            this.Controls.Add(this.lbSu);
            this.Controls.Add(this.cbSu);
            this.Controls.Add(this.lbDays);
            this.Controls.Add(this.cmbStartTime);
            this.Controls.Add(this.lbStartTime);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddEnergyCostDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Energy Cost";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
