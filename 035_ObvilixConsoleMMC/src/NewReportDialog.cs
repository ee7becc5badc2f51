/*
 * Dialog that collects the settings for a new report: its name, a date range, an optional daily
 * time window with weekdays, the report type, workstation groups and output options. The
 * constructor shapes the form for the requested PSReportType. It fills the time combos in 12-hour
 * form when the resource language is "EN" and in 24-hour form otherwise, and it proposes a report
 * name that no existing report uses. Calendar events keep m_dtFrom and m_dtTo current. Leaving a
 * time combo normalizes its text and records an invalid flag. btnOK_Click reads all of this,
 * rejects bad input with a message box, copies the values into m_reportGenArgs and closes with
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Pabo.Calendar;
using System.Globalization;
using System.IO;
using System.Data;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace Obvilix.Console.MMC
{
    public class NewReportDialog : CoreForm
    {
        /// <summary>
        /// Display names of the reports passed to the constructor; default-name generation and the
        /// Generate check both compare against them case-insensitively.
        /// </summary>
        private List<string> m_reportsNameList;
        /// <summary>
        /// End of the report range. It starts as the current time and is replaced by calendar
        /// selections; btnOK_Click sets its time of day before storing it.
        /// </summary>
        private DateTime m_dtTo = System.DateTime.Now;
        /// <summary>
        /// Start of the report range. It starts as the current time, follows calendar selections,
        /// and btnOK_Click truncates it to midnight.
        /// </summary>
        private DateTime m_dtFrom = System.DateTime.Now;
        /// <summary>
        /// Set only in cmbReportType_SelectedIndexChanged; if that handler never runs (the
        /// system-activity layout never fills the combo), it keeps the enum's default value.
        /// </summary>
        PSCustomReportType m_ePSCustomReportType;
        /// <summary>
        /// True when the last text left in cmbStartTime failed IsTimeSpecifiedValid. It stays false
        /// until that combo first loses focus.
        /// </summary>
        bool m_bInvalidStartTimeSpecified;
        /// <summary>
        /// Same as the start flag, for cmbEndTime.
        /// </summary>
        bool m_bInvalidEndTimeSpecified;
        /// <summary>
        /// Arguments object taken from the constructor's ref parameter; btnOK_Click writes the
        /// validated settings into it.
        /// </summary>
        ReportGenerationArgs m_reportGenArgs;
        /// <summary>
        /// Group entries from the caller; FillWorkstationGroup folds them into one combo item per
        /// group name.
        /// </summary>
        List<ConsoleGroupInfo> _ConsoleGroupInfo;
        #region Private Constructor
        /// <summary>
        /// Parameterless constructor that skips InitializeComponent, so every control field would
        /// stay null; the public constructor is the usable one.
        /// </summary>
        private NewReportDialog()
        {
        }
        #endregion

        #region Public Constructor

        /// <summary>
        /// Builds the dialog for one report type: existing reports supply the names to avoid,
        /// psReportType picks layout and title, and consoleGroupInfo fills the group selector.
        /// </summary>
        public NewReportDialog(IEnumerable<ReportInfo> currentConsoleReports, PSReportType psReportType, ref ReportGenerationArgs reportGenArgs, List<ConsoleGroupInfo> consoleGroupInfo)
        {
            // Must run first: every later step reads or sets designer-created controls.
            InitializeComponent();

            // Runs before the layout changes below, and sets lbToday's text before lbTodaysDate is
            // positioned against its right edge.
            SetLocalizedStrings();
            m_reportGenArgs = reportGenArgs;

            string[] sampleAMPM, sampleHourMin;
            // The same "EN" test appears in btnOK_Click and IsTimeSpecifiedValid, so the list
            // format chosen here matches what those methods parse and write.
            if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
            {
                // The outer loop runs AM then PM and the inner loop runs the 24 half-hour slots,
                // giving 48 entries from "12:00 AM" to "11:30 PM" in clock order.
                sampleAMPM = "AM;PM".Split(';');
                sampleHourMin = "12:00;12:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;08:30;09:00;09:30;10:00;10:30;11:00;11:30".Split(';');

                foreach (string strSuffix in sampleAMPM)
                {
                    foreach (string strPrefix in sampleHourMin)
                    {
                        cmbStartTime.Items.Add(strPrefix + " " + strSuffix);
                        cmbEndTime.Items.Add(strPrefix + " " + strSuffix);
                    }
                }
                // SelectedItem must match a list entry exactly, including the space before AM/PM.
                cmbStartTime.SelectedItem = "08:00 AM";
                cmbEndTime.SelectedItem = "05:00 PM";
            }
            else
            {
                // 48 half-hour slots from 00:00 to 23:30, with no suffix.
                sampleHourMin = "00:00;00:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;08:30;09:00;09:30;10:00;10:30;11:00;11:30;12:00;12:30;13:00;13:30;14:00;14:30;15:00;15:30;16:00;16:30;17:00;17:30;18:00;18:30;19:00;19:30;20:00;20:30;21:00;21:30;22:00;22:30;23:00;23:30".Split(';');
                foreach (string time in sampleHourMin)
                {
                    cmbStartTime.Items.Add(time);
                    cmbEndTime.Items.Add(time);
                }
                cmbStartTime.SelectedItem = "08:00";
                cmbEndTime.SelectedItem = "17:00";
            }

            DateTime dt = System.DateTime.Now;
            // Rebuilds the current time from its parts, truncated to whole seconds; only the date
            // part is displayed.
            DateTime datetimeToday = new DateTime(dt.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

            // Shown with the UI culture's long date pattern, not the fixed pattern used for the
            // default name.
            lbTodaysDate.Text = datetimeToday.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern, CultureInfo.CurrentUICulture.DateTimeFormat);

            m_reportsNameList = new List<string>();
            // Only display names are kept; the ReportInfo objects are not retained.
            foreach (ReportInfo reportInfo in currentConsoleReports)
            {
                m_reportsNameList.Add(reportInfo.DisplayName);
            }

            // The system-activity layout hides the report type combo, so it is left unbound there.
            if (psReportType != PSReportType.systemActivity)
            {
                FillReportTypeCombBox(psReportType);
            }

            // The workstation-name column starts checked, and all three column boxes stay disabled
            // until chPerfReport is checked (see chPerfReport_CheckedChanged).
            chWksName.Checked = true;
            chWksName.Enabled = false;
            chWksIP.Enabled = false;
            chWksMAC.Enabled = false;

            // Default name is the current date as yyyy-MM-dd, then " - " and a localized label for
            // the report type.
            string defaultName = System.DateTime.Now.ToString("yyyy-MM-dd");
            if (psReportType == PSReportType.auditOnly)
            {
                this.Text = PowerSaveResourceMgr.GetString("tag_nrd_AuditOnlyReportDlgText");
                defaultName += " - ";
                defaultName += PowerSaveResourceMgr.GetString("tag_nrd_AuditOnly");
                // Audit-only: the browser option takes the hidden power-plan option's place, the
                // buttons move up, and the form shrinks by 30 pixels.
                chOpenInDefaultBrowser.Location = chkIncWinPowPlan.Location;
                chkIncWinPowPlan.Visible = false;
                this.btnOK.Location = new Point(192, 423);
                this.btnCancel.Location = new Point(273, 423);
                this.Height = this.Height - 30;
            }
            else if (psReportType == PSReportType.systemActivity)
            {
                // System activity always includes the detailed report and locks that choice. It
                // hides the type and group selectors, moves the panel up 50 pixels and shrinks the
                // form by 80.
                chPerfReport.Enabled = false;
                chPerfReport.Checked = true;
                this.cmbReportType.Visible = false;
                this.lbReportType.Visible = false;
                this.cmbSelectGroups.Visible = false;
                this.lblSelectGroups.Visible = false;

                chOpenInDefaultBrowser.Location = chkIncWinPowPlan.Location;
                chkIncWinPowPlan.Visible = false;
                this.btnOK.Location = new Point(192, 423);
                this.btnCancel.Location = new Point(273, 423);
                this.panelControls.Top = this.panelControls.Top - 50;
                this.Height = this.Height - 80;

                this.Text = PowerSaveResourceMgr.GetString("tag_nrd_SystemActivityReport");
                defaultName += " - ";
                defaultName += PowerSaveResourceMgr.GetString("tag_nrd_SystemActivityReport");
            }
            else
            {
                this.Text = PowerSaveResourceMgr.GetString("tag_nrd_FullOperationReportDlgText");
                defaultName += " - ";
                defaultName += PowerSaveResourceMgr.GetString("tag_nrd_FullOperation");
            }

            // Adds a counter until the name is unused. If "N" and "N (1)" both exist, the loop
            // tries "N (1)" and then settles on "N (2)"; matching ignores case.
            string tmpDefaultName = defaultName;
            int i = 1;
            while (IsReportNameExists(tmpDefaultName))
            {
                tmpDefaultName = defaultName + " (" + i.ToString() + ")";
                ++i;
            }
            defaultName = tmpDefaultName;
            txtReportName.Text = defaultName;
            // Both calendars open on today, matching the initial values of m_dtFrom and m_dtTo.
            calenderFrom.SelectDate(System.DateTime.Now);
            calenderTo.SelectDate(System.DateTime.Now);
            txtReportName.SelectAll();

            // Brings the time and weekday controls into line with the initial state of
            // chReportOnEventsBetween.
            EnableReportEventControls(chReportOnEventsBetween.Checked);
            // With the combo unbound (system activity) it has no items, so only the scrollbar
            // width is applied.
            SetDropDownWidth(cmbReportType);
            // Must be assigned before FillWorkstationGroup, which iterates it.
            _ConsoleGroupInfo = consoleGroupInfo;
            FillWorkstationGroup();
        }
        #endregion

        /// <summary>
        /// Adds one CustomGroupComboBoxItem per distinct GroupName to the checked combo; each item
        /// carries every ConsoleGroupInfo that shares that name.
        /// </summary>
        private void FillWorkstationGroup()
        {
            // Prompt text shown in the combo until groups are checked.
            cmbSelectGroups.Text = PowerSaveResourceMgr.GetString("tag_Report_SelectWorkgroups");

            Dictionary<string, List<ConsoleGroupInfo>> consoleGroupInfoCollection = new Dictionary<string, List<ConsoleGroupInfo>>();
            foreach (ConsoleGroupInfo groupInfo in _ConsoleGroupInfo)
            {
                // Keys use the dictionary's default, case-sensitive string comparison, so names
                // differing only in case become separate items.
                if (consoleGroupInfoCollection.ContainsKey(groupInfo.GroupName))
                {
                    consoleGroupInfoCollection[groupInfo.GroupName].Add(groupInfo);
                }
                else
                {
                    consoleGroupInfoCollection.Add(groupInfo.GroupName, new List<ConsoleGroupInfo>() { groupInfo });
                }
            }

            foreach (string groupName in consoleGroupInfoCollection.Keys)
            {
                CustomGroupComboBoxItem item = new CustomGroupComboBoxItem();
                item.GroupName = groupName;
                item.ConsoleGroupsInfo = consoleGroupInfoCollection[groupName];

                cmbSelectGroups.Items.Add(item);
            }
        }

        /// <summary>
        /// Binds the report type combo to a two-column DataTable with five rows. The display column
        /// holds localized text; the value column holds fixed keys that
        /// cmbReportType_SelectedIndexChanged and btnOK_Click compare against.
        /// </summary>
        private void FillReportTypeCombBox(PSReportType psReportType)
        {
            // The binding is cleared first because the Items collection of a data-bound ComboBox
            // cannot be cleared directly.
            cmbReportType.DataSource = null;
            cmbReportType.Items.Clear();

            DataTable reportTypeDataTable = new DataTable();
            DataRow dr = null;

            reportTypeDataTable.Columns.Add("ReportTypeComboDisplayText");
            reportTypeDataTable.Columns.Add("ReportTypeComboValueText");

            dr = reportTypeDataTable.NewRow();
            dr["ReportTypeComboDisplayText"] = PowerSaveResourceMgr.GetString("tag_nrd_SavingsByEnergy");
            dr["ReportTypeComboValueText"] = "SavingByEnergy";
            reportTypeDataTable.Rows.Add(dr);


            dr = reportTypeDataTable.NewRow();
            dr["ReportTypeComboDisplayText"] = PowerSaveResourceMgr.GetString("tag_nrd_SavingsByWorkstation");
            dr["ReportTypeComboValueText"] = "SavingByWorkstation";
            reportTypeDataTable.Rows.Add(dr);

            dr = reportTypeDataTable.NewRow();
            dr["ReportTypeComboDisplayText"] = PowerSaveResourceMgr.GetString("tag_nrd_SavingsByPowerPlan");
            dr["ReportTypeComboValueText"] = "SavingByPowerPlan";
            reportTypeDataTable.Rows.Add(dr);

            // Audit-only reports use different resource keys for the top/bottom labels; the value
            // keys stay the same, so the selection logic is unaffected.
            string topDisplayTxt = "tag_nrd_SavingsByTop25Workstation";
            string bottomDisplayTxt = "tag_nrd_SavingsByBottom25Workstation";
            if (psReportType == PSReportType.auditOnly)
            {
                topDisplayTxt = "tag_nrd_aor_SavingsByTop25Workstation";
                bottomDisplayTxt = "tag_nrd_aor_SavingsByBottom25Workstation";
            }

            dr = reportTypeDataTable.NewRow();
            dr["ReportTypeComboDisplayText"] = PowerSaveResourceMgr.GetString(topDisplayTxt);
            dr["ReportTypeComboValueText"] = "SavingByTop25Workstation";
            reportTypeDataTable.Rows.Add(dr);


            dr = reportTypeDataTable.NewRow();
            dr["ReportTypeComboDisplayText"] = PowerSaveResourceMgr.GetString(bottomDisplayTxt);
            dr["ReportTypeComboValueText"] = "SavingByBottom25Workstation";
            reportTypeDataTable.Rows.Add(dr);

            // DisplayMember and ValueMember pick which DataTable columns supply the visible text
            // and SelectedValue.
            cmbReportType.DataSource = reportTypeDataTable;
            cmbReportType.DisplayMember = "ReportTypeComboDisplayText";
            cmbReportType.ValueMember = "ReportTypeComboValueText";

            if (cmbReportType.Items.Count > 0)
            {
                // SavingByEnergy matches none of the named branches in
                // cmbReportType_SelectedIndexChanged, so it maps to customConsumptionProfile.
                cmbReportType.SelectedValue = "SavingByEnergy";
            }
        }

        /// <summary>
        /// Localize the strings based on the default dictionary.
        /// </summary>
        private void SetLocalizedStrings()
        {
            lbToday.Text = PowerSaveResourceMgr.GetString("tag_nrd_TodayLabelText");
            lbReportName.Text = PowerSaveResourceMgr.GetString("tag_nrd_ReportNameLabelText");
            lbReportType.Text = PowerSaveResourceMgr.GetString("tag_nrd_ReportTypeLabelText");
            lbFrom.Text = PowerSaveResourceMgr.GetString("tag_nrd_From");
            lbTo.Text = PowerSaveResourceMgr.GetString("tag_nrd_To");
            chReportOnEventsBetween.Text = PowerSaveResourceMgr.GetString("tag_nrd_ReportOnEventCheckBoxText");
            lbStartTime.Text = PowerSaveResourceMgr.GetString("tag_nrd_StartTimeLabelText");
            lbStopTime.Text = PowerSaveResourceMgr.GetString("tag_nrd_StopTimeLabelText");
            lbOnTheseDays.Text = PowerSaveResourceMgr.GetString("tag_nrd_OnTheseDaysLabelText");
            lbSu.Text = PowerSaveResourceMgr.GetString("tag_Sunday");
            lbMo.Text = PowerSaveResourceMgr.GetString("tag_Monday");
            lbTu.Text = PowerSaveResourceMgr.GetString("tag_Tuesday");
            lbWe.Text = PowerSaveResourceMgr.GetString("tag_Wednesday");
            lbTh.Text = PowerSaveResourceMgr.GetString("tag_Thursday");
            lbFr.Text = PowerSaveResourceMgr.GetString("tag_Friday");
            lbSa.Text = PowerSaveResourceMgr.GetString("tag_Saturday");
            chPerfReport.Text = PowerSaveResourceMgr.GetString("tag_nrd_PerCheckBoxText");
            chWksName.Text = PowerSaveResourceMgr.GetString("tag_nrd_WksNameCheckBoxText");
            chWksIP.Text = PowerSaveResourceMgr.GetString("tag_nrd_WksIPAddCheckBoxText");
            chWksMAC.Text = PowerSaveResourceMgr.GetString("tag_nrd_WksMACAddCheckBoxText");
            chOpenInDefaultBrowser.Text = PowerSaveResourceMgr.GetString("tag_nrd_OpenBrowserCheckBoxText");
            chkIncWinPowPlan.Text = PowerSaveResourceMgr.GetString("tag_nrd_IncWinPowPlanCheckBoxText");
            btnOK.Text = PowerSaveResourceMgr.GetString("tag_nrd_GenerateButtonText");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
            lblSelectGroups.Text = PowerSaveResourceMgr.GetString("tag_Report_SelectGroups");

            // Places the date label 2 pixels past the localized "today" label, whose width depends
            // on the translation.
            lbTodaysDate.Left = lbToday.Right + 2;
        }

        /// <summary>
        /// Enables or disables the two time combos and the seven weekday boxes together; the
        /// weekday labels stay enabled.
        /// </summary>
        private void EnableReportEventControls(bool bEnabled)
        {
            cmbStartTime.Enabled = bEnabled;
            cmbEndTime.Enabled = bEnabled;
            chSunday.Enabled = bEnabled;
            chMonday.Enabled = bEnabled;
            chTueday.Enabled = bEnabled;
            chWedday.Enabled = bEnabled;
            chThursday.Enabled = bEnabled;
            chFriday.Enabled = bEnabled;
            chSaturday.Enabled = bEnabled;
        }

        /// <summary>
        /// The designer also sets btnCancel.DialogResult to Cancel, so the caller sees Cancel when
        /// this closes the form.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Linear scan of m_reportsNameList with current-culture, case-insensitive matching; an
        /// empty list gives false.
        /// </summary>
        private bool IsReportNameExists(string i_strReportName)
        {
            bool bFound = false;
            foreach (string reportInfo in m_reportsNameList)
            {
                if (reportInfo.Equals(i_strReportName, StringComparison.CurrentCultureIgnoreCase))
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }

        /// <summary>
        /// Generate button click, check validation of input, if correct
        /// fill the report generation arguments and close the dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Trimmed, so a name of only spaces counts as empty.
            string strTemp = txtReportName.Text.Trim();
            if (strTemp == null || strTemp == string.Empty)
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_EnterReptName"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                txtReportName.Focus();
                return;
            }

            // Tests the untrimmed text from the box, not strTemp.
            if (IsFileNameContainsInvalidChar())
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_ReportNameHasBadChar"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Duplicate check on the trimmed name against the existing reports.
            if (m_reportsNameList.Count > 0 && IsReportNameExists(strTemp))
            {
                string strMsg = string.Format(PowerSaveResourceMgr.GetString("tag_ReportNameExistsAlready"), strTemp);
                MessageBox.Show(this, strMsg, PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                txtReportName.Focus();
                txtReportName.SelectAll();
                return;
            }

            // The range starts at midnight of the chosen start day.
            m_dtFrom = new DateTime(m_dtFrom.Year, m_dtFrom.Month, m_dtFrom.Day, 0, 0, 0);

            // Only the calendar dates are compared here; times are set below.
            if (m_dtTo.Date < m_dtFrom.Date)
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_EndBeforeStartError"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            DateTime dt = System.DateTime.Now;

            // End time depends on the chosen end day. Today becomes the current time, an earlier
            // day becomes 23:59:59, and a future day is rejected.
            if (dt.Date == m_dtTo.Date)
            {
                m_dtTo = new DateTime(m_dtTo.Year, m_dtTo.Month, m_dtTo.Day, dt.Hour, dt.Minute, dt.Second);
            }
            else if (dt.Date > m_dtTo.Date)
            {
                m_dtTo = new DateTime(m_dtTo.Year, m_dtTo.Month, m_dtTo.Day, 23, 59, 59);
            }
            else
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_EndDateError"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The checks below apply only when the daily time window is enabled.
            if (chReportOnEventsBetween.Checked)
            {
                // These flags come from the Leave handlers, which run IsTimeSpecifiedValid on the
                // typed text.
                if (m_bInvalidStartTimeSpecified)
                {
                    MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_InvalidStartTimeMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                if (m_bInvalidEndTimeSpecified)
                {
                    MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_InvalidEndTimeMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // Reads the hour from characters 0–1 and minutes from 3–4. The text must have the
                // "HH:MM" shape that every list entry and every string written by
                // IsTimeSpecifiedValid has.
                int nStartHour = int.Parse(cmbStartTime.Text.Substring(0, 2));
                int nStartMinutes = int.Parse(cmbStartTime.Text.Substring(3, 2));
                int nEndHour = int.Parse(cmbEndTime.Text.Substring(0, 2));
                int nEndMinutes = int.Parse(cmbEndTime.Text.Substring(3, 2));

                // Converts 12-hour text to 0–23: "05:00 PM" gives 17, "12:30 AM" gives 0, and
                // "12:00 PM" stays 12.
                if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (cmbStartTime.Text.Contains("PM") && nStartHour < 12)
                    {
                        nStartHour += 12;
                    }
                    else if (cmbStartTime.Text.Contains("AM") && nStartHour == 12)
                    {
                        nStartHour -= 12;
                    }

                    if (cmbEndTime.Text.Contains("PM") && nEndHour < 12)
                    {
                        nEndHour += 12;
                    }
                    else if (cmbEndTime.Text.Contains("AM") && nEndHour == 12)
                    {
                        nEndHour -= 12;
                    }
                }

                // The start-before-end rule applies only when both ends fall on the same day. For
                // example, 09:30 to 09:30 on one day is rejected because the minutes are not
                // strictly increasing.
                if (m_dtFrom.ToLongDateString().Equals(m_dtTo.ToLongDateString()))
                {
                    if (nStartHour > nEndHour)
                    {
                        MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_InvalidTimeDiffMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    if (nStartHour == nEndHour)
                    {
                        if (nStartMinutes >= nEndMinutes)
                        {
                            MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_InvalidTimeDiffMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }
                    }
                }

                // Stored as times of day; the AM/PM text is not kept here.
                m_reportGenArgs.m_startTime = new TimeSpan(nStartHour, nStartMinutes, 0);
                m_reportGenArgs.m_endTime = new TimeSpan(nEndHour, nEndMinutes, 0);

                // strDays collects the DayOfWeek numbers of the checked boxes (0 = Sunday … 6 =
                // Saturday); strDaysDisplay collects the matching localized labels.
                string strDays = "";
                string strDaysDisplay = "";

                if (chSunday.Checked)
                {
                    strDays += "0";
                    strDaysDisplay += lbSu.Text + ", ";
                }

                if (chMonday.Checked)
                {
                    strDays += "1";
                    strDaysDisplay += lbMo.Text + ", ";
                }

                if (chTueday.Checked)
                {
                    strDays += "2";
                    strDaysDisplay += lbTu.Text + ", ";
                }

                if (chWedday.Checked)
                {
                    strDays += "3";
                    strDaysDisplay += lbWe.Text + ", ";
                }

                if (chThursday.Checked)
                {
                    strDays += "4";
                    strDaysDisplay += lbTh.Text + ", ";
                }

                if (chFriday.Checked)
                {
                    strDays += "5";
                    strDaysDisplay += lbFr.Text + ", ";
                }

                if (chSaturday.Checked)
                {
                    strDays += "6";
                    strDaysDisplay += lbSa.Text + ", ";
                }

                if (string.IsNullOrEmpty(strDays))
                {
                    MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_SelectWeekDayErrorMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // Drops the trailing ", " and wraps the list. Monday and Friday give strDays "15"
                // and a display of " ( Mo-label, Fr-label )".
                strDaysDisplay = strDaysDisplay.Substring(0, strDaysDisplay.Length - 2);
                strDaysDisplay = " ( " + strDaysDisplay + " )";
                m_reportGenArgs.m_csReportWeekDays = strDays;

                var strCsReportTimespanAndWeekdays = "";
                // Builds a readable summary: comma, start text, localized separator, end text,
                // then the weekday list.
                strCsReportTimespanAndWeekdays = ", " + cmbStartTime.Text + " " + PowerSaveResourceMgr.GetString("tag_nrd_DateTimeSeparator") + " " + cmbEndTime.Text;
                m_reportGenArgs.m_csReportTimespanAndWeekdays = strCsReportTimespanAndWeekdays + strDaysDisplay;

                // For ranges under six whole days, at least one date in the range must fall on a
                // checked weekday. With six or more whole days the range covers seven calendar
                // dates, so every weekday appears.
                TimeSpan ts = m_dtTo - m_dtFrom;
                if (ts.Days < 6)
                {
                    bool bFoundWeekDay = false;
                    // iterDate starts at midnight and steps by a day; it still reaches the end
                    // date because m_dtTo is at or after that day's midnight.
                    for (DateTime iterDate = m_dtFrom; iterDate <= m_dtTo; iterDate = iterDate.AddDays(1))
                    {
                        if (m_reportGenArgs.m_csReportWeekDays.Contains(((int)iterDate.DayOfWeek).ToString()))
                        {
                            bFoundWeekDay = true;
                            break;
                        }
                    }

                    if (!bFoundWeekDay)
                    {
                        MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_WeekDayStartEndTimeErrorMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                }
            }

            // A workstation-group report needs at least one group checked; the checked combo's
            // items are flattened by GetSelectedGroupsInfo.
            if (cmbReportType.SelectedValue != null && cmbReportType.SelectedValue.ToString().Equals("SavingByWorkstation"))
            {
                List<ConsoleGroupInfo> _consoleGroupInfo = GetSelectedGroupsInfo;

                if (_consoleGroupInfo == null || _consoleGroupInfo.Count == 0)
                {
                    MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_SelectCustomGroupErrorMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }

            // A detailed report needs at least one identifying column: name, IP or MAC.
            if (chPerfReport.Checked && !chWksName.Checked && !chWksIP.Checked && !chWksMAC.Checked)
            {
                MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_nrd_IncludePerfomenceErrorMsg"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Reached only after every check above passed; the checkbox values are copied as they
            // are.
            m_reportGenArgs.m_bIncludeDetailedReport = chPerfReport.Checked;
            m_reportGenArgs.m_bIncludeWksName = chWksName.Checked;
            m_reportGenArgs.m_bIncludeWksIpAddress = chWksIP.Checked;
            m_reportGenArgs.m_bIncludeWksMACAddress = chWksMAC.Checked;
            m_reportGenArgs.m_bOpenInDefaultBrowser = chOpenInDefaultBrowser.Checked;
            m_reportGenArgs.m_bReportOnEventsBetween = chReportOnEventsBetween.Checked;
            m_reportGenArgs.m_bIncludeWinPowerPlan = chkIncWinPowPlan.Checked;
            m_reportGenArgs.m_dtFrom = m_dtFrom;
            m_reportGenArgs.m_dtTo = m_dtTo;
            m_reportGenArgs.m_ePSCustomReportType = m_ePSCustomReportType;
            // Uses the trimmed name, the same value that was validated above.
            m_reportGenArgs.m_reportName = ReportName;

            // Setting DialogResult before Close tells the caller the arguments were filled.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Report name as entered, with surrounding whitespace removed.
        /// </summary>
        public string ReportName
        {
            get
            {
                return txtReportName.Text.Trim();
            }
        }

        /// <summary>
        /// Builds a new list on each read, concatenating the ConsoleGroupInfo lists of every
        /// checked group item; no checked items gives an empty list.
        /// </summary>
        public List<ConsoleGroupInfo> GetSelectedGroupsInfo
        {
            get
            {
                List<ConsoleGroupInfo> _consoleGroupInfo = new List<ConsoleGroupInfo>();
                foreach (object item in cmbSelectGroups.CheckedItems)
                {
                    if (item != null)
                    {
                        // The items come from FillWorkstationGroup, so each is a
                        // CustomGroupComboBoxItem.
                        CustomGroupComboBoxItem _cmbItem = item as CustomGroupComboBoxItem;
                        _consoleGroupInfo.AddRange(_cmbItem.ConsoleGroupsInfo);
                    }
                }
                return _consoleGroupInfo;
            }
        }

        private void reportName_TextChanged(object sender, EventArgs e)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            MessageBox.Show(this, PowerSaveResourceMgr.GetString("tag_ReportNameHasBadChar"), PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);

        }

        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The column checkboxes follow chPerfReport's enabled state; their checked state is left
        /// as it was.
        /// </summary>
        private void chPerfReport_CheckedChanged(object sender, EventArgs e)
        {
            bool bEnabled = chPerfReport.Checked;
            chWksName.Enabled = bEnabled;
            chWksIP.Enabled = bEnabled;
            chWksMAC.Enabled = bEnabled;
        }

        /// <summary>
        /// Resets the shared controls first, then applies the rules for the newly selected type.
        /// Resetting chPerfReport.Checked to false can raise chPerfReport_CheckedChanged, which
        /// disables the column checkboxes.
        /// </summary>
        private void cmbReportType_SelectedIndexChanged(object sender, EventArgs e)
        {
            chPerfReport.Enabled = true;
            chPerfReport.Checked = false;
            cmbSelectGroups.Enabled = false;

            if (cmbReportType.SelectedValue.ToString().Equals("SavingByPowerPlan"))
            {
                m_ePSCustomReportType = PSCustomReportType.customPolicy;
            }
            else if (cmbReportType.SelectedValue.ToString().Equals("SavingByWorkstation"))
            {
                // Only the workstation-group type enables the group selector; btnOK_Click requires
                // a checked group for this type.
                cmbSelectGroups.Enabled = true;
                m_ePSCustomReportType = PSCustomReportType.customWorkstationGroup;
            }
            else if (cmbReportType.SelectedValue.ToString().Equals("SavingByTop25Workstation"))
            {
                // Top and bottom lists force the detailed report on and lock it.
                m_ePSCustomReportType = PSCustomReportType.customTopPowerSavers;
                chPerfReport.Enabled = false;
                chPerfReport.Checked = true;
            }
            else if (cmbReportType.SelectedValue.ToString().Equals("SavingByBottom25Workstation"))
            {
                m_ePSCustomReportType = PSCustomReportType.customBottomPowerSavers;
                chPerfReport.Enabled = false;
                chPerfReport.Checked = true;
            }
            else
            {
                // The fallback branch; it is also reached by the SavingByEnergy value.
                m_ePSCustomReportType = PSCustomReportType.customConsumptionProfile;
            }
        }

        /// <summary>
        /// true marks this as the start time; that choice decides which combo gets rewritten and
        /// how a bare hour is given AM or PM.
        /// </summary>
        private void cmbStartTime_Leave(object sender, EventArgs e)
        {
            m_bInvalidStartTimeSpecified = !IsTimeSpecifiedValid(cmbStartTime.Text, true);
        }

        /// <summary>
        /// false marks this as the end time, so a bare hour without a suffix defaults to PM.
        /// </summary>
        private void cmbEndTime_Leave(object sender, EventArgs e)
        {
            m_bInvalidEndTimeSpecified = !IsTimeSpecifiedValid(cmbEndTime.Text, false);
        }

        /// <summary>
        /// Called with one-character strings, for which it is true exactly for the digits 0–9.
        /// </summary>
        private bool IsNumeric(string text)
        {
            string strCheck = "0123456789";
            return strCheck.Contains(text);
        }

        /// <summary>
        /// True for a single ASCII letter or ':'; these characters go into the suffix buffer.
        /// </summary>
        private bool IsCharacter(string text)
        {
            string strCheck = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ:";
            return strCheck.Contains(text);
        }

        /// <summary>
        /// This function valids and auto corrects the time specified
        /// Example:
        /// 0205pm ==> 02:05 PM
        /// 1103pm ==> 11:03 PM
        /// 0930 ==> 09:30 AM
        /// 0930pm ==> 09:30 PM
        /// 12:45a ==> 12:45AM
        /// 444pm ==> 04:44 PM
        /// 1400 ==> 02:00 PM unless in .NET region format
        /// 
        /// </summary>
        /// <param name="csTimeSpecified"></param>
        /// <returns></returns>
        private bool IsTimeSpecifiedValid(string csTimeSpecified, bool bStartTime)
        {
            bool bRetVal = false;
            try
            {
                if (!string.IsNullOrEmpty(csTimeSpecified))
                {
                    string strHr = "";
                    string strMin = "";
                    string strAmPm = "";
                    string strTime = "";
                    // Each digit goes to the hour buffer until a ':' appears and to the minute
                    // buffer after it; letters and ':' go to strTime, and any other character is
                    // dropped. For "4:5p": hour "4", minute "5", strTime ":p".
                    char[] arInputTimeChar = csTimeSpecified.ToCharArray();

                    bool bMinSpecified = false;
                    for (int nLen = 0; nLen < arInputTimeChar.Length; ++nLen)
                    {
                        string strCurChar = arInputTimeChar[nLen].ToString();

                        if (IsNumeric(strCurChar))
                        {
                            if (bMinSpecified)
                            {
                                strMin += strCurChar;
                            }
                            else
                            {
                                strHr += strCurChar;
                            }
                        }
                        if (IsCharacter(strCurChar))
                        {
                            if (strCurChar.Equals(":"))
                            {
                                bMinSpecified = true;
                            }
                            strTime += strCurChar;
                        }
                    }

                    // Joins hour and minute digits into one run, padding a single minute digit on
                    // the left. "4:5p" becomes "405", which is later read as 4:05.
                    strAmPm = strHr;
                    if (bMinSpecified && strMin.Length != 0)
                    {
                        if (strMin.Length == 1)
                        {
                            strAmPm += "0";
                        }
                        strAmPm += strMin;
                    }

                    //
                    // Extract valid hour and minutes
                    //
                    int nHr;
                    int nMin = 0;
                    string strAmOrPm = "";
                    // The suffix comes from any 'a' or 'p' among the letters typed; with neither,
                    // it is decided later.
                    if (strTime.Contains("a") || strTime.Contains("A"))
                    {
                        strAmOrPm = "AM";
                    }
                    else if (strTime.Contains("p") || strTime.Contains("P"))
                    {
                        strAmOrPm = "PM";
                    }

                    //
                    // If hour entered is 4+ chars then assume first 2 for hours
                    // next 2 for minutes and all chars after that are bogus ignore
                    // 
                    if (strAmPm.Length >= 4)
                    {
                        nHr = int.Parse(strAmPm.Substring(0, 2));
                        nMin = int.Parse(strAmPm.Substring(2, 2));
                    }
                    else if (strAmPm.Length == 3)
                    {
                        nHr = int.Parse(strAmPm.Substring(0, 1));
                        nMin = int.Parse(strAmPm.Substring(1, 2));
                    }
                    else if (strAmPm.Length == 2)
                    {
                        nHr = int.Parse(strAmPm.Substring(0, 2));
                    }
                    else if (strAmPm.Length == 1)
                    {
                        nHr = int.Parse(strAmPm.Substring(0, 1));
                    }
                    else
                    {
                        // No digits at all gives 12 AM in the EN branch; the non-EN branch clears
                        // the suffix, giving "12:00".
                        nHr = 12;
                        strAmOrPm = "AM";
                    }

                    //
                    // If hour is more than 12 then it is PM hour 
                    // Convert them to 12 hour format
                    // If hour is 24 then convert to 12AM
                    //
                    if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Hours 13–23 become PM and 24 becomes AM; subtracting 12 leaves 1–12.
                        // "1400" becomes 02:00 PM, and above 24 returns false without changing the
                        // text.
                        if (nHr > 12)
                        {
                            if (nHr > 24)
                            {
                                return bRetVal;
                            }
                            else if (nHr == 24)
                            {
                                strAmOrPm = "AM";
                            }
                            else
                            {
                                strAmOrPm = "PM";
                            }
                            nHr -= 12;
                        }
                        else if (string.IsNullOrEmpty(strAmOrPm))
                        {
                            // With no suffix typed, only a start time of 8–11 becomes AM;
                            // everything else becomes PM. As a start, "0930" becomes 09:30 AM; as
                            // an end, it becomes 09:30 PM.
                            if (bStartTime && nHr > 7 && nHr < 12)
                            {
                                strAmOrPm = "AM";
                            }
                            else
                            {
                                strAmOrPm = "PM";
                            }
                        }
                        // Hour 0 is shown as 12 AM, even if PM was chosen above.
                        if (nHr == 0)
                        {
                            nHr = 12;
                            strAmOrPm = "AM";
                        }
                    }
                    else
                    {
                        // 24-hour form drops any suffix; 24 wraps to 0, and above 24 returns
                        // false.
                        strAmOrPm = "";
                        if (nHr > 24)
                        {
                            return bRetVal;
                        }
                        else if (nHr == 24)
                        {
                            nHr = 0;
                        }
                    }
                    //
                    // Update the UI based on the NN:SNN where NN could have 12:59
                    // max.
                    //
                    if (nMin < 60)
                    {
                        if (bStartTime)
                        {
                            cmbStartTime.Text = nHr.ToString().PadLeft(2, '0') + ":" + nMin.ToString().PadLeft(2, '0') + " " + strAmOrPm;
                        }
                        else
                        {
                            cmbEndTime.Text = nHr.ToString().PadLeft(2, '0') + ":" + nMin.ToString().PadLeft(2, '0') + " " + strAmOrPm;
                        }
                        bRetVal = true;
                    }
                }
            }
            catch
            {
            }
            // False for empty input, out-of-range values or any exception caught above; in those
            // cases the combo text is left as typed.
            return bRetVal;
        }

        /// <summary>
        /// Moves m_dtFrom by the month step the calendar reports and reselects it. Across a year
        /// boundary the year difference is used as the step: January back to the prior December
        /// gives -1, applied as one month back.
        /// </summary>
        private void calenderFrom_MonthChanged(object sender, MonthChangedEventArgs e)
        {
            int nMonthDiff = e.Year - m_dtFrom.Year;
            if (nMonthDiff == 0)
            {
                nMonthDiff = e.Month - m_dtFrom.Month;
            }

            if (nMonthDiff != 0)
            {
                // AddMonths keeps the day where possible and clamps it to the month's end, for
                // example the 31st into a 30-day month.
                m_dtFrom = m_dtFrom.AddMonths(nMonthDiff);
                calenderFrom.SelectDate(m_dtFrom);
            }
        }

        private void calenderFrom_DaySelected(object sender, DaySelectedEventArgs e)
        {
            // Takes the first selected day (single-selection mode is set in the designer) and
            // re-parses its string form with the current culture.
            m_dtFrom = DateTime.Parse(e.Days[0].ToString());
        }

        private void calenderTo_DaySelected(object sender, DaySelectedEventArgs e)
        {
            // Same as the start handler, for the end date.
            m_dtTo = DateTime.Parse(e.Days[0].ToString());
        }

        /// <summary>
        /// Mirrors calenderFrom_MonthChanged for m_dtTo.
        /// </summary>
        private void calenderTo_MonthChanged(object sender, MonthChangedEventArgs e)
        {
            int nMonthDiff = e.Year - m_dtTo.Year;
            if (nMonthDiff == 0)
            {
                nMonthDiff = e.Month - m_dtTo.Month;
            }

            if (nMonthDiff != 0)
            {
                m_dtTo = m_dtTo.AddMonths(nMonthDiff);
                calenderTo.SelectDate(m_dtTo);
            }
        }

        /// <summary>
        /// if ReportOnEventsBetween is checked, then enable the other controls
        /// if it is unchecked then disable the other controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chReportOnEventsBetween_CheckedChanged(object sender, EventArgs e)
        {
            // Enables the time window and weekday controls only while the box is checked.
            EnableReportEventControls(chReportOnEventsBetween.Checked);
        }

        private void txtReportName_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Function to check if any invalid character in file name
        /// </summary>
        /// <returns></returns>
        private bool IsFileNameContainsInvalidChar()
        {
            // An empty name gives false; btnOK_Click has already rejected an empty name.
            string reportName = txtReportName.Text;
            if (string.IsNullOrEmpty(reportName))
            {
                return false;
            }
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Rejects a leading '.' as well as any character that Path.GetInvalidFileNameChars
            // lists.
            if (txtReportName.Text.IndexOf('.') == 0 || txtReportName.Text.IndexOfAny(invalidFileNameChars) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Widens the drop-down to fit the longest report type label, measured in the given combo's
        /// font. The labels are always read from cmbReportType's DataTable, whichever combo is
        /// passed in.
        /// </summary>
        public void SetDropDownWidth(ComboBox Combo)
        {
            // The Graphics object from CreateGraphics is disposed when the using block ends.
            using (Graphics g = Combo.CreateGraphics())
            {
                //Get width of maximum string
                float fMaxWidth = 0;
                int i = 0;
                DataTable dt = (DataTable)cmbReportType.DataSource;
                // The row count of the bound table matches Combo.Items.Count here because the only
                // caller passes cmbReportType.
                for (; Combo.Items.Count > i; i++)
                {
                    string toCompare = dt.Rows[i]["ReportTypeComboDisplayText"].ToString();

                    float fTextWidth = g.MeasureString(toCompare, Combo.Font).Width;
                    if (fTextWidth > fMaxWidth)
                    {
                        fMaxWidth = fTextWidth;
                    }
                }

                //set drop down for combobox.
                Combo.DropDownWidth = (int)fMaxWidth + SystemInformation.VerticalScrollBarWidth + (int)(fMaxWidth / 37.5);
            }
        }

        #region Checkbox days hover and leave

        /// <summary>
        /// Focusing a weekday box turns its background black; each Leave handler below restores a
        /// fixed light gray (212, 208, 200) rather than a system color.
        /// </summary>
        private void chSunday_Enter(object sender, EventArgs e)
        {
            chSunday.BackColor = Color.Black;
        }

        private void chSunday_Leave(object sender, EventArgs e)
        {
            chSunday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chMonday_Enter(object sender, EventArgs e)
        {
            chMonday.BackColor = Color.Black;
        }

        private void chMonday_Leave(object sender, EventArgs e)
        {
            chMonday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chTueday_Enter(object sender, EventArgs e)
        {
            chTueday.BackColor = Color.Black;
        }

        private void chTueday_Leave(object sender, EventArgs e)
        {
            chTueday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chWedday_Enter(object sender, EventArgs e)
        {
            chWedday.BackColor = Color.Black;
        }

        private void chWedday_Leave(object sender, EventArgs e)
        {
            chWedday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chThursday_Enter(object sender, EventArgs e)
        {
            chThursday.BackColor = Color.Black;
        }

        private void chThursday_Leave(object sender, EventArgs e)
        {
            chThursday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chFriday_Enter(object sender, EventArgs e)
        {
            chFriday.BackColor = Color.Black;
        }

        private void chFriday_Leave(object sender, EventArgs e)
        {
            chFriday.BackColor = Color.FromArgb(212, 208, 200);
        }

        private void chSaturday_Enter(object sender, EventArgs e)
        {
            chSaturday.BackColor = Color.Black;
        }

        private void chSaturday_Leave(object sender, EventArgs e)
        {
            chSaturday.BackColor = Color.FromArgb(212, 208, 200);
        }
        #endregion

        #region Windows Designer generated code

        /// <summary>
        /// The components container owns notifyIcon1, so disposing it releases the icon before the
        /// base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: it creates the controls, applies the form's resources and wires
        /// the Leave, CheckedChanged, SelectedIndexChanged, MonthChanged, DaySelected, Enter and
        /// Click handlers used above. Both calendars use single-day selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewReportDialog));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.lbToday = new System.Windows.Forms.Label();
            this.lbTodaysDate = new System.Windows.Forms.Label();
            this.txtReportName = new System.Windows.Forms.TextBox();
            this.cmbReportType = new System.Windows.Forms.ComboBox();
            this.lbReportName = new System.Windows.Forms.Label();
            this.lbReportType = new System.Windows.Forms.Label();
            this.panelControls = new System.Windows.Forms.Panel();
            this.chkIncWinPowPlan = new System.Windows.Forms.CheckBox();
            this.cmbEndTime = new System.Windows.Forms.ComboBox();
            this.cmbStartTime = new System.Windows.Forms.ComboBox();
            this.chWksMAC = new System.Windows.Forms.CheckBox();
            this.chPerfReport = new System.Windows.Forms.CheckBox();
            this.chOpenInDefaultBrowser = new System.Windows.Forms.CheckBox();
            this.chWksIP = new System.Windows.Forms.CheckBox();
            this.chWksName = new System.Windows.Forms.CheckBox();
            this.lbSa = new System.Windows.Forms.Label();
            this.chSaturday = new System.Windows.Forms.CheckBox();
            this.lbFr = new System.Windows.Forms.Label();
            this.chFriday = new System.Windows.Forms.CheckBox();
            this.lbTh = new System.Windows.Forms.Label();
            this.chThursday = new System.Windows.Forms.CheckBox();
            this.lbWe = new System.Windows.Forms.Label();
            this.chWedday = new System.Windows.Forms.CheckBox();
            this.lbTu = new System.Windows.Forms.Label();
            this.chTueday = new System.Windows.Forms.CheckBox();
            this.lbMo = new System.Windows.Forms.Label();
            this.chMonday = new System.Windows.Forms.CheckBox();
            this.lbSu = new System.Windows.Forms.Label();
            this.chSunday = new System.Windows.Forms.CheckBox();
            this.lbOnTheseDays = new System.Windows.Forms.Label();
            this.lbStopTime = new System.Windows.Forms.Label();
            this.lbStartTime = new System.Windows.Forms.Label();
            this.chReportOnEventsBetween = new System.Windows.Forms.CheckBox();
            this.lbTo = new System.Windows.Forms.Label();
            this.lbFrom = new System.Windows.Forms.Label();
            this.calenderTo = new Pabo.Calendar.MonthCalendar();
            this.calenderFrom = new Pabo.Calendar.MonthCalendar();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblSelectGroups = new System.Windows.Forms.Label();
            this.cmbSelectGroups = new CheckedComboBox();
            this.panelControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            // 
            // lbToday
            // 
            resources.ApplyResources(this.lbToday, "lbToday");
            this.lbToday.Name = "lbToday";
            // 
            // lbTodaysDate
            // 
            resources.ApplyResources(this.lbTodaysDate, "lbTodaysDate");
            this.lbTodaysDate.Name = "lbTodaysDate";
            // 
            // txtReportName
            // 
            this.txtReportName.BackColor = System.Drawing.SystemColors.HighlightText;
            this.txtReportName.ForeColor = System.Drawing.SystemColors.ControlText;
            resources.ApplyResources(this.txtReportName, "txtReportName");
            this.txtReportName.Name = "txtReportName";
            this.txtReportName.TextChanged += new System.EventHandler(this.txtReportName_TextChanged);
            // 
            // cmbReportType
            // 
            this.cmbReportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbReportType.FormattingEnabled = true;
            resources.ApplyResources(this.cmbReportType, "cmbReportType");
            this.cmbReportType.Name = "cmbReportType";
            this.cmbReportType.SelectedIndexChanged += new System.EventHandler(this.cmbReportType_SelectedIndexChanged);
            // 
            // lbReportName
            // 
            resources.ApplyResources(this.lbReportName, "lbReportName");
            this.lbReportName.Name = "lbReportName";
            // 
            // lbReportType
            // 
            resources.ApplyResources(this.lbReportType, "lbReportType");
            this.lbReportType.Name = "lbReportType";
            // 
            // panelControls
            // 
            this.panelControls.Controls.Add(this.chkIncWinPowPlan);
            this.panelControls.Controls.Add(this.cmbEndTime);
            this.panelControls.Controls.Add(this.cmbStartTime);
            this.panelControls.Controls.Add(this.chWksMAC);
            this.panelControls.Controls.Add(this.chPerfReport);
            this.panelControls.Controls.Add(this.chOpenInDefaultBrowser);
            this.panelControls.Controls.Add(this.chWksIP);
            this.panelControls.Controls.Add(this.chWksName);
            this.panelControls.Controls.Add(this.lbSa);
            this.panelControls.Controls.Add(this.chSaturday);
            this.panelControls.Controls.Add(this.lbFr);
            this.panelControls.Controls.Add(this.chFriday);
            this.panelControls.Controls.Add(this.lbTh);
            this.panelControls.Controls.Add(this.chThursday);
            this.panelControls.Controls.Add(this.lbWe);
            this.panelControls.Controls.Add(this.chWedday);
            this.panelControls.Controls.Add(this.lbTu);
            this.panelControls.Controls.Add(this.chTueday);
            this.panelControls.Controls.Add(this.lbMo);
            this.panelControls.Controls.Add(this.chMonday);
            this.panelControls.Controls.Add(this.lbSu);
            this.panelControls.Controls.Add(this.chSunday);
            this.panelControls.Controls.Add(this.lbOnTheseDays);
            this.panelControls.Controls.Add(this.lbStopTime);
            this.panelControls.Controls.Add(this.lbStartTime);
            this.panelControls.Controls.Add(this.chReportOnEventsBetween);
            this.panelControls.Controls.Add(this.lbTo);
            this.panelControls.Controls.Add(this.lbFrom);
            this.panelControls.Controls.Add(this.calenderTo);
            this.panelControls.Controls.Add(this.calenderFrom);
            this.panelControls.Controls.Add(this.btnOK);
            this.panelControls.Controls.Add(this.btnCancel);
            resources.ApplyResources(this.panelControls, "panelControls");
            this.panelControls.Name = "panelControls";
            // 
            // chkIncWinPowPlan
            // 
            resources.ApplyResources(this.chkIncWinPowPlan, "chkIncWinPowPlan");
            this.chkIncWinPowPlan.Name = "chkIncWinPowPlan";
            this.chkIncWinPowPlan.UseVisualStyleBackColor = true;
            // 
            // cmbEndTime
            // 
            this.cmbEndTime.FormattingEnabled = true;
            resources.ApplyResources(this.cmbEndTime, "cmbEndTime");
            this.cmbEndTime.Name = "cmbEndTime";
            this.cmbEndTime.Leave += new System.EventHandler(this.cmbEndTime_Leave);
            // 
            // cmbStartTime
            // 
            this.cmbStartTime.FormattingEnabled = true;
            resources.ApplyResources(this.cmbStartTime, "cmbStartTime");
            this.cmbStartTime.Name = "cmbStartTime";
            this.cmbStartTime.Leave += new System.EventHandler(this.cmbStartTime_Leave);
            // 
            // chWksMAC
            // 
            resources.ApplyResources(this.chWksMAC, "chWksMAC");
            this.chWksMAC.Name = "chWksMAC";
            this.chWksMAC.UseVisualStyleBackColor = true;
            // 
            // chPerfReport
            // 
            resources.ApplyResources(this.chPerfReport, "chPerfReport");
            this.chPerfReport.Name = "chPerfReport";
            this.chPerfReport.UseVisualStyleBackColor = true;
            this.chPerfReport.CheckedChanged += new System.EventHandler(this.chPerfReport_CheckedChanged);
            // 
            // chOpenInDefaultBrowser
            // 
            resources.ApplyResources(this.chOpenInDefaultBrowser, "chOpenInDefaultBrowser");
            this.chOpenInDefaultBrowser.Name = "chOpenInDefaultBrowser";
            this.chOpenInDefaultBrowser.UseVisualStyleBackColor = true;
            // 
            // chWksIP
            // 
            resources.ApplyResources(this.chWksIP, "chWksIP");
            this.chWksIP.Name = "chWksIP";
            this.chWksIP.UseVisualStyleBackColor = true;
            // 
            // chWksName
            // 
            resources.ApplyResources(this.chWksName, "chWksName");
            this.chWksName.Name = "chWksName";
            this.chWksName.UseVisualStyleBackColor = true;
            // 
            // lbSa
            // 
            resources.ApplyResources(this.lbSa, "lbSa");
            this.lbSa.Name = "lbSa";
            // 
            // chSaturday
            // 
            resources.ApplyResources(this.chSaturday, "chSaturday");
            this.chSaturday.Name = "chSaturday";
            this.chSaturday.UseVisualStyleBackColor = true;
            this.chSaturday.Enter += new System.EventHandler(this.chSaturday_Enter);
            this.chSaturday.Leave += new System.EventHandler(this.chSaturday_Leave);
            // 
            // lbFr
            // 
            resources.ApplyResources(this.lbFr, "lbFr");
            this.lbFr.Name = "lbFr";
            // 
            // chFriday
            // 
            resources.ApplyResources(this.chFriday, "chFriday");
            this.chFriday.Name = "chFriday";
            this.chFriday.UseVisualStyleBackColor = true;
            this.chFriday.Enter += new System.EventHandler(this.chFriday_Enter);
            this.chFriday.Leave += new System.EventHandler(this.chFriday_Leave);
            // 
            // lbTh
            // 
            resources.ApplyResources(this.lbTh, "lbTh");
            this.lbTh.Name = "lbTh";
            // 
            // chThursday
            // 
            resources.ApplyResources(this.chThursday, "chThursday");
            this.chThursday.Name = "chThursday";
            this.chThursday.UseVisualStyleBackColor = true;
            this.chThursday.Enter += new System.EventHandler(this.chThursday_Enter);
            this.chThursday.Leave += new System.EventHandler(this.chThursday_Leave);
            // 
            // lbWe
            // 
            resources.ApplyResources(this.lbWe, "lbWe");
            this.lbWe.Name = "lbWe";
            // 
            // chWedday
            // 
            resources.ApplyResources(this.chWedday, "chWedday");
            this.chWedday.Name = "chWedday";
            this.chWedday.UseVisualStyleBackColor = true;
            this.chWedday.Enter += new System.EventHandler(this.chWedday_Enter);
            this.chWedday.Leave += new System.EventHandler(this.chWedday_Leave);
            // 
            // lbTu
            // 
            resources.ApplyResources(this.lbTu, "lbTu");
            this.lbTu.Name = "lbTu";
            // 
            // chTueday
            // 
            resources.ApplyResources(this.chTueday, "chTueday");
            this.chTueday.Name = "chTueday";
            this.chTueday.UseVisualStyleBackColor = true;
            this.chTueday.Enter += new System.EventHandler(this.chTueday_Enter);
            this.chTueday.Leave += new System.EventHandler(this.chTueday_Leave);
            // 
            // lbMo
            // 
            resources.ApplyResources(this.lbMo, "lbMo");
            this.lbMo.Name = "lbMo";
            // 
            // chMonday
            // 
            resources.ApplyResources(this.chMonday, "chMonday");
            this.chMonday.Name = "chMonday";
            this.chMonday.UseVisualStyleBackColor = true;
            this.chMonday.Enter += new System.EventHandler(this.chMonday_Enter);
            this.chMonday.Leave += new System.EventHandler(this.chMonday_Leave);
            // 
            // lbSu
            // 
            resources.ApplyResources(this.lbSu, "lbSu");
            this.lbSu.Name = "lbSu";
            // 
            // chSunday
            // 
            resources.ApplyResources(this.chSunday, "chSunday");
            this.chSunday.Name = "chSunday";
            this.chSunday.UseVisualStyleBackColor = true;
            this.chSunday.Enter += new System.EventHandler(this.chSunday_Enter);
            this.chSunday.Leave += new System.EventHandler(this.chSunday_Leave);
            // 
            // lbOnTheseDays
            // 
            resources.ApplyResources(this.lbOnTheseDays, "lbOnTheseDays");
            this.lbOnTheseDays.Name = "lbOnTheseDays";
            // 
            // lbStopTime
            // 
            resources.ApplyResources(this.lbStopTime, "lbStopTime");
            this.lbStopTime.Name = "lbStopTime";
            // 
            // lbStartTime
            // 
            resources.ApplyResources(this.lbStartTime, "lbStartTime");
            this.lbStartTime.Name = "lbStartTime";
            // 
            // chReportOnEventsBetween
            // 
            resources.ApplyResources(this.chReportOnEventsBetween, "chReportOnEventsBetween");
            this.chReportOnEventsBetween.Name = "chReportOnEventsBetween";
            this.chReportOnEventsBetween.UseVisualStyleBackColor = true;
            this.chReportOnEventsBetween.CheckedChanged += new System.EventHandler(this.chReportOnEventsBetween_CheckedChanged);
            // 
            // lbTo
            // 
            resources.ApplyResources(this.lbTo, "lbTo");
            this.lbTo.Name = "lbTo";
            // 
            // lbFrom
            // 
            resources.ApplyResources(this.lbFrom, "lbFrom");
            this.lbFrom.Name = "lbFrom";
            // 
            // calenderTo
            // 
            this.calenderTo.ActiveMonth.Month = 6;
            this.calenderTo.ActiveMonth.Year = 2009;
            this.calenderTo.Culture = new System.Globalization.CultureInfo("en-US");
            this.calenderTo.Footer.BackColor1 = System.Drawing.Color.YellowGreen;
            this.calenderTo.Footer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderTo.Footer.ShowToday = false;
            this.calenderTo.Header.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderTo.ImageList = null;
            resources.ApplyResources(this.calenderTo, "calenderTo");
            this.calenderTo.MaxDate = new System.DateTime(2099, 12, 31, 0, 0, 0, 0);
            this.calenderTo.MinDate = new System.DateTime(1999, 1, 1, 0, 0, 0, 0);
            this.calenderTo.Month.BackgroundImage = null;
            this.calenderTo.Month.BoxPadding.Bottom = 8;
            this.calenderTo.Month.BoxPadding.Left = 8;
            this.calenderTo.Month.BoxPadding.Right = 8;
            this.calenderTo.Month.BoxPadding.Top = 0;
            this.calenderTo.Month.Colors.Disabled.BackColor1 = System.Drawing.Color.LightGray;
            this.calenderTo.Month.Colors.Focus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderTo.Month.Colors.Focus.Border = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderTo.Month.Colors.Selected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderTo.Month.Colors.Selected.Border = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderTo.Month.Colors.Trailing.Date = System.Drawing.Color.Gray;
            this.calenderTo.Month.Colors.Weekend.BackColor1 = System.Drawing.Color.LightGray;
            this.calenderTo.Month.DateFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderTo.Month.Padding.Horizontal = 0;
            this.calenderTo.Month.Padding.Vertical = 0;
            this.calenderTo.Month.TextFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.calenderTo.Name = "calenderTo";
            this.calenderTo.SelectionMode = Pabo.Calendar.mcSelectionMode.One;
            this.calenderTo.SelectTrailingDates = false;
            this.calenderTo.ShowFooter = false;
            this.calenderTo.ShowToday = false;
            this.calenderTo.Weekdays.BackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderTo.Weekdays.BorderColor = System.Drawing.Color.Transparent;
            this.calenderTo.Weekdays.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderTo.Weekdays.TextColor = System.Drawing.Color.White;
            this.calenderTo.Weeknumbers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.calenderTo.MonthChanged += new Pabo.Calendar.MonthChangedEventHandler(this.calenderTo_MonthChanged);
            this.calenderTo.DaySelected += new Pabo.Calendar.DaySelectedEventHandler(this.calenderTo_DaySelected);
            // 
            // calenderFrom
            // 
            this.calenderFrom.ActiveMonth.Month = 6;
            this.calenderFrom.ActiveMonth.Year = 2009;
            this.calenderFrom.Culture = new System.Globalization.CultureInfo("en-US");
            this.calenderFrom.Footer.BackColor1 = System.Drawing.Color.YellowGreen;
            this.calenderFrom.Footer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderFrom.Footer.ShowToday = false;
            this.calenderFrom.Header.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderFrom.ImageList = null;
            resources.ApplyResources(this.calenderFrom, "calenderFrom");
            this.calenderFrom.MaxDate = new System.DateTime(2099, 12, 31, 0, 0, 0, 0);
            this.calenderFrom.MinDate = new System.DateTime(1999, 1, 1, 0, 0, 0, 0);
            this.calenderFrom.Month.BackgroundImage = null;
            this.calenderFrom.Month.BoxPadding.Bottom = 8;
            this.calenderFrom.Month.BoxPadding.Left = 8;
            this.calenderFrom.Month.BoxPadding.Right = 8;
            this.calenderFrom.Month.BoxPadding.Top = 0;
            this.calenderFrom.Month.Colors.Disabled.BackColor1 = System.Drawing.Color.LightGray;
            this.calenderFrom.Month.Colors.Focus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderFrom.Month.Colors.Focus.Border = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderFrom.Month.Colors.Selected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderFrom.Month.Colors.Selected.Border = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderFrom.Month.Colors.Trailing.Date = System.Drawing.Color.Gray;
            this.calenderFrom.Month.Colors.Weekend.BackColor1 = System.Drawing.Color.LightGray;
            this.calenderFrom.Month.DateFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.calenderFrom.Month.Padding.Horizontal = 0;
            this.calenderFrom.Month.Padding.Vertical = 0;
            this.calenderFrom.Month.TextFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.calenderFrom.Name = "calenderFrom";
            this.calenderFrom.SelectionMode = Pabo.Calendar.mcSelectionMode.One;
            this.calenderFrom.SelectTrailingDates = false;
            this.calenderFrom.ShowFooter = false;
            this.calenderFrom.ShowToday = false;
            this.calenderFrom.Weekdays.BackColor1 = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(181)))), ((int)(((byte)(23)))));
            this.calenderFrom.Weekdays.BorderColor = System.Drawing.Color.Transparent;
            this.calenderFrom.Weekdays.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.calenderFrom.Weekdays.TextColor = System.Drawing.Color.White;
            this.calenderFrom.Weeknumbers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.calenderFrom.MonthChanged += new Pabo.Calendar.MonthChangedEventHandler(this.calenderFrom_MonthChanged);
            this.calenderFrom.DaySelected += new Pabo.Calendar.DaySelectedEventHandler(this.calenderFrom_DaySelected);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblSelectGroups
            // 
            resources.ApplyResources(this.lblSelectGroups, "lblSelectGroups");
            this.lblSelectGroups.Name = "lblSelectGroups";
            // 
            // cmbSelectGroups
            // 
            this.cmbSelectGroups.CheckOnClick = true;
            this.cmbSelectGroups.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cmbSelectGroups.DropDownHeight = 1;
            this.cmbSelectGroups.FormattingEnabled = true;
            resources.ApplyResources(this.cmbSelectGroups, "cmbSelectGroups");
            this.cmbSelectGroups.Name = "cmbSelectGroups";
            this.cmbSelectGroups.ValueSeparator = ", ";
            // 
            // NewReportDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblSelectGroups);
            this.Controls.Add(this.cmbSelectGroups);
            this.Controls.Add(this.panelControls);
            this.Controls.Add(this.lbReportType);
            this.Controls.Add(this.lbReportName);
            this.Controls.Add(this.cmbReportType);
            this.Controls.Add(this.txtReportName);
            this.Controls.Add(this.lbTodaysDate);
            this.Controls.Add(this.lbToday);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewReportDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.panelControls.ResumeLayout(false);
            this.panelControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIcon1;
        private Label lbToday;
        private Label lbTodaysDate;
        private TextBox txtReportName;
        private ComboBox cmbReportType;
        private Label lbReportName;
        private Label lbReportType;
        private Panel panelControls;
        private Pabo.Calendar.MonthCalendar calenderTo;
        private Pabo.Calendar.MonthCalendar calenderFrom;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox chWksIP;
        private CheckBox chWksName;
        private Label lbSa;
        private CheckBox chSaturday;
        private Label lbFr;
        private CheckBox chFriday;
        private Label lbTh;
        private CheckBox chThursday;
        private Label lbWe;
        private CheckBox chWedday;
        private Label lbTu;
        private CheckBox chTueday;
        private Label lbMo;
        private CheckBox chMonday;
        private Label lbSu;
        private CheckBox chSunday;
        private Label lbOnTheseDays;
        private Label lbStopTime;
        private Label lbStartTime;
        private CheckBox chReportOnEventsBetween;
        private Label lbTo;
        private Label lbFrom;
        private CheckBox chPerfReport;
        private CheckBox chWksMAC;
        private ComboBox cmbEndTime;
        private ComboBox cmbStartTime;
        private CheckBox chOpenInDefaultBrowser;
        private Label lblSelectGroups;
        /// <summary>
        /// Checked combo whose CheckedItems GetSelectedGroupsInfo reads; FillWorkstationGroup fills
        /// it with CustomGroupComboBoxItem entries.
        /// </summary>
        private CheckedComboBox cmbSelectGroups;
        private CheckBox chkIncWinPowPlan;


    }
}
