/*
 * Modal dialog that adds or edits one scheduled power event in a DataGridView owned by the caller.
 * The event is one of three types: shutdown, dynamic (a single slider) or advanced (per-device
 * timeouts and inactivity rules). The constructor picks edit mode when the grid has a selected row
 * and add mode otherwise, fills the controls from that row's PowerEvent tag or from defaults, and
 * leaves OK disabled until a change handler fires. On OK, btnOK_Click validates the note, start
 * time, weekdays and advanced values, builds the PowerEvent through UpdatePowerEventObject and its
 * Fill methods, rejects clashes through IsDuplicateItem, and writes the row and its Tag back to
 * the grid. The shared note set passed in is updated together with the grid, and the form height
 * grows and shrinks in place as the advanced panel and its inactivity sub-panel are shown or
 * hidden.
 */
#region Using
extern alias CommonTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.MMC.PowerSaveConfigDlgs;
using Obvilix.Console.Utilities;
using Convert = System.Convert;
#endregion

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public partial class PowerEventDlg : Form
    {
        /// <summary>
        /// A single ToolTip instance shared by every ShowToolTip call: slider scroll, hover and
        /// enable.
        /// </summary>
        private readonly ToolTip m_tip = new ToolTip();
        private const int m_minutesMaxValue = 1440; 
        /// <summary>
        /// Set only by cmbStartTime_Leave from the result of IsStartTimeSpecifiedValid, and read by
        /// btnOK_Click; it stays false if the start-time combo never loses focus.
        /// </summary>
        public bool m_bInvalidTimeSpecified { get; set; }
        /// <summary>
        /// Image placed in a weekday or wake-up cell of the grid row when the matching checkbox is
        /// checked; m_imgBlank, a 1x1 bitmap made in the constructor, goes into the cell otherwise.
        /// </summary>
        private Image m_imgTickmark;
        private Image m_imgBlank;
        /// <summary>
        /// Grid owned by the caller; this dialog inserts, replaces and tags its rows directly, and
        /// each row's Tag holds that row's PowerEvent.
        /// </summary>
        private DataGridView m_dgvPowerSchedule;
        /// <summary>
        /// Notes already used by grid rows; GetUniqueNote reads it, and btnOK_Click swaps the
        /// edited row's old note for the accepted one or adds the new note, so the caller sees the
        /// change.
        /// </summary>
        private HashSet<string> m_lstUniqueNotes;
        /// <summary>
        /// Event being built; in edit mode it starts as the selected row's Tag,
        /// UpdatePowerEventObject replaces it only when the chosen type differs, and btnOK_Click
        /// stores it as the row's Tag.
        /// </summary>
        private PowerEvent m_currentPowerEvent = null;
        /// <summary>
        /// Note of the event opened for editing; it stays empty in add mode, which makes
        /// btnOK_Click reject any note already present in m_lstUniqueNotes.
        /// </summary>
        private string m_selectedPowerEventNote = "";

        /// <summary>
        /// Value that the next showAdditionalInactivityDef call applies to the inactivity
        /// sub-panel; that method flips it after every call, so successive calls alternate between
        /// show and hide.
        /// </summary>
        private bool bShowAdditionalInactivityDef = false;
        /// <summary>
        /// The order matters. InitializeComponent creates the controls the later calls use, and
        /// InitilizeDateTimeCombo shrinks the form by the hidden advanced panel before Location is
        /// moved up by that same height. A selected row switches to edit mode; otherwise the dialog
        /// opens in add mode with a generated note and an 08:00 start time.
        /// </summary>
        public PowerEventDlg(HashSet<string> lstUniqueNotes, ref DataGridView dgvScheduleEvents, Image imgBlackTickmark)
        {
            InitializeComponent();
            SetLocalizedStrings();
            InitilizeDateTimeCombo();
            FillPCPowerOffComboBox();
            // Moves the dialog up by the advanced panel height, 320 in the designer, which is the
            // amount InitilizeDateTimeCombo removed from the form height.
            Location = new Point(Location.X, Location.Y - panAdvSettings.Height);

            m_dgvPowerSchedule = dgvScheduleEvents;
            m_bInvalidTimeSpecified = false;
            m_imgTickmark = imgBlackTickmark;
            m_imgBlank = new Bitmap(1, 1);
            m_lstUniqueNotes = lstUniqueNotes;

            if (m_dgvPowerSchedule.SelectedRows.Count != 0)
            {
                Text = PowerSaveResourceMgr.GetString("tag_Edit_PowerEvent");
                int selectedRowIndex = m_dgvPowerSchedule.CurrentRow.Index;
                // This note is what lets btnOK_Click accept an edit that keeps the row's own note
                // even though the note is already in m_lstUniqueNotes.
                m_selectedPowerEventNote = ((PowerEvent)(m_dgvPowerSchedule.Rows[selectedRowIndex].Tag)).Note;
                LoadFormValues();
            }
            else
            {
                Text = PowerSaveResourceMgr.GetString("tag_Add_PowerEvent");
                // Nothing is selected in add mode, so GetUniqueNote skips its keep-own-note branch
                // and builds a fresh note for the radio checked by default, Dynamic Configuration.
                txtNote.Text = GetUniqueNote();
                // English gets 12-hour items and other languages 24-hour items (see
                // InitilizeDateTimeCombo), so the default must be written in the matching form for
                // SelectedItem to find it.
                if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
                {
                    cmbStartTime.SelectedItem = "08:00 AM";
                }
                else
                {
                    cmbStartTime.SelectedItem = "08:00";
                }
            }
            // Setting Checked, Text and Value above fires change handlers that enable OK, so OK is
            // disabled again as the last step and turns on only after a user change.
            btnOK.Enabled = false;
        }

        /// <summary>
        /// Builds the localized type name followed by the first counter from 1 not already in
        /// m_lstUniqueNotes; for example, when name1 and name2 are taken it returns name3. When
        /// editing, if the checked radio matches the type of the row being edited, the row's own
        /// note is returned instead, so switching types away and back restores it.
        /// </summary>
        private string GetUniqueNote()
        {
            int index = 0;
            string noteStr;

            if (m_dgvPowerSchedule.SelectedRows.Count > 0)
            {
                PowerEvent e = (PowerEvent)(m_dgvPowerSchedule.SelectedRows[0].Tag);
                bool bInvalid = false;
                switch (e.EventType)
                {
                    case PowerEventType.Event_Shutdown:
                        if(rbShutDown.Checked)
                        {
                            bInvalid = true;
                        }
                        break;
                    case PowerEventType.Event_Dynamic:
                        if (rbDynamicConfig.Checked)
                        {
                            bInvalid = true;
                        }
                        break;
                    case PowerEventType.Event_Advanced:
                        if (rbAdvancedSettings.Checked)
                        {
                            bInvalid = true;
                        }
                        break;
                }
                if (bInvalid)
                {
                    return e.Note;
                }
            }

            string baseStr;
            if (rbShutDown.Checked)
            {
                baseStr = PowerSaveResourceMgr.GetString("tag_Shutdown");
            }
            else if (rbDynamicConfig.Checked)
            {
                baseStr = PowerSaveResourceMgr.GetString("tag_Dynamic");
            }
            else
            {
                baseStr = PowerSaveResourceMgr.GetString("tag_Advanced");
            }
            // The pre-increment makes numbering start at 1, and the loop advances the counter
            // until it finds a note not in the set.
            noteStr = baseStr + ++index;
            while (m_lstUniqueNotes.Contains(noteStr))
            {
                noteStr = baseStr + ++index;
            }
            return noteStr;
        }

        /// <summary>
        /// Overwrites the designer's English texts on labels, radios, checkboxes and buttons with
        /// localized resource strings; the combo items are filled separately in
        /// InitilizeDateTimeCombo and FillPCPowerOffComboBox.
        /// </summary>
        private void SetLocalizedStrings()
        {
            lblNote.Text = PowerSaveResourceMgr.GetString("tag_und_Note");
            lbStartTime.Text = PowerSaveResourceMgr.GetString("tag_secd_StartTimeLabelText");

            lbDays.Text = PowerSaveResourceMgr.GetString("tag_secd_DaysLabelText");
            lbSu.Text = PowerSaveResourceMgr.GetString("tag_Sunday");
            lbMo.Text = PowerSaveResourceMgr.GetString("tag_Monday");
            lbTu.Text = PowerSaveResourceMgr.GetString("tag_Tuesday");
            lbWe.Text = PowerSaveResourceMgr.GetString("tag_Wednesday");
            lbTh.Text = PowerSaveResourceMgr.GetString("tag_Thursday");
            lbFr.Text = PowerSaveResourceMgr.GetString("tag_Friday");
            lbSa.Text = PowerSaveResourceMgr.GetString("tag_Saturday");

            cbWakeClient.Text = PowerSaveResourceMgr.GetString("tag_Wakeup_Client");

            rbShutDown.Text = PowerSaveResourceMgr.GetString("tag_ppced_Shutdown");
            rbDynamicConfig.Text = PowerSaveResourceMgr.GetString("tag_Dynamic_Config");
            rbAdvancedSettings.Text = PowerSaveResourceMgr.GetString("tag_Adv_Config");
            lblIncreased.Text = PowerSaveResourceMgr.GetString("tag_Increased_Savings");
            lblLow.Text = PowerSaveResourceMgr.GetString("tag_Low_Disruption");

            lblBiginMgmt.Text = PowerSaveResourceMgr.GetString("tag_BeginPwMgmt");
            rbOnStartup.Text = PowerSaveResourceMgr.GetString("tag_OnStartup");
            rbAfterActivity.Text = PowerSaveResourceMgr.GetString("tag_After_Activity");
            lbPluggedInTimeout.Text = PowerSaveResourceMgr.GetString("tag_PluggedIn");
            lbBatteryTimeout.Text = PowerSaveResourceMgr.GetString("tag_RunningOnBatteries");
            cbTurnOffMonitor.Text = PowerSaveResourceMgr.GetString("tag_TurnoffMonitorFor");
            cbTurnOffHdd.Text = PowerSaveResourceMgr.GetString("tag_TurnoffHDDFor");
            lbPCAfter.Text = PowerSaveResourceMgr.GetString("tag_TurnoffPCFor");
            cbAlternateShutdown.Text = PowerSaveResourceMgr.GetString("tag_Shut_NoSleep");
            lblMinutes1.Text = PowerSaveResourceMgr.GetString("tag_Minutes");
            lblMinutes2.Text = PowerSaveResourceMgr.GetString("tag_Minutes");
            lblMinutes3.Text = PowerSaveResourceMgr.GetString("tag_Minutes");
            lblMinutes4.Text = PowerSaveResourceMgr.GetString("tag_Minutes");
            lblMinutes5.Text = PowerSaveResourceMgr.GetString("tag_Minutes");
            lblMinutes6.Text = PowerSaveResourceMgr.GetString("tag_Minutes");

            cbDefnInclDiskUtilization.Text = PowerSaveResourceMgr.GetString("tag_ppced_DiskUtilizationCheckBoxText");
            cbDefnInclCpuUtilization.Text = PowerSaveResourceMgr.GetString("tag_ppced_CPUUtilizationCheckBoxText");
            cbDefnInclNetworkUtilization.Text = PowerSaveResourceMgr.GetString("tag_ppced_NetworkUtilizationCheckBoxText");

            lbPcnt1.Text = PowerSaveResourceMgr.GetString("tag_Percent");
            lbPcnt2.Text = PowerSaveResourceMgr.GetString("tag_Percent");
            lbPcnt3.Text = PowerSaveResourceMgr.GetString("tag_Percent");
            lbPcnt4.Text = PowerSaveResourceMgr.GetString("tag_Percent");
            lbPcnt5.Text = PowerSaveResourceMgr.GetString("tag_Percent");
            lbPcnt6.Text = PowerSaveResourceMgr.GetString("tag_Percent");

            lbDiskUtilSampleEvery.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleEveryLabelText");
            lbCPUSampleEvery.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleEveryLabelText");
            lbNetworkSampleEvery.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleEveryLabelText");

            lbDiskUtilSampleSeconds.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleRateLabelText");
            lbCPUSampleSeconds.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleRateLabelText");
            lbNetworkSampleSeconds.Text = PowerSaveResourceMgr.GetString("tag_ppced_SampleRateLabelText");

            btnOK.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");

            lblAdditionalInactivityDefition.Text = PowerSaveResourceMgr.GetString("tag_ShowAdditionalInactivityDef");
        }

        /// <summary>
        /// Shows a tip above the slider thumb for iDuration milliseconds giving the monitor-off
        /// minutes and twice that value for the computer action, the same two numbers
        /// FillDynamicEvent stores.
        /// </summary>
        private void ShowToolTip(int iDuration)
        {
            // The slider is right-to-left, so the thumb sits (range - value) / range of the width
            // from the left edge. With Minimum 1, Maximum 120, Width 345 and Value 10: (119 - 10)
            // / 119 * 345 ≈ 316, so x = 291 + 316 = 607. The + 0.0 forces floating-point division.
            double dMonitorOffMinutes = (((trackBar.Maximum - trackBar.Minimum) - trackBar.Value + 0.0) / (trackBar.Maximum - trackBar.Minimum)) * trackBar.Width; 
            int x = trackBar.Location.X + (int)dMonitorOffMinutes;
            int y = trackBar.Location.Y - 10;
            string computerSleep = PowerSaveResourceMgr.GetString("tag_Computer_Sleep");
            // At a value of 5 or below the second line uses a different resource string, at the
            // same threshold where FillDynamicEvent picks State_Off instead of State_StandBy.
            if (trackBar.Value <= 5)
            {
                computerSleep = PowerSaveResourceMgr.GetString("tag_Report_pcOff_days");
            }

            string tooltipMessage = string.Format(PowerSaveResourceMgr.GetString("tag_ahi_MonitorOff") + ": {0} min\n{1}: {2} min", 
                trackBar.Value,
                computerSleep,
                trackBar.Value * 2);
            m_tip.Show(tooltipMessage, this, new Point(x, y), iDuration);
        }

        /// <summary>
        /// Only the advanced type is checked; the other types always pass. At least one action must
        /// be enabled, and when the monitor or hard-disk action is enabled together with the PC
        /// action, its timeout may equal but not exceed the PC timeout for each power source. The
        /// first failure shows an error, focuses the offending field and returns false.
        /// </summary>
        private bool ValidateAdvancedControlValues()
        {
            if (!rbAdvancedSettings.Checked)
            {
                return true;
            }
            if(!cbTurnOffMonitor.Checked && !cbTurnOffPC.Checked && !cbTurnOffHdd.Checked)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_EnableAtLeastOneAction"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if(cbTurnOffMonitor.Checked && cbTurnOffPC.Checked)
            {
                uint monitorOffPluggedTime = (uint)nudTurnOffMonPluggedValue.Value;
                uint pcOffPluggedTime = (uint)nudTurnOffPCPluggedValue.Value;
                // For example, monitor plugged 25 with PC plugged 20 fails, while 20 with 20
                // passes.
                if(monitorOffPluggedTime > pcOffPluggedTime)
                {
                   MessageBox.Show(PowerSaveResourceMgr.GetString("tag_ppced_Error_MonitorPluggedInValueDiff"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                   nudTurnOffMonPluggedValue.Focus();
                   return false;
                }

                uint monitorOffBatteryTime = (uint)nudTurnOffMonBatteryValue.Value;
                uint pcOffBatteryTime = (uint)nudTurnOffPCBatteryValue.Value;
                if (monitorOffBatteryTime > pcOffBatteryTime)
                {
                   MessageBox.Show(PowerSaveResourceMgr.GetString("tag_ppced_Error_MonitorBattaryValueDiff"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                   nudTurnOffMonBatteryValue.Focus();
                   return false;
                }
            }

            if(cbTurnOffHdd.Checked && cbTurnOffPC.Checked)
            {
                uint hddOffPluggedTime = (uint)nudTurnOffHDDPluggedValue.Value;
                uint pcOffPluggedTime = (uint)nudTurnOffPCPluggedValue.Value;
                if(hddOffPluggedTime > pcOffPluggedTime)
                {
                    MessageBox.Show(PowerSaveResourceMgr.GetString("tag_ppced_Error_HDDPluggedInValueDiff"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    nudTurnOffHDDPluggedValue.Focus();
                    return false;
                }

                uint hddOffBatteryTime = (uint)nudTurnOffHDDBatteryValue.Value;
                uint pcOffBatteryTime = (uint)nudTurnOffPCBatteryValue.Value;
                if(hddOffBatteryTime > pcOffBatteryTime)
                {
                    MessageBox.Show(PowerSaveResourceMgr.GetString("tag_ppced_Error_HDDBattaryValueDiff"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    nudTurnOffHDDBatteryValue.Focus();
                    return false;
                }
            }
            if (!cbTurnOffHdd.Checked && !cbTurnOffPC.Checked && !cbTurnOffMonitor.Checked)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_AtleastOneAdAction"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the first selected row's PowerEvent into the controls and makes
        /// m_currentPowerEvent refer to that same object. The start time comes from the row's first
        /// cell text rather than from the event, so it is already in the format the grid shows.
        /// </summary>
        private void LoadFormValues()
        {
            // Any exception, such as a missing tag or a value outside a control's range, is caught
            // below; the controls set before the failure keep the values loaded so far.
            try
            {
                PowerEvent selectedPowerEvent = ((PowerEvent)(m_dgvPowerSchedule.SelectedRows[0].Tag));
                txtNote.Text = selectedPowerEvent.Note;
                cbWakeClient.Checked = selectedPowerEvent.Wakeup;
                cmbStartTime.Text = m_dgvPowerSchedule.SelectedRows[0].Cells[0].Value.ToString();
                // Weekdays is a bit mask: Su 0x01, Mo 0x02, Tu 0x04, We 0x08, Th 0x10, Fr 0x20, Sa
                // 0x40, the same bits FillBasicPowerEvent writes. For example, 0x0A checks Mo and
                // We.
                cbMo.Checked = ((selectedPowerEvent.Weekdays & 0x02) > 0);
                cbTu.Checked = ((selectedPowerEvent.Weekdays & 0x04) > 0);
                cbWe.Checked = ((selectedPowerEvent.Weekdays & 0x08) > 0);
                cbTh.Checked = ((selectedPowerEvent.Weekdays & 0x10) > 0);
                cbFr.Checked = ((selectedPowerEvent.Weekdays & 0x20) > 0);
                cbSa.Checked = ((selectedPowerEvent.Weekdays & 0x40) > 0);
                cbSu.Checked = ((selectedPowerEvent.Weekdays & 0x01) > 0);

                m_currentPowerEvent = selectedPowerEvent;
                // Checking a radio here fires its CheckedChanged handler, which can resize the
                // form and reset the note via GetUniqueNote; that call returns this row's own note
                // because the checked radio now matches its type.
                switch (selectedPowerEvent.EventType)
                {
                    case (PowerEventType.Event_Shutdown):
                        rbShutDown.Checked = true;
                        trackBar.Enabled = false;
                        break;

                    case (PowerEventType.Event_Dynamic):
                        rbDynamicConfig.Checked = true;
                        // TrackBar.Value throws for a stored timeout outside the slider's 1 to 120
                        // range, and the catch then leaves the remaining controls unset.
                        trackBar.Value = ((DynamicPowerEvent)selectedPowerEvent).MonitorOffTimeout;
                        break;

                    case (PowerEventType.Event_Advanced):
                        rbAdvancedSettings.Checked = true;
                        // The advanced panel and the form are both shortened by the inactivity
                        // sub-panel height, the same amount showAdditionalInactivityDef adds back
                        // when the sub-panel is shown.
                        panAdvSettings.Height -= panelAdditionalInactivityDef.Height;
                        this.Height -= panelAdditionalInactivityDef.Height;
                        LoadAdvancedSettings((AdvancePowerEvent)selectedPowerEvent);
                        trackBar.Enabled = false;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reverse of FillAdvancedEvent: each checkbox, combo index and NumericUpDown receives the
        /// matching field of the event. NumericUpDown.Value throws for a value outside the
        /// control's Minimum and Maximum, for example a hard-disk timeout of 2 against a minimum of
        /// 3, and LoadFormValues catches that.
        /// </summary>
        private void LoadAdvancedSettings(AdvancePowerEvent advancePowerEvent)
        {
            // Only the after-activity radio is set; when the flag is false it is unchecked and
            // rbOnStartup keeps its designer default of checked.
            rbAfterActivity.Checked = advancePowerEvent.MonitorAfterKeyboardMouse;
            cbTurnOffMonitor.Checked = advancePowerEvent.TimeoutActions.MonitorOffSetting.Enabled;
            nudTurnOffMonBatteryValue.Value = advancePowerEvent.TimeoutActions.MonitorOffSetting.BatteryTimeout;
            nudTurnOffMonPluggedValue.Value = advancePowerEvent.TimeoutActions.MonitorOffSetting.PluggedTimeout;

            cbTurnOffHdd.Checked = advancePowerEvent.TimeoutActions.DiskOffSetting.Enabled;
            nudTurnOffHDDBatteryValue.Value = advancePowerEvent.TimeoutActions.DiskOffSetting.BatteryTimeout;
            nudTurnOffHDDPluggedValue.Value = advancePowerEvent.TimeoutActions.DiskOffSetting.PluggedTimeout;

            cbTurnOffPC.Checked = advancePowerEvent.TimeoutActions.PowerOffSetting.Enabled;
            // The combo index and ComputerState are cast to each other here and in
            // FillAdvancedEvent, so the item order in FillPCPowerOffComboBox has to follow the
            // enum order.
            cmbPCPowerOffState.SelectedIndex = (int)advancePowerEvent.TimeoutActions.PowerOffSetting.PowerOffAction;
            nudTurnOffPCBatteryValue.Value = advancePowerEvent.TimeoutActions.PowerOffSetting.BatteryTimeout;
            nudTurnOffPCPluggedValue.Value = advancePowerEvent.TimeoutActions.PowerOffSetting.PluggedTimeout;
            cbAlternateShutdown.Checked = advancePowerEvent.TimeoutActions.PowerOffSetting.DefaultEnabled;

            cbDefnInclDiskUtilization.Checked = advancePowerEvent.InactivityDefinitions.DiskUsageSetting.Enabled;
            nudBatteryDiskUtilPercentage.Value = advancePowerEvent.InactivityDefinitions.DiskUsageSetting.BatteryPercentage;
            nudPluggedDiskUtilPercentage.Value = advancePowerEvent.InactivityDefinitions.DiskUsageSetting.PluggedPercentage;
            nudDiskUtilSamplingSec.Value = advancePowerEvent.InactivityDefinitions.DiskUsageSetting.Interval;

            cbDefnInclCpuUtilization.Checked = advancePowerEvent.InactivityDefinitions.CpuUsageSetting.Enabled;
            nudBatteryCPUPercentage.Value = advancePowerEvent.InactivityDefinitions.CpuUsageSetting.BatteryPercentage;
            nudPluggedCPUPercentage.Value = advancePowerEvent.InactivityDefinitions.CpuUsageSetting.PluggedPercentage;
            nudCPUSamplingSec.Value = advancePowerEvent.InactivityDefinitions.CpuUsageSetting.Interval;

            cbDefnInclNetworkUtilization.Checked = advancePowerEvent.InactivityDefinitions.NetworkUsageSetting.Enabled;
            nudBatteryNetworkPercentage.Value = advancePowerEvent.InactivityDefinitions.NetworkUsageSetting.BatteryPercentage;
            nudPluggedNetworkPercentage.Value = advancePowerEvent.InactivityDefinitions.NetworkUsageSetting.PluggedPercentage;
            nudNetworkSamplingSec.Value = advancePowerEvent.InactivityDefinitions.NetworkUsageSetting.Interval;
        }


        /// <summary>
        /// Besides filling the start-time list, this starts the form collapsed: the height is
        /// reduced by the advanced panel and the panel is hidden, which
        /// rbAdvancedSettings_CheckedChanged later undoes.
        /// </summary>
        private void InitilizeDateTimeCombo()
        {
            this.Height -= panAdvSettings.Height;
            panAdvSettings.Visible = false;

            cmbStartTime.Items.Clear();

            // English gets 48 twelve-hour items, AM block first, each block starting at 12:00
            // (12:00 AM, 12:30 AM ... 11:30 PM); other languages get 48 items from 00:00 to 23:30.
            if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
            {
                string amStr = "AM;PM";
                string hourStr = "12:00;12:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;08:30;09:00;09:30;10:00;10:30;11:00;11:30";
                foreach (string amPmString in amStr.Split(';'))
                {
                    foreach (string hourValue in hourStr.Split(';'))
                    {
                        cmbStartTime.Items.Add((hourValue + " " + amPmString));
                    }
                }
            }
            else
            {
                string hourStr24 = "00:00;00:30;01:00;01:30;02:00;02:30;03:00;03:30;04:00;04:30;05:00;05:30;06:00;06:30;07:00;07:30;08:00;08:30;09:00;09:30;10:00;10:30;11:00;11:30;12:00;12:30;13:00;13:30;14:00;14:30;15:00;15:30;16:00;16:30;17:00;17:30;18:00;18:30;19:00;19:30;20:00;20:30;21:00;21:30;22:00;22:30;23:00;23:30";
                foreach (string hour_value in hourStr24.Split(';'))
                {
                    cmbStartTime.Items.Add(hour_value);
                }
            }
        }

        /// <summary>
        /// The three items stay in this order because their index is cast to ComputerState;
        /// Shutdown, at index 2, is selected by default.
        /// </summary>
        private void FillPCPowerOffComboBox()
        {
            // Items cannot be modified while a DataSource is set, so the DataSource is cleared
            // first.
            cmbPCPowerOffState.DataSource = null;
            cmbPCPowerOffState.Items.Clear();
            cmbPCPowerOffState.Items.Add(PowerSaveResourceMgr.GetString("tag_ppced_Standby"));
            cmbPCPowerOffState.Items.Add(PowerSaveResourceMgr.GetString("tag_ppced_Hibernate"));
            cmbPCPowerOffState.Items.Add(PowerSaveResourceMgr.GetString("tag_Shutdown"));
            if (cmbPCPowerOffState.Items.Count > 0)
            {
                cmbPCPowerOffState.SelectedItem = (PowerSaveResourceMgr.GetString("tag_Shutdown"));
            }
        }

        /// <summary>
        /// Compares m_currentPowerEvent with every row's tag except the row at indexToIgnore; -1
        /// checks all rows. A clash needs the same StartTime minute and at least one shared weekday
        /// bit: Mo+We (0x0A) against We only (0x08) clashes, while Mo against Tu (0x02 &amp; 0x04 =
        /// 0) does not. On a clash it shows the message itself and returns true.
        /// </summary>
        private bool IsDuplicateItem(DataGridView dgvToCheck, int indexToIgnore)
        {
            bool isDuplicate = false;
            foreach (DataGridViewRow item in dgvToCheck.Rows)
            {
                if (item.Index != indexToIgnore)
                {
                    PowerEvent curPowerEvent = (PowerEvent)item.Tag;
                    if (curPowerEvent.StartTime == m_currentPowerEvent.StartTime
                        && ((curPowerEvent.Weekdays & m_currentPowerEvent.Weekdays) > 0))
                    {
                        isDuplicate = true;
                        break;
                    }
                }
            }

            if (isDuplicate)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_MultipleEvent"), PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns 24-hour HH:mm text into 12-hour form; text containing a, A, p or P is returned
        /// unchanged. It reads fixed positions, two hour digits, a separator, then two minute
        /// digits. For example, 14:30 becomes 02:30 PM, 12:15 becomes 12:15 PM, and 09:00 becomes
        /// 09:00 AM.
        /// </summary>
        private string ChangeTimeFormat(string time)
        {
            string newTime = time;
            if (time.Contains("a") || time.Contains("A") || time.Contains("p") || time.Contains("P"))
            {
                return newTime;
            }
            int hour = int.Parse(time.Substring(0, 2));
            int minute = int.Parse(time.Substring(3, 2));
            string ap = "AM";
            if (hour > 12)
            {
                hour -= 12;
                ap = "PM";
            }
            else if (hour == 12)
            {
                ap = "PM";
            }
            newTime = hour.ToString().PadLeft(2, '0') + ":" + minute.ToString().PadLeft(2, '0') + " " + ap;
            return newTime;
        }

        /// <summary>
        /// Parses loosely typed start-time text and, when valid, rewrites the combo in normalized
        /// form, which fires TextChanged and enables OK. Digits before the first colon form the
        /// hour and digits after it the minutes, with a single minute digit padded, so 7:5 becomes
        /// 705. Letters are kept only to look for a or p, other characters are ignored, and any
        /// exception leaves the result false.
        /// </summary>
        private bool IsStartTimeSpecifiedValid()
        {
            bool isTimeValid = false;
            try
            {
                string strCmbText = cmbStartTime.Text;
                if (!string.IsNullOrEmpty(strCmbText))
                {
                    string strHr = "";
                    string strMi = "";
                    string strDigits = "";
                    string strTime = "";
                    bool bColonFound = false;
                    foreach (char curChar in strCmbText.ToCharArray())
                    {
                        string strCur = curChar.ToString();
                        if (IsNumeric(strCur))
                        {
                            if (bColonFound)
                            {
                                strMi += strCur;
                            }
                            else
                            {
                                strHr += strCur;
                            }
                        }

                        if (IsCharacter(strCur))
                        {
                            if (strCur.Equals(":"))
                            {
                                bColonFound = true;
                            }
                            strTime += strCur;
                        }
                    }

                    strDigits = strHr;
                    if (bColonFound && strMi.Length != 0)
                    {
                        if (strMi.Length == 1)
                        {
                            strDigits += "0";
                        }
                        strDigits += strMi;
                    }

                    int hourValue;
                    int minuteValue = 0;
                    string amPm = "";

                    if ((strTime.Contains("a")) || (strTime.Contains("A")))
                    {
                        amPm = "AM";
                    }
                    else if ((strTime.Contains("p")) || (strTime.Contains("P")))
                    {
                        amPm = "PM";
                    }

                    // The digit count decides the split. Four or more digits use the first two as
                    // the hour and the next two as minutes (1230 gives 12:30); three use one hour
                    // digit (930 gives 9:30); one or two digits are an hour with minute 0; no
                    // digits give 12 AM.
                    if (strDigits.Length >= 4)
                    {
                        hourValue = int.Parse(strDigits.Substring(0, 2));
                        minuteValue = int.Parse(strDigits.Substring(2, 2));
                    }
                    else if (strDigits.Length == 3)
                    {
                        hourValue = int.Parse(strDigits.Substring(0, 1));
                        minuteValue = int.Parse(strDigits.Substring(1, 2));
                    }
                    else if (strDigits.Length == 2)
                    {
                        hourValue = int.Parse(strDigits.Substring(0, 2));
                    }
                    else if (strDigits.Length == 1)
                    {
                        hourValue = int.Parse(strDigits.Substring(0, 1));
                    }
                    else
                    {
                        hourValue = 12;
                        amPm = "AM";
                    }

                    bool bHourInRange = true;
                    // In English, hours 13 to 23 become PM hours 1 to 11, 24 becomes 12 AM, and
                    // anything above 24 is invalid. Without a typed a or p, hours 8 to 11 default
                    // to AM and all other hours, including 12 and 1 to 7, default to PM; hour 0
                    // becomes 12 AM. So 705 gives 07:05 PM and 930p gives 09:30 PM.
                    if (PowerSaveResourceMgr.TwoLetterLanguageName.Equals("EN", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (hourValue > 12)
                        {
                            if (hourValue > 24)
                            {
                                bHourInRange = false;
                            }
                            else
                            {
                                if (hourValue == 24)
                                {
                                    amPm = "AM";
                                }
                                else
                                {
                                    amPm = "PM";
                                }
                                hourValue -= 12;
                            }
                        }
                        else if (string.IsNullOrEmpty(amPm))
                        {
                            if ((hourValue > 7) && (hourValue < 12))
                            {
                                amPm = "AM";
                            }
                            else
                            {
                                amPm = "PM";
                            }
                        }

                        if (hourValue == 0)
                        {
                            hourValue = 12;
                            amPm = "AM";
                        }
                    }
                    else
                    {
                        // 24-hour mode converts a typed AM or PM to 24-hour form, then drops it,
                        // and 24 wraps to 0.
                        if (amPm == "PM" && hourValue < 12)
                        {
                            // For example, 7:30 PM typed in 24-hour mode gives 19:30, and a typed
                            // 12 AM becomes 00 only when digits were present.
                            hourValue += 12;
                        }
                        else if (amPm == "AM" && hourValue == 12 && strDigits.Length != 0)
                        {
                            hourValue = 0;
                        }
                        amPm = "";
                        if (hourValue > 24)
                        {
                            bHourInRange = false;
                        }
                        else if (hourValue == 24)
                        {
                            hourValue = 0;
                        }
                    }
                    
                    // Minutes of 60 or more fail and leave the typed text as it was. In 24-hour
                    // mode amPm is empty, so the rewritten text ends in a space, which
                    // ChangeTimeFormat's fixed positions still read.
                    if (bHourInRange && minuteValue < 60)
                    {
                        cmbStartTime.Text = hourValue.ToString().PadLeft(2, '0') + ":" + minuteValue.ToString().PadLeft(2, '0') + " " + amPm;
                        isTimeValid = true;
                    }
                }
            }
            catch
            {
            }
            return isTimeValid;
        }

        /// <summary>
        /// Each caller passes a single character, so Contains acts as a membership test against the
        /// ten ASCII digits.
        /// </summary>
        private bool IsNumeric(string text)
        {
            const string sDigits = "0123456789";
            return (sDigits.Contains(text));
        }

        /// <summary>
        /// ASCII letters and the colon; the colon marks where hour digits stop and minute digits
        /// start.
        /// </summary>
        private bool IsCharacter(string text)
        {
            const string sChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ:";
            return (sChars.Contains(text));
        }

        /// <summary>
        /// Keeps the current instance when its type matches the checked radio and creates a new
        /// object of the right subtype otherwise, so the previous type's fields are dropped on a
        /// type change. All three Fill calls run, but the dynamic and advanced ones return early
        /// unless the object is their subtype.
        /// </summary>
        private void UpdatePowerEventObject()
        {
            if (rbShutDown.Checked)
            {
                if (m_currentPowerEvent == null || m_currentPowerEvent.EventType != PowerEventType.Event_Shutdown)
                {
                    m_currentPowerEvent = new ShutdownPowerEvent();
                }
            }
            else if (rbDynamicConfig.Checked)
            {
                if (m_currentPowerEvent == null || m_currentPowerEvent.EventType != PowerEventType.Event_Dynamic)
                {
                    m_currentPowerEvent = new DynamicPowerEvent();
                }
            }
            else if (rbAdvancedSettings.Checked)
            {
                if (m_currentPowerEvent == null || m_currentPowerEvent.EventType != PowerEventType.Event_Advanced)
                {
                    m_currentPowerEvent = new AdvancePowerEvent();
                }
            }

            FillBasicPowerEvent();
            FillDynamicEvent();
            FillAdvancedEvent();
        }

        /// <summary>
        /// Copies every advanced control into the event, including fields that are disabled because
        /// their checkbox is clear, so their last values are stored as well.
        /// </summary>
        private void FillAdvancedEvent()
        {
            AdvancePowerEvent advancedPowerEvent = m_currentPowerEvent as AdvancePowerEvent;
            if (advancedPowerEvent == null)
            {
                return;
            }

            advancedPowerEvent.MonitorAfterKeyboardMouse = rbAfterActivity.Checked;

            advancedPowerEvent.TimeoutActions.MonitorOffSetting.Enabled = cbTurnOffMonitor.Checked;
            advancedPowerEvent.TimeoutActions.MonitorOffSetting.BatteryTimeout = (int)nudTurnOffMonBatteryValue.Value;
            advancedPowerEvent.TimeoutActions.MonitorOffSetting.PluggedTimeout = (int)nudTurnOffMonPluggedValue.Value;

            advancedPowerEvent.TimeoutActions.DiskOffSetting.Enabled = cbTurnOffHdd.Checked;
            advancedPowerEvent.TimeoutActions.DiskOffSetting.BatteryTimeout = (int)nudTurnOffHDDBatteryValue.Value;
            advancedPowerEvent.TimeoutActions.DiskOffSetting.PluggedTimeout = (int)nudTurnOffHDDPluggedValue.Value;

            advancedPowerEvent.TimeoutActions.PowerOffSetting.Enabled = cbTurnOffPC.Checked;
            advancedPowerEvent.TimeoutActions.PowerOffSetting.PowerOffAction = (ComputerState)cmbPCPowerOffState.SelectedIndex;
            advancedPowerEvent.TimeoutActions.PowerOffSetting.BatteryTimeout = (int)nudTurnOffPCBatteryValue.Value;
            advancedPowerEvent.TimeoutActions.PowerOffSetting.PluggedTimeout = (int)nudTurnOffPCPluggedValue.Value;
            advancedPowerEvent.TimeoutActions.PowerOffSetting.DefaultEnabled = cbAlternateShutdown.Checked;

            advancedPowerEvent.InactivityDefinitions.DiskUsageSetting.Enabled = cbDefnInclDiskUtilization.Checked;
            advancedPowerEvent.InactivityDefinitions.DiskUsageSetting.BatteryPercentage = (int)nudBatteryDiskUtilPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.DiskUsageSetting.PluggedPercentage = (int)nudPluggedDiskUtilPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.DiskUsageSetting.Interval = (int)nudDiskUtilSamplingSec.Value;

            advancedPowerEvent.InactivityDefinitions.CpuUsageSetting.Enabled = cbDefnInclCpuUtilization.Checked;
            advancedPowerEvent.InactivityDefinitions.CpuUsageSetting.BatteryPercentage = (int)nudBatteryCPUPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.CpuUsageSetting.PluggedPercentage = (int)nudPluggedCPUPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.CpuUsageSetting.Interval = (int)nudCPUSamplingSec.Value;

            advancedPowerEvent.InactivityDefinitions.NetworkUsageSetting.Enabled = cbDefnInclNetworkUtilization.Checked;
            advancedPowerEvent.InactivityDefinitions.NetworkUsageSetting.BatteryPercentage = (int)nudBatteryNetworkPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.NetworkUsageSetting.PluggedPercentage = (int)nudPluggedNetworkPercentage.Value;
            advancedPowerEvent.InactivityDefinitions.NetworkUsageSetting.Interval = (int)nudNetworkSamplingSec.Value;
        }

        /// <summary>
        /// All dynamic settings come from the single slider value: the monitor turns off after that
        /// many minutes and the computer action follows after twice that. A value of 10 gives 10,
        /// 20 and State_StandBy; a value of 5 gives 5, 10 and State_Off.
        /// </summary>
        private void FillDynamicEvent()
        {
            DynamicPowerEvent dynamicPowerEvent = m_currentPowerEvent as DynamicPowerEvent;
            if (dynamicPowerEvent == null)
            {
                return;
            }

            dynamicPowerEvent.MonitorOffTimeout = trackBar.Value;
            dynamicPowerEvent.PowerOffTimeout = (trackBar.Value * 2);
            if (trackBar.Value <= 5)
            {
                dynamicPowerEvent.PowerOffAction = ComputerState.State_Off;
            }
            else
            {
                dynamicPowerEvent.PowerOffAction = ComputerState.State_StandBy;
            }
        }

        /// <summary>
        /// Converts the combo text to minutes since midnight by way of 12-hour text, DateTime.Parse
        /// and TimeSpan.TryParse: 02:30 PM becomes 14:30:00, which gives 870.
        /// </summary>
        private void FillBasicPowerEvent()
        {
            string strTimeValue = ChangeTimeFormat(cmbStartTime.Text);
            strTimeValue.ToUpper();
            strTimeValue = DateTime.Parse(strTimeValue).ToString("HH:mm:ss");

            TimeSpan interval = new TimeSpan();
            if (!TimeSpan.TryParse(strTimeValue, out interval))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_SavingFailed"), PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On a failed parse the message is shown and no field is written, so the event
                // keeps its previous values.
                return;
            }

            m_currentPowerEvent.StartTime = (int)interval.TotalMinutes;
            m_currentPowerEvent.Note = txtNote.Text.Trim();
            m_currentPowerEvent.Wakeup = cbWakeClient.Checked;

            // The mask is reset to 0 first, and an unchecked day ORs the mask with itself, leaving
            // it unchanged. Mo and Fr checked give 0x02 | 0x20 = 0x22.
            m_currentPowerEvent.Weekdays = 0;
            m_currentPowerEvent.Weekdays |= (cbMo.Checked ? 0x02 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbTu.Checked ? 0x04 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbWe.Checked ? 0x08 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbTh.Checked ? 0x10 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbFr.Checked ? 0X20 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbSa.Checked ? 0X40 : m_currentPowerEvent.Weekdays);
            m_currentPowerEvent.Weekdays |= (cbSu.Checked ? 0X01 : m_currentPowerEvent.Weekdays);
        }

        /// <summary>
        /// The alternate-shutdown checkbox is enabled only when the PC action is on and the
        /// selected state index is not State_Off; its Checked value is left as it is.
        /// </summary>
        private void AlternameShutdownEnabledState()
        {
            if(cbTurnOffPC.Checked)
            {
                if (cmbPCPowerOffState.SelectedIndex == (int)ComputerState.State_Off)
                {
                    cbAlternateShutdown.Enabled = false;
                }
                else
                {
                    cbAlternateShutdown.Enabled = true;
                }
            }
            else
            {
                cbAlternateShutdown.Enabled = false;
            }
        }

        /// <summary>
        /// This runs on both check and uncheck, so the form grows or shrinks by the advanced panel
        /// height once per transition.
        /// </summary>
        private void rbAdvancedSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAdvancedSettings.Checked)
            {
                this.Height += panAdvSettings.Height;
                panAdvSettings.Visible = true;
                txtNote.Text = GetUniqueNote();

                // Forcing the flag to false makes the call hide the inactivity sub-panel if it is
                // showing and then flip the flag, so the next arrow click shows it.
                bShowAdditionalInactivityDef = false;
                showAdditionalInactivityDef();
            }
            else
            {
                this.Height -= panAdvSettings.Height;
                panAdvSettings.Visible = false;
            }
            btnOK.Enabled = true;
        }

        private void cmbStartTime_Leave(object sender, EventArgs e)
        {
            // The start time is checked only when the combo loses focus, and btnOK_Click reads the
            // stored result.
            this.m_bInvalidTimeSpecified = !IsStartTimeSpecifiedValid();
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            ShowToolTip(2000);
            btnOK.Enabled = true;
        }

        /// <summary>
        /// The labels and slider are enabled only for the dynamic type. Enabling the slider fires
        /// trackBar_EnabledChanged, which shows the tip; disabling it does the same, but no tip
        /// appears because this radio is already clear.
        /// </summary>
        private void rbDynamicConfig_CheckedChanged(object sender, EventArgs e)
        {
            if (rbDynamicConfig.Checked)
            {
                lblLow.Enabled = true;
                lblIncreased.Enabled = true;
                trackBar.Enabled = true;

                txtNote.Text = GetUniqueNote();
            }
            else
            {
                lblLow.Enabled = false;
                lblIncreased.Enabled = false;
                trackBar.Enabled = false;
            }
            btnOK.Enabled = true;
        }

        private void rbShutDown_CheckedChanged(object sender, EventArgs e)
        {
            // Only a newly checked shutdown radio regenerates the note, but the uncheck still
            // counts as a change for OK.
            if (rbShutDown.Checked)
            {
                txtNote.Text = GetUniqueNote();
            }
            btnOK.Enabled = true;
        }

        /// <summary>
        /// The checks run in order: non-empty note, note not used by another row (the edited row
        /// may keep its own, compared ignoring case), start-time flag, at least one weekday, then
        /// advanced values. Only after all of them pass are the event, the grid and the note set
        /// changed and the dialog closed with OK; any failure returns with the dialog still open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string noteString = txtNote.Text.Trim();
            if (string.IsNullOrEmpty(noteString))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_InvalidNoteMsg"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtNote.Focus();
                return;
            }
            if (m_lstUniqueNotes.Contains(noteString))
            {
                if (string.IsNullOrEmpty(m_selectedPowerEventNote)
                    || (!m_selectedPowerEventNote.Equals(noteString, StringComparison.CurrentCultureIgnoreCase)))
                {
                    MessageBox.Show(PowerSaveResourceMgr.GetString("tag_InvalidNoteMsg"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtNote.Focus();
                    return;
                }
            }

            if (this.m_bInvalidTimeSpecified)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_InvalidStartTimeMsg"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                cmbStartTime.Focus();
                return;
            }

            if ((!cbSu.Checked) && (!cbMo.Checked) && (!cbTu.Checked)
                && (!cbWe.Checked) && (!cbTh.Checked) && (!cbFr.Checked) && (!cbSa.Checked))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_secd_Error_SelectWeekDay"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!ValidateAdvancedControlValues())
            {
                return;
            }

            // Cells in grid column order: start time as 12-hour text, tick or blank images for Mo
            // to Su, the note, the wake-up image, then plain booleans for Mo to Su.
            object[] newDataItem = new object[]{
                    ChangeTimeFormat(cmbStartTime.Text),
                    (cbMo.Checked ? m_imgTickmark : m_imgBlank),
                    (cbTu.Checked ? m_imgTickmark : m_imgBlank),
                    (cbWe.Checked ? m_imgTickmark : m_imgBlank),
                    (cbTh.Checked ? m_imgTickmark : m_imgBlank),
                    (cbFr.Checked ? m_imgTickmark : m_imgBlank),
                    (cbSa.Checked ? m_imgTickmark : m_imgBlank),
                    (cbSu.Checked ? m_imgTickmark : m_imgBlank),
                    noteString,
                    (cbWakeClient.Checked ? m_imgTickmark : m_imgBlank),
                    (cbMo.Checked),
                    (cbTu.Checked),
                    (cbWe.Checked),
                    (cbTh.Checked),
                    (cbFr.Checked),
                    (cbSa.Checked),
                    (cbSu.Checked)};

            // IsDuplicateItem compares against m_currentPowerEvent filled from the form. The row
            // values above are taken from the controls and do not depend on this.
            if (m_dgvPowerSchedule.SelectedRows.Count > 0)
            {
                int selectedRowIndex = m_dgvPowerSchedule.CurrentRow.Index;
                // A separate object is filled for the check so the row's stored event is only
                // changed once the edit is accepted.
                PowerEvent editedPowerEvent = m_currentPowerEvent;
                // Only FillBasicPowerEvent runs on this temporary object, which is enough because
                // IsDuplicateItem reads just StartTime and Weekdays.
                m_currentPowerEvent = new ShutdownPowerEvent();
                FillBasicPowerEvent();
                bool bDuplicate = IsDuplicateItem(m_dgvPowerSchedule, selectedRowIndex);
                m_currentPowerEvent = editedPowerEvent;
                if (bDuplicate)
                {
                    return;
                }
                UpdatePowerEventObject();
                // The old note is read from the row's Note cell before the row is removed, then
                // replaced in the shared set by the accepted note.
                m_lstUniqueNotes.Remove(m_dgvPowerSchedule.Rows[selectedRowIndex].Cells["Note"].Value.ToString());
                m_lstUniqueNotes.Add(noteString);

                // Removing and inserting at the same index keeps the row's position, and the new
                // row gets the built event as its Tag.
                m_dgvPowerSchedule.Rows.RemoveAt(selectedRowIndex);
                m_dgvPowerSchedule.Rows.Insert(selectedRowIndex, newDataItem);
                m_dgvPowerSchedule.Rows[selectedRowIndex].Tag = m_currentPowerEvent;
            }
            else
            {
                // In add mode the event is built first because IsDuplicateItem reads it; -1
                // matches no row index, so every row is compared.
                UpdatePowerEventObject();
                if (IsDuplicateItem(m_dgvPowerSchedule, -1))
                {
                    return;
                }

                int addedRowIndex = m_dgvPowerSchedule.Rows.Add(newDataItem);
                m_dgvPowerSchedule.Rows[addedRowIndex].Tag = m_currentPowerEvent;

                m_lstUniqueNotes.Add(noteString);
            }

            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void trackBar_EnabledChanged(object sender, EventArgs e)
        {
            // Shows the longer 4-second tip when the slider becomes enabled through choosing the
            // dynamic type.
            if (rbDynamicConfig.Checked)
            {
                ShowToolTip(4000);
            }
        }

        private void cmbPCPowerOffState_SelectedIndexChanged(object sender, EventArgs e)
        {
            AlternameShutdownEnabledState();
            btnOK.Enabled = true;
        }

        /// <summary>
        /// Each inactivity rule's percentage and sampling fields follow its checkbox; the designer
        /// starts them disabled to match the unchecked default.
        /// </summary>
        private void cbDefnInclDiskUtilization_CheckedChanged(object sender, EventArgs e)
        {
            nudPluggedDiskUtilPercentage.Enabled = cbDefnInclDiskUtilization.Checked;
            nudBatteryDiskUtilPercentage.Enabled = cbDefnInclDiskUtilization.Checked;
            nudDiskUtilSamplingSec.Enabled = cbDefnInclDiskUtilization.Checked;
            btnOK.Enabled = true;
        }

        private void cbDefnInclCpuUtilization_CheckedChanged(object sender, EventArgs e)
        {
            nudPluggedCPUPercentage.Enabled = cbDefnInclCpuUtilization.Checked;
            nudBatteryCPUPercentage.Enabled = cbDefnInclCpuUtilization.Checked;
            nudCPUSamplingSec.Enabled = cbDefnInclCpuUtilization.Checked;
            btnOK.Enabled = true;
        }

        private void cbDefnInclNetworkUtilization_CheckedChanged(object sender, EventArgs e)
        {
            nudPluggedNetworkPercentage.Enabled = cbDefnInclNetworkUtilization.Checked;
            nudBatteryNetworkPercentage.Enabled = cbDefnInclNetworkUtilization.Checked;
            nudNetworkSamplingSec.Enabled = cbDefnInclNetworkUtilization.Checked;
            btnOK.Enabled = true;
        }

        /// <summary>
        /// This also dims the two Minutes labels beside the monitor fields; the hard-disk and PC
        /// handlers leave their labels enabled.
        /// </summary>
        private void cbTurnOffMonitor_CheckedChanged(object sender, EventArgs e)
        {
            nudTurnOffMonPluggedValue.Enabled = cbTurnOffMonitor.Checked;
            nudTurnOffMonBatteryValue.Enabled = cbTurnOffMonitor.Checked;
            lblMinutes1.Enabled = cbTurnOffMonitor.Checked;
            lblMinutes4.Enabled = cbTurnOffMonitor.Checked;
            btnOK.Enabled = true;
        }

        private void cbTurnOffHdd_CheckedChanged(object sender, EventArgs e)
        {
            nudTurnOffHDDPluggedValue.Enabled = cbTurnOffHdd.Checked;
            nudTurnOffHDDBatteryValue.Enabled = cbTurnOffHdd.Checked;
            btnOK.Enabled = true;
        }

        /// <summary>
        /// The PC state combo and timeouts follow the checkbox, then the alternate-shutdown
        /// checkbox is re-evaluated because it depends on both.
        /// </summary>
        private void cbTurnOffPC_CheckedChanged(object sender, EventArgs e)
        {
            cmbPCPowerOffState.Enabled = cbTurnOffPC.Checked;
            nudTurnOffPCPluggedValue.Enabled = cbTurnOffPC.Checked;
            nudTurnOffPCBatteryValue.Enabled = cbTurnOffPC.Checked;
            AlternameShutdownEnabledState();
            btnOK.Enabled = true;
        }

        /// <summary>
        /// This handler and the simple ones below only mark the form as changed by enabling OK.
        /// </summary>
        private void txtNote_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        private void cmbStartTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        private void cbWeekDay_CheckedChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }
        private void cbAlternateShutdown_CheckedChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }
        private void numericUpDownValue_ValueChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }
        private void trackBar_MouseHover(object sender, EventArgs e)
        {
            ShowToolTip(2000);
        }

        private void cmbStartTime_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = true;
        }

        /// <summary>
        /// Lets through only top-row and keypad digits, Backspace, Delete and the left and right
        /// arrows; every other key is suppressed, so no sign, separator or letter reaches the text.
        /// OK is enabled only for keys that get through.
        /// </summary>
        private void Numeric_KeyDown(object sender, KeyEventArgs e)
        {
            if (!e.SuppressKeyPress)
            {
                if ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9)
                    && ((e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9))
                    && (e.KeyCode != Keys.Back)    
                    && (e.KeyCode != Keys.Left)
                    && (e.KeyCode != Keys.Right)
                    && (e.KeyCode != Keys.Delete))
                {
                    e.SuppressKeyPress = true;
                }
            }

            if (!e.SuppressKeyPress)
            {
                btnOK.Enabled = true;
            }
        }

        /// <summary>
        /// Runs when a numeric field is validated on losing focus, so the typed text is pushed into
        /// Value before the dialog reads it.
        /// </summary>
        private void Numeric_Validating(object sender, CancelEventArgs e)
        {
            FixDotNetBug((NumericUpDown)sender);
        }

        /// <summary>
        /// Empty text is replaced by Minimum, for example 5 for the disk percentages, and the text
        /// is then written to Value. If Convert.ToDecimal fails or the Value setter rejects a
        /// number outside Minimum and Maximum, an error is shown and the text is reset to the
        /// current Value.
        /// </summary>
        private void FixDotNetBug(NumericUpDown control)
        {
            decimal ctrlValue = control.Value;
            try
            {
                if (control.Text == String.Empty)
                {
                    control.Text = control.Minimum.ToString();
                }
                control.Value = Convert.ToDecimal(control.Text);
            }
            catch
            {
                MessageBox.Show(null, PowerSaveResourceMgr.GetString("tag_pc_EnteredValueIsInvalid"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                control.Text = control.Value.ToString();
            }
        }

        /// <summary>
        /// Applies the pending flag: showing the sub-panel switches the arrow to up and adds its
        /// height to the advanced panel and the form, and hiding it does the reverse. The Visible
        /// checks stop the height from being added or removed twice when the panel is already in
        /// the requested state, and the flag is flipped at the end.
        /// </summary>
        private void showAdditionalInactivityDef()
        {
            if (bShowAdditionalInactivityDef && !panelAdditionalInactivityDef.Visible)
            {
                picAdditionalInactivityDef.Image = (Image)PowerSaveResourceMgr.GetObject("arrow_up");
                panAdvSettings.Height += panelAdditionalInactivityDef.Height;
                this.Height += panelAdditionalInactivityDef.Height;
            }
            if (!bShowAdditionalInactivityDef && panelAdditionalInactivityDef.Visible)
            {
                picAdditionalInactivityDef.Image = (Image)PowerSaveResourceMgr.GetObject("arrow_down");
                panAdvSettings.Height -= panelAdditionalInactivityDef.Height;
                this.Height -= panelAdditionalInactivityDef.Height;
            }
            panelAdditionalInactivityDef.Visible = bShowAdditionalInactivityDef;
            bShowAdditionalInactivityDef = !bShowAdditionalInactivityDef;
        }

        private void picAdditionalInactivityDef_Click(object sender, EventArgs e)
        {
            // Each click on the arrow image toggles the inactivity sub-panel.
            showAdditionalInactivityDef();
        }
    }
}
