namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    partial class ApplicationControlDlg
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvIgnoreApp = new System.Windows.Forms.DataGridView();
            this.colEnable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colIgnoreApplication = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvCriticalApp = new System.Windows.Forms.DataGridView();
            this.ColEnableApp = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colApplication = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colManage = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.lbAppNameIgnrApps = new System.Windows.Forms.Label();
            this.btnBrowseIgnrApp = new System.Windows.Forms.Button();
            this.tbIgnrApp = new System.Windows.Forms.TextBox();
            this.btnRemoveIgnrApps = new System.Windows.Forms.Button();
            this.btnAddIgnrApps = new System.Windows.Forms.Button();
            this.lbAppNameInclApp = new System.Windows.Forms.Label();
            this.btnBrowseInclApp = new System.Windows.Forms.Button();
            this.tbInclApp = new System.Windows.Forms.TextBox();
            this.btnRemoveInclApp = new System.Windows.Forms.Button();
            this.btnAddInclApp = new System.Windows.Forms.Button();
            this.lblApplicationControl = new System.Windows.Forms.Label();
            this.cbInclRunningApps = new System.Windows.Forms.CheckBox();
            this.cbIgnrAppsAcivities = new System.Windows.Forms.CheckBox();
            this.panCriticalApp = new System.Windows.Forms.Panel();
            this.panNonCritical = new System.Windows.Forms.Panel();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewCheckBoxColumn2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewCheckBoxColumn3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tblLayoutPanelIgnoredActivity = new System.Windows.Forms.TableLayoutPanel();
            this.tblLayoutPanelCriticalActivity = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIgnoreApp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCriticalApp)).BeginInit();
            this.panCriticalApp.SuspendLayout();
            this.panNonCritical.SuspendLayout();
            this.tblLayoutPanelIgnoredActivity.SuspendLayout();
            this.tblLayoutPanelCriticalActivity.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvIgnoreApp
            // 
            this.dgvIgnoreApp.AllowUserToAddRows = false;
            this.dgvIgnoreApp.AllowUserToResizeRows = false;
            this.dgvIgnoreApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvIgnoreApp.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvIgnoreApp.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvIgnoreApp.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.dgvIgnoreApp.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIgnoreApp.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colEnable,
            this.colIgnoreApplication});
            this.dgvIgnoreApp.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvIgnoreApp.Location = new System.Drawing.Point(0, 3);
            this.dgvIgnoreApp.Name = "dgvIgnoreApp";
            this.dgvIgnoreApp.RowHeadersVisible = false;
            this.dgvIgnoreApp.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvIgnoreApp.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvIgnoreApp.Size = new System.Drawing.Size(542, 125);
            this.dgvIgnoreApp.TabIndex = 39;
            this.dgvIgnoreApp.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvIgnore_CellClick);
            this.dgvIgnoreApp.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvIgnore_ColumnHeaderMouseClick);
            this.dgvIgnoreApp.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvIgnoreApp_RowsRemoved);
            this.dgvIgnoreApp.SelectionChanged += new System.EventHandler(this.dgvIgnoreApp_SelectionChanged);
            // 
            // colEnable
            // 
            this.colEnable.HeaderText = global::Obvilix.Console.MMC.PowerSaveResources.tag_smd_StayAwakeUserMsg2;
            this.colEnable.Name = "colEnable";
            this.colEnable.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colEnable.Width = 24;
            // 
            // colIgnoreApplication
            // 
            this.colIgnoreApplication.HeaderText = "Application";
            this.colIgnoreApplication.Name = "colIgnoreApplication";
            this.colIgnoreApplication.ReadOnly = true;
            this.colIgnoreApplication.Width = 550;
            // 
            // dgvCriticalApp
            // 
            this.dgvCriticalApp.AllowUserToAddRows = false;
            this.dgvCriticalApp.AllowUserToDeleteRows = false;
            this.dgvCriticalApp.AllowUserToResizeRows = false;
            this.dgvCriticalApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCriticalApp.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvCriticalApp.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvCriticalApp.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.dgvCriticalApp.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCriticalApp.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColEnableApp,
            this.colApplication,
            this.colManage});
            this.dgvCriticalApp.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvCriticalApp.Location = new System.Drawing.Point(0, 3);
            this.dgvCriticalApp.Name = "dgvCriticalApp";
            this.dgvCriticalApp.RowHeadersVisible = false;
            this.dgvCriticalApp.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvCriticalApp.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvCriticalApp.Size = new System.Drawing.Size(542, 125);
            this.dgvCriticalApp.TabIndex = 38;
            this.dgvCriticalApp.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvNotManage_CellClick);
            this.dgvCriticalApp.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvNotManage_ColumnHeaderMouseClick);
            this.dgvCriticalApp.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvCriticalApp_RowsRemoved);
            this.dgvCriticalApp.SelectionChanged += new System.EventHandler(this.dgvCriticalApp_SelectionChanged);
            // 
            // ColEnableApp
            // 
            this.ColEnableApp.HeaderText = global::Obvilix.Console.MMC.PowerSaveResources.tag_smd_StayAwakeUserMsg2;
            this.ColEnableApp.Name = "ColEnableApp";
            this.ColEnableApp.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColEnableApp.Width = 24;
            // 
            // colApplication
            // 
            this.colApplication.HeaderText = "Application";
            this.colApplication.Name = "colApplication";
            this.colApplication.ReadOnly = true;
            this.colApplication.Width = 350;
            // 
            // colManage
            // 
            this.colManage.HeaderText = "Power Manage on Monitor";
            this.colManage.Name = "colManage";
            this.colManage.Width = 200;
            // 
            // lbAppNameIgnrApps
            // 
            this.lbAppNameIgnrApps.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbAppNameIgnrApps.AutoSize = true;
            this.lbAppNameIgnrApps.Location = new System.Drawing.Point(3, 8);
            this.lbAppNameIgnrApps.Name = "lbAppNameIgnrApps";
            this.lbAppNameIgnrApps.Size = new System.Drawing.Size(93, 13);
            this.lbAppNameIgnrApps.TabIndex = 35;
            this.lbAppNameIgnrApps.Text = "Application Name:";
            // 
            // btnBrowseIgnrApp
            // 
            this.btnBrowseIgnrApp.Location = new System.Drawing.Point(265, 3);
            this.btnBrowseIgnrApp.Name = "btnBrowseIgnrApp";
            this.btnBrowseIgnrApp.Size = new System.Drawing.Size(34, 22);
            this.btnBrowseIgnrApp.TabIndex = 32;
            this.btnBrowseIgnrApp.Text = "...";
            this.btnBrowseIgnrApp.UseVisualStyleBackColor = true;
            this.btnBrowseIgnrApp.Click += new System.EventHandler(this.btnBrowseIgnrApp_Click);
            // 
            // tbIgnrApp
            // 
            this.tbIgnrApp.Location = new System.Drawing.Point(102, 3);
            this.tbIgnrApp.Name = "tbIgnrApp";
            this.tbIgnrApp.Size = new System.Drawing.Size(157, 20);
            this.tbIgnrApp.TabIndex = 31;
            this.tbIgnrApp.TextChanged += new System.EventHandler(this.tbIgnrApp_TextChanged);
            // 
            // btnRemoveIgnrApps
            // 
            this.btnRemoveIgnrApps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveIgnrApps.Enabled = false;
            this.btnRemoveIgnrApps.Location = new System.Drawing.Point(467, 132);
            this.btnRemoveIgnrApps.Name = "btnRemoveIgnrApps";
            this.btnRemoveIgnrApps.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveIgnrApps.TabIndex = 34;
            this.btnRemoveIgnrApps.Text = "&Remove";
            this.btnRemoveIgnrApps.UseVisualStyleBackColor = true;
            this.btnRemoveIgnrApps.Click += new System.EventHandler(this.btnRemoveIgnrApps_Click);
            // 
            // btnAddIgnrApps
            // 
            this.btnAddIgnrApps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddIgnrApps.Enabled = false;
            this.btnAddIgnrApps.Location = new System.Drawing.Point(386, 132);
            this.btnAddIgnrApps.Name = "btnAddIgnrApps";
            this.btnAddIgnrApps.Size = new System.Drawing.Size(75, 23);
            this.btnAddIgnrApps.TabIndex = 33;
            this.btnAddIgnrApps.Text = "A&dd";
            this.btnAddIgnrApps.UseVisualStyleBackColor = true;
            this.btnAddIgnrApps.Click += new System.EventHandler(this.btnAddIgnrApps_Click);
            // 
            // lbAppNameInclApp
            // 
            this.lbAppNameInclApp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbAppNameInclApp.AutoSize = true;
            this.lbAppNameInclApp.Location = new System.Drawing.Point(3, 8);
            this.lbAppNameInclApp.Name = "lbAppNameInclApp";
            this.lbAppNameInclApp.Size = new System.Drawing.Size(93, 13);
            this.lbAppNameInclApp.TabIndex = 29;
            this.lbAppNameInclApp.Text = "Application Name:";
            // 
            // btnBrowseInclApp
            // 
            this.btnBrowseInclApp.Location = new System.Drawing.Point(266, 3);
            this.btnBrowseInclApp.Name = "btnBrowseInclApp";
            this.btnBrowseInclApp.Size = new System.Drawing.Size(34, 22);
            this.btnBrowseInclApp.TabIndex = 27;
            this.btnBrowseInclApp.Text = "...";
            this.btnBrowseInclApp.UseVisualStyleBackColor = true;
            this.btnBrowseInclApp.Click += new System.EventHandler(this.btnBrowseInclApp_Click);
            // 
            // tbInclApp
            // 
            this.tbInclApp.Location = new System.Drawing.Point(102, 3);
            this.tbInclApp.Name = "tbInclApp";
            this.tbInclApp.Size = new System.Drawing.Size(158, 20);
            this.tbInclApp.TabIndex = 26;
            this.tbInclApp.TextChanged += new System.EventHandler(this.tbInclApp_TextChanged);
            // 
            // btnRemoveInclApp
            // 
            this.btnRemoveInclApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveInclApp.Enabled = false;
            this.btnRemoveInclApp.Location = new System.Drawing.Point(467, 132);
            this.btnRemoveInclApp.Name = "btnRemoveInclApp";
            this.btnRemoveInclApp.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveInclApp.TabIndex = 30;
            this.btnRemoveInclApp.Text = "&Remove";
            this.btnRemoveInclApp.UseVisualStyleBackColor = true;
            this.btnRemoveInclApp.Click += new System.EventHandler(this.btnRemoveInclApp_Click);
            // 
            // btnAddInclApp
            // 
            this.btnAddInclApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddInclApp.Enabled = false;
            this.btnAddInclApp.Location = new System.Drawing.Point(386, 132);
            this.btnAddInclApp.Name = "btnAddInclApp";
            this.btnAddInclApp.Size = new System.Drawing.Size(75, 23);
            this.btnAddInclApp.TabIndex = 28;
            this.btnAddInclApp.Text = "A&dd";
            this.btnAddInclApp.UseVisualStyleBackColor = true;
            this.btnAddInclApp.Click += new System.EventHandler(this.btnAddInclApp_Click);
            // 
            // lblApplicationControl
            // 
            this.lblApplicationControl.AutoSize = true;
            this.lblApplicationControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblApplicationControl.Location = new System.Drawing.Point(12, 9);
            this.lblApplicationControl.Name = "lblApplicationControl";
            this.lblApplicationControl.Size = new System.Drawing.Size(169, 20);
            this.lblApplicationControl.TabIndex = 79;
            this.lblApplicationControl.Text = "Application Control";
            // 
            // cbInclRunningApps
            // 
            this.cbInclRunningApps.AutoSize = true;
            this.cbInclRunningApps.Location = new System.Drawing.Point(16, 42);
            this.cbInclRunningApps.Name = "cbInclRunningApps";
            this.cbInclRunningApps.Size = new System.Drawing.Size(319, 17);
            this.cbInclRunningApps.TabIndex = 80;
            this.cbInclRunningApps.Text = "Do not manage power if the following applications are running:";
            this.cbInclRunningApps.UseVisualStyleBackColor = true;
            this.cbInclRunningApps.CheckedChanged += new System.EventHandler(this.cbInclRunningApps_CheckedChanged);
            // 
            // cbIgnrAppsAcivities
            // 
            this.cbIgnrAppsAcivities.AutoSize = true;
            this.cbIgnrAppsAcivities.Location = new System.Drawing.Point(16, 227);
            this.cbIgnrAppsAcivities.Name = "cbIgnrAppsAcivities";
            this.cbIgnrAppsAcivities.Size = new System.Drawing.Size(350, 17);
            this.cbIgnrAppsAcivities.TabIndex = 81;
            this.cbIgnrAppsAcivities.Text = "Ignore all activity contributed by the following checked application(s):";
            this.cbIgnrAppsAcivities.UseVisualStyleBackColor = true;
            this.cbIgnrAppsAcivities.CheckedChanged += new System.EventHandler(this.cbIgnrAppsAcivities_CheckedChanged);
            // 
            // panCriticalApp
            // 
            this.panCriticalApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panCriticalApp.Controls.Add(this.tblLayoutPanelCriticalActivity);
            this.panCriticalApp.Controls.Add(this.dgvCriticalApp);
            this.panCriticalApp.Controls.Add(this.btnAddInclApp);
            this.panCriticalApp.Controls.Add(this.btnRemoveInclApp);
            this.panCriticalApp.Location = new System.Drawing.Point(35, 61);
            this.panCriticalApp.Name = "panCriticalApp";
            this.panCriticalApp.Size = new System.Drawing.Size(542, 160);
            this.panCriticalApp.TabIndex = 82;
            // 
            // panNonCritical
            // 
            this.panNonCritical.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panNonCritical.Controls.Add(this.tblLayoutPanelIgnoredActivity);
            this.panNonCritical.Controls.Add(this.dgvIgnoreApp);
            this.panNonCritical.Controls.Add(this.btnAddIgnrApps);
            this.panNonCritical.Controls.Add(this.btnRemoveIgnrApps);
            this.panNonCritical.Location = new System.Drawing.Point(35, 246);
            this.panNonCritical.Name = "panNonCritical";
            this.panNonCritical.Size = new System.Drawing.Size(542, 157);
            this.panNonCritical.TabIndex = 83;
            // 
            // dataGridViewCheckBoxColumn1
            // 
            this.dataGridViewCheckBoxColumn1.HeaderText = global::Obvilix.Console.MMC.PowerSaveResources.tag_smd_StayAwakeUserMsg2;
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            this.dataGridViewCheckBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewCheckBoxColumn1.Width = 24;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Application";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 350;
            // 
            // dataGridViewCheckBoxColumn2
            // 
            this.dataGridViewCheckBoxColumn2.HeaderText = "Power Manage on Monitor";
            this.dataGridViewCheckBoxColumn2.Name = "dataGridViewCheckBoxColumn2";
            this.dataGridViewCheckBoxColumn2.Width = 200;
            // 
            // dataGridViewCheckBoxColumn3
            // 
            this.dataGridViewCheckBoxColumn3.HeaderText = global::Obvilix.Console.MMC.PowerSaveResources.tag_smd_StayAwakeUserMsg2;
            this.dataGridViewCheckBoxColumn3.Name = "dataGridViewCheckBoxColumn3";
            this.dataGridViewCheckBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewCheckBoxColumn3.Width = 24;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Application";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 550;
            // 
            // tblLayoutPanelIgnoredActivity
            // 
            this.tblLayoutPanelIgnoredActivity.AutoSize = true;
            this.tblLayoutPanelIgnoredActivity.ColumnCount = 3;
            this.tblLayoutPanelIgnoredActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelIgnoredActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelIgnoredActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelIgnoredActivity.Controls.Add(this.lbAppNameIgnrApps, 0, 0);
            this.tblLayoutPanelIgnoredActivity.Controls.Add(this.tbIgnrApp, 1, 0);
            this.tblLayoutPanelIgnoredActivity.Controls.Add(this.btnBrowseIgnrApp, 2, 0);
            this.tblLayoutPanelIgnoredActivity.Location = new System.Drawing.Point(3, 128);
            this.tblLayoutPanelIgnoredActivity.Name = "tblLayoutPanelIgnoredActivity";
            this.tblLayoutPanelIgnoredActivity.RowCount = 1;
            this.tblLayoutPanelIgnoredActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelIgnoredActivity.Size = new System.Drawing.Size(308, 29);
            this.tblLayoutPanelIgnoredActivity.TabIndex = 40;
            // 
            // tblLayoutPanelCriticalActivity
            // 
            this.tblLayoutPanelCriticalActivity.AutoSize = true;
            this.tblLayoutPanelCriticalActivity.ColumnCount = 3;
            this.tblLayoutPanelCriticalActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCriticalActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCriticalActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCriticalActivity.Controls.Add(this.lbAppNameInclApp, 0, 0);
            this.tblLayoutPanelCriticalActivity.Controls.Add(this.tbInclApp, 1, 0);
            this.tblLayoutPanelCriticalActivity.Controls.Add(this.btnBrowseInclApp, 2, 0);
            this.tblLayoutPanelCriticalActivity.Location = new System.Drawing.Point(3, 128);
            this.tblLayoutPanelCriticalActivity.Name = "tblLayoutPanelCriticalActivity";
            this.tblLayoutPanelCriticalActivity.RowCount = 1;
            this.tblLayoutPanelCriticalActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelCriticalActivity.Size = new System.Drawing.Size(308, 29);
            this.tblLayoutPanelCriticalActivity.TabIndex = 39;
            // 
            // ApplicationControlDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(605, 415);
            this.ControlBox = false;
            this.Controls.Add(this.panNonCritical);
            this.Controls.Add(this.panCriticalApp);
            this.Controls.Add(this.cbIgnrAppsAcivities);
            this.Controls.Add(this.cbInclRunningApps);
            this.Controls.Add(this.lblApplicationControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationControlDlg";
            ((System.ComponentModel.ISupportInitialize)(this.dgvIgnoreApp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCriticalApp)).EndInit();
            this.panCriticalApp.ResumeLayout(false);
            this.panCriticalApp.PerformLayout();
            this.panNonCritical.ResumeLayout(false);
            this.panNonCritical.PerformLayout();
            this.tblLayoutPanelIgnoredActivity.ResumeLayout(false);
            this.tblLayoutPanelIgnoredActivity.PerformLayout();
            this.tblLayoutPanelCriticalActivity.ResumeLayout(false);
            this.tblLayoutPanelCriticalActivity.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dgvIgnoreApp;
        private System.Windows.Forms.DataGridView dgvCriticalApp;
        private System.Windows.Forms.Label lbAppNameIgnrApps;
        private System.Windows.Forms.Button btnBrowseIgnrApp;
        private System.Windows.Forms.TextBox tbIgnrApp;
        private System.Windows.Forms.Button btnRemoveIgnrApps;
        private System.Windows.Forms.Button btnAddIgnrApps;
        private System.Windows.Forms.Label lbAppNameInclApp;
        private System.Windows.Forms.Button btnBrowseInclApp;
        private System.Windows.Forms.TextBox tbInclApp;
        private System.Windows.Forms.Button btnRemoveInclApp;
        private System.Windows.Forms.Button btnAddInclApp;
        private System.Windows.Forms.Label lblApplicationControl;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colEnable;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIgnoreApplication;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ColEnableApp;
        private System.Windows.Forms.DataGridViewTextBoxColumn colApplication;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colManage;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn2;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.CheckBox cbInclRunningApps;
        private System.Windows.Forms.CheckBox cbIgnrAppsAcivities;
        private System.Windows.Forms.Panel panCriticalApp;
        private System.Windows.Forms.Panel panNonCritical;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelCriticalActivity;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelIgnoredActivity;
    }
}
