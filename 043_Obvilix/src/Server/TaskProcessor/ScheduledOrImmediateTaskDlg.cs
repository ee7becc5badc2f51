/*
 * Runs a WinForms dialog where the user chooses to run a task now or on a schedule (one time,
 * every N days, chosen weekdays, a day of chosen months, or a given week and weekday of chosen
 * months), and sets the action's automatic WOL and active-time behaviour. The public constructor
 * chains to the private one, which builds the combos and tagged checkbox lists. It then loads an
 * existing trigger into the controls through the ConfigureDialogForTask overloads. Load fills the
 * behaviour controls. OK writes the behaviour back into the shared ActionBehaviour, builds a
 * trigger through the console's factory, validates it and keeps it in m_schedule for GetSchedule.
 * Checking radioNow or radioScheduled resizes and reflows the form between two stored heights.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using EActiveTimeForAction = Obvilix.Server.TaskProcessor.EditActionBehaviour.EActiveTimeForAction;
using ActiveTimeInfo = Obvilix.Server.TaskProcessor.EditActionBehaviour.ActiveTimeInfo;
using WeekInfo = Obvilix.Server.TaskProcessor.TaskSchedulerDlg.WeekInfo;
using DaysInfo = Obvilix.Server.TaskProcessor.TaskSchedulerDlg.DaysInfo;
using ETriggerType = Obvilix.Server.TaskProcessor.TaskSchedulerDlg.ETriggerType;

namespace Obvilix.Server.TaskProcessor
{
    public partial class ScheduledOrImmediateTaskDlg : CoreForm
    {
        /// <summary>
        /// Supplies message boxes, help and the trigger factory; while it is null, CreateTrigger
        /// returns null and OK leaves a scheduled run unsaved.
        /// </summary>
        private ICoreConsole Console { get; set; }
        /// <summary>
        /// The chained private constructor runs first, so controls, combos, checkbox lists and
        /// m_bNowOnlyAction are all set before this body reads them. taskName is used as both title
        /// and label text. m_bIsEnableBehaviourConfiguration must be set before radioNow is checked
        /// below, because that check fires a handler that decides whether to hide the advanced
        /// group.
        /// </summary>
        public ScheduledOrImmediateTaskDlg(ICoreConsole console, string taskName, TaskProcessorHelper taskProcessorHelper, HelpContexts helpContext, ref ActionBehaviour actionBehaviour, TaskStatus taskStatus = null, bool loadinsSingleTimeScheduledAction = false, bool nowOnlyAction = false)
            : this(console, taskName, taskName ,nowOnlyAction)
        {
            m_bLoadinsSingleTimeScheduledAction = loadinsSingleTimeScheduledAction;
            // Behaviour configuration stays off for the wakeup and take-over actions even when the
            // task's behaviour allows it, and stays off when taskStatus is null.
            bool bIsWorkstationInSupportedPlatformNodeWakeup = taskStatus != null && taskStatus.TaskActionParams != null && CoreLoadinConstants.wakeupActionId.Equals(taskStatus.TaskActionParams.ActionId);
            bool bIsWorkstationInSupportedPlatformTakeOverSessionNodeWakeup = taskStatus != null && taskStatus.TaskActionParams != null && CoreLoadinConstants.takeOverWorkstationActionId.Equals(taskStatus.TaskActionParams.ActionId);
            m_bIsEnableBehaviourConfiguration = taskStatus != null && taskStatus.Behaviour.EnableBehaviourConfiguration && !bIsWorkstationInSupportedPlatformNodeWakeup && !bIsWorkstationInSupportedPlatformTakeOverSessionNodeWakeup;
            m_actionBehaviour = actionBehaviour;
            // Set before radioNow is checked so its handler sees it. A caller may still clear the
            // public setter before the form loads, and ScheduledOrImmediateTaskDlg_Load then hides
            // the advanced group if it is still shown.
            DoesCurrentUserHavePrivilegeEditActionBehaviour = true;
            // Checking radioNow fires radioNow_CheckedChanged, which shrinks the form, hides the
            // schedule panel and may hide the advanced group.
            radioNow.Checked = true;
            // With radioScheduled disabled, the user can't leave the immediate choice.
            if (m_bNowOnlyAction)
            {
                radioNow.Checked = true;
                radioScheduled.Enabled = false;
            }
            // Only the first trigger of an existing schedule is loaded. Checking radioScheduled
            // afterwards shows the panel with the loaded values. Disabling radioNow keeps a
            // scheduled task from being switched to an immediate run.
            if (taskStatus != null && taskStatus.Schedule != null)
            {
                m_schedule = taskStatus.Schedule[0];
                ConfigureDialogForTask(m_schedule);
                radioNow.Enabled = false;
                radioScheduled.Checked = true;
            }
            m_coreHelpContexts = helpContext;
            // A helper is only stored along with a taskStatus that carries action params.
            // PopulateEditActionBehaviourControls uses the action id to look up a stored
            // behaviour.
            if (taskProcessorHelper != null)
            {
                m_taskProcessorHelper = taskProcessorHelper;
                m_currenttaskactionId = taskStatus.TaskActionParams.ActionId;
            }
        }
        /// <summary>
        /// Holds the trigger loaded from the task, and is replaced by the newly built trigger when
        /// OK succeeds.
        /// </summary>
        private Trigger m_schedule;
        private HelpContexts m_coreHelpContexts;
        /// <summary>
        /// Shared with the caller: the behaviour controls are filled from it on Load, and
        /// SetWOLProperties writes into it on OK.
        /// </summary>
        private ActionBehaviour m_actionBehaviour;
        /// <summary>
        /// The checkbox Tags hold the month or day enum flags. Both lists stay empty for now-only
        /// actions, because the private constructor returns before filling them.
        /// </summary>
        private readonly List<CheckBox> m_MonthsCheckboxes = new List<CheckBox>();
        private readonly List<CheckBox> m_DaysCheckboxes = new List<CheckBox>();
        /// <summary>
        /// When set, radioScheduled_CheckedChanged forces radioOneTime and disables the recurring
        /// choices.
        /// </summary>
        private bool m_bLoadinsSingleTimeScheduledAction = false;
        private bool m_bSetWOLDefault = false;
        private bool m_bIsEnableBehaviourConfiguration = false;
        bool m_bNowOnlyAction = false;
        private TaskProcessorHelper m_taskProcessorHelper;
        private ActionId m_currenttaskactionId;

        private static Tracing m_tracer = new Tracing("CoreConsole", "ScheduledOrImmediateTaskDlg");

        /// <summary>
        /// Computed once from the designer height. The radio handlers reset Size to one of these
        /// before any shrink for the advanced group, so repeated toggling never shrinks the form
        /// twice.
        /// </summary>
        private readonly int m_heightwithAdvanceSetting;
        private readonly int m_heightwithOutAdvanceSetting;

        /// <summary>
        /// Set once the advanced group has been hidden, so Load skips a second shrink.
        /// </summary>
        private bool m_bEnabledActionConfigControls;
        /// <summary>
        /// Runs from Load. It copies the behaviour flags into the check boxes, then shows the
        /// active time as a value and a unit. When the behaviour holds the 3-minute value with
        /// active time off, a stored behaviour from the helper takes its place.
        /// </summary>
        private void PopulateEditActionBehaviourControls()
        {
          
            if (m_actionBehaviour != null)
            {
                // Setting Checked fires checkWakeupActive_CheckedChanged, which enables or
                // disables the value and unit controls to match, but only if the state actually
                // changes.
                checkWakeupAutoWol.Checked = m_actionBehaviour.EnableAutomaticWOL;
                checkWakeupActive.Checked = m_actionBehaviour.EnableActiveTime;
                checkWakeupActive.Enabled = m_actionBehaviour.IsActiveTimeEditable;
                ActionBehaviour actionBehaviours  = null;
                
                // Only when the behaviour holds exactly 3 minutes with active time off is the
                // helper, if one was given, asked for a stored behaviour for this action. A missing
                // helper or a null result falls back to m_actionBehaviour.
                if (m_taskProcessorHelper != null && m_actionBehaviour.ActiveTime.Equals(new TimeSpan(0, 3, 0)) && !m_actionBehaviour.EnableActiveTime)
                {
                    actionBehaviours = m_taskProcessorHelper.GetTaskActionBehaviourIfExists(m_currenttaskactionId);
                  
                }
                if (actionBehaviours == null)
                {
                    actionBehaviours = m_actionBehaviour;
                }
                // SelectedIndex is set first because it raises
                // comboWakeupActiveTime_SelectedIndexChanged, which sets the NumericUpDown limits
                // for that unit before Value is assigned; an out-of-range Value would throw.
                // Indexes 0, 1 and 2 mean days, hours and minutes, which assumes the unit combo
                // was filled in enum order. Example: 120 minutes, if below
                // ActionBehaviour_MaxMinutes, falls in Hours, giving index 1 and value 2.
                switch (GetActiveTimeCategory(actionBehaviours.ActiveTime))
                {
                    case EActiveTimeForAction.ActiveTime_Minutes:
                        comboWakeupActiveTime.SelectedIndex = 2;
                        numericUpDownActiveTime.Value = (decimal)actionBehaviours.ActiveTime.TotalMinutes;
                        break;
                    case EActiveTimeForAction.ActiveTime_Hours:
                        comboWakeupActiveTime.SelectedIndex = 1;
                        numericUpDownActiveTime.Value = (decimal)actionBehaviours.ActiveTime.TotalHours;
                        break;
                    case EActiveTimeForAction.ActiveTime_Days:
                        comboWakeupActiveTime.SelectedIndex = 0;
                        numericUpDownActiveTime.Value = (decimal)actionBehaviours.ActiveTime.TotalDays;
                        break;
                }
                // Covers the case where the box was already unchecked, so no CheckedChanged event
                // fired to disable these controls.
                if (!checkWakeupActive.Checked)
                {
                    numericUpDownActiveTime.Enabled = comboWakeupActiveTime.Enabled = checkWakeupActive.Checked;
                }
            }
            // Runs even when m_actionBehaviour is null, and works on whatever item the unit combo
            // currently holds.
            CheckLimitsOfActiveWOLTime();
        }
        /// <summary>
        /// Builds the controls and the lists every mode needs. For now-only actions it stops after
        /// the active-time unit combo, because the week, day and month choices are never shown.
        /// </summary>
        private ScheduledOrImmediateTaskDlg(ICoreConsole coreConsole, string title, string lblMessage, bool nowOnlyAction)
        {
            InitializeComponent();
            //update the height of dialog with setting options and without setting options
            m_heightwithAdvanceSetting = Size.Height - 7;
            m_heightwithOutAdvanceSetting = Size.Height - (panelSetting.Height + 11);
            // The title becomes the task name followed by the localized configuration text.
            Text = string.Format("{0} {1}", title, ConsoleResourceMgr.GetString("tag_ts_taskConfiguration"));
            labelTaskName.Text = string.Format("{0}:", title);
            Console = coreConsole;
            m_bNowOnlyAction = nowOnlyAction;
            IsScheduled = false;
            ScheduledTime = DateTime.MinValue;
            // Two minutes ahead, so an unedited one-time run passes the past-time check in
            // ValidateScheduleType if OK is pressed in time.
            dtPickerTime.Value = DateTime.Now.AddMinutes(2);
            // A provisional height. radioNow_CheckedChanged or radioScheduled_CheckedChanged later
            // sets the real one.
            Size = new Size(Width, 230);
            panelSetting.Enabled = false;
            panelSetting.Visible = false;
            // While the schedule panel is hidden, the advanced group sits just below
            // radioScheduled.
            groupAdvanceSetting.Location = new Point(groupAdvanceSetting.Location.X, radioScheduled.Location.Y + radioScheduled.Height + 15);
            // Each unit item keeps its enum value plus the resource text "tag_ts_" + name for
            // display; NotAvailable is left out, so the combo holds only selectable units.
            foreach (EActiveTimeForAction activetimeenum in Enum.GetValues(typeof(EActiveTimeForAction)))
            {
                if (activetimeenum != EActiveTimeForAction.ActiveTime_NotAvailable)
                {
                    ActiveTimeInfo activeTimeInfo = new ActiveTimeInfo();
                    activeTimeInfo.ActiveTimeForAction = activetimeenum;
                    activeTimeInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + activetimeenum);
                    comboWakeupActiveTime.Items.Add(activeTimeInfo);
                }
            }
            if (m_bNowOnlyAction)
            {
                return;
            }
            // Lists every WhichWeek name except AllWeeks. Each item keeps the raw name, which
            // ConfigureDialogForTask matches against, and the resource text, which
            // ParseLocalizedEnumValue reads back.
            foreach (string sWhichWeek in Enum.GetNames(typeof(WhichWeek)))
            {
                if (!sWhichWeek.Equals("AllWeeks"))
                {
                    WeekInfo weekInfo = new WeekInfo();
                    weekInfo.WhichWeek = sWhichWeek;
                    weekInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + sWhichWeek);
                    comboWhichWeek.Items.Add(weekInfo);
                }
            }
            // Index 0 is the first WhichWeek name in declaration order; setting Sorted to false
            // keeps the items in that order.
            comboWhichWeek.SelectedIndex = 0;
            comboWhichWeek.Sorted = false;

            // AllDays and NoDays are excluded, leaving one entry per single weekday.
            foreach (string sDay in Enum.GetNames(typeof(DaysOfTheWeek)))
            {
                if (!sDay.Equals("AllDays") && !sDay.Equals("NoDays"))
                {
                    DaysInfo daysinfo = new DaysInfo();
                    daysinfo.WhichDay = sDay;
                    daysinfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + sDay);
                    comboDayOfWeek.Items.Add(daysinfo);
                }
            }
            comboDayOfWeek.SelectedIndex = 0;
            comboDayOfWeek.Sorted = false;

            InitMonthsCheckBoxList();
            InitDaysCheckBoxList();
        }

        /// <summary>
        /// Picks the display unit from whole minutes and hours, both truncated. Anything above
        /// ActionBehaviour_MaxHours shows as days. From ActionBehaviour_MaxMinutes up, a whole
        /// number of days shows as days and anything else as hours. Below that, a whole number of
        /// hours shows as hours and anything else as minutes. Example below the minutes limit: 90
        /// minutes gives 90 % 60 = 30, so Minutes; 180 minutes gives 0, so Hours.
        /// </summary>
        EActiveTimeForAction GetActiveTimeCategory(TimeSpan activeTime)
        {
            long minutes = (long)activeTime.TotalMinutes;
            long hours = (long)activeTime.TotalHours;
            if (hours > ConsoleConstants.ActionBehaviour_MaxHours)
            {
                return EActiveTimeForAction.ActiveTime_Days;
            }
            else if (minutes >= ConsoleConstants.ActionBehaviour_MaxMinutes)
            {
                if (hours % 24 == 0)
                {
                    return EActiveTimeForAction.ActiveTime_Days;
                }
                return EActiveTimeForAction.ActiveTime_Hours;
            }
            else
            {
                if (minutes % 60 == 0)
                {
                    return EActiveTimeForAction.ActiveTime_Hours;
                }
                return EActiveTimeForAction.ActiveTime_Minutes;
            }
        }
        public bool IsScheduled { get; private set; }
        public DateTime ScheduledTime { get; private set; }
        /// <summary>
        /// Derived from the radios on each read. If radioScheduled is not checked, no trigger type
        /// applies; otherwise the first checked recurrence in the order one time, daily, weekly
        /// decides.
        /// </summary>
        private ETriggerType TriggerType
        {
            get
            {
                if (!radioScheduled.Checked)
                {
                    return ETriggerType.EtriggerType_NotAvailable;
                }
                if (radioOneTime.Checked)
                {
                    return ETriggerType.RunOnce;
                }
                if (radioDaily.Checked)
                {
                    return ETriggerType.RunDaily;
                }
                if (radioWeekly.Checked)
                {
                    return ETriggerType.RunWeekly;
                }
                // Reached only when no earlier recurrence radio is checked. Any state other than
                // monthly with day-of-month ends in RunMonthlyDOW.
                if (radioMonthly.Checked && radioDayOfMonth.Checked)
                {
                    return ETriggerType.RunMonthly;
                }
                else
                {
                    return ETriggerType.RunMonthlyDOW;
                }
            }
        }

        public bool IsSetWOLDefault { get { return m_bSetWOLDefault; } }
        /// <summary>
        /// Hides the advanced group when the user lacks the privilege or behaviour configuration is
        /// off, shrinking the form by the group height plus 11. It doesn't check
        /// m_bEnabledActionConfigControls itself; the radio handlers reset Size before calling it,
        /// so each shrink starts from a fresh height.
        /// </summary>
        private void EnableDisableActionBehaviourConfigurationControls()
        {
            if (!DoesCurrentUserHavePrivilegeEditActionBehaviour || !m_bIsEnableBehaviourConfiguration)
            {
                this.groupAdvanceSetting.Enabled = false;
                this.groupAdvanceSetting.Visible = false;
                this.Size = new Size(this.Size.Width, this.Size.Height - ((this.groupAdvanceSetting.Height) + 11));
                m_bEnabledActionConfigControls = true;
            }
        }

        /// <summary>
        /// Set true by the public constructor; read whenever the advanced group may be hidden.
        /// </summary>
        public bool DoesCurrentUserHavePrivilegeEditActionBehaviour { get; set;}

        /// <summary>
        /// Tags each month box with its MonthsOfTheYear flag. CreateTrigger ORs these Tags into a
        /// mask, and the monthly ConfigureDialogForTask overloads test them against a trigger's
        /// mask.
        /// </summary>
        private void InitMonthsCheckBoxList()
        {
            checkJan.Tag = MonthsOfTheYear.January;
            m_MonthsCheckboxes.Add(checkJan);
            checkFeb.Tag = MonthsOfTheYear.February;
            m_MonthsCheckboxes.Add(checkFeb);
            checkMar.Tag = MonthsOfTheYear.March;
            m_MonthsCheckboxes.Add(checkMar);
            checkApr.Tag = MonthsOfTheYear.April;
            m_MonthsCheckboxes.Add(checkApr);
            checkMay.Tag = MonthsOfTheYear.May;
            m_MonthsCheckboxes.Add(checkMay);
            checkJun.Tag = MonthsOfTheYear.June;
            m_MonthsCheckboxes.Add(checkJun);
            checkJul.Tag = MonthsOfTheYear.July;
            m_MonthsCheckboxes.Add(checkJul);
            checkAug.Tag = MonthsOfTheYear.August;
            m_MonthsCheckboxes.Add(checkAug);
            checkSep.Tag = MonthsOfTheYear.September;
            m_MonthsCheckboxes.Add(checkSep);
            checkOct.Tag = MonthsOfTheYear.October;
            m_MonthsCheckboxes.Add(checkOct);
            checkNov.Tag = MonthsOfTheYear.November;
            m_MonthsCheckboxes.Add(checkNov);
            checkDec.Tag = MonthsOfTheYear.December;
            m_MonthsCheckboxes.Add(checkDec);
        }

        /// <summary>
        /// Same scheme for weekdays with DaysOfTheWeek flags, Monday first.
        /// </summary>
        private void InitDaysCheckBoxList()
        {
            checkMonday.Tag = DaysOfTheWeek.Monday;
            m_DaysCheckboxes.Add(checkMonday);
            checkTuesday.Tag = DaysOfTheWeek.Tuesday;
            m_DaysCheckboxes.Add(checkTuesday);
            checkWednesday.Tag = DaysOfTheWeek.Wednesday;
            m_DaysCheckboxes.Add(checkWednesday);
            checkThursday.Tag = DaysOfTheWeek.Thursday;
            m_DaysCheckboxes.Add(checkThursday);
            checkFriday.Tag = DaysOfTheWeek.Friday;
            m_DaysCheckboxes.Add(checkFriday);
            checkSaturday.Tag = DaysOfTheWeek.Saturday;
            m_DaysCheckboxes.Add(checkSaturday);
            checkSunday.Tag = DaysOfTheWeek.Sunday;
            m_DaysCheckboxes.Add(checkSunday);
        }

        /// <summary>
        /// Writes the behaviour controls into m_actionBehaviour and returns false only when a
        /// minutes value falls below ActionBehaviour_MinMinutes. In that case the error box is
        /// shown and EnableAutomaticWOL is already written, but ActiveTime and EnableActiveTime are
        /// left unchanged.
        /// </summary>
        private bool SetWOLProperties()
        {
            bool bRetVal = false;
            m_actionBehaviour.EnableAutomaticWOL = checkWakeupAutoWol.Checked;
            if (checkWakeupActive.Checked)
            {
                ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)comboWakeupActiveTime.SelectedItem;
                try
                {
                    // The decimal is truncated to int before it becomes a TimeSpan.
                    int value = (int)numericUpDownActiveTime.Value;
                    switch (activeTimeInfo.ActiveTimeForAction)
                    {
                        case EActiveTimeForAction.ActiveTime_Minutes:
                            // Only minutes get a lower-bound check here. Hours and days rely on
                            // the limits CheckLimitsOfActiveWOLTime put on the NumericUpDown.
                            if (value < ConsoleConstants.ActionBehaviour_MinMinutes)
                            {
                                Console.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ts_ActiveTimeLessthanMinimum"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return bRetVal;
                            }
                            // Example: value 45 in minutes gives 45 minutes, value 2 in hours
                            // gives 2 hours, and value 2 in days gives 48 hours.
                            m_actionBehaviour.ActiveTime = new TimeSpan(0, value, 0);
                            break;
                        case EActiveTimeForAction.ActiveTime_Hours:
                            m_actionBehaviour.ActiveTime = new TimeSpan(value, 0, 0);
                            break;
                        case EActiveTimeForAction.ActiveTime_Days:
                            m_actionBehaviour.ActiveTime = new TimeSpan(value, 0, 0, 0);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failure is only logged; the method still returns true and goes on to write
                    // EnableActiveTime.
                    m_tracer.Warning("Exeception in SetWOLProperties exception = " + e.Message);
                }
            }
            // Written even when unchecked, which leaves the previous ActiveTime in place.
            m_actionBehaviour.EnableActiveTime = checkWakeupActive.Checked;
            return bRetVal = true;
        }
        /// <summary>
        /// Sets the NumericUpDown range for the selected unit from ConsoleConstants. Changing
        /// Minimum or Maximum pulls the current value into the new range, so switching units can
        /// change the number shown.
        /// </summary>
        void CheckLimitsOfActiveWOLTime()
        {
            ActiveTimeInfo activeTimeInfo = (ActiveTimeInfo)comboWakeupActiveTime.SelectedItem;
            switch (activeTimeInfo.ActiveTimeForAction)
            {
                case EActiveTimeForAction.ActiveTime_Minutes:
                    numericUpDownActiveTime.Minimum = ConsoleConstants.ActionBehaviour_MinMinutes;
                    numericUpDownActiveTime.Maximum = ConsoleConstants.ActionBehaviour_MaxMinutes;
                    break;
                case EActiveTimeForAction.ActiveTime_Hours:
                    numericUpDownActiveTime.Minimum = ConsoleConstants.ActionBehaviour_MinHours;
                    numericUpDownActiveTime.Maximum = ConsoleConstants.ActionBehaviour_MaxHours;
                    break;
                case EActiveTimeForAction.ActiveTime_Days:
                    numericUpDownActiveTime.Minimum = ConsoleConstants.ActionBehaviour_MinDays;
                    numericUpDownActiveTime.Maximum = ConsoleConstants.ActionBehaviour_MaxDays;
                    break;
            }
           
        }

        /// <summary>
        /// Saves the behaviour first, so it is written even if trigger validation later keeps the
        /// dialog open. DialogResult is set here because btnOk, unlike btnCancel, has no
        /// DialogResult of its own.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            bool bRetVal =  SetWOLProperties();
            if (!bRetVal)
            {
                return;
            }
            // There is no return here. Execution reaches the radioNow branch, which is checked
            // because radioScheduled is disabled, and that branch clears IsScheduled and returns.
            if (m_bNowOnlyAction)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            // An immediate run builds no trigger, and m_schedule keeps whatever it held.
            if (radioNow.Checked)
            {
                IsScheduled = false;
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            // A null trigger or a failed check leaves the dialog open. On a failed check the
            // validator has already shown its message.
            Trigger result = CreateTrigger();
            if (result != null && ValidateScheduleType(result))
            {
                IsScheduled = true;
                DialogResult = DialogResult.OK;
                m_schedule = result;
                Close();
            }
        }

        /// <summary>
        /// Opens the advanced-settings help topic only when help contexts were supplied; otherwise
        /// the click does nothing.
        /// </summary>
        private void LinkLabel_HowAddWks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (m_coreHelpContexts != null)
            {
                var helpContext = m_coreHelpContexts.GetHelpContext(ConsoleNode.HelpCoreAdvanceSettingsDialog);
                Console.ShowHelp(helpContext);
            }
        }

        /// <summary>
        /// The value and the unit are editable only while active time is on.
        /// </summary>
        private void checkWakeupActive_CheckedChanged(object sender, EventArgs e)
        {
            bool bChecked = checkWakeupActive.Checked;
            numericUpDownActiveTime.Enabled = comboWakeupActiveTime.Enabled = bChecked;
        }

        /// <summary>
        /// Each unit change resets the value limits for that unit.
        /// </summary>
        private void comboWakeupActiveTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckLimitsOfActiveWOLTime();
        }

        /// <summary>
        /// Fills the behaviour controls before the form shows. It then hides the advanced group
        /// unless a radio handler already did, which avoids shrinking the form a second time.
        /// </summary>
        private void ScheduledOrImmediateTaskDlg_Load(object sender, EventArgs e)
        {
            PopulateEditActionBehaviourControls();
            if (!m_bEnabledActionConfigControls)
            {
                EnableDisableActionBehaviourConfigurationControls();
            }
        }

        /// <summary>
        /// Reacts only to being checked; a one-time run needs only the date and time pickers, so
        /// all recurrence groups are hidden.
        /// </summary>
        private void radioOneTime_CheckedChanged(object sender, EventArgs e)
        {
            if (radioOneTime.Checked)
            {
                dtPickerDate.Enabled = true;
                dtPickerTime.Enabled = true;
                groupBox_Daily.Visible = false;
                groupBox_Weekly.Visible = false;
                groupBox_Monthly.Visible = false;
            }
        }

        /// <summary>
        /// Shows only the daily group. The handler of the radio being unchecked does nothing, so
        /// the newly checked radio's handler sets the visibility.
        /// </summary>
        private void radioDaily_CheckedChanged(object sender, EventArgs e)
        {
            if (radioDaily.Checked)
            {
                groupBox_Daily.Visible = true;
                groupBox_Weekly.Visible = false;
                groupBox_Monthly.Visible = false;
                dailyNumericDays.Enabled = true;
            }
        }

        /// <summary>
        /// Shows only the weekly group when checked.
        /// </summary>
        private void radioWeekly_CheckedChanged(object sender, EventArgs e)
        {
            if (radioWeekly.Checked)
            {
                groupBox_Weekly.Visible = true;
                groupBox_Daily.Visible = false;
                groupBox_Monthly.Visible = false;
            }
        }

        /// <summary>
        /// Shows only the monthly group when checked.
        /// </summary>
        private void radioMonthly_CheckedChanged(object sender, EventArgs e)
        {
            if (radioMonthly.Checked)
            {
                groupBox_Monthly.Visible = true;
                groupBox_Daily.Visible = false;
                groupBox_Weekly.Visible = false;
            }
        }

        /// <summary>
        /// Switches to the short layout: the form takes the stored height without settings, the
        /// panel is hidden, and the advanced group moves up under radioScheduled. The group may
        /// then be hidden, and the form is re-centred over its owner.
        /// </summary>
        private void radioNow_CheckedChanged(object sender, EventArgs e)
        {
            if (radioNow.Checked)
            {
                Size = new Size(Width, m_heightwithOutAdvanceSetting);
                panelSetting.Visible = false;
                panelSetting.Enabled = false;
                groupAdvanceSetting.Location = new Point(groupAdvanceSetting.Location.X, radioScheduled.Location.Y + radioScheduled.Height + 11);
                EnableDisableActionBehaviourConfigurationControls();
                CenterToParent();
            }
        }

        /// <summary>
        /// Switches to the tall layout with the settings panel visible and the advanced group moved
        /// below it, then applies the same hide-and-recenter steps as radioNow.
        /// </summary>
        private void radioScheduled_CheckedChanged(object sender, EventArgs e)
        {
            if (radioScheduled.Checked)
            {
                Size = new Size(Width, m_heightwithAdvanceSetting);
                panelSetting.Visible = true;
                panelSetting.Enabled = true;
                dtPickerDate.Enabled = true;
                dtPickerTime.Enabled = true;
                groupAdvanceSetting.Location = new Point(groupAdvanceSetting.Location.X, panelSetting.Location.Y + panelSetting.Height + 11);
                // For single-time actions, one-time is forced and the other recurrence radios
                // can't be chosen.
                if (m_bLoadinsSingleTimeScheduledAction)
                {
                    radioOneTime.Checked = true;
                    radioDaily.Enabled = false;
                    radioMonthly.Enabled = false;
                    radioWeekly.Enabled = false;
                }
                EnableDisableActionBehaviourConfigurationControls();
                CenterToParent();
            }
        }

        /// <summary>
        /// Doesn't test Checked, so it runs when the radio is unchecked as well. The monthly
        /// ConfigureDialogForTask overloads therefore set these enable states directly after
        /// setting the radios.
        /// </summary>
        private void radioDayOfWeek_CheckedChanged(object sender, EventArgs e)
        {
            dayOfMonth.Enabled = false;
            comboWhichWeek.Enabled = true;
            comboDayOfWeek.Enabled = true;
        }

        /// <summary>
        /// Likewise runs on both check and uncheck; only dayOfMonth stays editable.
        /// </summary>
        private void radioDayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            comboWhichWeek.Enabled = false;
            comboDayOfWeek.Enabled = false;
            dayOfMonth.Enabled = true;
        }

        /// <summary>
        /// The decimal is truncated to ushort; the designer limits the control to 1–31.
        /// </summary>
        protected ushort GetDaysInterval
        {
            get { return (ushort)dailyNumericDays.Value; }
        }

        /// <summary>
        /// Checks the built trigger against the form and shows an error box on the first problem.
        /// Daily triggers and the no-trigger case pass without checks.
        /// </summary>
        private bool ValidateScheduleType(Trigger result)
        {
            ETriggerType triggerType = TriggerType;
            switch (triggerType)
            {
                case ETriggerType.RunOnce:
                    // RunOnce triggers come from CreateOneTimeTrigger, so the cast matches; a fire
                    // time already past is rejected.
                    if ((result as OneTimeTrigger).FireTime < DateTime.Now)
                    {
                        MessageBox.Show(null, ConsoleResourceMgr.GetString("tag_ts_TimePassed"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                    break;

                case ETriggerType.RunWeekly:
                    {
                        bool checkedBoxFound = false;
                        foreach (CheckBox checkBox in m_DaysCheckboxes)
                        {
                            // ORs over every box, so a single checked day is enough.
                            checkedBoxFound |= checkBox.Checked;
                        }
                        if (!checkedBoxFound)
                        {
                            MessageBox.Show(null, ConsoleResourceMgr.GetString("tag_ts_SelectDay"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                    break;

                case ETriggerType.RunMonthlyDOW:
                case ETriggerType.RunMonthly:
                    {
                        bool checkedBoxFound = false;
                        foreach (CheckBox checkBox in m_MonthsCheckboxes)
                        {
                            checkedBoxFound |= checkBox.Checked;
                        }
                        if (!checkedBoxFound)
                        {
                            MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_ts_SelectMonth"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        // In day-of-month mode, a day too large for any checked month is rejected.
                        // In day-of-week mode the unused day value is silently reset to 1 instead.
                        // Example: day 31 with April checked fails the 30-day test below.
                        string DayOfMonthErrorString = ConsoleResourceMgr.GetString("tag_ts_InvalidDayOfMonth");
                        if ((checkJan.Checked || checkMar.Checked || checkMay.Checked || checkJul.Checked || checkAug.Checked || checkOct.Checked || checkDec.Checked) && dayOfMonth.Value > 31)
                        {
                            if (radioDayOfMonth.Checked)
                            {
                                MessageBox.Show(this, DayOfMonthErrorString, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                            dayOfMonth.Value = 1;
                        }
                        if (checkFeb.Checked)
                        {
                            // February uses the current year: 29 days in a leap year and 28
                            // otherwise, so day 29 passes only in a leap year.
                            int Max_Feb_Day = DateTime.DaysInMonth(DateTime.Today.Year, 2);
                            if (dayOfMonth.Value > Max_Feb_Day)
                            {
                                if (radioDayOfMonth.Checked)
                                {
                                    MessageBox.Show(this, DayOfMonthErrorString, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return false;
                                }
                                dayOfMonth.Value = 1;
                            }
                        }
                        if ((checkApr.Checked || checkJun.Checked || checkSep.Checked || checkNov.Checked) && dayOfMonth.Value > 30)
                        {
                            if (radioDayOfMonth.Checked)
                            {
                                MessageBox.Show(this, DayOfMonthErrorString, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                            dayOfMonth.Value = 1;
                        }
                    }
                    break;

            }
            return true;
        }
        /// <summary>
        /// Builds a trigger of the type TriggerType selects through the console's factory. It
        /// returns null when there is no console or no scheduled type.
        /// </summary>
        private Trigger CreateTrigger()
        {
            if (Console == null)
            {
                return null;
            }
            DateTime timeOfDay = dtPickerTime.Value;
            DateTime dateOfDay = dtPickerDate.Value;
            // Takes the date from the date picker and the time from the time picker; milliseconds
            // are dropped.
            System.DateTime selectedDateAndTime = new System.DateTime((UInt16)dateOfDay.Year, (UInt16)dateOfDay.Month, (UInt16)dateOfDay.Day, (UInt16)timeOfDay.Hour, (UInt16)timeOfDay.Minute, (UInt16)timeOfDay.Second);
            ETriggerType triggerType = TriggerType;

            switch (triggerType)
            {
                case ETriggerType.RunOnce:
                    return Console.TaskProcessor.Factory.CreateOneTimeTrigger(selectedDateAndTime);

                case ETriggerType.RunDaily:
                    return Console.TaskProcessor.Factory.CreateDailyTrigger(selectedDateAndTime, GetDaysInterval);

                case ETriggerType.RunWeekly:
                    {
                        DaysOfTheWeek DaysOfTheWeekMask = (DaysOfTheWeek)0;
                        foreach (CheckBox checkBox in m_DaysCheckboxes)
                        {
                            // Example: Monday and Friday checked give a mask of Monday | Friday.
                            // With no day checked the mask is 0, which ValidateScheduleType then
                            // rejects.
                            DaysOfTheWeekMask |= ((checkBox.Checked) ? (DaysOfTheWeek)checkBox.Tag : 0);
                        }
                        return Console.TaskProcessor.Factory.CreateWeeklyTrigger(selectedDateAndTime, DaysOfTheWeekMask, (ushort)weeklyNumericWeeks.Value);
                    }

                case ETriggerType.RunMonthly:
                    {
                        MonthsOfTheYear MonthMask = (MonthsOfTheYear)0;
                        foreach (CheckBox checkBox in m_MonthsCheckboxes)
                        {
                            MonthMask |= ((checkBox.Checked) ? (MonthsOfTheYear)checkBox.Tag : 0);
                        }
                        // Only the single day from dayOfMonth is passed.
                        return Console.TaskProcessor.Factory.CreateMonthlyTrigger(selectedDateAndTime, MonthMask, new int[] { (int)dayOfMonth.Value });
                    }

                case ETriggerType.RunMonthlyDOW:
                    {
                        MonthsOfTheYear MonthMask = (MonthsOfTheYear)0;
                        foreach (CheckBox checkBox in m_MonthsCheckboxes)
                        {
                            MonthMask |= ((checkBox.Checked) ? (MonthsOfTheYear)checkBox.Tag : 0);
                        }
                        // The combo text is the localized display name, so it is mapped back to
                        // the enum value by comparing resource strings.
                        WhichWeek whichWeek = (WhichWeek)ParseLocalizedEnumValue(typeof(WhichWeek), comboWhichWeek.Text);
                        DaysOfTheWeek daysFilter = (DaysOfTheWeek)ParseLocalizedEnumValue(typeof(DaysOfTheWeek), comboDayOfWeek.Text);
                        return Console.TaskProcessor.Factory.CreateMonthlyDayOfTheWeekTrigger(selectedDateAndTime, daysFilter, whichWeek, MonthMask);
                    }
            }

            return null;
        }

        /// <summary>
        /// Wraps m_schedule in a new one-trigger schedule. It returns null when no trigger was
        /// loaded or built, as after an immediate run of a new task.
        /// </summary>
        public TaskSchedule GetSchedule()
        {
            if (m_schedule == null)
            {
                return null;
            }
            TaskSchedule schedule = Console.TaskProcessor.Factory.CreateTaskSchedule();
            schedule.Add(m_schedule);

            return schedule;
        }
        /// <summary>
        /// Returns the first value of typeOfEnum whose "tag_ts_" + name resource compares equal to
        /// the given text, and throws ArgumentException when none does. If two values share a text,
        /// the first wins.
        /// </summary>
        public Enum ParseLocalizedEnumValue(Type typeOfEnum, string localizedEnumString)
        {
            bool bFound = false;
            // Only a placeholder: it is replaced on a match, and otherwise the method throws.
            Enum matchingValue = WhichWeek.First;
            foreach (Enum value in Enum.GetValues(typeOfEnum))
            {
                string enRawText = value.ToString();
                string enLocalText = ConsoleResourceMgr.GetString("tag_ts_" + enRawText);
                if (localizedEnumString.CompareTo(enLocalText) == 0)
                {
                    matchingValue = value;
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                throw new ArgumentException(string.Format("String {0} not found in the localized values of the {1} enum.", localizedEnumString, typeOfEnum.ToString()));

            }
            return matchingValue;
        }
        /// <summary>
        /// Dispatches on the runtime type to the matching static overload. The first matching test
        /// wins, and any other trigger type reaches the overload that throws.
        /// </summary>
        private void ConfigureDialogForTask(Trigger schedule)
        {
            if (schedule is OneTimeTrigger)
            {
                ConfigureDialogForTask((OneTimeTrigger)schedule, this);
            }
            else if (schedule is DailyTrigger)
            {
                ConfigureDialogForTask((DailyTrigger)schedule, this);
            }
            else if (schedule is WeeklyTrigger)
            {
                ConfigureDialogForTask((WeeklyTrigger)schedule, this);
            }
            else if (schedule is MonthlyTrigger)
            {
                ConfigureDialogForTask((MonthlyTrigger)schedule, this);
            }
            else if (schedule is MonthlyDayOfTheWeekTrigger)
            {
                ConfigureDialogForTask((MonthlyDayOfTheWeekTrigger)schedule, this);
            }
            else
            {
                ConfigureDialogForTask(schedule, this);
            }
        }
        /// <summary>
        /// Both pickers take FireTime; each shows only its date or time part by its format.
        /// </summary>
        private static void ConfigureDialogForTask(OneTimeTrigger trigger, ScheduledOrImmediateTaskDlg dialog)
        {
            dialog.radioOneTime.Checked = true;
            dialog.dtPickerTime.Value = trigger.FireTime;
            dialog.dtPickerDate.Value = trigger.FireTime;
        }

        private static void ConfigureDialogForTask(DailyTrigger trigger, ScheduledOrImmediateTaskDlg dialog)
        {
            dialog.radioDaily.Checked = true;
            dialog.dtPickerTime.Value = trigger.FireTime;
            dialog.dtPickerDate.Value = trigger.FireTime;
            // Intervals above 365 are capped at 365 before being assigned.
            if (trigger.DaysInterval > 365)
            {
                dialog.dailyNumericDays.Value = 365;
            }
            else
            {
                dialog.dailyNumericDays.Value = trigger.DaysInterval;
            }
            dialog.dailyNumericDays.Enabled = true;
        }

        private static void ConfigureDialogForTask(WeeklyTrigger weeklySchedule, ScheduledOrImmediateTaskDlg dialog)
        {
            dialog.radioWeekly.Checked = true;
            dialog.dtPickerTime.Value = weeklySchedule.FireTime;
            dialog.dtPickerDate.Value = weeklySchedule.FireTime;

            // Clamped to 1–52 before assignment.
            if (weeklySchedule.WeeklyInterval < 1)
            {
                dialog.weeklyNumericWeeks.Value = 1;
            }
            else if (weeklySchedule.WeeklyInterval > 52)
            {
                dialog.weeklyNumericWeeks.Value = 52;
            }
            else
            {
                dialog.weeklyNumericWeeks.Value = weeklySchedule.WeeklyInterval;
            }
            foreach (CheckBox checkBox in dialog.m_DaysCheckboxes)
            {
                // Each day box is checked when its Tag flag is set in WeekDays.
                checkBox.Checked = (weeklySchedule.WeekDays & (DaysOfTheWeek)checkBox.Tag) != 0;
            }
        }

        private static void ConfigureDialogForTask(MonthlyTrigger monthlySchedule, ScheduledOrImmediateTaskDlg dialog)
        {
            dialog.radioMonthly.Checked = true;
            dialog.radioDayOfMonth.Checked = true;
            dialog.radioDayOfWeek.Checked = false;
            dialog.dayOfMonth.Enabled = true;
            dialog.comboDayOfWeek.Enabled = false;
            dialog.comboWhichWeek.Enabled = false;
            dialog.dtPickerTime.Value = monthlySchedule.FireTime;
            dialog.dtPickerDate.Value = monthlySchedule.FireTime;

            // Only the first entry of Days is shown, clamped to 1–31; any further days are
            // ignored.
            if (monthlySchedule.Days[0] < 1)
            {
                dialog.dayOfMonth.Value = 1;
            }
            else if (monthlySchedule.Days[0] > 31)
            {
                dialog.dayOfMonth.Value = 31;
            }
            else
            {
                dialog.dayOfMonth.Value = monthlySchedule.Days[0];
            }

            foreach (CheckBox checkBox in dialog.m_MonthsCheckboxes)
            {
                checkBox.Checked = (monthlySchedule.Months & (MonthsOfTheYear)checkBox.Tag) != 0;
            }
        }

        private static void ConfigureDialogForTask(MonthlyDayOfTheWeekTrigger monthlyScheduleDOW, ScheduledOrImmediateTaskDlg dialog)
        {
            dialog.radioMonthly.Checked = true;
            dialog.radioDayOfMonth.Checked = false;
            dialog.radioDayOfWeek.Checked = true;
            dialog.dayOfMonth.Enabled = false;
            dialog.comboDayOfWeek.Enabled = true;
            dialog.comboWhichWeek.Enabled = true;
            dialog.dtPickerTime.Value = monthlyScheduleDOW.FireTime;
            dialog.dtPickerDate.Value = monthlyScheduleDOW.FireTime;

            // Despite the variable names, the match is on raw enum names stored in the combo
            // items, not on display text. If no item matches, the selection stays at index 0 from
            // the constructor.
            string localizedWeek = Enum.GetName(typeof(WhichWeek), monthlyScheduleDOW.WhichWeeks);
            foreach (object week in dialog.comboWhichWeek.Items)
            {
                WeekInfo weeklist = (WeekInfo)week;
                if (localizedWeek.Equals(weeklist.WhichWeek))
                {
                    dialog.comboWhichWeek.SelectedItem = week;
                    break;
                }
            }
            // Same lookup for the weekday: a single-day value matches its combo entry by name.
            string localizedDay = Enum.GetName(typeof(DaysOfTheWeek), monthlyScheduleDOW.WeekDays);
            foreach (object day in dialog.comboDayOfWeek.Items)
            {
                DaysInfo daylist = (DaysInfo)day;
                if (daylist.WhichDay.Equals(localizedDay))
                {
                    dialog.comboDayOfWeek.SelectedItem = day;
                    break;
                }
            }
            foreach (CheckBox checkBox in dialog.m_MonthsCheckboxes)
            {
                checkBox.Checked = (monthlyScheduleDOW.Months & (MonthsOfTheYear)checkBox.Tag) != 0;
            }
        }

        /// <summary>
        /// Reached only for trigger types none of the overloads handle; loading such a trigger
        /// throws from the public constructor.
        /// </summary>
        private static void ConfigureDialogForTask(Trigger schedule, ScheduledOrImmediateTaskDlg dialog)
        {
            throw new ArgumentOutOfRangeException("Invalid schedule trigger: Unexpected triggerType. ");
        }
    }
}
