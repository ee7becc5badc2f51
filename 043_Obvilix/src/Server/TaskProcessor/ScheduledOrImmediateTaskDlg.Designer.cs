using Obvilix.Console.Common;

namespace Obvilix.Server.TaskProcessor
{
    partial class ScheduledOrImmediateTaskDlg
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduledOrImmediateTaskDlg));
            radioOneTime = new System.Windows.Forms.RadioButton();
            dtPickerTime = new System.Windows.Forms.DateTimePicker();
            dtPickerDate = new System.Windows.Forms.DateTimePicker();
            labelOn = new System.Windows.Forms.Label();
            groupBox_Monthly = new System.Windows.Forms.GroupBox();
            dayOfMonth = new System.Windows.Forms.NumericUpDown();
            comboDayOfWeek = new System.Windows.Forms.ComboBox();
            comboWhichWeek = new System.Windows.Forms.ComboBox();
            radioDayOfWeek = new System.Windows.Forms.RadioButton();
            radioDayOfMonth = new System.Windows.Forms.RadioButton();
            checkDec = new System.Windows.Forms.CheckBox();
            checkNov = new System.Windows.Forms.CheckBox();
            checkOct = new System.Windows.Forms.CheckBox();
            checkSep = new System.Windows.Forms.CheckBox();
            checkAug = new System.Windows.Forms.CheckBox();
            checkJul = new System.Windows.Forms.CheckBox();
            checkJun = new System.Windows.Forms.CheckBox();
            checkMay = new System.Windows.Forms.CheckBox();
            checkApr = new System.Windows.Forms.CheckBox();
            checkMar = new System.Windows.Forms.CheckBox();
            checkFeb = new System.Windows.Forms.CheckBox();
            checkJan = new System.Windows.Forms.CheckBox();
            labelTheseMonths = new System.Windows.Forms.Label();
            groupBox_Weekly = new System.Windows.Forms.GroupBox();
            labelWeeklyMessage = new System.Windows.Forms.Label();
            checkSunday = new System.Windows.Forms.CheckBox();
            checkSaturday = new System.Windows.Forms.CheckBox();
            checkFriday = new System.Windows.Forms.CheckBox();
            checkThursday = new System.Windows.Forms.CheckBox();
            checkWednesday = new System.Windows.Forms.CheckBox();
            checkTuesday = new System.Windows.Forms.CheckBox();
            checkMonday = new System.Windows.Forms.CheckBox();
            labelWeeks = new System.Windows.Forms.Label();
            weeklyNumericWeeks = new System.Windows.Forms.NumericUpDown();
            groupBox_Daily = new System.Windows.Forms.GroupBox();
            labelDailyMessage = new System.Windows.Forms.Label();
            labelDays = new System.Windows.Forms.Label();
            dailyNumericDays = new System.Windows.Forms.NumericUpDown();
            panelForGroupBox = new System.Windows.Forms.Panel();
            btnCancel = new System.Windows.Forms.Button();
            btnOk = new System.Windows.Forms.Button();
            panelForOkCancel = new System.Windows.Forms.Panel();
            LinkLabel_HowAddWks = new System.Windows.Forms.LinkLabel();
            checkWakeupAutoWol = new System.Windows.Forms.CheckBox();
            checkWakeupActive = new System.Windows.Forms.CheckBox();
            comboWakeupActiveTime = new System.Windows.Forms.ComboBox();
            numericUpDownActiveTime = new System.Windows.Forms.NumericUpDown();
            groupAdvanceSetting = new System.Windows.Forms.GroupBox();
            labelWakeupActive = new System.Windows.Forms.Label();
            panelSetting = new System.Windows.Forms.Panel();
            radioMonthly = new System.Windows.Forms.RadioButton();
            radioWeekly = new System.Windows.Forms.RadioButton();
            radioDaily = new System.Windows.Forms.RadioButton();
            labelTaskName = new System.Windows.Forms.Label();
            radioNow = new System.Windows.Forms.RadioButton();
            radioScheduled = new System.Windows.Forms.RadioButton();
            groupBox_Monthly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dayOfMonth).BeginInit();
            groupBox_Weekly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)weeklyNumericWeeks).BeginInit();
            groupBox_Daily.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dailyNumericDays).BeginInit();
            panelForGroupBox.SuspendLayout();
            panelForOkCancel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericUpDownActiveTime).BeginInit();
            groupAdvanceSetting.SuspendLayout();
            panelSetting.SuspendLayout();
            SuspendLayout();
            // 
            // radioOneTime
            // 
            resources.ApplyResources(radioOneTime, "radioOneTime");
            radioOneTime.Checked = true;
            radioOneTime.Name = "radioOneTime";
            radioOneTime.TabStop = true;
            radioOneTime.UseVisualStyleBackColor = true;
            radioOneTime.CheckedChanged += radioOneTime_CheckedChanged;
            // 
            // dtPickerTime
            // 
            resources.ApplyResources(dtPickerTime, "dtPickerTime");
            dtPickerTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            dtPickerTime.Name = "dtPickerTime";
            dtPickerTime.ShowUpDown = true;
            // 
            // dtPickerDate
            // 
            resources.ApplyResources(dtPickerDate, "dtPickerDate");
            dtPickerDate.Name = "dtPickerDate";
            // 
            // labelOn
            // 
            resources.ApplyResources(labelOn, "labelOn");
            labelOn.Name = "labelOn";
            // 
            // groupBox_Monthly
            // 
            resources.ApplyResources(groupBox_Monthly, "groupBox_Monthly");
            groupBox_Monthly.Controls.Add(dayOfMonth);
            groupBox_Monthly.Controls.Add(comboDayOfWeek);
            groupBox_Monthly.Controls.Add(comboWhichWeek);
            groupBox_Monthly.Controls.Add(radioDayOfWeek);
            groupBox_Monthly.Controls.Add(radioDayOfMonth);
            groupBox_Monthly.Controls.Add(checkDec);
            groupBox_Monthly.Controls.Add(checkNov);
            groupBox_Monthly.Controls.Add(checkOct);
            groupBox_Monthly.Controls.Add(checkSep);
            groupBox_Monthly.Controls.Add(checkAug);
            groupBox_Monthly.Controls.Add(checkJul);
            groupBox_Monthly.Controls.Add(checkJun);
            groupBox_Monthly.Controls.Add(checkMay);
            groupBox_Monthly.Controls.Add(checkApr);
            groupBox_Monthly.Controls.Add(checkMar);
            groupBox_Monthly.Controls.Add(checkFeb);
            groupBox_Monthly.Controls.Add(checkJan);
            groupBox_Monthly.Controls.Add(labelTheseMonths);
            groupBox_Monthly.Name = "groupBox_Monthly";
            groupBox_Monthly.TabStop = false;
            // 
            // dayOfMonth
            // 
            resources.ApplyResources(dayOfMonth, "dayOfMonth");
            dayOfMonth.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
            dayOfMonth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            dayOfMonth.Name = "dayOfMonth";
            dayOfMonth.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // comboDayOfWeek
            // 
            resources.ApplyResources(comboDayOfWeek, "comboDayOfWeek");
            comboDayOfWeek.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboDayOfWeek.FormattingEnabled = true;
            comboDayOfWeek.Name = "comboDayOfWeek";
            // 
            // comboWhichWeek
            // 
            resources.ApplyResources(comboWhichWeek, "comboWhichWeek");
            comboWhichWeek.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboWhichWeek.FormattingEnabled = true;
            comboWhichWeek.Name = "comboWhichWeek";
            // 
            // radioDayOfWeek
            // 
            resources.ApplyResources(radioDayOfWeek, "radioDayOfWeek");
            radioDayOfWeek.Name = "radioDayOfWeek";
            radioDayOfWeek.TabStop = true;
            radioDayOfWeek.UseVisualStyleBackColor = true;
            radioDayOfWeek.CheckedChanged += radioDayOfWeek_CheckedChanged;
            // 
            // radioDayOfMonth
            // 
            resources.ApplyResources(radioDayOfMonth, "radioDayOfMonth");
            radioDayOfMonth.Checked = true;
            radioDayOfMonth.Name = "radioDayOfMonth";
            radioDayOfMonth.TabStop = true;
            radioDayOfMonth.UseVisualStyleBackColor = true;
            radioDayOfMonth.CheckedChanged += radioDayOfMonth_CheckedChanged;
            // 
            // checkDec
            // 
            resources.ApplyResources(checkDec, "checkDec");
            checkDec.Name = "checkDec";
            checkDec.UseVisualStyleBackColor = true;
            // 
            // checkNov
            // 
            resources.ApplyResources(checkNov, "checkNov");
            checkNov.Name = "checkNov";
            checkNov.UseVisualStyleBackColor = true;
            // 
            // checkOct
            // 
            resources.ApplyResources(checkOct, "checkOct");
            checkOct.Name = "checkOct";
            checkOct.UseVisualStyleBackColor = true;
            // 
            // checkSep
            // 
            resources.ApplyResources(checkSep, "checkSep");
            checkSep.Name = "checkSep";
            checkSep.UseVisualStyleBackColor = true;
            // 
            // checkAug
            // 
            resources.ApplyResources(checkAug, "checkAug");
            checkAug.Name = "checkAug";
            checkAug.UseVisualStyleBackColor = true;
            // 
            // checkJul
            // 
            resources.ApplyResources(checkJul, "checkJul");
            checkJul.Name = "checkJul";
            checkJul.UseVisualStyleBackColor = true;
            // 
            // checkJun
            // 
            resources.ApplyResources(checkJun, "checkJun");
            checkJun.Name = "checkJun";
            checkJun.UseVisualStyleBackColor = true;
            // 
            // checkMay
            // 
            resources.ApplyResources(checkMay, "checkMay");
            checkMay.Name = "checkMay";
            checkMay.UseVisualStyleBackColor = true;
            // 
            // checkApr
            // 
            resources.ApplyResources(checkApr, "checkApr");
            checkApr.Name = "checkApr";
            checkApr.UseVisualStyleBackColor = true;
            // 
            // checkMar
            // 
            resources.ApplyResources(checkMar, "checkMar");
            checkMar.Name = "checkMar";
            checkMar.UseVisualStyleBackColor = true;
            // 
            // checkFeb
            // 
            resources.ApplyResources(checkFeb, "checkFeb");
            checkFeb.Name = "checkFeb";
            checkFeb.UseVisualStyleBackColor = true;
            // 
            // checkJan
            // 
            resources.ApplyResources(checkJan, "checkJan");
            checkJan.Name = "checkJan";
            checkJan.UseVisualStyleBackColor = true;
            // 
            // labelTheseMonths
            // 
            resources.ApplyResources(labelTheseMonths, "labelTheseMonths");
            labelTheseMonths.Name = "labelTheseMonths";
            // 
            // groupBox_Weekly
            // 
            resources.ApplyResources(groupBox_Weekly, "groupBox_Weekly");
            groupBox_Weekly.Controls.Add(labelWeeklyMessage);
            groupBox_Weekly.Controls.Add(checkSunday);
            groupBox_Weekly.Controls.Add(checkSaturday);
            groupBox_Weekly.Controls.Add(checkFriday);
            groupBox_Weekly.Controls.Add(checkThursday);
            groupBox_Weekly.Controls.Add(checkWednesday);
            groupBox_Weekly.Controls.Add(checkTuesday);
            groupBox_Weekly.Controls.Add(checkMonday);
            groupBox_Weekly.Controls.Add(labelWeeks);
            groupBox_Weekly.Controls.Add(weeklyNumericWeeks);
            groupBox_Weekly.Name = "groupBox_Weekly";
            groupBox_Weekly.TabStop = false;
            // 
            // labelWeeklyMessage
            // 
            resources.ApplyResources(labelWeeklyMessage, "labelWeeklyMessage");
            labelWeeklyMessage.Name = "labelWeeklyMessage";
            // 
            // checkSunday
            // 
            resources.ApplyResources(checkSunday, "checkSunday");
            checkSunday.Name = "checkSunday";
            checkSunday.UseVisualStyleBackColor = true;
            // 
            // checkSaturday
            // 
            resources.ApplyResources(checkSaturday, "checkSaturday");
            checkSaturday.Name = "checkSaturday";
            checkSaturday.UseVisualStyleBackColor = true;
            // 
            // checkFriday
            // 
            resources.ApplyResources(checkFriday, "checkFriday");
            checkFriday.Name = "checkFriday";
            checkFriday.UseVisualStyleBackColor = true;
            // 
            // checkThursday
            // 
            resources.ApplyResources(checkThursday, "checkThursday");
            checkThursday.Name = "checkThursday";
            checkThursday.UseVisualStyleBackColor = true;
            // 
            // checkWednesday
            // 
            resources.ApplyResources(checkWednesday, "checkWednesday");
            checkWednesday.Name = "checkWednesday";
            checkWednesday.UseVisualStyleBackColor = true;
            // 
            // checkTuesday
            // 
            resources.ApplyResources(checkTuesday, "checkTuesday");
            checkTuesday.Name = "checkTuesday";
            checkTuesday.UseVisualStyleBackColor = true;
            // 
            // checkMonday
            // 
            resources.ApplyResources(checkMonday, "checkMonday");
            checkMonday.Name = "checkMonday";
            checkMonday.UseVisualStyleBackColor = true;
            // 
            // labelWeeks
            // 
            resources.ApplyResources(labelWeeks, "labelWeeks");
            labelWeeks.Name = "labelWeeks";
            // 
            // weeklyNumericWeeks
            // 
            resources.ApplyResources(weeklyNumericWeeks, "weeklyNumericWeeks");
            weeklyNumericWeeks.Maximum = new decimal(new int[] { 4, 0, 0, 0 });
            weeklyNumericWeeks.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            weeklyNumericWeeks.Name = "weeklyNumericWeeks";
            weeklyNumericWeeks.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // groupBox_Daily
            // 
            resources.ApplyResources(groupBox_Daily, "groupBox_Daily");
            groupBox_Daily.Controls.Add(labelDailyMessage);
            groupBox_Daily.Controls.Add(labelDays);
            groupBox_Daily.Controls.Add(dailyNumericDays);
            groupBox_Daily.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            groupBox_Daily.Name = "groupBox_Daily";
            groupBox_Daily.TabStop = false;
            // 
            // labelDailyMessage
            // 
            resources.ApplyResources(labelDailyMessage, "labelDailyMessage");
            labelDailyMessage.Name = "labelDailyMessage";
            // 
            // labelDays
            // 
            resources.ApplyResources(labelDays, "labelDays");
            labelDays.Name = "labelDays";
            // 
            // dailyNumericDays
            // 
            resources.ApplyResources(dailyNumericDays, "dailyNumericDays");
            dailyNumericDays.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
            dailyNumericDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            dailyNumericDays.Name = "dailyNumericDays";
            dailyNumericDays.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // panelForGroupBox
            // 
            resources.ApplyResources(panelForGroupBox, "panelForGroupBox");
            panelForGroupBox.Controls.Add(groupBox_Monthly);
            panelForGroupBox.Controls.Add(groupBox_Weekly);
            panelForGroupBox.Controls.Add(groupBox_Daily);
            panelForGroupBox.Name = "panelForGroupBox";
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            btnOk.Name = "btnOk";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            // 
            // panelForOkCancel
            // 
            resources.ApplyResources(panelForOkCancel, "panelForOkCancel");
            panelForOkCancel.Controls.Add(LinkLabel_HowAddWks);
            panelForOkCancel.Controls.Add(btnOk);
            panelForOkCancel.Controls.Add(btnCancel);
            panelForOkCancel.Name = "panelForOkCancel";
            // 
            // LinkLabel_HowAddWks
            // 
            resources.ApplyResources(LinkLabel_HowAddWks, "LinkLabel_HowAddWks");
            LinkLabel_HowAddWks.Name = "LinkLabel_HowAddWks";
            LinkLabel_HowAddWks.TabStop = true;
            LinkLabel_HowAddWks.LinkClicked += LinkLabel_HowAddWks_LinkClicked;
            // 
            // checkWakeupAutoWol
            // 
            resources.ApplyResources(checkWakeupAutoWol, "checkWakeupAutoWol");
            checkWakeupAutoWol.Name = "checkWakeupAutoWol";
            checkWakeupAutoWol.UseVisualStyleBackColor = true;
            // 
            // checkWakeupActive
            // 
            resources.ApplyResources(checkWakeupActive, "checkWakeupActive");
            checkWakeupActive.Name = "checkWakeupActive";
            checkWakeupActive.UseVisualStyleBackColor = true;
            checkWakeupActive.CheckedChanged += checkWakeupActive_CheckedChanged;
            // 
            // comboWakeupActiveTime
            // 
            resources.ApplyResources(comboWakeupActiveTime, "comboWakeupActiveTime");
            comboWakeupActiveTime.BackColor = System.Drawing.SystemColors.Window;
            comboWakeupActiveTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboWakeupActiveTime.FormattingEnabled = true;
            comboWakeupActiveTime.Name = "comboWakeupActiveTime";
            comboWakeupActiveTime.SelectedIndexChanged += comboWakeupActiveTime_SelectedIndexChanged;
            // 
            // numericUpDownActiveTime
            // 
            resources.ApplyResources(numericUpDownActiveTime, "numericUpDownActiveTime");
            numericUpDownActiveTime.Name = "numericUpDownActiveTime";
            // 
            // groupAdvanceSetting
            // 
            resources.ApplyResources(groupAdvanceSetting, "groupAdvanceSetting");
            groupAdvanceSetting.Controls.Add(labelWakeupActive);
            groupAdvanceSetting.Controls.Add(checkWakeupAutoWol);
            groupAdvanceSetting.Controls.Add(checkWakeupActive);
            groupAdvanceSetting.Controls.Add(numericUpDownActiveTime);
            groupAdvanceSetting.Controls.Add(comboWakeupActiveTime);
            groupAdvanceSetting.Name = "groupAdvanceSetting";
            groupAdvanceSetting.TabStop = false;
            // 
            // labelWakeupActive
            // 
            resources.ApplyResources(labelWakeupActive, "labelWakeupActive");
            labelWakeupActive.Name = "labelWakeupActive";
            // 
            // panelSetting
            // 
            resources.ApplyResources(panelSetting, "panelSetting");
            panelSetting.Controls.Add(radioMonthly);
            panelSetting.Controls.Add(radioWeekly);
            panelSetting.Controls.Add(radioDaily);
            panelSetting.Controls.Add(panelForGroupBox);
            panelSetting.Controls.Add(radioOneTime);
            panelSetting.Controls.Add(labelOn);
            panelSetting.Controls.Add(dtPickerTime);
            panelSetting.Controls.Add(dtPickerDate);
            panelSetting.Name = "panelSetting";
            // 
            // radioMonthly
            // 
            resources.ApplyResources(radioMonthly, "radioMonthly");
            radioMonthly.Name = "radioMonthly";
            radioMonthly.TabStop = true;
            radioMonthly.UseVisualStyleBackColor = true;
            radioMonthly.CheckedChanged += radioMonthly_CheckedChanged;
            // 
            // radioWeekly
            // 
            resources.ApplyResources(radioWeekly, "radioWeekly");
            radioWeekly.Name = "radioWeekly";
            radioWeekly.TabStop = true;
            radioWeekly.UseVisualStyleBackColor = true;
            radioWeekly.CheckedChanged += radioWeekly_CheckedChanged;
            // 
            // radioDaily
            // 
            resources.ApplyResources(radioDaily, "radioDaily");
            radioDaily.Name = "radioDaily";
            radioDaily.TabStop = true;
            radioDaily.UseVisualStyleBackColor = true;
            radioDaily.CheckedChanged += radioDaily_CheckedChanged;
            // 
            // labelTaskName
            // 
            resources.ApplyResources(labelTaskName, "labelTaskName");
            labelTaskName.Name = "labelTaskName";
            // 
            // radioNow
            // 
            resources.ApplyResources(radioNow, "radioNow");
            radioNow.Name = "radioNow";
            radioNow.TabStop = true;
            radioNow.UseVisualStyleBackColor = true;
            radioNow.CheckedChanged += radioNow_CheckedChanged;
            // 
            // radioScheduled
            // 
            resources.ApplyResources(radioScheduled, "radioScheduled");
            radioScheduled.Name = "radioScheduled";
            radioScheduled.TabStop = true;
            radioScheduled.UseVisualStyleBackColor = true;
            radioScheduled.CheckedChanged += radioScheduled_CheckedChanged;
            // 
            // ScheduledOrImmediateTaskDlg
            // 
            AcceptButton = btnOk;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(radioScheduled);
            Controls.Add(radioNow);
            Controls.Add(labelTaskName);
            Controls.Add(panelSetting);
            Controls.Add(groupAdvanceSetting);
            Controls.Add(panelForOkCancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ScheduledOrImmediateTaskDlg";
            Load += ScheduledOrImmediateTaskDlg_Load;
            groupBox_Monthly.ResumeLayout(false);
            groupBox_Monthly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dayOfMonth).EndInit();
            groupBox_Weekly.ResumeLayout(false);
            groupBox_Weekly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)weeklyNumericWeeks).EndInit();
            groupBox_Daily.ResumeLayout(false);
            groupBox_Daily.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dailyNumericDays).EndInit();
            panelForGroupBox.ResumeLayout(false);
            panelForOkCancel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)numericUpDownActiveTime).EndInit();
            groupAdvanceSetting.ResumeLayout(false);
            groupAdvanceSetting.PerformLayout();
            panelSetting.ResumeLayout(false);
            panelSetting.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }


        #endregion
        private System.Windows.Forms.RadioButton radioOneTime;
        private System.Windows.Forms.DateTimePicker dtPickerTime;
        private System.Windows.Forms.DateTimePicker dtPickerDate;
        private System.Windows.Forms.Label labelOn;
        private System.Windows.Forms.GroupBox groupBox_Monthly;
        private System.Windows.Forms.NumericUpDown dayOfMonth;
        private System.Windows.Forms.ComboBox comboDayOfWeek;
        private System.Windows.Forms.ComboBox comboWhichWeek;
        private System.Windows.Forms.RadioButton radioDayOfWeek;
        private System.Windows.Forms.RadioButton radioDayOfMonth;
        private System.Windows.Forms.CheckBox checkDec;
        private System.Windows.Forms.CheckBox checkNov;
        private System.Windows.Forms.CheckBox checkOct;
        private System.Windows.Forms.CheckBox checkSep;
        private System.Windows.Forms.CheckBox checkAug;
        private System.Windows.Forms.CheckBox checkJul;
        private System.Windows.Forms.CheckBox checkJun;
        private System.Windows.Forms.CheckBox checkMay;
        private System.Windows.Forms.CheckBox checkApr;
        private System.Windows.Forms.CheckBox checkMar;
        private System.Windows.Forms.CheckBox checkFeb;
        private System.Windows.Forms.CheckBox checkJan;
        private System.Windows.Forms.Label labelTheseMonths;
        private System.Windows.Forms.GroupBox groupBox_Daily;
        private System.Windows.Forms.Label labelDays;
        private System.Windows.Forms.NumericUpDown dailyNumericDays;
        private System.Windows.Forms.GroupBox groupBox_Weekly;
        private System.Windows.Forms.CheckBox checkSunday;
        private System.Windows.Forms.CheckBox checkSaturday;
        private System.Windows.Forms.CheckBox checkFriday;
        private System.Windows.Forms.CheckBox checkThursday;
        private System.Windows.Forms.CheckBox checkWednesday;
        private System.Windows.Forms.CheckBox checkTuesday;
        private System.Windows.Forms.CheckBox checkMonday;
        private System.Windows.Forms.Label labelWeeks;
        private System.Windows.Forms.NumericUpDown weeklyNumericWeeks;
        private System.Windows.Forms.Panel panelForGroupBox;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Panel panelForOkCancel;
        private System.Windows.Forms.LinkLabel LinkLabel_HowAddWks;
        private System.Windows.Forms.CheckBox checkWakeupAutoWol;
        private System.Windows.Forms.CheckBox checkWakeupActive;
        private System.Windows.Forms.ComboBox comboWakeupActiveTime;
        private System.Windows.Forms.NumericUpDown numericUpDownActiveTime;
        private System.Windows.Forms.GroupBox groupAdvanceSetting;
        private System.Windows.Forms.Panel panelSetting;
        private System.Windows.Forms.RadioButton radioMonthly;
        private System.Windows.Forms.RadioButton radioWeekly;
        private System.Windows.Forms.RadioButton radioDaily;
        private System.Windows.Forms.Label labelTaskName;
        private System.Windows.Forms.Label labelDailyMessage;
        private System.Windows.Forms.Label labelWeeklyMessage;
        private System.Windows.Forms.RadioButton radioNow;
        private System.Windows.Forms.RadioButton radioScheduled;
        private System.Windows.Forms.Label labelWakeupActive;
    }
}
