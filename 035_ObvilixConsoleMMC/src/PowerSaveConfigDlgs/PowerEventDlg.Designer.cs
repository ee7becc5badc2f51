namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    partial class PowerEventDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerEventDlg));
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
            this.rbShutDown = new System.Windows.Forms.RadioButton();
            this.lblIncreased = new System.Windows.Forms.Label();
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.rbAdvancedSettings = new System.Windows.Forms.RadioButton();
            this.rbDynamicConfig = new System.Windows.Forms.RadioButton();
            this.cmbStartTime = new System.Windows.Forms.ComboBox();
            this.lbStartTime = new System.Windows.Forms.Label();
            this.lblNote = new System.Windows.Forms.Label();
            this.txtNote = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panAdvSettings = new System.Windows.Forms.Panel();
            this.picAdditionalInactivityDef = new System.Windows.Forms.PictureBox();
            this.lblAdditionalInactivityDefition = new System.Windows.Forms.Label();
            this.panelAdditionalInactivityDef = new System.Windows.Forms.Panel();
            this.cbDefnInclDiskUtilization = new System.Windows.Forms.CheckBox();
            this.nudPluggedDiskUtilPercentage = new System.Windows.Forms.NumericUpDown();
            this.lbPcnt1 = new System.Windows.Forms.Label();
            this.tblLayoutPanelNetworkActivity = new System.Windows.Forms.TableLayoutPanel();
            this.lbNetworkSampleEvery = new System.Windows.Forms.Label();
            this.nudNetworkSamplingSec = new System.Windows.Forms.NumericUpDown();
            this.lbNetworkSampleSeconds = new System.Windows.Forms.Label();
            this.nudBatteryDiskUtilPercentage = new System.Windows.Forms.NumericUpDown();
            this.tblLayoutPanelCPUActivity = new System.Windows.Forms.TableLayoutPanel();
            this.lbCPUSampleEvery = new System.Windows.Forms.Label();
            this.nudCPUSamplingSec = new System.Windows.Forms.NumericUpDown();
            this.lbCPUSampleSeconds = new System.Windows.Forms.Label();
            this.lbPcnt4 = new System.Windows.Forms.Label();
            this.tblLayoutPanelDiskActivity = new System.Windows.Forms.TableLayoutPanel();
            this.lbDiskUtilSampleEvery = new System.Windows.Forms.Label();
            this.nudDiskUtilSamplingSec = new System.Windows.Forms.NumericUpDown();
            this.lbDiskUtilSampleSeconds = new System.Windows.Forms.Label();
            this.cbDefnInclCpuUtilization = new System.Windows.Forms.CheckBox();
            this.lbPcnt6 = new System.Windows.Forms.Label();
            this.nudPluggedCPUPercentage = new System.Windows.Forms.NumericUpDown();
            this.nudBatteryNetworkPercentage = new System.Windows.Forms.NumericUpDown();
            this.lbPcnt2 = new System.Windows.Forms.Label();
            this.lbPcnt3 = new System.Windows.Forms.Label();
            this.nudBatteryCPUPercentage = new System.Windows.Forms.NumericUpDown();
            this.nudPluggedNetworkPercentage = new System.Windows.Forms.NumericUpDown();
            this.lbPcnt5 = new System.Windows.Forms.Label();
            this.cbDefnInclNetworkUtilization = new System.Windows.Forms.CheckBox();
            this.tblLayoutPanelPwrMgmt = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbAfterActivity = new System.Windows.Forms.RadioButton();
            this.rbOnStartup = new System.Windows.Forms.RadioButton();
            this.lblBiginMgmt = new System.Windows.Forms.Label();
            this.cbAlternateShutdown = new System.Windows.Forms.CheckBox();
            this.lblMinutes6 = new System.Windows.Forms.Label();
            this.lblMinutes5 = new System.Windows.Forms.Label();
            this.lblMinutes4 = new System.Windows.Forms.Label();
            this.lblMinutes3 = new System.Windows.Forms.Label();
            this.lblMinutes2 = new System.Windows.Forms.Label();
            this.lblMinutes1 = new System.Windows.Forms.Label();
            this.cbTurnOffPC = new System.Windows.Forms.CheckBox();
            this.cbTurnOffHdd = new System.Windows.Forms.CheckBox();
            this.cbTurnOffMonitor = new System.Windows.Forms.CheckBox();
            this.cmbPCPowerOffState = new System.Windows.Forms.ComboBox();
            this.lbPCAfter = new System.Windows.Forms.Label();
            this.nudTurnOffPCBatteryValue = new System.Windows.Forms.NumericUpDown();
            this.nudTurnOffPCPluggedValue = new System.Windows.Forms.NumericUpDown();
            this.nudTurnOffHDDBatteryValue = new System.Windows.Forms.NumericUpDown();
            this.nudTurnOffHDDPluggedValue = new System.Windows.Forms.NumericUpDown();
            this.nudTurnOffMonBatteryValue = new System.Windows.Forms.NumericUpDown();
            this.nudTurnOffMonPluggedValue = new System.Windows.Forms.NumericUpDown();
            this.lbBatteryTimeout = new System.Windows.Forms.Label();
            this.lbPluggedInTimeout = new System.Windows.Forms.Label();
            this.pbPluggedinAction = new System.Windows.Forms.PictureBox();
            this.pbBatteryAction = new System.Windows.Forms.PictureBox();
            this.lblLow = new System.Windows.Forms.Label();
            this.lbSu = new System.Windows.Forms.Label();
            this.cbSu = new System.Windows.Forms.CheckBox();
            this.cbWakeClient = new System.Windows.Forms.CheckBox();
            this.tblLayoutPanelNameStartTime = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.panAdvSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAdditionalInactivityDef)).BeginInit();
            this.panelAdditionalInactivityDef.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedDiskUtilPercentage)).BeginInit();
            this.tblLayoutPanelNetworkActivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNetworkSamplingSec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryDiskUtilPercentage)).BeginInit();
            this.tblLayoutPanelCPUActivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCPUSamplingSec)).BeginInit();
            this.tblLayoutPanelDiskActivity.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDiskUtilSamplingSec)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedCPUPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryNetworkPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryCPUPercentage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedNetworkPercentage)).BeginInit();
            this.tblLayoutPanelPwrMgmt.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffPCBatteryValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffPCPluggedValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffHDDBatteryValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffHDDPluggedValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffMonBatteryValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffMonPluggedValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPluggedinAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBatteryAction)).BeginInit();
            this.tblLayoutPanelNameStartTime.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbSa
            // 
            this.lbSa.AutoSize = true;
            this.lbSa.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSa.Location = new System.Drawing.Point(263, 73);
            this.lbSa.Name = "lbSa";
            this.lbSa.Size = new System.Drawing.Size(22, 13);
            this.lbSa.TabIndex = 281;
            this.lbSa.Text = "Sa";
            // 
            // cbSa
            // 
            this.cbSa.AutoSize = true;
            this.cbSa.Location = new System.Drawing.Point(266, 92);
            this.cbSa.Name = "cbSa";
            this.cbSa.Size = new System.Drawing.Size(15, 14);
            this.cbSa.TabIndex = 8;
            this.cbSa.UseVisualStyleBackColor = true;
            this.cbSa.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbFr
            // 
            this.lbFr.AutoSize = true;
            this.lbFr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbFr.Location = new System.Drawing.Point(228, 73);
            this.lbFr.Name = "lbFr";
            this.lbFr.Size = new System.Drawing.Size(18, 13);
            this.lbFr.TabIndex = 279;
            this.lbFr.Text = "Fr";
            // 
            // cbFr
            // 
            this.cbFr.AutoSize = true;
            this.cbFr.Location = new System.Drawing.Point(231, 92);
            this.cbFr.Name = "cbFr";
            this.cbFr.Size = new System.Drawing.Size(15, 14);
            this.cbFr.TabIndex = 7;
            this.cbFr.UseVisualStyleBackColor = true;
            this.cbFr.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbTh
            // 
            this.lbTh.AutoSize = true;
            this.lbTh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTh.Location = new System.Drawing.Point(191, 73);
            this.lbTh.Name = "lbTh";
            this.lbTh.Size = new System.Drawing.Size(22, 13);
            this.lbTh.TabIndex = 277;
            this.lbTh.Text = "Th";
            // 
            // cbTh
            // 
            this.cbTh.AutoSize = true;
            this.cbTh.Location = new System.Drawing.Point(196, 92);
            this.cbTh.Name = "cbTh";
            this.cbTh.Size = new System.Drawing.Size(15, 14);
            this.cbTh.TabIndex = 6;
            this.cbTh.UseVisualStyleBackColor = true;
            this.cbTh.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbWe
            // 
            this.lbWe.AutoSize = true;
            this.lbWe.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWe.Location = new System.Drawing.Point(154, 73);
            this.lbWe.Name = "lbWe";
            this.lbWe.Size = new System.Drawing.Size(26, 13);
            this.lbWe.TabIndex = 275;
            this.lbWe.Text = "We";
            // 
            // cbWe
            // 
            this.cbWe.AutoSize = true;
            this.cbWe.Location = new System.Drawing.Point(161, 92);
            this.cbWe.Name = "cbWe";
            this.cbWe.Size = new System.Drawing.Size(15, 14);
            this.cbWe.TabIndex = 5;
            this.cbWe.UseVisualStyleBackColor = true;
            this.cbWe.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbTu
            // 
            this.lbTu.AutoSize = true;
            this.lbTu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTu.Location = new System.Drawing.Point(120, 73);
            this.lbTu.Name = "lbTu";
            this.lbTu.Size = new System.Drawing.Size(22, 13);
            this.lbTu.TabIndex = 273;
            this.lbTu.Text = "Tu";
            // 
            // cbTu
            // 
            this.cbTu.AutoSize = true;
            this.cbTu.Location = new System.Drawing.Point(126, 92);
            this.cbTu.Name = "cbTu";
            this.cbTu.Size = new System.Drawing.Size(15, 14);
            this.cbTu.TabIndex = 4;
            this.cbTu.UseVisualStyleBackColor = true;
            this.cbTu.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbMo
            // 
            this.lbMo.AutoSize = true;
            this.lbMo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMo.Location = new System.Drawing.Point(88, 73);
            this.lbMo.Name = "lbMo";
            this.lbMo.Size = new System.Drawing.Size(24, 13);
            this.lbMo.TabIndex = 271;
            this.lbMo.Text = "Mo";
            // 
            // cbMo
            // 
            this.cbMo.AutoSize = true;
            this.cbMo.Location = new System.Drawing.Point(91, 92);
            this.cbMo.Name = "cbMo";
            this.cbMo.Size = new System.Drawing.Size(15, 14);
            this.cbMo.TabIndex = 3;
            this.cbMo.UseVisualStyleBackColor = true;
            this.cbMo.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // lbDays
            // 
            this.lbDays.AutoSize = true;
            this.lbDays.Location = new System.Drawing.Point(18, 91);
            this.lbDays.Name = "lbDays";
            this.lbDays.Size = new System.Drawing.Size(34, 13);
            this.lbDays.TabIndex = 268;
            this.lbDays.Text = "Days:";
            // 
            // rbShutDown
            // 
            this.rbShutDown.AutoSize = true;
            this.rbShutDown.Location = new System.Drawing.Point(21, 135);
            this.rbShutDown.Name = "rbShutDown";
            this.rbShutDown.Size = new System.Drawing.Size(73, 17);
            this.rbShutDown.TabIndex = 10;
            this.rbShutDown.Text = "Shutdown";
            this.rbShutDown.UseVisualStyleBackColor = true;
            this.rbShutDown.CheckedChanged += new System.EventHandler(this.rbShutDown_CheckedChanged);
            // 
            // lblIncreased
            // 
            this.lblIncreased.AutoSize = true;
            this.lblIncreased.Location = new System.Drawing.Point(642, 160);
            this.lblIncreased.Name = "lblIncreased";
            this.lblIncreased.Size = new System.Drawing.Size(123, 13);
            this.lblIncreased.TabIndex = 215;
            this.lblIncreased.Text = "Increased Power Svaing";
            // 
            // trackBar
            // 
            this.trackBar.LargeChange = 0;
            this.trackBar.Location = new System.Drawing.Point(291, 158);
            this.trackBar.Maximum = 120;
            this.trackBar.Minimum = 1;
            this.trackBar.Name = "trackBar";
            this.trackBar.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.trackBar.RightToLeftLayout = true;
            this.trackBar.Size = new System.Drawing.Size(345, 45);
            this.trackBar.TabIndex = 11;
            this.trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar.Value = 10;
            this.trackBar.Scroll += new System.EventHandler(this.trackBar_Scroll);
            this.trackBar.EnabledChanged += new System.EventHandler(this.trackBar_EnabledChanged);
            this.trackBar.MouseHover += new System.EventHandler(this.trackBar_MouseHover);
            // 
            // rbAdvancedSettings
            // 
            this.rbAdvancedSettings.AutoSize = true;
            this.rbAdvancedSettings.Location = new System.Drawing.Point(21, 181);
            this.rbAdvancedSettings.Name = "rbAdvancedSettings";
            this.rbAdvancedSettings.Size = new System.Drawing.Size(118, 17);
            this.rbAdvancedSettings.TabIndex = 101;
            this.rbAdvancedSettings.Text = "Advanced Settings:";
            this.rbAdvancedSettings.UseVisualStyleBackColor = true;
            this.rbAdvancedSettings.CheckedChanged += new System.EventHandler(this.rbAdvancedSettings_CheckedChanged);
            // 
            // rbDynamicConfig
            // 
            this.rbDynamicConfig.AutoSize = true;
            this.rbDynamicConfig.Checked = true;
            this.rbDynamicConfig.Location = new System.Drawing.Point(21, 158);
            this.rbDynamicConfig.Name = "rbDynamicConfig";
            this.rbDynamicConfig.Size = new System.Drawing.Size(134, 17);
            this.rbDynamicConfig.TabIndex = 100;
            this.rbDynamicConfig.TabStop = true;
            this.rbDynamicConfig.Text = "Dynamic Configuration:";
            this.rbDynamicConfig.UseVisualStyleBackColor = true;
            this.rbDynamicConfig.CheckedChanged += new System.EventHandler(this.rbDynamicConfig_CheckedChanged);
            // 
            // cmbStartTime
            // 
            this.cmbStartTime.FormattingEnabled = true;
            this.cmbStartTime.IntegralHeight = false;
            this.cmbStartTime.Location = new System.Drawing.Point(67, 30);
            this.cmbStartTime.Name = "cmbStartTime";
            this.cmbStartTime.Size = new System.Drawing.Size(70, 21);
            this.cmbStartTime.TabIndex = 2;
            this.cmbStartTime.SelectedIndexChanged += new System.EventHandler(this.cmbStartTime_SelectedIndexChanged);
            this.cmbStartTime.TextChanged += new System.EventHandler(this.cmbStartTime_TextChanged);
            this.cmbStartTime.Leave += new System.EventHandler(this.cmbStartTime_Leave);
            // 
            // lbStartTime
            // 
            this.lbStartTime.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbStartTime.AutoSize = true;
            this.lbStartTime.Location = new System.Drawing.Point(3, 34);
            this.lbStartTime.Name = "lbStartTime";
            this.lbStartTime.Size = new System.Drawing.Size(58, 13);
            this.lbStartTime.TabIndex = 283;
            this.lbStartTime.Text = "Start Time:";
            // 
            // lblNote
            // 
            this.lblNote.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(3, 7);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(33, 13);
            this.lblNote.TabIndex = 285;
            this.lblNote.Text = "Note:";
            // 
            // txtNote
            // 
            this.txtNote.Location = new System.Drawing.Point(67, 3);
            this.txtNote.MaxLength = 50;
            this.txtNote.Name = "txtNote";
            this.txtNote.Size = new System.Drawing.Size(271, 20);
            this.txtNote.TabIndex = 1;
            this.txtNote.TextChanged += new System.EventHandler(this.txtNote_TextChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(705, 526);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 42;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(786, 526);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 43;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // panAdvSettings
            // 
            this.panAdvSettings.Controls.Add(this.picAdditionalInactivityDef);
            this.panAdvSettings.Controls.Add(this.lblAdditionalInactivityDefition);
            this.panAdvSettings.Controls.Add(this.panelAdditionalInactivityDef);
            this.panAdvSettings.Controls.Add(this.tblLayoutPanelPwrMgmt);
            this.panAdvSettings.Controls.Add(this.cbAlternateShutdown);
            this.panAdvSettings.Controls.Add(this.lblMinutes6);
            this.panAdvSettings.Controls.Add(this.lblMinutes5);
            this.panAdvSettings.Controls.Add(this.lblMinutes4);
            this.panAdvSettings.Controls.Add(this.lblMinutes3);
            this.panAdvSettings.Controls.Add(this.lblMinutes2);
            this.panAdvSettings.Controls.Add(this.lblMinutes1);
            this.panAdvSettings.Controls.Add(this.cbTurnOffPC);
            this.panAdvSettings.Controls.Add(this.cbTurnOffHdd);
            this.panAdvSettings.Controls.Add(this.cbTurnOffMonitor);
            this.panAdvSettings.Controls.Add(this.cmbPCPowerOffState);
            this.panAdvSettings.Controls.Add(this.lbPCAfter);
            this.panAdvSettings.Controls.Add(this.nudTurnOffPCBatteryValue);
            this.panAdvSettings.Controls.Add(this.nudTurnOffPCPluggedValue);
            this.panAdvSettings.Controls.Add(this.nudTurnOffHDDBatteryValue);
            this.panAdvSettings.Controls.Add(this.nudTurnOffHDDPluggedValue);
            this.panAdvSettings.Controls.Add(this.nudTurnOffMonBatteryValue);
            this.panAdvSettings.Controls.Add(this.nudTurnOffMonPluggedValue);
            this.panAdvSettings.Controls.Add(this.lbBatteryTimeout);
            this.panAdvSettings.Controls.Add(this.lbPluggedInTimeout);
            this.panAdvSettings.Controls.Add(this.pbPluggedinAction);
            this.panAdvSettings.Controls.Add(this.pbBatteryAction);
            this.panAdvSettings.Location = new System.Drawing.Point(21, 204);
            this.panAdvSettings.Name = "panAdvSettings";
            this.panAdvSettings.Size = new System.Drawing.Size(865, 320);
            this.panAdvSettings.TabIndex = 290;
            this.panAdvSettings.Visible = false;
            // 
            // picAdditionalInactivityDef
            // 
            this.picAdditionalInactivityDef.Image = global::Obvilix.Console.MMC.PowerSaveResources.arrow_down;
            this.picAdditionalInactivityDef.Location = new System.Drawing.Point(20, 197);
            this.picAdditionalInactivityDef.Name = "picAdditionalInactivityDef";
            this.picAdditionalInactivityDef.Size = new System.Drawing.Size(16, 16);
            this.picAdditionalInactivityDef.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picAdditionalInactivityDef.TabIndex = 345;
            this.picAdditionalInactivityDef.TabStop = false;
            this.picAdditionalInactivityDef.Click += new System.EventHandler(this.picAdditionalInactivityDef_Click);
            // 
            // lblAdditionalInactivityDefition
            // 
            this.lblAdditionalInactivityDefition.AutoSize = true;
            this.lblAdditionalInactivityDefition.Location = new System.Drawing.Point(39, 198);
            this.lblAdditionalInactivityDefition.Name = "lblAdditionalInactivityDefition";
            this.lblAdditionalInactivityDefition.Size = new System.Drawing.Size(180, 13);
            this.lblAdditionalInactivityDefition.TabIndex = 344;
            this.lblAdditionalInactivityDefition.Text = "Show Additional Inactivity Definitions";
            // 
            // panelAdditionalInactivityDef
            // 
            this.panelAdditionalInactivityDef.Controls.Add(this.cbDefnInclDiskUtilization);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudPluggedDiskUtilPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt1);
            this.panelAdditionalInactivityDef.Controls.Add(this.tblLayoutPanelNetworkActivity);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudBatteryDiskUtilPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.tblLayoutPanelCPUActivity);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt4);
            this.panelAdditionalInactivityDef.Controls.Add(this.tblLayoutPanelDiskActivity);
            this.panelAdditionalInactivityDef.Controls.Add(this.cbDefnInclCpuUtilization);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt6);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudPluggedCPUPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudBatteryNetworkPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt2);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt3);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudBatteryCPUPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.nudPluggedNetworkPercentage);
            this.panelAdditionalInactivityDef.Controls.Add(this.lbPcnt5);
            this.panelAdditionalInactivityDef.Controls.Add(this.cbDefnInclNetworkUtilization);
            this.panelAdditionalInactivityDef.Location = new System.Drawing.Point(20, 214);
            this.panelAdditionalInactivityDef.Name = "panelAdditionalInactivityDef";
            this.panelAdditionalInactivityDef.Size = new System.Drawing.Size(843, 104);
            this.panelAdditionalInactivityDef.TabIndex = 343;
            // 
            // cbDefnInclDiskUtilization
            // 
            this.cbDefnInclDiskUtilization.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclDiskUtilization.Location = new System.Drawing.Point(131, 11);
            this.cbDefnInclDiskUtilization.Name = "cbDefnInclDiskUtilization";
            this.cbDefnInclDiskUtilization.Size = new System.Drawing.Size(219, 30);
            this.cbDefnInclDiskUtilization.TabIndex = 30;
            this.cbDefnInclDiskUtilization.Text = "&Disk activity is less than:";
            this.cbDefnInclDiskUtilization.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclDiskUtilization.UseVisualStyleBackColor = true;
            this.cbDefnInclDiskUtilization.CheckedChanged += new System.EventHandler(this.cbDefnInclDiskUtilization_CheckedChanged);
            // 
            // nudPluggedDiskUtilPercentage
            // 
            this.nudPluggedDiskUtilPercentage.Enabled = false;
            this.nudPluggedDiskUtilPercentage.Location = new System.Drawing.Point(354, 10);
            this.nudPluggedDiskUtilPercentage.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudPluggedDiskUtilPercentage.Name = "nudPluggedDiskUtilPercentage";
            this.nudPluggedDiskUtilPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudPluggedDiskUtilPercentage.TabIndex = 31;
            this.nudPluggedDiskUtilPercentage.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudPluggedDiskUtilPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudPluggedDiskUtilPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudPluggedDiskUtilPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbPcnt1
            // 
            this.lbPcnt1.AutoSize = true;
            this.lbPcnt1.Location = new System.Drawing.Point(408, 12);
            this.lbPcnt1.Name = "lbPcnt1";
            this.lbPcnt1.Size = new System.Drawing.Size(15, 13);
            this.lbPcnt1.TabIndex = 315;
            this.lbPcnt1.Text = "%";
            // 
            // tblLayoutPanelNetworkActivity
            // 
            this.tblLayoutPanelNetworkActivity.ColumnCount = 3;
            this.tblLayoutPanelNetworkActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelNetworkActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelNetworkActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelNetworkActivity.Controls.Add(this.lbNetworkSampleEvery, 0, 0);
            this.tblLayoutPanelNetworkActivity.Controls.Add(this.nudNetworkSamplingSec, 1, 0);
            this.tblLayoutPanelNetworkActivity.Controls.Add(this.lbNetworkSampleSeconds, 2, 0);
            this.tblLayoutPanelNetworkActivity.Location = new System.Drawing.Point(572, 67);
            this.tblLayoutPanelNetworkActivity.Name = "tblLayoutPanelNetworkActivity";
            this.tblLayoutPanelNetworkActivity.RowCount = 1;
            this.tblLayoutPanelNetworkActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelNetworkActivity.Size = new System.Drawing.Size(226, 26);
            this.tblLayoutPanelNetworkActivity.TabIndex = 340;
            // 
            // lbNetworkSampleEvery
            // 
            this.lbNetworkSampleEvery.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbNetworkSampleEvery.AutoSize = true;
            this.lbNetworkSampleEvery.Location = new System.Drawing.Point(3, 6);
            this.lbNetworkSampleEvery.Name = "lbNetworkSampleEvery";
            this.lbNetworkSampleEvery.Size = new System.Drawing.Size(69, 13);
            this.lbNetworkSampleEvery.TabIndex = 336;
            this.lbNetworkSampleEvery.Text = "sample every";
            // 
            // nudNetworkSamplingSec
            // 
            this.nudNetworkSamplingSec.Enabled = false;
            this.nudNetworkSamplingSec.Location = new System.Drawing.Point(78, 3);
            this.nudNetworkSamplingSec.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudNetworkSamplingSec.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudNetworkSamplingSec.Name = "nudNetworkSamplingSec";
            this.nudNetworkSamplingSec.Size = new System.Drawing.Size(47, 20);
            this.nudNetworkSamplingSec.TabIndex = 41;
            this.nudNetworkSamplingSec.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudNetworkSamplingSec.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudNetworkSamplingSec.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudNetworkSamplingSec.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbNetworkSampleSeconds
            // 
            this.lbNetworkSampleSeconds.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbNetworkSampleSeconds.AutoSize = true;
            this.lbNetworkSampleSeconds.Location = new System.Drawing.Point(131, 6);
            this.lbNetworkSampleSeconds.Name = "lbNetworkSampleSeconds";
            this.lbNetworkSampleSeconds.Size = new System.Drawing.Size(53, 13);
            this.lbNetworkSampleSeconds.TabIndex = 335;
            this.lbNetworkSampleSeconds.Text = "second(s)";
            // 
            // nudBatteryDiskUtilPercentage
            // 
            this.nudBatteryDiskUtilPercentage.Enabled = false;
            this.nudBatteryDiskUtilPercentage.Location = new System.Drawing.Point(500, 10);
            this.nudBatteryDiskUtilPercentage.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudBatteryDiskUtilPercentage.Name = "nudBatteryDiskUtilPercentage";
            this.nudBatteryDiskUtilPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudBatteryDiskUtilPercentage.TabIndex = 32;
            this.nudBatteryDiskUtilPercentage.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.nudBatteryDiskUtilPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudBatteryDiskUtilPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudBatteryDiskUtilPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // tblLayoutPanelCPUActivity
            // 
            this.tblLayoutPanelCPUActivity.ColumnCount = 3;
            this.tblLayoutPanelCPUActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCPUActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCPUActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelCPUActivity.Controls.Add(this.lbCPUSampleEvery, 0, 0);
            this.tblLayoutPanelCPUActivity.Controls.Add(this.nudCPUSamplingSec, 1, 0);
            this.tblLayoutPanelCPUActivity.Controls.Add(this.lbCPUSampleSeconds, 2, 0);
            this.tblLayoutPanelCPUActivity.Location = new System.Drawing.Point(572, 38);
            this.tblLayoutPanelCPUActivity.Name = "tblLayoutPanelCPUActivity";
            this.tblLayoutPanelCPUActivity.RowCount = 1;
            this.tblLayoutPanelCPUActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelCPUActivity.Size = new System.Drawing.Size(227, 26);
            this.tblLayoutPanelCPUActivity.TabIndex = 339;
            // 
            // lbCPUSampleEvery
            // 
            this.lbCPUSampleEvery.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbCPUSampleEvery.AutoSize = true;
            this.lbCPUSampleEvery.Location = new System.Drawing.Point(3, 6);
            this.lbCPUSampleEvery.Name = "lbCPUSampleEvery";
            this.lbCPUSampleEvery.Size = new System.Drawing.Size(69, 13);
            this.lbCPUSampleEvery.TabIndex = 328;
            this.lbCPUSampleEvery.Text = "sample every";
            // 
            // nudCPUSamplingSec
            // 
            this.nudCPUSamplingSec.Enabled = false;
            this.nudCPUSamplingSec.Location = new System.Drawing.Point(78, 3);
            this.nudCPUSamplingSec.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudCPUSamplingSec.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.nudCPUSamplingSec.Name = "nudCPUSamplingSec";
            this.nudCPUSamplingSec.Size = new System.Drawing.Size(47, 20);
            this.nudCPUSamplingSec.TabIndex = 37;
            this.nudCPUSamplingSec.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudCPUSamplingSec.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudCPUSamplingSec.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudCPUSamplingSec.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbCPUSampleSeconds
            // 
            this.lbCPUSampleSeconds.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbCPUSampleSeconds.AutoSize = true;
            this.lbCPUSampleSeconds.Location = new System.Drawing.Point(131, 6);
            this.lbCPUSampleSeconds.Name = "lbCPUSampleSeconds";
            this.lbCPUSampleSeconds.Size = new System.Drawing.Size(53, 13);
            this.lbCPUSampleSeconds.TabIndex = 327;
            this.lbCPUSampleSeconds.Text = "second(s)";
            // 
            // lbPcnt4
            // 
            this.lbPcnt4.Location = new System.Drawing.Point(556, 12);
            this.lbPcnt4.Name = "lbPcnt4";
            this.lbPcnt4.Size = new System.Drawing.Size(10, 16);
            this.lbPcnt4.TabIndex = 317;
            this.lbPcnt4.Text = "%";
            this.lbPcnt4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tblLayoutPanelDiskActivity
            // 
            this.tblLayoutPanelDiskActivity.AutoSize = true;
            this.tblLayoutPanelDiskActivity.ColumnCount = 3;
            this.tblLayoutPanelDiskActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelDiskActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelDiskActivity.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelDiskActivity.Controls.Add(this.lbDiskUtilSampleEvery, 0, 0);
            this.tblLayoutPanelDiskActivity.Controls.Add(this.nudDiskUtilSamplingSec, 1, 0);
            this.tblLayoutPanelDiskActivity.Controls.Add(this.lbDiskUtilSampleSeconds, 2, 0);
            this.tblLayoutPanelDiskActivity.Location = new System.Drawing.Point(572, 7);
            this.tblLayoutPanelDiskActivity.Name = "tblLayoutPanelDiskActivity";
            this.tblLayoutPanelDiskActivity.RowCount = 1;
            this.tblLayoutPanelDiskActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelDiskActivity.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tblLayoutPanelDiskActivity.Size = new System.Drawing.Size(197, 26);
            this.tblLayoutPanelDiskActivity.TabIndex = 338;
            // 
            // lbDiskUtilSampleEvery
            // 
            this.lbDiskUtilSampleEvery.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbDiskUtilSampleEvery.AutoSize = true;
            this.lbDiskUtilSampleEvery.Location = new System.Drawing.Point(3, 6);
            this.lbDiskUtilSampleEvery.Name = "lbDiskUtilSampleEvery";
            this.lbDiskUtilSampleEvery.Size = new System.Drawing.Size(69, 13);
            this.lbDiskUtilSampleEvery.TabIndex = 320;
            this.lbDiskUtilSampleEvery.Text = "sample every";
            // 
            // nudDiskUtilSamplingSec
            // 
            this.nudDiskUtilSamplingSec.Enabled = false;
            this.nudDiskUtilSamplingSec.Location = new System.Drawing.Point(78, 3);
            this.nudDiskUtilSamplingSec.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudDiskUtilSamplingSec.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDiskUtilSamplingSec.Name = "nudDiskUtilSamplingSec";
            this.nudDiskUtilSamplingSec.Size = new System.Drawing.Size(47, 20);
            this.nudDiskUtilSamplingSec.TabIndex = 33;
            this.nudDiskUtilSamplingSec.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudDiskUtilSamplingSec.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudDiskUtilSamplingSec.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudDiskUtilSamplingSec.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbDiskUtilSampleSeconds
            // 
            this.lbDiskUtilSampleSeconds.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.lbDiskUtilSampleSeconds.AutoSize = true;
            this.lbDiskUtilSampleSeconds.Location = new System.Drawing.Point(131, 6);
            this.lbDiskUtilSampleSeconds.Name = "lbDiskUtilSampleSeconds";
            this.lbDiskUtilSampleSeconds.Size = new System.Drawing.Size(53, 13);
            this.lbDiskUtilSampleSeconds.TabIndex = 319;
            this.lbDiskUtilSampleSeconds.Text = "second(s)";
            // 
            // cbDefnInclCpuUtilization
            // 
            this.cbDefnInclCpuUtilization.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclCpuUtilization.Location = new System.Drawing.Point(131, 41);
            this.cbDefnInclCpuUtilization.Name = "cbDefnInclCpuUtilization";
            this.cbDefnInclCpuUtilization.Size = new System.Drawing.Size(219, 30);
            this.cbDefnInclCpuUtilization.TabIndex = 34;
            this.cbDefnInclCpuUtilization.Text = "C&PU activity is less than:";
            this.cbDefnInclCpuUtilization.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclCpuUtilization.UseVisualStyleBackColor = true;
            this.cbDefnInclCpuUtilization.CheckedChanged += new System.EventHandler(this.cbDefnInclCpuUtilization_CheckedChanged);
            // 
            // lbPcnt6
            // 
            this.lbPcnt6.Location = new System.Drawing.Point(556, 72);
            this.lbPcnt6.Name = "lbPcnt6";
            this.lbPcnt6.Size = new System.Drawing.Size(10, 16);
            this.lbPcnt6.TabIndex = 333;
            this.lbPcnt6.Text = "%";
            this.lbPcnt6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // nudPluggedCPUPercentage
            // 
            this.nudPluggedCPUPercentage.Enabled = false;
            this.nudPluggedCPUPercentage.Location = new System.Drawing.Point(354, 41);
            this.nudPluggedCPUPercentage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPluggedCPUPercentage.Name = "nudPluggedCPUPercentage";
            this.nudPluggedCPUPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudPluggedCPUPercentage.TabIndex = 35;
            this.nudPluggedCPUPercentage.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudPluggedCPUPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudPluggedCPUPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudPluggedCPUPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudBatteryNetworkPercentage
            // 
            this.nudBatteryNetworkPercentage.Enabled = false;
            this.nudBatteryNetworkPercentage.Location = new System.Drawing.Point(500, 70);
            this.nudBatteryNetworkPercentage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBatteryNetworkPercentage.Name = "nudBatteryNetworkPercentage";
            this.nudBatteryNetworkPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudBatteryNetworkPercentage.TabIndex = 40;
            this.nudBatteryNetworkPercentage.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.nudBatteryNetworkPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudBatteryNetworkPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudBatteryNetworkPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbPcnt2
            // 
            this.lbPcnt2.AutoSize = true;
            this.lbPcnt2.Location = new System.Drawing.Point(408, 43);
            this.lbPcnt2.Name = "lbPcnt2";
            this.lbPcnt2.Size = new System.Drawing.Size(15, 13);
            this.lbPcnt2.TabIndex = 323;
            this.lbPcnt2.Text = "%";
            // 
            // lbPcnt3
            // 
            this.lbPcnt3.AutoSize = true;
            this.lbPcnt3.Location = new System.Drawing.Point(408, 72);
            this.lbPcnt3.Name = "lbPcnt3";
            this.lbPcnt3.Size = new System.Drawing.Size(15, 13);
            this.lbPcnt3.TabIndex = 331;
            this.lbPcnt3.Text = "%";
            // 
            // nudBatteryCPUPercentage
            // 
            this.nudBatteryCPUPercentage.Enabled = false;
            this.nudBatteryCPUPercentage.Location = new System.Drawing.Point(500, 41);
            this.nudBatteryCPUPercentage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBatteryCPUPercentage.Name = "nudBatteryCPUPercentage";
            this.nudBatteryCPUPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudBatteryCPUPercentage.TabIndex = 36;
            this.nudBatteryCPUPercentage.Value = new decimal(new int[] {
            40,
            0,
            0,
            0});
            this.nudBatteryCPUPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudBatteryCPUPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudBatteryCPUPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudPluggedNetworkPercentage
            // 
            this.nudPluggedNetworkPercentage.Enabled = false;
            this.nudPluggedNetworkPercentage.Location = new System.Drawing.Point(354, 70);
            this.nudPluggedNetworkPercentage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudPluggedNetworkPercentage.Name = "nudPluggedNetworkPercentage";
            this.nudPluggedNetworkPercentage.Size = new System.Drawing.Size(47, 20);
            this.nudPluggedNetworkPercentage.TabIndex = 39;
            this.nudPluggedNetworkPercentage.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            this.nudPluggedNetworkPercentage.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudPluggedNetworkPercentage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudPluggedNetworkPercentage.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbPcnt5
            // 
            this.lbPcnt5.Location = new System.Drawing.Point(556, 43);
            this.lbPcnt5.Name = "lbPcnt5";
            this.lbPcnt5.Size = new System.Drawing.Size(10, 16);
            this.lbPcnt5.TabIndex = 325;
            this.lbPcnt5.Text = "%";
            this.lbPcnt5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // cbDefnInclNetworkUtilization
            // 
            this.cbDefnInclNetworkUtilization.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclNetworkUtilization.Location = new System.Drawing.Point(131, 72);
            this.cbDefnInclNetworkUtilization.Name = "cbDefnInclNetworkUtilization";
            this.cbDefnInclNetworkUtilization.Size = new System.Drawing.Size(219, 30);
            this.cbDefnInclNetworkUtilization.TabIndex = 38;
            this.cbDefnInclNetworkUtilization.Text = "N&etwork activity is less than:";
            this.cbDefnInclNetworkUtilization.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbDefnInclNetworkUtilization.UseVisualStyleBackColor = true;
            this.cbDefnInclNetworkUtilization.CheckedChanged += new System.EventHandler(this.cbDefnInclNetworkUtilization_CheckedChanged);
            // 
            // tblLayoutPanelPwrMgmt
            // 
            this.tblLayoutPanelPwrMgmt.ColumnCount = 2;
            this.tblLayoutPanelPwrMgmt.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelPwrMgmt.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelPwrMgmt.Controls.Add(this.panel1, 1, 0);
            this.tblLayoutPanelPwrMgmt.Controls.Add(this.lblBiginMgmt, 0, 0);
            this.tblLayoutPanelPwrMgmt.Location = new System.Drawing.Point(14, 7);
            this.tblLayoutPanelPwrMgmt.Name = "tblLayoutPanelPwrMgmt";
            this.tblLayoutPanelPwrMgmt.RowCount = 1;
            this.tblLayoutPanelPwrMgmt.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblLayoutPanelPwrMgmt.Size = new System.Drawing.Size(541, 47);
            this.tblLayoutPanelPwrMgmt.TabIndex = 341;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbAfterActivity);
            this.panel1.Controls.Add(this.rbOnStartup);
            this.panel1.Location = new System.Drawing.Point(144, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(393, 41);
            this.panel1.TabIndex = 337;
            // 
            // rbAfterActivity
            // 
            this.rbAfterActivity.AutoSize = true;
            this.rbAfterActivity.Location = new System.Drawing.Point(4, 23);
            this.rbAfterActivity.Name = "rbAfterActivity";
            this.rbAfterActivity.Size = new System.Drawing.Size(184, 17);
            this.rbAfterActivity.TabIndex = 105;
            this.rbAfterActivity.Text = "after first keyboard/mouse activity";
            this.rbAfterActivity.UseVisualStyleBackColor = true;
            this.rbAfterActivity.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // rbOnStartup
            // 
            this.rbOnStartup.AutoSize = true;
            this.rbOnStartup.Checked = true;
            this.rbOnStartup.Location = new System.Drawing.Point(4, 0);
            this.rbOnStartup.Name = "rbOnStartup";
            this.rbOnStartup.Size = new System.Drawing.Size(119, 17);
            this.rbOnStartup.TabIndex = 12;
            this.rbOnStartup.TabStop = true;
            this.rbOnStartup.Text = "on computer startup";
            this.rbOnStartup.UseVisualStyleBackColor = true;
            this.rbOnStartup.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
            // 
            // lblBiginMgmt
            // 
            this.lblBiginMgmt.AutoSize = true;
            this.lblBiginMgmt.Location = new System.Drawing.Point(3, 5);
            this.lblBiginMgmt.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this.lblBiginMgmt.Name = "lblBiginMgmt";
            this.lblBiginMgmt.Size = new System.Drawing.Size(135, 13);
            this.lblBiginMgmt.TabIndex = 290;
            this.lblBiginMgmt.Text = "Begin Power Management:";
            // 
            // cbAlternateShutdown
            // 
            this.cbAlternateShutdown.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbAlternateShutdown.Checked = true;
            this.cbAlternateShutdown.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAlternateShutdown.Location = new System.Drawing.Point(635, 162);
            this.cbAlternateShutdown.Name = "cbAlternateShutdown";
            this.cbAlternateShutdown.Size = new System.Drawing.Size(228, 31);
            this.cbAlternateShutdown.TabIndex = 29;
            this.cbAlternateShutdown.Text = "&Shutdown if sleep state is not supported";
            this.cbAlternateShutdown.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbAlternateShutdown.UseVisualStyleBackColor = true;
            this.cbAlternateShutdown.CheckedChanged += new System.EventHandler(this.cbAlternateShutdown_CheckedChanged);
            // 
            // lblMinutes6
            // 
            this.lblMinutes6.AutoSize = true;
            this.lblMinutes6.Location = new System.Drawing.Point(573, 163);
            this.lblMinutes6.Name = "lblMinutes6";
            this.lblMinutes6.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes6.TabIndex = 311;
            this.lblMinutes6.Text = "Minutes";
            // 
            // lblMinutes5
            // 
            this.lblMinutes5.AutoSize = true;
            this.lblMinutes5.Location = new System.Drawing.Point(573, 132);
            this.lblMinutes5.Name = "lblMinutes5";
            this.lblMinutes5.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes5.TabIndex = 310;
            this.lblMinutes5.Text = "Minutes";
            // 
            // lblMinutes4
            // 
            this.lblMinutes4.AutoSize = true;
            this.lblMinutes4.Location = new System.Drawing.Point(573, 100);
            this.lblMinutes4.Name = "lblMinutes4";
            this.lblMinutes4.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes4.TabIndex = 309;
            this.lblMinutes4.Text = "Minutes";
            // 
            // lblMinutes3
            // 
            this.lblMinutes3.AutoSize = true;
            this.lblMinutes3.Location = new System.Drawing.Point(426, 163);
            this.lblMinutes3.Name = "lblMinutes3";
            this.lblMinutes3.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes3.TabIndex = 308;
            this.lblMinutes3.Text = "Minutes";
            // 
            // lblMinutes2
            // 
            this.lblMinutes2.AutoSize = true;
            this.lblMinutes2.Location = new System.Drawing.Point(426, 132);
            this.lblMinutes2.Name = "lblMinutes2";
            this.lblMinutes2.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes2.TabIndex = 307;
            this.lblMinutes2.Text = "Minutes";
            // 
            // lblMinutes1
            // 
            this.lblMinutes1.AutoSize = true;
            this.lblMinutes1.Location = new System.Drawing.Point(426, 100);
            this.lblMinutes1.Name = "lblMinutes1";
            this.lblMinutes1.Size = new System.Drawing.Size(44, 13);
            this.lblMinutes1.TabIndex = 306;
            this.lblMinutes1.Text = "Minutes";
            // 
            // cbTurnOffPC
            // 
            this.cbTurnOffPC.AutoSize = true;
            this.cbTurnOffPC.Checked = true;
            this.cbTurnOffPC.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTurnOffPC.Location = new System.Drawing.Point(22, 163);
            this.cbTurnOffPC.Name = "cbTurnOffPC";
            this.cbTurnOffPC.Size = new System.Drawing.Size(15, 14);
            this.cbTurnOffPC.TabIndex = 25;
            this.cbTurnOffPC.UseVisualStyleBackColor = true;
            this.cbTurnOffPC.CheckedChanged += new System.EventHandler(this.cbTurnOffPC_CheckedChanged);
            // 
            // cbTurnOffHdd
            // 
            this.cbTurnOffHdd.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbTurnOffHdd.Location = new System.Drawing.Point(22, 129);
            this.cbTurnOffHdd.Name = "cbTurnOffHdd";
            this.cbTurnOffHdd.Size = new System.Drawing.Size(347, 30);
            this.cbTurnOffHdd.TabIndex = 22;
            this.cbTurnOffHdd.Text = "Turn off hard disk if Keyboard/Mouse are inactive for:";
            this.cbTurnOffHdd.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbTurnOffHdd.UseVisualStyleBackColor = true;
            this.cbTurnOffHdd.CheckedChanged += new System.EventHandler(this.cbTurnOffHdd_CheckedChanged);
            // 
            // cbTurnOffMonitor
            // 
            this.cbTurnOffMonitor.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbTurnOffMonitor.Checked = true;
            this.cbTurnOffMonitor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTurnOffMonitor.Location = new System.Drawing.Point(22, 97);
            this.cbTurnOffMonitor.Name = "cbTurnOffMonitor";
            this.cbTurnOffMonitor.Size = new System.Drawing.Size(347, 30);
            this.cbTurnOffMonitor.TabIndex = 16;
            this.cbTurnOffMonitor.Text = "Turn off monitor if Keyboard/Mouse are inactive for:";
            this.cbTurnOffMonitor.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbTurnOffMonitor.UseVisualStyleBackColor = true;
            this.cbTurnOffMonitor.CheckedChanged += new System.EventHandler(this.cbTurnOffMonitor_CheckedChanged);
            // 
            // cmbPCPowerOffState
            // 
            this.cmbPCPowerOffState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPCPowerOffState.FormattingEnabled = true;
            this.cmbPCPowerOffState.Location = new System.Drawing.Point(42, 159);
            this.cmbPCPowerOffState.Name = "cmbPCPowerOffState";
            this.cmbPCPowerOffState.Size = new System.Drawing.Size(86, 21);
            this.cmbPCPowerOffState.TabIndex = 26;
            this.cmbPCPowerOffState.SelectedIndexChanged += new System.EventHandler(this.cmbPCPowerOffState_SelectedIndexChanged);
            // 
            // lbPCAfter
            // 
            this.lbPCAfter.Location = new System.Drawing.Point(132, 162);
            this.lbPCAfter.Name = "lbPCAfter";
            this.lbPCAfter.Size = new System.Drawing.Size(237, 27);
            this.lbPCAfter.TabIndex = 304;
            this.lbPCAfter.Text = "PC if Keyboard/Mouse are inactive for:";
            // 
            // nudTurnOffPCBatteryValue
            // 
            this.nudTurnOffPCBatteryValue.Location = new System.Drawing.Point(520, 160);
            this.nudTurnOffPCBatteryValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffPCBatteryValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTurnOffPCBatteryValue.Name = "nudTurnOffPCBatteryValue";
            this.nudTurnOffPCBatteryValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffPCBatteryValue.TabIndex = 28;
            this.nudTurnOffPCBatteryValue.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.nudTurnOffPCBatteryValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffPCBatteryValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffPCBatteryValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudTurnOffPCPluggedValue
            // 
            this.nudTurnOffPCPluggedValue.Location = new System.Drawing.Point(373, 160);
            this.nudTurnOffPCPluggedValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffPCPluggedValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTurnOffPCPluggedValue.Name = "nudTurnOffPCPluggedValue";
            this.nudTurnOffPCPluggedValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffPCPluggedValue.TabIndex = 27;
            this.nudTurnOffPCPluggedValue.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nudTurnOffPCPluggedValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffPCPluggedValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffPCPluggedValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudTurnOffHDDBatteryValue
            // 
            this.nudTurnOffHDDBatteryValue.Enabled = false;
            this.nudTurnOffHDDBatteryValue.Location = new System.Drawing.Point(520, 129);
            this.nudTurnOffHDDBatteryValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffHDDBatteryValue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudTurnOffHDDBatteryValue.Name = "nudTurnOffHDDBatteryValue";
            this.nudTurnOffHDDBatteryValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffHDDBatteryValue.TabIndex = 24;
            this.nudTurnOffHDDBatteryValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudTurnOffHDDBatteryValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffHDDBatteryValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffHDDBatteryValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudTurnOffHDDPluggedValue
            // 
            this.nudTurnOffHDDPluggedValue.Enabled = false;
            this.nudTurnOffHDDPluggedValue.Location = new System.Drawing.Point(373, 129);
            this.nudTurnOffHDDPluggedValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffHDDPluggedValue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudTurnOffHDDPluggedValue.Name = "nudTurnOffHDDPluggedValue";
            this.nudTurnOffHDDPluggedValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffHDDPluggedValue.TabIndex = 23;
            this.nudTurnOffHDDPluggedValue.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.nudTurnOffHDDPluggedValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffHDDPluggedValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffHDDPluggedValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudTurnOffMonBatteryValue
            // 
            this.nudTurnOffMonBatteryValue.Location = new System.Drawing.Point(520, 97);
            this.nudTurnOffMonBatteryValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffMonBatteryValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTurnOffMonBatteryValue.Name = "nudTurnOffMonBatteryValue";
            this.nudTurnOffMonBatteryValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffMonBatteryValue.TabIndex = 18;
            this.nudTurnOffMonBatteryValue.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudTurnOffMonBatteryValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffMonBatteryValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffMonBatteryValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // nudTurnOffMonPluggedValue
            // 
            this.nudTurnOffMonPluggedValue.Location = new System.Drawing.Point(373, 97);
            this.nudTurnOffMonPluggedValue.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.nudTurnOffMonPluggedValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTurnOffMonPluggedValue.Name = "nudTurnOffMonPluggedValue";
            this.nudTurnOffMonPluggedValue.Size = new System.Drawing.Size(47, 20);
            this.nudTurnOffMonPluggedValue.TabIndex = 17;
            this.nudTurnOffMonPluggedValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudTurnOffMonPluggedValue.ValueChanged += new System.EventHandler(this.numericUpDownValue_ValueChanged);
            this.nudTurnOffMonPluggedValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Numeric_KeyDown);
            this.nudTurnOffMonPluggedValue.Validating += new System.ComponentModel.CancelEventHandler(this.Numeric_Validating);
            // 
            // lbBatteryTimeout
            // 
            this.lbBatteryTimeout.AutoSize = true;
            this.lbBatteryTimeout.Location = new System.Drawing.Point(547, 70);
            this.lbBatteryTimeout.Name = "lbBatteryTimeout";
            this.lbBatteryTimeout.Size = new System.Drawing.Size(106, 13);
            this.lbBatteryTimeout.TabIndex = 295;
            this.lbBatteryTimeout.Text = "Running on Batteries";
            // 
            // lbPluggedInTimeout
            // 
            this.lbPluggedInTimeout.AutoSize = true;
            this.lbPluggedInTimeout.Location = new System.Drawing.Point(414, 69);
            this.lbPluggedInTimeout.Name = "lbPluggedInTimeout";
            this.lbPluggedInTimeout.Size = new System.Drawing.Size(57, 13);
            this.lbPluggedInTimeout.TabIndex = 294;
            this.lbPluggedInTimeout.Text = "Plugged in";
            // 
            // pbPluggedinAction
            // 
            this.pbPluggedinAction.Image = global::Obvilix.Console.MMC.PowerSaveResources.Plug;
            this.pbPluggedinAction.Location = new System.Drawing.Point(373, 55);
            this.pbPluggedinAction.Name = "pbPluggedinAction";
            this.pbPluggedinAction.Size = new System.Drawing.Size(38, 35);
            this.pbPluggedinAction.TabIndex = 292;
            this.pbPluggedinAction.TabStop = false;
            // 
            // pbBatteryAction
            // 
            this.pbBatteryAction.Image = global::Obvilix.Console.MMC.PowerSaveResources.Battery;
            this.pbBatteryAction.Location = new System.Drawing.Point(520, 62);
            this.pbBatteryAction.Name = "pbBatteryAction";
            this.pbBatteryAction.Size = new System.Drawing.Size(26, 31);
            this.pbBatteryAction.TabIndex = 291;
            this.pbBatteryAction.TabStop = false;
            // 
            // lblLow
            // 
            this.lblLow.AutoSize = true;
            this.lblLow.Location = new System.Drawing.Point(173, 160);
            this.lblLow.Name = "lblLow";
            this.lblLow.Size = new System.Drawing.Size(102, 13);
            this.lblLow.TabIndex = 216;
            this.lblLow.Text = "Low User Disruption";
            // 
            // lbSu
            // 
            this.lbSu.AutoSize = true;
            this.lbSu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSu.Location = new System.Drawing.Point(298, 73);
            this.lbSu.Name = "lbSu";
            this.lbSu.Size = new System.Drawing.Size(22, 13);
            this.lbSu.TabIndex = 294;
            this.lbSu.Text = "Su";
            // 
            // cbSu
            // 
            this.cbSu.AutoSize = true;
            this.cbSu.Location = new System.Drawing.Point(302, 92);
            this.cbSu.Name = "cbSu";
            this.cbSu.Size = new System.Drawing.Size(15, 14);
            this.cbSu.TabIndex = 9;
            this.cbSu.UseVisualStyleBackColor = true;
            this.cbSu.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // cbWakeClient
            // 
            this.cbWakeClient.AutoSize = true;
            this.cbWakeClient.Location = new System.Drawing.Point(21, 113);
            this.cbWakeClient.Name = "cbWakeClient";
            this.cbWakeClient.Size = new System.Drawing.Size(485, 17);
            this.cbWakeClient.TabIndex = 295;
            this.cbWakeClient.Text = "Wake up client from this configuration to take effect (wake up for hibernate or st" +
    "andby mode only)";
            this.cbWakeClient.UseVisualStyleBackColor = true;
            this.cbWakeClient.CheckedChanged += new System.EventHandler(this.cbWeekDay_CheckedChanged);
            // 
            // tblLayoutPanelNameStartTime
            // 
            this.tblLayoutPanelNameStartTime.ColumnCount = 2;
            this.tblLayoutPanelNameStartTime.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelNameStartTime.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblLayoutPanelNameStartTime.Controls.Add(this.lblNote, 0, 0);
            this.tblLayoutPanelNameStartTime.Controls.Add(this.lbStartTime, 0, 1);
            this.tblLayoutPanelNameStartTime.Controls.Add(this.txtNote, 1, 0);
            this.tblLayoutPanelNameStartTime.Controls.Add(this.cmbStartTime, 1, 1);
            this.tblLayoutPanelNameStartTime.Location = new System.Drawing.Point(15, 16);
            this.tblLayoutPanelNameStartTime.Name = "tblLayoutPanelNameStartTime";
            this.tblLayoutPanelNameStartTime.RowCount = 2;
            this.tblLayoutPanelNameStartTime.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblLayoutPanelNameStartTime.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblLayoutPanelNameStartTime.Size = new System.Drawing.Size(343, 54);
            this.tblLayoutPanelNameStartTime.TabIndex = 296;
            // 
            // PowerEventDlg
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(888, 561);
            this.Controls.Add(this.lblLow);
            this.Controls.Add(this.tblLayoutPanelNameStartTime);
            this.Controls.Add(this.cbWakeClient);
            this.Controls.Add(this.lbSu);
            this.Controls.Add(this.cbSu);
            this.Controls.Add(this.trackBar);
            this.Controls.Add(this.panAdvSettings);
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
            this.Controls.Add(this.lbDays);
            this.Controls.Add(this.rbShutDown);
            this.Controls.Add(this.lblIncreased);
            this.Controls.Add(this.rbAdvancedSettings);
            this.Controls.Add(this.rbDynamicConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PowerEventDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Power Event";
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.panAdvSettings.ResumeLayout(false);
            this.panAdvSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAdditionalInactivityDef)).EndInit();
            this.panelAdditionalInactivityDef.ResumeLayout(false);
            this.panelAdditionalInactivityDef.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedDiskUtilPercentage)).EndInit();
            this.tblLayoutPanelNetworkActivity.ResumeLayout(false);
            this.tblLayoutPanelNetworkActivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudNetworkSamplingSec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryDiskUtilPercentage)).EndInit();
            this.tblLayoutPanelCPUActivity.ResumeLayout(false);
            this.tblLayoutPanelCPUActivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCPUSamplingSec)).EndInit();
            this.tblLayoutPanelDiskActivity.ResumeLayout(false);
            this.tblLayoutPanelDiskActivity.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDiskUtilSamplingSec)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedCPUPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryNetworkPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBatteryCPUPercentage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPluggedNetworkPercentage)).EndInit();
            this.tblLayoutPanelPwrMgmt.ResumeLayout(false);
            this.tblLayoutPanelPwrMgmt.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffPCBatteryValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffPCPluggedValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffHDDBatteryValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffHDDPluggedValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffMonBatteryValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTurnOffMonPluggedValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPluggedinAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBatteryAction)).EndInit();
            this.tblLayoutPanelNameStartTime.ResumeLayout(false);
            this.tblLayoutPanelNameStartTime.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbSa;
        private System.Windows.Forms.CheckBox cbSa;
        private System.Windows.Forms.Label lbFr;
        private System.Windows.Forms.CheckBox cbFr;
        private System.Windows.Forms.Label lbTh;
        private System.Windows.Forms.CheckBox cbTh;
        private System.Windows.Forms.Label lbWe;
        private System.Windows.Forms.CheckBox cbWe;
        private System.Windows.Forms.Label lbTu;
        private System.Windows.Forms.CheckBox cbTu;
        private System.Windows.Forms.Label lbMo;
        private System.Windows.Forms.CheckBox cbMo;
        private System.Windows.Forms.Label lbDays;
        private System.Windows.Forms.RadioButton rbShutDown;
        private System.Windows.Forms.Label lblIncreased;
        private System.Windows.Forms.TrackBar trackBar;
        private System.Windows.Forms.RadioButton rbAdvancedSettings;
        private System.Windows.Forms.RadioButton rbDynamicConfig;
        private System.Windows.Forms.ComboBox cmbStartTime;
        private System.Windows.Forms.Label lbStartTime;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.TextBox txtNote;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panAdvSettings;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbAfterActivity;
        private System.Windows.Forms.RadioButton rbOnStartup;
        private System.Windows.Forms.Label lbNetworkSampleEvery;
        private System.Windows.Forms.Label lbNetworkSampleSeconds;
        private System.Windows.Forms.NumericUpDown nudNetworkSamplingSec;
        private System.Windows.Forms.Label lbPcnt6;
        private System.Windows.Forms.NumericUpDown nudBatteryNetworkPercentage;
        private System.Windows.Forms.Label lbPcnt3;
        private System.Windows.Forms.NumericUpDown nudPluggedNetworkPercentage;
        private System.Windows.Forms.CheckBox cbDefnInclNetworkUtilization;
        private System.Windows.Forms.Label lbCPUSampleEvery;
        private System.Windows.Forms.Label lbCPUSampleSeconds;
        private System.Windows.Forms.NumericUpDown nudCPUSamplingSec;
        private System.Windows.Forms.Label lbPcnt5;
        private System.Windows.Forms.NumericUpDown nudBatteryCPUPercentage;
        private System.Windows.Forms.Label lbPcnt2;
        private System.Windows.Forms.NumericUpDown nudPluggedCPUPercentage;
        private System.Windows.Forms.CheckBox cbDefnInclCpuUtilization;
        private System.Windows.Forms.Label lbDiskUtilSampleEvery;
        private System.Windows.Forms.Label lbDiskUtilSampleSeconds;
        private System.Windows.Forms.NumericUpDown nudDiskUtilSamplingSec;
        private System.Windows.Forms.Label lbPcnt4;
        private System.Windows.Forms.NumericUpDown nudBatteryDiskUtilPercentage;
        private System.Windows.Forms.Label lbPcnt1;
        private System.Windows.Forms.NumericUpDown nudPluggedDiskUtilPercentage;
        private System.Windows.Forms.CheckBox cbDefnInclDiskUtilization;
        private System.Windows.Forms.CheckBox cbAlternateShutdown;
        private System.Windows.Forms.Label lblMinutes6;
        private System.Windows.Forms.Label lblMinutes5;
        private System.Windows.Forms.Label lblMinutes4;
        private System.Windows.Forms.Label lblMinutes3;
        private System.Windows.Forms.Label lblMinutes2;
        private System.Windows.Forms.Label lblMinutes1;
        private System.Windows.Forms.CheckBox cbTurnOffPC;
        private System.Windows.Forms.CheckBox cbTurnOffHdd;
        private System.Windows.Forms.CheckBox cbTurnOffMonitor;
        private System.Windows.Forms.ComboBox cmbPCPowerOffState;
        private System.Windows.Forms.Label lbPCAfter;
        private System.Windows.Forms.NumericUpDown nudTurnOffPCBatteryValue;
        private System.Windows.Forms.NumericUpDown nudTurnOffPCPluggedValue;
        private System.Windows.Forms.NumericUpDown nudTurnOffHDDBatteryValue;
        private System.Windows.Forms.NumericUpDown nudTurnOffHDDPluggedValue;
        private System.Windows.Forms.NumericUpDown nudTurnOffMonBatteryValue;
        private System.Windows.Forms.NumericUpDown nudTurnOffMonPluggedValue;
        private System.Windows.Forms.Label lbBatteryTimeout;
        private System.Windows.Forms.Label lbPluggedInTimeout;
        private System.Windows.Forms.PictureBox pbPluggedinAction;
        private System.Windows.Forms.PictureBox pbBatteryAction;
        private System.Windows.Forms.Label lblBiginMgmt;
        private System.Windows.Forms.Label lblLow;
        private System.Windows.Forms.Label lbSu;
        private System.Windows.Forms.CheckBox cbSu;
        private System.Windows.Forms.CheckBox cbWakeClient;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelNetworkActivity;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelCPUActivity;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelDiskActivity;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelPwrMgmt;
        private System.Windows.Forms.TableLayoutPanel tblLayoutPanelNameStartTime;
        private System.Windows.Forms.Panel panelAdditionalInactivityDef;
        private System.Windows.Forms.Label lblAdditionalInactivityDefition;
        private System.Windows.Forms.PictureBox picAdditionalInactivityDef;
    }
}
