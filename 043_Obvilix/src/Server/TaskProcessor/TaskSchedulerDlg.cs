/*
 * Shows a modal WinForms dialog where the user sets one schedule trigger for a named task: once,
 * daily, weekly, monthly on a day number, or monthly on a given week and weekday. The constructors
 * fill the week and weekday combo boxes with localized labels. When an existing schedule is
 * passed, they copy its first trigger into the controls through the ConfigureDialogForTask
 * overloads. The schedule radio buttons swap which group box is visible, and TriggerType reads
 * those radios back. On OK, btnOK_Click builds a trigger with CreateTrigger, checks the name,
 * time, weekdays, months and day number, and stores the trigger in m_schedule, which GetSchedule
 * then wraps in a new TaskSchedule.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Windows.Forms;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// After the dialog closes, callers read the outcome through DialogResult, GetTaskName and
    /// GetSchedule; DialogResult is set to OK in one place only, the last branch of btnOK_Click.
    /// </summary>
    public class TaskSchedulerDlg : CoreForm
    {
        #region Types and Data

        /// <summary>
        /// TriggerType maps the radio buttons to this enum. RunMonthly and RunMonthlyDOW share the
        /// Monthly radio and are told apart by radioDayOfMonth. TriggerType never returns
        /// EtriggerType_NotAvailable.
        /// </summary>
        internal enum ETriggerType
        {
            RunOnce,
            RunDaily,
            RunWeekly,
            RunMonthly,
            RunMonthlyDOW,
            EtriggerType_NotAvailable,
        }

        /// <summary>
        /// Which week display details
        /// </summary>
        internal struct WeekInfo
        {
            /// <summary>
            /// Holds the WhichWeek member name as plain text; loading a day-of-week trigger
            /// compares it with Enum.GetName to find the item to select.
            /// </summary>
            internal string WhichWeek;
            /// <summary>
            /// Localized label read from the resource key tag_ts_ plus the member name; this is the
            /// text the combo shows.
            /// </summary>
            internal string DisplayName;

            /// <summary>
            /// Returning the label makes the combo's Text equal it, and that text is what
            /// ParseLocalizedEnumValue maps back to the enum.
            /// </summary>
            public override string ToString()
            {
                return this.DisplayName;
            }
        }

        /// <summary>
        /// Which day display details
        /// </summary>
        internal struct DaysInfo
        {
            /// <summary>
            /// Holds the DaysOfTheWeek member name as plain text, compared with Enum.GetName when
            /// an existing trigger is loaded.
            /// </summary>
            internal string WhichDay;
            /// <summary>
            /// Localized label from the key tag_ts_ plus the day name, matching the key
            /// ParseLocalizedEnumValue builds.
            /// </summary>
            internal string DisplayName;

            public override string ToString()
            {
                // Returning the label lets dayOfWeek.Text carry it for parsing in CreateTrigger.
                return this.DisplayName;
            }
        }

        #region TriggerUI

        /// <summary>
        /// Names the two monthly modes, which the form selects through radioDayOfMonth and
        /// radioDayOfWeek.
        /// </summary>
        internal enum MonthlyTriggerCategory
        {
            OnDayOfTheMonth, 
            OnDayOfTheWeek
        }

        #endregion

        #endregion

        #region Members and Properties

        /// <summary>
        /// Holds the trigger of the task. It is meant to be used from
        /// GetSchedule.
        /// </summary>
        private Trigger m_schedule;
        /// <summary>
        /// May be null. The help link handler checks for null before asking for a help context, so
        /// a null value makes the link do nothing.
        /// </summary>
        private HelpContexts m_coreHelpContexts;
        /// <summary>
        /// Title given to the constructor, kept so btnOK_Click can compare it with the trimmed text
        /// of the name box.
        /// </summary>
        private string OriginalTaskName { get; set; }
        /// <summary>
        /// Console services: the trigger factory under TaskProcessor, message boxes and help
        /// display. Set once in the basic constructor.
        /// </summary>
        private ICoreConsole Console { get; set; }

        #endregion

        #region Public Methods (ctor/accessors)

        /// <summary>
        /// Chains to the basic constructor first, so the controls and combo lists exist before
        /// ConfigureDialogForTask writes into them. Only schedule[0] is read: one trigger per
        /// dialog, kept in m_schedule until a successful OK replaces it. The help link is made
        /// visible only on this path.
        /// </summary>
        public TaskSchedulerDlg(ICoreConsole console, TaskSchedule schedule, string taskName, HelpContexts coreHelpContexts) : this(console, taskName, coreHelpContexts)
        {
            m_schedule = schedule[0];
            ConfigureDialogForTask(m_schedule);
            this.LinkLabel_HowAddWks.Visible = true;
        }

        /// <summary>
        /// Used alone, this constructor leaves m_schedule null, and the dialog starts with the
        /// designer defaults plus the settings below. InitializeComponent must run first because
        /// every later step reads the controls it creates.
        /// </summary>
        public TaskSchedulerDlg(ICoreConsole console, string title, HelpContexts coreHelpContexts)
        {
            this.InitializeComponent();
            this.Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");
            this.Console = console;
            this.OriginalTaskName = title;
            // The designer makes this box read-only, so the name shown is normally the title
            // passed in.
            this.taskName.Text = title;
            // The one-time time starts one minute ahead, so pressing OK at once normally passes
            // the past-time check in btnOK_Click.
            this.dtPicker1.Value = DateTime.Now.AddMinutes(1);
          
            /////////////////////////////////////////WEEK COMBO BOX. Localization!/////////////////////////////////////////////////

            this.comboWhichWeek.Sorted = false;
            // Items are WeekInfo values; each shows its localized DisplayName, which ToString also
            // returns.
            this.comboWhichWeek.DisplayMember = "DisplayName";

            // Enum.GetNames returns names ordered by value, and Sorted is false, so the combo
            // follows that order and index 0 is the lowest-valued member other than AllWeeks.
            foreach (var weekName in Enum.GetNames(typeof(WhichWeek)))
            {
                // AllWeeks is left out, so this mode always picks a single week.
                if (!weekName.Equals("AllWeeks"))
                {
                    WeekInfo wi = new WeekInfo();
                    wi.WhichWeek = weekName;
                    // The key is tag_ts_ followed by the member name. ParseLocalizedEnumValue
                    // builds the same key, so the shown label and the parsed value stay in step.
                    wi.DisplayName = ConsoleResourceMgr.GetString(String.Concat("tag_ts_", weekName));
                    this.comboWhichWeek.Items.Add(wi);
                }
            }

            // Gives the combo an initial selection, so its Text is a valid label when
            // CreateTrigger parses it even if the user never opens it.
            this.comboWhichWeek.SelectedIndex = 0;
            ///////////////////////////////////////////////////////////////////////////////////////////////////////////

            ////////////////////////////////////////WEEk DAY COMBO BOX. Localization/////////////////////////////////////////////////

            this.dayOfWeek.Sorted = false;
            // Items are DaysInfo values shown by their localized label.
            this.dayOfWeek.DisplayMember = "DisplayName";
            
            //Localizing display 
            foreach (var dayName in Enum.GetNames(typeof(DaysOfTheWeek)))
            {
                // AllDays and NoDays are left out, so the monthly day-of-week mode offers only single days.
                if (!dayName.Equals("AllDays") && !dayName.Equals("NoDays"))
                {
                    DaysInfo wd = new DaysInfo();
                    wd.WhichDay = dayName;
                    // Uses the same tag_ts_ key scheme as the week labels, which the reverse
                    // lookup in ParseLocalizedEnumValue depends on.
                    wd.DisplayName = ConsoleResourceMgr.GetString(String.Concat("tag_ts_", dayName));
                    this.dayOfWeek.Items.Add(wd);
                }
            }

            // Starts on the first single day, so dayOfWeek.Text always holds a label that
            // ParseLocalizedEnumValue can resolve.
            this.dayOfWeek.SelectedIndex = 0;
            //////////////////////////////////////////////////////////////////////////
            this.LinkLabel_HowAddWks.Visible = false;
            // Stored even when null; LinkLabel_HowAddWks_LinkClicked tests it before use.
            m_coreHelpContexts = coreHelpContexts;
        }
        #endregion

	#region Event Handlers
        /// <summary>
        /// Handle the "One time" radio button click, by showing its related group.
        /// // First time triggered by windows, second by client user on click event. So Changed to Click
        /// </summary>
        private void radioButton_OneTime_CheckedChanged(object sender, EventArgs e)
        {
            // Exactly one of the four schedule group boxes is visible at a time. Values inside
            // hidden groups are left as they are, so switching back shows what was entered before.
            this.groupBox_OneTime.Visible = true;
            this.groupBox_Daily.Visible = false;
            this.groupBox_Weekly.Visible = false;
            this.groupBox_Monthly.Visible = false;

        }

        /// <summary>
        /// Handle the "Daily" radio button click, by showing its related group.
        /// // First time triggered by windows, second by client user on click event. So Changed to Click
        /// </summary>
        private void radioButton_Daily_CheckedChanged(object sender, EventArgs e)
        {
            // Shows only the daily group; the daily pickers and interval controls keep their
            // current values.
            this.groupBox_OneTime.Visible = false;
            this.groupBox_Daily.Visible = true;
            this.groupBox_Weekly.Visible = false;
            this.groupBox_Monthly.Visible = false;

        }

        /// <summary>
        /// Handle the "Weekly" radio button click, by showing its related group.
        /// // First time triggered by windows, second by client user on click event. So Changed to Click
        /// </summary>
        private void radioButton_Weekly_CheckedChanged(object sender, EventArgs e)
        {
            // Shows only the weekly group; the checked weekdays and the interval are not reset.
            this.groupBox_OneTime.Visible = false;
            this.groupBox_Daily.Visible = false;
            this.groupBox_Weekly.Visible = true;
            this.groupBox_Monthly.Visible = false;

        }

        /// <summary>
        /// Handle the "Monthly" radio button click, by showing its related group.
        /// // First time triggered by windows, second by client user on click event. So Changed to Click
        /// </summary>
        private void radioButton_Monthly_CheckedChanged(object sender, EventArgs e)
        {
            // Shows only the monthly group. Whether the day-of-month or day-of-week controls are
            // enabled depends on the two radio handlers below.
            this.groupBox_OneTime.Visible = false;
            this.groupBox_Daily.Visible = false;
            this.groupBox_Weekly.Visible = false;
            this.groupBox_Monthly.Visible = true;

        }
        private void button1_Click(object sender, EventArgs e)
        {
            // Wired to btnCancel, whose DialogResult is Cancel. Closing here leaves m_schedule as
            // it was, so GetSchedule still returns the loaded trigger, or null inside a schedule
            // for a new task.
            this.Close();
        }
        #endregion

	#region Schedule Logic

        /// <summary>
        /// Returns the selected type of schedule in the dialog. Based on the
        /// which radio button is checked.
        /// </summary>
        private ETriggerType TriggerType
        {
            get
            {
                // Radios are tested in order One time, Daily, Weekly, and anything else counts as
                // monthly; radioDayOfMonth then picks the monthly kind. Example: Monthly with
                // radioDayOfWeek checked gives RunMonthlyDOW.
                if (this.radioButton_OneTime.Checked)
                    return ETriggerType.RunOnce;

                if (this.radioButton_Daily.Checked)
                    return ETriggerType.RunDaily;

                if (this.radioButton_Weekly.Checked)
                    return ETriggerType.RunWeekly;


                return this.radioDayOfMonth.Checked ? ETriggerType.RunMonthly : ETriggerType.RunMonthlyDOW;
            }
        }

        /// <summary>
        /// Returns the name the user had typed into the dialog
        /// </summary>
        /// <returns></returns>
        public string GetTaskName()
        {
            // Returns the raw text, without the trimming btnOK_Click applies for its own
            // empty-name check.
            return this.taskName.Text;
        }

        /// <summary>
        /// Creates a trigger based on the UI,
        /// according to whichever type of scheduling is selected in the window, but
        /// DOES NOT set whether the trigger is enabled/disabled or its TriggerID (based
        /// on the trigger that was originally passed in via the ctor ).
        /// </summary>
        /// <returns></returns>
        private Trigger CreateTrigger()
        {
            // Placeholder value; every case that returns a trigger assigns its own fire time
            // first.
            var fireTime = DateTime.Now;

            switch (this.TriggerType)
            {
                case ETriggerType.RunOnce:
                    {
                        var timePicker = this.dtPicker1.Value;
                        var datePicker = this.dtPicker2.Value;

                        // Joins the date part of dtPicker2 with the time of day from dtPicker1 and
                        // drops milliseconds. Example: a date of day 5 and a time of 14:30:10 give
                        // day 5 at 14:30:10. Each part is far below ushort's limit, so the casts
                        // keep the values.
                        fireTime = new DateTime((ushort)datePicker.Year,
                                                (ushort)datePicker.Month,
                                                (ushort)datePicker.Day,
                                                (ushort)timePicker.Hour,
                                                (ushort)timePicker.Minute,
                                                (ushort)timePicker.Second);


                        // btnOK_Click later casts the result to OneTimeTrigger, so the factory
                        // must return that type for this call.
                        return this.Console.TaskProcessor.Factory.CreateOneTimeTrigger(fireTime);
                    }

                case ETriggerType.RunDaily:
                    {
                        var timePicker = this.dailyPicker1.Value;
                        var datePicker = this.dailyPicker2.Value;

                        // Same join as the one-time case: date from dailyPicker2, time of day from
                        // dailyPicker1.
                        fireTime = new DateTime((ushort)datePicker.Year,
                                                (ushort)datePicker.Month,
                                                (ushort)datePicker.Day,
                                                (ushort)timePicker.Hour,
                                                (ushort)timePicker.Minute,
                                                (ushort)timePicker.Second);

                        // GetDaysInterval gives 1 for every day, or else the numericDays value,
                        // which the designer limits to 2 through 365.
                        return this.Console.TaskProcessor.Factory.CreateDailyTrigger(fireTime, GetDaysInterval);
                    }

                case ETriggerType.RunWeekly:
                    {
                        var timePicker = this.weeklyPicker.Value;
                        // Starts from NoDays and ORs in one flag per checked box. With nothing
                        // checked the trigger is still built with NoDays, and btnOK_Click then
                        // tests the check boxes for that case.
                        DaysOfTheWeek days = DaysOfTheWeek.NoDays;
                        if (this.checkMonday.Checked)
                            days |= DaysOfTheWeek.Monday;
                        if (this.checkTuesday.Checked)
                            days |= DaysOfTheWeek.Tuesday;
                        if (this.checkWednesday.Checked)
                            days |= DaysOfTheWeek.Wednesday;
                        if (this.checkThursday.Checked)
                            days |= DaysOfTheWeek.Thursday;
                        if (this.checkFriday.Checked)
                            days |= DaysOfTheWeek.Friday;
                        if (this.checkSaturday.Checked)
                            days |= DaysOfTheWeek.Saturday;
                        if (this.checkSunday.Checked)
                            days |= DaysOfTheWeek.Sunday;

                        // The picker shows only the time, but its whole value is used, so the date
                        // part is whatever the picker holds: today by default, or the loaded
                        // trigger's date.
                        fireTime = timePicker;

                        // numericWeeksInterval is limited to 1 through 52 by the designer, so the
                        // ushort cast keeps the value.
                        return this.Console.TaskProcessor.Factory.CreateWeeklyTrigger(
                            fireTime,
                            days,
                            (ushort)this.numericWeeksInterval.Value);
                    }
                case ETriggerType.RunMonthly:
                    {
                        var timePicker = this.monthlyPicker.Value;
                        var onDayOfTheMonth = this.radioDayOfMonth.Checked;
                        var currentDateTime = DateTime.Now;

                        // Monthly fire times use today's date with the time from monthlyPicker;
                        // the months and the day number carry the recurrence.
                        fireTime = new DateTime((ushort)currentDateTime.Year,
                                                (ushort)currentDateTime.Month,
                                                (ushort)currentDateTime.Day,
                                                (ushort)timePicker.Hour,
                                                (ushort)timePicker.Minute,
                                                (ushort)timePicker.Second);

                        // Month mask built the same way as the weekday mask; it stays NoMonths
                        // when nothing is checked, a case btnOK_Click tests for.
                        MonthsOfTheYear monthsOfTheYear = MonthsOfTheYear.NoMonths;
                        if (this.checkJan.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.January;
                        if (this.checkFeb.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.February;
                        if (this.checkMar.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.March;
                        if (this.checkApr.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.April;
                        if (this.checkMay.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.May;
                        if (this.checkJun.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.June;
                        if (this.checkJul.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.July;
                        if (this.checkAug.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.August;
                        if (this.checkSep.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.September;
                        if (this.checkOct.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.October;
                        if (this.checkNov.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.November;
                        if (this.checkDec.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.December;


                        // Passes a one-element array holding dayOfMonth, which the designer limits
                        // to 1 through 31; btnOK_Click checks it against the shorter months.
                        return this.Console.TaskProcessor.Factory.CreateMonthlyTrigger(
                            fireTime,
                            monthsOfTheYear,
                            new int[] {(int)this.dayOfMonth.Value});
                    }
                case ETriggerType.RunMonthlyDOW:
                    {
                        var timePicker = this.monthlyPicker.Value;
                        var onDayOfTheMonth = this.radioDayOfMonth.Checked;
                        var currentDateTime = DateTime.Now;

                        // Same fire-time rule as the day-of-month case: today's date with the
                        // monthlyPicker time.
                        fireTime = new DateTime((ushort)currentDateTime.Year,
                                                (ushort)currentDateTime.Month,
                                                (ushort)currentDateTime.Day,
                                                (ushort)timePicker.Hour,
                                                (ushort)timePicker.Minute,
                                                (ushort)timePicker.Second);

                        // Same month mask as the day-of-month case.
                        MonthsOfTheYear monthsOfTheYear = MonthsOfTheYear.NoMonths;
                        if (this.checkJan.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.January;
                        if (this.checkFeb.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.February;
                        if (this.checkMar.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.March;
                        if (this.checkApr.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.April;
                        if (this.checkMay.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.May;
                        if (this.checkJun.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.June;
                        if (this.checkJul.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.July;
                        if (this.checkAug.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.August;
                        if (this.checkSep.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.September;
                        if (this.checkOct.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.October;
                        if (this.checkNov.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.November;
                        if (this.checkDec.Checked)
                            monthsOfTheYear |= MonthsOfTheYear.December;

                        //Get WhichWeek info from combo box. Since, Localization, not a direct .Text
                        WhichWeek selectedWeek = (WhichWeek)ParseLocalizedEnumValue(typeof(WhichWeek), this.comboWhichWeek.Text);
                        // The day combo also shows localized text. ParseLocalizedEnumValue throws
                        // ArgumentException if the text matches no label, and that exception
                        // leaves btnOK_Click before any check runs.
                        DaysOfTheWeek selectedDays = (DaysOfTheWeek)ParseLocalizedEnumValue(typeof(DaysOfTheWeek), this.dayOfWeek.Text);

                        // The factory takes weekday, week and months in that order, after the fire
                        // time.
                        return
                            this.Console.TaskProcessor.Factory.
                                       CreateMonthlyDayOfTheWeekTrigger(
                                                                        fireTime,
                                                                        selectedDays,
                                                                        selectedWeek,
                                                                        monthsOfTheYear);
                    }
                // TriggerType returns only the five values handled above, so this branch is not
                // reached through it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// exposes the schedule
        /// </summary>
        /// <returns></returns>
        public TaskSchedule GetSchedule()
        {
            // Wraps m_schedule in a new schedule from the factory. m_schedule holds the loaded
            // trigger until a successful OK replaces it.
            TaskSchedule schedule = this.Console.TaskProcessor.Factory.CreateTaskSchedule();
            schedule.Add(m_schedule);
            return schedule;
        }

        /// <summary>
        /// Handles the dialog's OK button, by attempting creation of the trigger 
        /// properties based on the UI, showing a message if not all values are 
        /// valid before leaving the window, asking the user to correct its values.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Trimmed so a name made only of spaces counts as empty.
            string name = this.taskName.Text.Trim();

            if (string.IsNullOrEmpty(name))
            {
                // The dialog stays open with focus on the name box, and no trigger is built yet.
                this.Console.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ts_EnterTaskName"), ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.taskName.Focus();
                return;
            }

            var dateTimeInPast = false;
            var now = DateTime.Now;
            // Built before the checks so its fire time can be compared with now; in day-of-week
            // mode this can throw from ParseLocalizedEnumValue.
            var trigger = this.CreateTrigger();

            // True when there is no original trigger, the trimmed name equals the original title,
            // or the new trigger equals the loaded one. When it is false, a later branch closes
            // the dialog without setting DialogResult to OK or storing the trigger.
            var scheduleOrTriggerUnchanged =
                                            (m_schedule == null) ||
                                            this.OriginalTaskName.Equals(name) ||
                                            trigger.Equals(m_schedule);

            // Each case casts to the concrete type the factory returned for that kind. Only the
            // RunOnce result decides anything below.
            switch (this.TriggerType)
            {
                case ETriggerType.RunOnce:
                    dateTimeInPast = ((OneTimeTrigger)trigger).FireTime < now;
                    break;

                case ETriggerType.RunDaily:
                    dateTimeInPast = ((DailyTrigger)trigger).FireTime < now;
                    break;

                case ETriggerType.RunWeekly:
                    dateTimeInPast = ((WeeklyTrigger)trigger).FireTime < now;
                    break;

                case ETriggerType.RunMonthly:
                    dateTimeInPast = ((MonthlyTrigger)trigger).FireTime < now;
                    break;

                case ETriggerType.RunMonthlyDOW:
                    dateTimeInPast = ((MonthlyDayOfTheWeekTrigger)trigger).FireTime < now;
                    break;
            }

            // Only one-time triggers are refused for a past fire time. The monthly kinds use
            // today's date, so they pass even when the chosen hour has already gone by today.
            if (this.TriggerType == ETriggerType.RunOnce && dateTimeInPast)
            {
                MessageBox.Show(
                    ConsoleResourceMgr.GetString("tag_ts_TimePassed"),
                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            else if (!scheduleOrTriggerUnchanged)
            {
                // Closes without DialogResult OK and without updating m_schedule, so callers still
                // see the loaded schedule.
                this.Close();
            }
            else if (this.radioButton_Weekly.Checked && !(this.checkMonday.Checked | this.checkTuesday.Checked | this.checkWednesday.Checked | this.checkThursday.Checked | this.checkFriday.Checked | this.checkSaturday.Checked | this.checkSunday.Checked))
            {
                // Weekly needs at least one weekday checked, and the dialog stays open. The
                // non-short-circuit | reads every box but gives the same result as ||.
                MessageBox.Show(
                    ConsoleResourceMgr.GetString("tag_ts_SelectDay"),
                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            else if (this.radioButton_Monthly.Checked && !(this.checkJan.Checked | this.checkFeb.Checked | this.checkMar.Checked | this.checkApr.Checked | this.checkMay.Checked | this.checkJun.Checked | this.checkJul.Checked | this.checkAug.Checked | this.checkSep.Checked | this.checkOct.Checked | this.checkNov.Checked | this.checkDec.Checked))
            {
                // Monthly needs at least one month. This message box is owned by the dialog,
                // unlike the two before it.
                MessageBox.Show(
                    this,
                    ConsoleResourceMgr.GetString("tag_ts_SelectMonth"),
                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
     
            else
            {
                // These day-number checks run for both monthly modes, but they stop the dialog
                // only in day-of-month mode. In day-of-week mode a value that is too large is
                // reset to 1 and saving goes on; that mode's trigger does not use dayOfMonth.
                if (this.radioButton_Monthly.Checked)
                {
                    //Check for ridiculous values.
                    var invalidDayOfMonth = ConsoleResourceMgr.GetString("tag_ts_InvalidDayOfMonth");
                    if ((this.checkJan.Checked | this.checkMar.Checked | this.checkMay.Checked | this.checkJul.Checked | this.checkAug.Checked | this.checkOct.Checked | this.checkDec.Checked) && this.dayOfMonth.Value > 31)
                    {
                        if (this.radioDayOfMonth.Checked)
                        {
                            MessageBox.Show(
                            this,
                            invalidDayOfMonth,
                            ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                            return;
                        }
                        else
                            this.dayOfMonth.Value = 1;
                    }

                    // February's length is taken for the current year.
                    if (this.checkFeb.Checked)
                    {
                        //Find out if leap year
                        DateTime today = DateTime.Today;
                        // Example: in a non-leap year this gives 28, so day 29 with February
                        // checked is refused; in a leap year 29 passes and 30 or 31 fail.
                        var daysInFeb = DateTime.DaysInMonth(today.Year, 2);
                        if (this.dayOfMonth.Value > daysInFeb)
                        {
                            if (this.radioDayOfMonth.Checked)
                            {
                                MessageBox.Show(
                                this,
                                invalidDayOfMonth,
                                ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                                return;
                            }
                            else
                                this.dayOfMonth.Value = 1;
                        }
                    }

                    // Any checked 30-day month refuses day 31, even when 31-day months are checked
                    // too. Example: April and May checked with day 31 shows the message.
                    if ((this.checkApr.Checked | this.checkJun.Checked | this.checkSep.Checked | this.checkNov.Checked) && this.dayOfMonth.Value > 30)
                    {
                        if (this.radioDayOfMonth.Checked)
                        {
                            MessageBox.Show(
                                this,
                                invalidDayOfMonth,
                                ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);

                            return;
                        }
                        else
                            this.dayOfMonth.Value = 1;
                    }
                }

                // Setting DialogResult to OK makes ShowDialog return OK. m_schedule is replaced
                // only here, so GetSchedule returns the new trigger only after a successful OK.
                this.DialogResult = DialogResult.OK;
                m_schedule = trigger;
                this.Close();
            }
        }

        /// <summary>
        /// Parses the logic of how the trigger was configured, to toggle the correct
        /// UI accordingly.
        /// </summary>
        /// <param name="schedule"></param>
        private void ConfigureDialogForTask(Trigger schedule)
        {
            // Picks the overload by the trigger's runtime type with is checks, since a direct call
            // on the static Trigger type would always bind to the Trigger overload. Types not
            // listed fall through to that overload, which throws.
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
        /// Configures the UI based on the values of the given schedule.
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(OneTimeTrigger trigger, 
                                                   TaskSchedulerDlg dialog)
        {
            // Setting Checked in code does not raise the radio Click handlers, so each overload
            // shows and hides the group boxes itself.
            dialog.radioButton_OneTime.Checked = true;
            dialog.groupBox_OneTime.Show();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Hide();

            // Both pickers get the full fire time. dtPicker1 shows its time and dtPicker2 its
            // date, the same split that CreateTrigger joins back together.
            dialog.dtPicker1.Value = (DateTime)trigger.FireTime;
            dialog.dtPicker2.Value = (DateTime)trigger.FireTime;
        }

        /// <summary>
        /// Configures the UI based on the values of the given schedule.
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(DailyTrigger trigger, 
                                                   TaskSchedulerDlg dialog)
        {
            // Same group-box handling as the one-time overload, with only the daily group shown.
            dialog.radioButton_Daily.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Show();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Hide();

            // dailyPicker1 shows the time; the same value goes to dailyPicker2 for the date at the
            // end.
            dialog.dailyPicker1.Value = (DateTime)trigger.FireTime;

            // An interval of 0 or 1 shows as every day. Larger values are capped at 365, the
            // control's maximum, because setting NumericUpDown.Value outside its range throws.
            // Example: 400 shows 365, 7 shows 7.
            if (trigger.DaysInterval > 1)
            {
                dialog.radioEveryDay.Checked = false;
                dialog.radioEveryX.Checked = true;

                if (trigger.DaysInterval > 365)
                    dialog.numericDays.Value = 365;
                else
                    dialog.numericDays.Value = trigger.DaysInterval;

                // Set directly because radioEveryX_Click runs only on a user click, not when
                // Checked is set in code.
                dialog.numericDays.Enabled = true;
            }
            else
            {
                dialog.radioEveryDay.Checked = true;
                dialog.radioEveryX.Checked = false;
                dialog.numericDays.Enabled = false;
            }

            dialog.dailyPicker2.Value = (DateTime)trigger.FireTime;
      
        }

        /// <summary>
        /// Configures the UI based on the values of the given schedule.
        /// </summary>
        /// <param name="weeklySchedule"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(WeeklyTrigger weeklySchedule,
                                                   TaskSchedulerDlg dialog)
        {
            // Shows only the weekly group and puts the fire time, date included, into
            // weeklyPicker.
            dialog.radioButton_Weekly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Show();
            dialog.groupBox_Monthly.Hide();
            dialog.weeklyPicker.Value = (DateTime)weeklySchedule.FireTime;



            // Clamped to 1 through 52, the control's range, so assigning Value cannot throw.
            // Example: 0 shows 1, 60 shows 52.
            if (weeklySchedule.WeeklyInterval < 1)
                dialog.numericWeeksInterval.Value = 1;
            else if (weeklySchedule.WeeklyInterval > 52)
                dialog.numericWeeksInterval.Value = 52;
            else
                dialog.numericWeeksInterval.Value = weeklySchedule.WeeklyInterval;


            // Every box is cleared first, then each is checked from its flag in the WeekDays mask,
            // so the boxes match the mask exactly.
            dialog.checkMonday.Checked = false;
            dialog.checkTuesday.Checked = false;
            dialog.checkWednesday.Checked = false;
            dialog.checkThursday.Checked = false;
            dialog.checkFriday.Checked = false;
            dialog.checkSaturday.Checked = false;
            dialog.checkSunday.Checked = false;

            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Monday) != 0)
                dialog.checkMonday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Tuesday) != 0)
                dialog.checkTuesday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Wednesday) != 0)
                dialog.checkWednesday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Thursday) != 0)
                dialog.checkThursday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Friday) != 0)
                dialog.checkFriday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Saturday) != 0)
                dialog.checkSaturday.Checked = true;
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Sunday) != 0)
                dialog.checkSunday.Checked = true;

        }

        /// <summary>
        /// Configures the UI based on the values of the given schedule.
        /// </summary>
        /// <param name="monthlySchedule"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(MonthlyTrigger monthlySchedule,
                                                   TaskSchedulerDlg dialog)
        {
            // Shows only the monthly group; the mode radios and enabled controls are set next.
            dialog.radioButton_Monthly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Show();

            //Select radio on Day of Month, disable the day of the week controls
            dialog.radioDayOfMonth.Checked = true;
            dialog.radioDayOfWeek.Checked = false;
            // Enabled flags are also set here because radioDayOfMonth_CheckedChanged runs only
            // when Checked actually changes, and that radio starts checked.
            dialog.dayOfMonth.Enabled = true;
            dialog.dayOfWeek.Enabled = false;
            dialog.comboWhichWeek.Enabled = false;
            

            dialog.monthlyPicker.Value = (DateTime)monthlySchedule.FireTime;

            // Only the first entry of Days is shown, so Days must hold at least one element. It is
            // clamped to 1 through 31 to fit dayOfMonth; example: 0 shows 1, 40 shows 31.
            if (monthlySchedule.Days[0] < 1)
                dialog.dayOfMonth.Value = 1;
            else if (monthlySchedule.Days[0] > 31)
                dialog.dayOfMonth.Value = 31;
            else
                dialog.dayOfMonth.Value = monthlySchedule.Days[0];


            // Every month box is cleared, then set from its flag in the Months mask.
            dialog.checkJan.Checked = false;
            dialog.checkFeb.Checked = false;
            dialog.checkMar.Checked = false;
            dialog.checkApr.Checked = false;
            dialog.checkMay.Checked = false;
            dialog.checkJun.Checked = false;
            dialog.checkJul.Checked = false;
            dialog.checkAug.Checked = false;
            dialog.checkSep.Checked = false;
            dialog.checkOct.Checked = false;
            dialog.checkNov.Checked = false;
            dialog.checkDec.Checked = false;

            if ((monthlySchedule.Months & MonthsOfTheYear.January) != 0)
                dialog.checkJan.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.February) != 0)
                dialog.checkFeb.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.March) != 0)
                dialog.checkMar.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.April) != 0)
                dialog.checkApr.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.May) != 0)
                dialog.checkMay.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.June) != 0)
                dialog.checkJun.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.July) != 0)
                dialog.checkJul.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.August) != 0)
                dialog.checkAug.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.September) != 0)
                dialog.checkSep.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.October) != 0)
                dialog.checkOct.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.November) != 0)
                dialog.checkNov.Checked = true;
            if ((monthlySchedule.Months & MonthsOfTheYear.December) != 0)
                dialog.checkDec.Checked = true;

        }
        
        /// <summary>
        /// Configures the UI based on the values of the given schedule.
        /// </summary>
        /// <param name="monthlyScheduleDOW"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(MonthlyDayOfTheWeekTrigger monthlyScheduleDOW,
                                                   TaskSchedulerDlg dialog)
        {
            // Shows only the monthly group, as in the day-of-month overload.
            dialog.radioButton_Monthly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Show();

            //Select radio on Day of Week, disable the day of the month control
            dialog.radioDayOfMonth.Checked = false;
            // Each mode radio's CheckedChanged handler sets the same three Enabled flags whatever
            // the new state. The explicit lines below are what fix the final state, whichever
            // handler runs last.
            dialog.radioDayOfWeek.Checked = true;
            dialog.dayOfMonth.Enabled = false;
            dialog.dayOfWeek.Enabled = true;
            dialog.comboWhichWeek.Enabled = true;
 
            dialog.monthlyPicker.Value = (DateTime)monthlyScheduleDOW.FireTime;

            //Get local display information for the Which Week combo
            string enumName = Enum.GetName(typeof(WhichWeek), monthlyScheduleDOW.WhichWeeks);
            // Matches the stored member name against each item's WhichWeek text. AllWeeks was
            // never added to the combo, so a trigger with that value leaves the selection
            // unchanged.
            foreach (var wi in dialog.comboWhichWeek.Items)
            {
                WeekInfo info = (WeekInfo)wi;
                if (enumName.Equals(info.WhichWeek))
                {
                    dialog.comboWhichWeek.SelectedItem = wi;
                    break;
                }
            }

            // GetName finds a name only when WeekDays is exactly one defined value. Equals is
            // called on the item's name, so a null from GetName matches nothing, and the first day
            // stays selected.
            enumName = Enum.GetName(typeof(DaysOfTheWeek), monthlyScheduleDOW.WeekDays);
            foreach (var di in dialog.dayOfWeek.Items)
            {
                DaysInfo info = (DaysInfo)di;
                if (info.WhichDay.Equals(enumName))
                {
                    dialog.dayOfWeek.SelectedItem = di;
                    break;
                }
            }


            // Every month box is cleared, then set from its flag in the Months mask.
            dialog.checkJan.Checked = false;
            dialog.checkFeb.Checked = false;
            dialog.checkMar.Checked = false;
            dialog.checkApr.Checked = false;
            dialog.checkMay.Checked = false;
            dialog.checkJun.Checked = false;
            dialog.checkJul.Checked = false;
            dialog.checkAug.Checked = false;
            dialog.checkSep.Checked = false;
            dialog.checkOct.Checked = false;
            dialog.checkNov.Checked = false;
            dialog.checkDec.Checked = false;

            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.January) != 0)
                dialog.checkJan.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.February) != 0)
                dialog.checkFeb.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.March) != 0)
                dialog.checkMar.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.April) != 0)
                dialog.checkApr.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.May) != 0)
                dialog.checkMay.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.June) != 0)
                dialog.checkJun.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.July) != 0)
                dialog.checkJul.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.August) != 0)
                dialog.checkAug.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.September) != 0)
                dialog.checkSep.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.October) != 0)
                dialog.checkOct.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.November) != 0)
                dialog.checkNov.Checked = true;
            if ((monthlyScheduleDOW.Months & MonthsOfTheYear.December) != 0)
                dialog.checkDec.Checked = true;

        }
        /// <summary>
        /// At this point, this method is unreachable, as all schedule types are visible/configurable in the UI.
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="dialog"></param>
        private static void ConfigureDialogForTask(Trigger schedule,
                                                   TaskSchedulerDlg dialog)
        {
            // Reached through the dispatcher for any trigger outside the five handled types.
            // Thrown from inside the editing constructor, it stops the dialog from being created.
            throw new ArgumentOutOfRangeException(
                "Invalid schedule trigger: Unexpected triggerType. ");
        }

        private void LinkLabel_HowAddWks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Guards against the null help contexts the constructors accept.
            if (m_coreHelpContexts != null)
            {
                // Asks for the help context of the task scheduler node and passes the returned
                // string to the console's help display.
                string helpContext = m_coreHelpContexts.GetHelpContext(ConsoleNode.btnTasks_TaskScheduler);
                this.Console.ShowHelp(helpContext);
            }
        }

        protected ushort GetDaysInterval
        {
            get
            {
                // Example: radioEveryX with numericDays at 3 gives 3, while radioEveryDay gives 1
                // whatever numericDays holds.
                return (this.radioEveryDay.Checked ? (ushort)1 : (ushort)this.numericDays.Value);
            }
        }

        private void radioEveryX_Click(object sender, EventArgs e)
        {
            // Wired to Click, so it runs on user clicks only; ConfigureDialogForTask sets Enabled
            // itself when loading.
            this.numericDays.Enabled = true;
        }

        private void radioEveryDay_Click(object sender, EventArgs e)
        {
            // Disables the count while every day is chosen; GetDaysInterval then ignores the count
            // anyway.
            this.numericDays.Enabled = false;
        }

        /// <summary>
        /// Localized enums util method - for week and weekday combo boxes
        /// </summary>
        /// <param name="typeOfEnum">WhichWeek or DayOfTheWeek</param>
        /// <param name="localizedEnumString">Localized enum</param>
        /// <returns></returns>
        public Enum ParseLocalizedEnumValue(Type typeOfEnum, String localizedEnumString)
        {
            // Walks every value of the enum, builds its label from the tag_ts_ key, and returns
            // the first value whose label equals the text under String.CompareTo's
            // culture-sensitive comparison. Example: the label shown for Monday returns
            // DaysOfTheWeek.Monday. If nothing matches it throws ArgumentException, so the
            // WhichWeek.First starting value is only returned when it truly matches.
            Boolean b = false;
            Enum enumValue = WhichWeek.First;
            // The walk covers every member, including ones the combos leave out, so a label equal
            // to one of theirs would match as well.
            foreach (Enum value in Enum.GetValues(typeOfEnum))
            {
                String enumName = value.ToString();
                String localized = ConsoleResourceMgr.GetString("tag_ts_" + enumName);

                if (localizedEnumString.CompareTo(localized) == 0)
                {
                    enumValue = value;
                    b = true;
                    break;
                }
            }

            if (!b)
                throw new ArgumentException(string.Format(
                                                "String {0} not found in the localized values of the {1} enum.",
                                                 localizedEnumString, typeOfEnum.ToString()));

            return enumValue;
        }

        #endregion

        private void radioDayOfWeek_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both checking and unchecking and sets the same state either way, so the last
            // radio handler to fire decides which controls are enabled.
            this.dayOfMonth.Enabled = false;
            this.comboWhichWeek.Enabled = true;
            this.dayOfWeek.Enabled = true;
        }

        private void radioDayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            // Enables the day number and disables the week and weekday combos, the opposite of
            // radioDayOfWeek_CheckedChanged.
            this.dayOfMonth.Enabled = true;
            this.comboWhichWeek.Enabled = false;
            this.dayOfWeek.Enabled = false;
        }

        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose, not during
            // finalization, then lets the base form release its controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, applies localized layout from the form's resources, and sets the
        /// limits the code relies on: numericDays 2 to 365, numericWeeksInterval 1 to 52,
        /// dayOfMonth 1 to 31, a read-only name box, and the one-time and day-of-month radios
        /// checked at start. The schedule radios are wired through Click, the monthly mode radios
        /// through CheckedChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSchedulerDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.taskName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButton_OneTime = new System.Windows.Forms.RadioButton();
            this.radioButton_Daily = new System.Windows.Forms.RadioButton();
            this.radioButton_Weekly = new System.Windows.Forms.RadioButton();
            this.radioButton_Monthly = new System.Windows.Forms.RadioButton();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBoxPerforming = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.dailyPicker1 = new System.Windows.Forms.DateTimePicker();
            this.radioEveryDay = new System.Windows.Forms.RadioButton();
            this.radioEveryX = new System.Windows.Forms.RadioButton();
            this.numericDays = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.dailyPicker2 = new System.Windows.Forms.DateTimePicker();
            this.groupBox_Daily = new System.Windows.Forms.GroupBox();
            this.groupBox_Weekly = new System.Windows.Forms.GroupBox();
            this.checkSunday = new System.Windows.Forms.CheckBox();
            this.checkSaturday = new System.Windows.Forms.CheckBox();
            this.checkFriday = new System.Windows.Forms.CheckBox();
            this.checkThursday = new System.Windows.Forms.CheckBox();
            this.checkWednesday = new System.Windows.Forms.CheckBox();
            this.checkTuesday = new System.Windows.Forms.CheckBox();
            this.checkMonday = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numericWeeksInterval = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.weeklyPicker = new System.Windows.Forms.DateTimePicker();
            this.groupBox_OneTime = new System.Windows.Forms.GroupBox();
            this.dtPicker2 = new System.Windows.Forms.DateTimePicker();
            this.label10 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.dtPicker1 = new System.Windows.Forms.DateTimePicker();
            this.groupBox_Monthly = new System.Windows.Forms.GroupBox();
            this.dayOfMonth = new System.Windows.Forms.NumericUpDown();
            this.dayOfWeek = new System.Windows.Forms.ComboBox();
            this.comboWhichWeek = new System.Windows.Forms.ComboBox();
            this.radioDayOfWeek = new System.Windows.Forms.RadioButton();
            this.radioDayOfMonth = new System.Windows.Forms.RadioButton();
            this.checkDec = new System.Windows.Forms.CheckBox();
            this.checkNov = new System.Windows.Forms.CheckBox();
            this.checkOct = new System.Windows.Forms.CheckBox();
            this.checkSep = new System.Windows.Forms.CheckBox();
            this.checkAug = new System.Windows.Forms.CheckBox();
            this.checkJul = new System.Windows.Forms.CheckBox();
            this.checkJun = new System.Windows.Forms.CheckBox();
            this.checkMay = new System.Windows.Forms.CheckBox();
            this.checkApr = new System.Windows.Forms.CheckBox();
            this.checkMar = new System.Windows.Forms.CheckBox();
            this.checkFeb = new System.Windows.Forms.CheckBox();
            this.checkJan = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.monthlyPicker = new System.Windows.Forms.DateTimePicker();
            this.LinkLabel_HowAddWks = new System.Windows.Forms.LinkLabel();
            this.groupBoxPerforming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDays)).BeginInit();
            this.groupBox_Daily.SuspendLayout();
            this.groupBox_Weekly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWeeksInterval)).BeginInit();
            this.groupBox_OneTime.SuspendLayout();
            this.groupBox_Monthly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // taskName
            // 
            resources.ApplyResources(this.taskName, "taskName");
            this.taskName.Name = "taskName";
            this.taskName.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // radioButton_OneTime
            // 
            resources.ApplyResources(this.radioButton_OneTime, "radioButton_OneTime");
            this.radioButton_OneTime.Checked = true;
            this.radioButton_OneTime.Name = "radioButton_OneTime";
            this.radioButton_OneTime.TabStop = true;
            this.radioButton_OneTime.UseVisualStyleBackColor = true;
            this.radioButton_OneTime.Click += new System.EventHandler(this.radioButton_OneTime_CheckedChanged);
            // 
            // radioButton_Daily
            // 
            resources.ApplyResources(this.radioButton_Daily, "radioButton_Daily");
            this.radioButton_Daily.Name = "radioButton_Daily";
            this.radioButton_Daily.TabStop = true;
            this.radioButton_Daily.UseVisualStyleBackColor = true;
            this.radioButton_Daily.Click += new System.EventHandler(this.radioButton_Daily_CheckedChanged);
            // 
            // radioButton_Weekly
            // 
            resources.ApplyResources(this.radioButton_Weekly, "radioButton_Weekly");
            this.radioButton_Weekly.Name = "radioButton_Weekly";
            this.radioButton_Weekly.TabStop = true;
            this.radioButton_Weekly.UseVisualStyleBackColor = true;
            this.radioButton_Weekly.Click += new System.EventHandler(this.radioButton_Weekly_CheckedChanged);
            // 
            // radioButton_Monthly
            // 
            resources.ApplyResources(this.radioButton_Monthly, "radioButton_Monthly");
            this.radioButton_Monthly.Name = "radioButton_Monthly";
            this.radioButton_Monthly.TabStop = true;
            this.radioButton_Monthly.UseVisualStyleBackColor = true;
            this.radioButton_Monthly.Click += new System.EventHandler(this.radioButton_Monthly_CheckedChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBoxPerforming
            // 
            resources.ApplyResources(this.groupBoxPerforming, "groupBoxPerforming");
            this.groupBoxPerforming.Controls.Add(this.radioButton_Weekly);
            this.groupBoxPerforming.Controls.Add(this.radioButton_OneTime);
            this.groupBoxPerforming.Controls.Add(this.radioButton_Daily);
            this.groupBoxPerforming.Controls.Add(this.radioButton_Monthly);
            this.groupBoxPerforming.Controls.Add(this.label2);
            this.groupBoxPerforming.Name = "groupBoxPerforming";
            this.groupBoxPerforming.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // dailyPicker1
            // 
            resources.ApplyResources(this.dailyPicker1, "dailyPicker1");
            this.dailyPicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dailyPicker1.Name = "dailyPicker1";
            this.dailyPicker1.ShowUpDown = true;
            // 
            // radioEveryDay
            // 
            resources.ApplyResources(this.radioEveryDay, "radioEveryDay");
            this.radioEveryDay.Checked = true;
            this.radioEveryDay.Name = "radioEveryDay";
            this.radioEveryDay.TabStop = true;
            this.radioEveryDay.UseVisualStyleBackColor = true;
            this.radioEveryDay.Click += new System.EventHandler(this.radioEveryDay_Click);
            // 
            // radioEveryX
            // 
            resources.ApplyResources(this.radioEveryX, "radioEveryX");
            this.radioEveryX.Name = "radioEveryX";
            this.radioEveryX.UseVisualStyleBackColor = true;
            this.radioEveryX.Click += new System.EventHandler(this.radioEveryX_Click);
            // 
            // numericDays
            // 
            resources.ApplyResources(this.numericDays, "numericDays");
            this.numericDays.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericDays.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericDays.Name = "numericDays";
            this.numericDays.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // dailyPicker2
            // 
            resources.ApplyResources(this.dailyPicker2, "dailyPicker2");
            this.dailyPicker2.Name = "dailyPicker2";
            // 
            // groupBox_Daily
            // 
            resources.ApplyResources(this.groupBox_Daily, "groupBox_Daily");
            this.groupBox_Daily.Controls.Add(this.dailyPicker2);
            this.groupBox_Daily.Controls.Add(this.label5);
            this.groupBox_Daily.Controls.Add(this.label3);
            this.groupBox_Daily.Controls.Add(this.label4);
            this.groupBox_Daily.Controls.Add(this.dailyPicker1);
            this.groupBox_Daily.Controls.Add(this.numericDays);
            this.groupBox_Daily.Controls.Add(this.radioEveryDay);
            this.groupBox_Daily.Controls.Add(this.radioEveryX);
            this.groupBox_Daily.Name = "groupBox_Daily";
            this.groupBox_Daily.TabStop = false;
            // 
            // groupBox_Weekly
            // 
            resources.ApplyResources(this.groupBox_Weekly, "groupBox_Weekly");
            this.groupBox_Weekly.Controls.Add(this.checkSunday);
            this.groupBox_Weekly.Controls.Add(this.checkSaturday);
            this.groupBox_Weekly.Controls.Add(this.checkFriday);
            this.groupBox_Weekly.Controls.Add(this.checkThursday);
            this.groupBox_Weekly.Controls.Add(this.checkWednesday);
            this.groupBox_Weekly.Controls.Add(this.checkTuesday);
            this.groupBox_Weekly.Controls.Add(this.checkMonday);
            this.groupBox_Weekly.Controls.Add(this.label9);
            this.groupBox_Weekly.Controls.Add(this.label8);
            this.groupBox_Weekly.Controls.Add(this.numericWeeksInterval);
            this.groupBox_Weekly.Controls.Add(this.label7);
            this.groupBox_Weekly.Controls.Add(this.label6);
            this.groupBox_Weekly.Controls.Add(this.weeklyPicker);
            this.groupBox_Weekly.Name = "groupBox_Weekly";
            this.groupBox_Weekly.TabStop = false;
            // 
            // checkSunday
            // 
            resources.ApplyResources(this.checkSunday, "checkSunday");
            this.checkSunday.Name = "checkSunday";
            this.checkSunday.UseVisualStyleBackColor = true;
            // 
            // checkSaturday
            // 
            resources.ApplyResources(this.checkSaturday, "checkSaturday");
            this.checkSaturday.Name = "checkSaturday";
            this.checkSaturday.UseVisualStyleBackColor = true;
            // 
            // checkFriday
            // 
            resources.ApplyResources(this.checkFriday, "checkFriday");
            this.checkFriday.Name = "checkFriday";
            this.checkFriday.UseVisualStyleBackColor = true;
            // 
            // checkThursday
            // 
            resources.ApplyResources(this.checkThursday, "checkThursday");
            this.checkThursday.Name = "checkThursday";
            this.checkThursday.UseVisualStyleBackColor = true;
            // 
            // checkWednesday
            // 
            resources.ApplyResources(this.checkWednesday, "checkWednesday");
            this.checkWednesday.Name = "checkWednesday";
            this.checkWednesday.UseVisualStyleBackColor = true;
            // 
            // checkTuesday
            // 
            resources.ApplyResources(this.checkTuesday, "checkTuesday");
            this.checkTuesday.Name = "checkTuesday";
            this.checkTuesday.UseVisualStyleBackColor = true;
            // 
            // checkMonday
            // 
            resources.ApplyResources(this.checkMonday, "checkMonday");
            this.checkMonday.Name = "checkMonday";
            this.checkMonday.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // numericWeeksInterval
            // 
            resources.ApplyResources(this.numericWeeksInterval, "numericWeeksInterval");
            this.numericWeeksInterval.Maximum = new decimal(new int[] {
            52,
            0,
            0,
            0});
            this.numericWeeksInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericWeeksInterval.Name = "numericWeeksInterval";
            this.numericWeeksInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // weeklyPicker
            // 
            resources.ApplyResources(this.weeklyPicker, "weeklyPicker");
            this.weeklyPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.weeklyPicker.Name = "weeklyPicker";
            this.weeklyPicker.ShowUpDown = true;
            // 
            // groupBox_OneTime
            // 
            resources.ApplyResources(this.groupBox_OneTime, "groupBox_OneTime");
            this.groupBox_OneTime.Controls.Add(this.dtPicker2);
            this.groupBox_OneTime.Controls.Add(this.label10);
            this.groupBox_OneTime.Controls.Add(this.label13);
            this.groupBox_OneTime.Controls.Add(this.dtPicker1);
            this.groupBox_OneTime.Name = "groupBox_OneTime";
            this.groupBox_OneTime.TabStop = false;
            // 
            // dtPicker2
            // 
            resources.ApplyResources(this.dtPicker2, "dtPicker2");
            this.dtPicker2.Name = "dtPicker2";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // dtPicker1
            // 
            resources.ApplyResources(this.dtPicker1, "dtPicker1");
            this.dtPicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtPicker1.Name = "dtPicker1";
            this.dtPicker1.ShowUpDown = true;
            // 
            // groupBox_Monthly
            // 
            resources.ApplyResources(this.groupBox_Monthly, "groupBox_Monthly");
            this.groupBox_Monthly.Controls.Add(this.dayOfMonth);
            this.groupBox_Monthly.Controls.Add(this.dayOfWeek);
            this.groupBox_Monthly.Controls.Add(this.comboWhichWeek);
            this.groupBox_Monthly.Controls.Add(this.radioDayOfWeek);
            this.groupBox_Monthly.Controls.Add(this.radioDayOfMonth);
            this.groupBox_Monthly.Controls.Add(this.checkDec);
            this.groupBox_Monthly.Controls.Add(this.checkNov);
            this.groupBox_Monthly.Controls.Add(this.checkOct);
            this.groupBox_Monthly.Controls.Add(this.checkSep);
            this.groupBox_Monthly.Controls.Add(this.checkAug);
            this.groupBox_Monthly.Controls.Add(this.checkJul);
            this.groupBox_Monthly.Controls.Add(this.checkJun);
            this.groupBox_Monthly.Controls.Add(this.checkMay);
            this.groupBox_Monthly.Controls.Add(this.checkApr);
            this.groupBox_Monthly.Controls.Add(this.checkMar);
            this.groupBox_Monthly.Controls.Add(this.checkFeb);
            this.groupBox_Monthly.Controls.Add(this.checkJan);
            this.groupBox_Monthly.Controls.Add(this.label11);
            this.groupBox_Monthly.Controls.Add(this.label15);
            this.groupBox_Monthly.Controls.Add(this.monthlyPicker);
            this.groupBox_Monthly.Name = "groupBox_Monthly";
            this.groupBox_Monthly.TabStop = false;
            // 
            // dayOfMonth
            // 
            resources.ApplyResources(this.dayOfMonth, "dayOfMonth");
            this.dayOfMonth.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.dayOfMonth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.dayOfMonth.Name = "dayOfMonth";
            this.dayOfMonth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dayOfWeek
            // 
            this.dayOfWeek.FormattingEnabled = true;
            resources.ApplyResources(this.dayOfWeek, "dayOfWeek");
            this.dayOfWeek.Name = "dayOfWeek";
            // 
            // comboWhichWeek
            // 
            this.comboWhichWeek.FormattingEnabled = true;
            resources.ApplyResources(this.comboWhichWeek, "comboWhichWeek");
            this.comboWhichWeek.Name = "comboWhichWeek";
            // 
            // radioDayOfWeek
            // 
            resources.ApplyResources(this.radioDayOfWeek, "radioDayOfWeek");
            this.radioDayOfWeek.Name = "radioDayOfWeek";
            this.radioDayOfWeek.TabStop = true;
            this.radioDayOfWeek.UseVisualStyleBackColor = true;
            this.radioDayOfWeek.CheckedChanged += new System.EventHandler(this.radioDayOfWeek_CheckedChanged);
            // 
            // radioDayOfMonth
            // 
            resources.ApplyResources(this.radioDayOfMonth, "radioDayOfMonth");
            this.radioDayOfMonth.Checked = true;
            this.radioDayOfMonth.Name = "radioDayOfMonth";
            this.radioDayOfMonth.TabStop = true;
            this.radioDayOfMonth.UseVisualStyleBackColor = true;
            this.radioDayOfMonth.CheckedChanged += new System.EventHandler(this.radioDayOfMonth_CheckedChanged);
            // 
            // checkDec
            // 
            resources.ApplyResources(this.checkDec, "checkDec");
            this.checkDec.Name = "checkDec";
            this.checkDec.UseVisualStyleBackColor = true;
            // 
            // checkNov
            // 
            resources.ApplyResources(this.checkNov, "checkNov");
            this.checkNov.Name = "checkNov";
            this.checkNov.UseVisualStyleBackColor = true;
            // 
            // checkOct
            // 
            resources.ApplyResources(this.checkOct, "checkOct");
            this.checkOct.Name = "checkOct";
            this.checkOct.UseVisualStyleBackColor = true;
            // 
            // checkSep
            // 
            resources.ApplyResources(this.checkSep, "checkSep");
            this.checkSep.Name = "checkSep";
            this.checkSep.UseVisualStyleBackColor = true;
            // 
            // checkAug
            // 
            resources.ApplyResources(this.checkAug, "checkAug");
            this.checkAug.Name = "checkAug";
            this.checkAug.UseVisualStyleBackColor = true;
            // 
            // checkJul
            // 
            resources.ApplyResources(this.checkJul, "checkJul");
            this.checkJul.Name = "checkJul";
            this.checkJul.UseVisualStyleBackColor = true;
            // 
            // checkJun
            // 
            resources.ApplyResources(this.checkJun, "checkJun");
            this.checkJun.Name = "checkJun";
            this.checkJun.UseVisualStyleBackColor = true;
            // 
            // checkMay
            // 
            resources.ApplyResources(this.checkMay, "checkMay");
            this.checkMay.Name = "checkMay";
            this.checkMay.UseVisualStyleBackColor = true;
            // 
            // checkApr
            // 
            resources.ApplyResources(this.checkApr, "checkApr");
            this.checkApr.Name = "checkApr";
            this.checkApr.UseVisualStyleBackColor = true;
            // 
            // checkMar
            // 
            resources.ApplyResources(this.checkMar, "checkMar");
            this.checkMar.Name = "checkMar";
            this.checkMar.UseVisualStyleBackColor = true;
            // 
            // checkFeb
            // 
            resources.ApplyResources(this.checkFeb, "checkFeb");
            this.checkFeb.Name = "checkFeb";
            this.checkFeb.UseVisualStyleBackColor = true;
            // 
            // checkJan
            // 
            resources.ApplyResources(this.checkJan, "checkJan");
            this.checkJan.Name = "checkJan";
            this.checkJan.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // monthlyPicker
            // 
            resources.ApplyResources(this.monthlyPicker, "monthlyPicker");
            this.monthlyPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.monthlyPicker.Name = "monthlyPicker";
            this.monthlyPicker.ShowUpDown = true;
            // 
            // LinkLabel_HowAddWks
            // 
            resources.ApplyResources(this.LinkLabel_HowAddWks, "LinkLabel_HowAddWks");
            this.LinkLabel_HowAddWks.Name = "LinkLabel_HowAddWks";
            this.LinkLabel_HowAddWks.TabStop = true;
            this.LinkLabel_HowAddWks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_HowAddWks_LinkClicked);
            // 
            // TaskSchedulerDlg
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.LinkLabel_HowAddWks);
            this.Controls.Add(this.groupBoxPerforming);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.taskName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox_Monthly);
            this.Controls.Add(this.groupBox_OneTime);
            this.Controls.Add(this.groupBox_Weekly);
            this.Controls.Add(this.groupBox_Daily);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskSchedulerDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.groupBoxPerforming.ResumeLayout(false);
            this.groupBoxPerforming.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDays)).EndInit();
            this.groupBox_Daily.ResumeLayout(false);
            this.groupBox_Daily.PerformLayout();
            this.groupBox_Weekly.ResumeLayout(false);
            this.groupBox_Weekly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWeeksInterval)).EndInit();
            this.groupBox_OneTime.ResumeLayout(false);
            this.groupBox_OneTime.PerformLayout();
            this.groupBox_Monthly.ResumeLayout(false);
            this.groupBox_Monthly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Disposed by Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Read-only; still trimmed and checked for empty text in btnOK_Click.
        /// </summary>
        private System.Windows.Forms.TextBox taskName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButton_OneTime;
        private System.Windows.Forms.RadioButton radioButton_Daily;
        private System.Windows.Forms.RadioButton radioButton_Weekly;
        private System.Windows.Forms.RadioButton radioButton_Monthly;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.GroupBox groupBoxPerforming;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DateTimePicker dailyPicker1;
        private System.Windows.Forms.RadioButton radioEveryDay;
        private System.Windows.Forms.RadioButton radioEveryX;
        /// <summary>
        /// Interval in days, used only when radioEveryX is checked; range 2 to 365.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericDays;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker dailyPicker2;
        private System.Windows.Forms.GroupBox groupBox_Daily;
        private System.Windows.Forms.GroupBox groupBox_Weekly;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.DateTimePicker weeklyPicker;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox checkSunday;
        private System.Windows.Forms.CheckBox checkSaturday;
        private System.Windows.Forms.CheckBox checkFriday;
        private System.Windows.Forms.CheckBox checkThursday;
        private System.Windows.Forms.CheckBox checkWednesday;
        private System.Windows.Forms.CheckBox checkTuesday;
        private System.Windows.Forms.CheckBox checkMonday;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        /// <summary>
        /// Week interval, range 1 to 52, cast to ushort for the weekly trigger.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericWeeksInterval;
        private System.Windows.Forms.GroupBox groupBox_OneTime;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.DateTimePicker dtPicker1;
        private System.Windows.Forms.DateTimePicker dtPicker2;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox_Monthly;
        private System.Windows.Forms.CheckBox checkMar;
        private System.Windows.Forms.CheckBox checkFeb;
        private System.Windows.Forms.CheckBox checkJan;
        private System.Windows.Forms.Label label11;
        /// <summary>
        /// Day number for the day-of-month mode, range 1 to 31; btnOK_Click checks it against the
        /// lengths of the checked months.
        /// </summary>
        private System.Windows.Forms.NumericUpDown dayOfMonth;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.DateTimePicker monthlyPicker;
        private System.Windows.Forms.CheckBox checkDec;
        private System.Windows.Forms.CheckBox checkNov;
        private System.Windows.Forms.CheckBox checkOct;
        private System.Windows.Forms.CheckBox checkSep;
        private System.Windows.Forms.CheckBox checkAug;
        private System.Windows.Forms.CheckBox checkJul;
        private System.Windows.Forms.CheckBox checkJun;
        private System.Windows.Forms.CheckBox checkMay;
        private System.Windows.Forms.CheckBox checkApr;
        /// <summary>
        /// Holds WeekInfo items; its Text is parsed back to WhichWeek in CreateTrigger.
        /// </summary>
        private System.Windows.Forms.ComboBox comboWhichWeek;
        private System.Windows.Forms.RadioButton radioDayOfWeek;
        private System.Windows.Forms.RadioButton radioDayOfMonth;
        /// <summary>
        /// Holds DaysInfo items for one weekday; its Text is parsed back to DaysOfTheWeek.
        /// </summary>
        private System.Windows.Forms.ComboBox dayOfWeek;
        /// <summary>
        /// Visible only when the editing constructor was used; clicking it opens the task scheduler
        /// help.
        /// </summary>
        private System.Windows.Forms.LinkLabel LinkLabel_HowAddWks;

        #endregion
    }
}
