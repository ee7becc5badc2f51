/*
 * Dialog form that edits an action's behaviour: whether an active time applies, how long it is as
 * a number plus a unit of days, hours or minutes, and whether automatic WOL is on. The constructor
 * fills the unit combo box, then InitializeFromBehaviour loads the stored TimeSpan into the
 * controls, using GetActiveTimeCategory to pick the unit and CheckLimitsOfActiveWOLTime to set the
 * numeric range for that unit. The OK handler turns the number and unit back into
 * Behaviour.ActiveTime and stores both checkbox flags. The closing handler then asks the user to
 * confirm an active time longer than the allowed maximum, and keeps the dialog open on No.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Scheduler;

namespace Obvilix.Server.TaskProcessor
{
    public class EditActionBehaviour : CoreForm
    {
        /// <summary>
        /// Units offered for the active time. The first three values, in this order, match the
        /// combo indices 0, 1 and 2 that InitializeFromBehaviour assigns. ActiveTime_NotAvailable
        /// is never added to the combo box and never returned by GetActiveTimeCategory.
        /// </summary>
        public enum EActiveTimeForAction
        {
            ActiveTime_Days = 0,
            ActiveTime_Hours,
            ActiveTime_Minutes,
            ActiveTime_NotAvailable
        }

        /// <summary>
        /// Combo box item that pairs a unit with its localized label; ToString returns the label,
        /// so that is the text the combo box displays.
        /// </summary>
        public struct ActiveTimeInfo
        {
            internal EActiveTimeForAction ActiveTimeForAction;
            internal string DisplayName;

            public override string ToString()
            {
                return DisplayName;
            }
        }

        #region Members and properties

        private ActionInfo m_info;
        private ActionBehaviour m_behaviour;
        private TimeSpan m_maxActiveTime;
        private ICoreConsole m_ownerConsole;
        ActionInfo ActionInfo
        {
            get { return m_info; }
            set { m_info = value; }
        }

        /// <summary>
        /// Upper bound checked only when the form closes with OK. The shorter constructor passes
        /// TimeSpan.MaxValue, so no active time can exceed it and the warning never appears there.
        /// </summary>
        private TimeSpan MaxActiveTime
        {
            get { return m_maxActiveTime; }
        }

        /// <summary>
        /// Behaviour that is being edited.
        /// </summary>
        public ActionBehaviour Behaviour
        {
            get { return m_behaviour; }
            private set { m_behaviour = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// EditActionBehaviour Constructor
        /// </summary>
        /// <param name="info">ActionInfo for action whose behaviour is being edited</param>
        /// <param name="behaviour">Value to initialize behaviour controls</param>
        public EditActionBehaviour(ICoreConsole console, ActionInfo info, ActionBehaviour behaviour, bool displayedFromEditConfigurationDialog, TimeSpan maxActiveTime)
        {
            InitializeComponent();
            AcceptButton = button_OK;
            m_ownerConsole = console;
            ActionInfo = info;

            // The dialog writes only to this new instance, so callers read the outcome from
            // Behaviour after the dialog closes.
            Behaviour = new ActionBehaviour(behaviour);
            m_maxActiveTime = maxActiveTime;

            m_ActionNameTextBox.Text = info.DisplayName;
            m_TimeNumericUpDown.Minimum = 1;

            // Enum.GetValues returns values in ascending numeric order, so the combo ends up as
            // Days, Hours, Minutes at indices 0, 1 and 2. The items must exist before
            // InitializeFromBehaviour assigns SelectedIndex.
            foreach (EActiveTimeForAction enumValue in Enum.GetValues(typeof(EActiveTimeForAction)))
            {
                if (enumValue != EActiveTimeForAction.ActiveTime_NotAvailable)
                {
                    var item = new ActiveTimeInfo()
                    {
                        ActiveTimeForAction = enumValue,
                        DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + enumValue.ToString()) // Example: "tag_ts_ActiveTime_Days"
                    };
                    comboWakeupActiveTime.Items.Add(item);
                }
            }

            InitializeFromBehaviour();

            // The localized notes text may contain a {0} placeholder, which is filled with the
            // action's display name.
            if (label_Notes.Text.Contains("{0}"))
            {
                label_Notes.Text = String.Format(label_Notes.Text, m_ActionNameTextBox.Text);
            }
        }

        /// <summary>
        /// EditActionBehaviour Constructor for creating a new task
        /// </summary>
        /// <param name="info">ActionInfo for action whose behaviour is being edited</param>
        /// <param name="behaviour">Value to initialize behaviour controls</param>
        public EditActionBehaviour(ICoreConsole console, ActionInfo info, ActionBehaviour behaviour)
            : this(console, info, behaviour, true /* display in  edit Configuration*/, TimeSpan.MaxValue)
        {
            
        }
        // Active time is specified in timespan with no loss of information on maximum active time
        // months and years cannot be expressed in constant number of days. Days are the maximum that can be properly expressed.
        // For activetime describes numeric selection.

        public static EActiveTimeForAction GetActiveTimeCategory(TimeSpan activeTime)
        {
            // Both totals are truncated to whole units, so seconds are dropped: 90.5 minutes
            // counts as 90 minutes and 1 hour.
            long minutes = (long)activeTime.TotalMinutes;
            long hours = (long)activeTime.TotalHours;
            // Beyond the hour limit only days are left, even when the span is not a whole number
            // of days.
            if (hours > ConsoleConstants.ActionBehaviour_MaxHours)
            {
                return EActiveTimeForAction.ActiveTime_Days;
            }
            // At or above the minute limit, whole days such as 48 hours (48 % 24 = 0) go to Days.
            // A span like 30 hours, already within the hour limit, goes to Hours.
            if (minutes >= ConsoleConstants.ActionBehaviour_MaxMinutes)
            {
                // convert to days if it is multiple of full days, or specify it in hours ( possibly over 24 )
                if (hours % 24 == 0)
                {
                    return EActiveTimeForAction.ActiveTime_Days;
                }
                else
                {
                    return EActiveTimeForAction.ActiveTime_Hours;
                }
            }
            // Below the minute limit, 120 minutes (120 % 60 = 0) is shown as 2 hours, while 90
            // minutes stays in Minutes.
            if (minutes % 60 == 0)
            {
                return EActiveTimeForAction.ActiveTime_Hours;
            }
            return EActiveTimeForAction.ActiveTime_Minutes;
        }


        /// <summary>
        /// Loads Behaviour into the controls; it is used both by the constructor and by Restore
        /// Defaults. The number field and unit combo are enabled only when active time is both
        /// checked and editable.
        /// </summary>
        void InitializeFromBehaviour()
        {
            m_ActiveCheckBox.Checked = Behaviour.EnableActiveTime;
            m_ActiveCheckBox.Enabled = Behaviour.IsActiveTimeEditable;
            m_AutoWolCheckBox.Checked = Behaviour.EnableAutomaticWOL;
            m_AutoWolCheckBox.Enabled = Behaviour.IsAutomaticWOLEditable;

            m_TimeNumericUpDown.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            comboWakeupActiveTime.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            if (Behaviour.IsActiveTimeEditable)
            {
                // SelectedIndex is set before Value because changing the index raises
                // SelectedIndexChanged. That event calls CheckLimitsOfActiveWOLTime to set Minimum
                // and Maximum for the new unit, and NumericUpDown throws if Value lies outside
                // that range.
                switch (GetActiveTimeCategory(Behaviour.ActiveTime))
                {
                    case EActiveTimeForAction.ActiveTime_Days:
                        comboWakeupActiveTime.SelectedIndex = 0;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalDays);
                        break;
                    case EActiveTimeForAction.ActiveTime_Hours:
                        comboWakeupActiveTime.SelectedIndex = 1;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalHours);
                        break;
                    case EActiveTimeForAction.ActiveTime_Minutes:
                        comboWakeupActiveTime.SelectedIndex = 2;
                        m_TimeNumericUpDown.Value = (decimal)(Behaviour.ActiveTime.TotalMinutes);
                        break;
                }
                // Called explicitly as well, because assigning an unchanged SelectedIndex raises
                // no event and so would leave the range unrefreshed.
                CheckLimitsOfActiveWOLTime();
            }
        }
        #endregion

        /// <summary>
        /// Called when restore to defaults is clicked.
        /// </summary>
        private void RestoreDefaultsBtn_Click(object sender, EventArgs e)
        {
            // Replaces the edited settings with the action's defaults and reloads every control
            // from them.
            Behaviour.CopySettingsFrom(ActionInfo.DefaultBehaviour);
            InitializeFromBehaviour();
        }

        /// <summary>
        /// Called when OK button is clicked.
        /// </summary>
        private void OkBtn_Click(object sender, EventArgs e)
        {
            if (m_ActiveCheckBox.Checked)
            {
                if (Behaviour.IsActiveTimeEditable)
                {

                    ActiveTimeInfo item = (ActiveTimeInfo)comboWakeupActiveTime.SelectedItem;
                    // The decimal field is truncated to an int, so the active time is always
                    // stored in whole units.
                    int unitInValue = (int)(m_TimeNumericUpDown.Value);
                    switch (item.ActiveTimeForAction)
                    {
                        case EActiveTimeForAction.ActiveTime_Minutes:
                            // Below the minimum number of minutes an error is shown and ActiveTime
                            // keeps its previous value.
                            if (unitInValue >= ConsoleConstants.ActionBehaviour_MinMinutes)
                                Behaviour.ActiveTime = new TimeSpan(0, unitInValue, 0);
                            else
                            {
                                m_ownerConsole.ShowMessageBox(ConsoleResourceMgr.GetString("tag_ts_ActiveTimeLessthanMinimum"),ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            break;
                        case EActiveTimeForAction.ActiveTime_Hours:
                            Behaviour.ActiveTime = new TimeSpan(unitInValue, 0, 0);
                            break;
                        case EActiveTimeForAction.ActiveTime_Days:
                            Behaviour.ActiveTime = new TimeSpan(unitInValue, 0, 0, 0);
                            break;
                        default:
                            break;
                    }

                }

            }

            // Both flags are stored whether or not the active time is editable.
            Behaviour.EnableActiveTime = m_ActiveCheckBox.Checked;

            Behaviour.EnableAutomaticWOL = m_AutoWolCheckBox.Checked;
        }

        private void m_ActiveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_TimeNumericUpDown.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
            comboWakeupActiveTime.Enabled = m_ActiveCheckBox.Checked && Behaviour.IsActiveTimeEditable;
        }

        /// <summary>
        /// Runs after OkBtn_Click has stored the new ActiveTime. Day counts come from
        /// TimeSpan.Days, so a count of 0 or 1 takes the singular word. Answering No sets e.Cancel
        /// so the dialog stays open for correction; with no owner console there is no prompt and
        /// the close goes ahead.
        /// </summary>
        private void EditActionBehaviour_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Behaviour.ActiveTime > MaxActiveTime && DialogResult == DialogResult.OK)
            {
                string caption = ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeTitle");
                var singularDay = ConsoleResourceMgr.GetString("tag_cab_Day").Trim();
                var pluralDay = ConsoleResourceMgr.GetString("tag_cab_Days").Trim();

                string message = string.Format(
                    ConsoleResourceMgr.GetString("tag_editBehaviour_LongActiveTimeText"),
                    Behaviour.ActiveTime.Days, Behaviour.ActiveTime.Days > 1 ? pluralDay : singularDay,
                    MaxActiveTime.Days, MaxActiveTime.Days > 1 ? pluralDay : singularDay);

                if (m_ownerConsole != null && m_ownerConsole.ShowMessageBox(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Switching units resets the numeric range, and NumericUpDown pulls the current value into
        /// the new range.
        /// </summary>
        private void comboWakeupActiveTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckLimitsOfActiveWOLTime();
        }

        /// <summary>
        /// Expects an item to be selected in the combo box, since SelectedItem is unboxed directly.
        /// It sets the Minimum and Maximum of the number field for the selected unit.
        /// </summary>
        private void CheckLimitsOfActiveWOLTime()
        {
            switch (((ActiveTimeInfo)comboWakeupActiveTime.SelectedItem).ActiveTimeForAction)
            {
                case (EActiveTimeForAction.ActiveTime_Minutes):
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinMinutes;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxMinutes;
                    break;
                case (EActiveTimeForAction.ActiveTime_Hours):
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinHours;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxHours;
                    break;
                case (EActiveTimeForAction.ActiveTime_Days):
                    m_TimeNumericUpDown.Minimum = ConsoleConstants.ActionBehaviour_MinDays;
                    m_TimeNumericUpDown.Maximum = ConsoleConstants.ActionBehaviour_MaxDays;
                    break;
            }
        }

        #region Designer

        private IContainer components;
        private Button button_OK;
        private Button button_Cancel;
        private Button button_RestoreDefaults;
        private Label label1;
        private TextBox m_ActionNameTextBox;
        private CheckBox m_ActiveCheckBox;
        private NumericUpDown m_TimeNumericUpDown;
        private GroupBox groupBox_Notes;
        private Label label_Notes;
        private ComboBox comboWakeupActiveTime;
        private CheckBox m_AutoWolCheckBox;
        private Label lblTaskStartTime;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The OK and Cancel buttons carry DialogResult values, so clicking
        /// either one closes the form and raises FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditActionBehaviour));
            button_OK = new Button();
            button_Cancel = new Button();
            lblTaskStartTime = new Label();
            comboWakeupActiveTime = new ComboBox();
            groupBox_Notes = new GroupBox();
            label_Notes = new Label();
            m_TimeNumericUpDown = new NumericUpDown();
            m_AutoWolCheckBox = new CheckBox();
            m_ActiveCheckBox = new CheckBox();
            m_ActionNameTextBox = new TextBox();
            label1 = new Label();
            button_RestoreDefaults = new Button();
            groupBox_Notes.SuspendLayout();
            ((ISupportInitialize)m_TimeNumericUpDown).BeginInit();
            SuspendLayout();
            // 
            // button_OK
            // 
            resources.ApplyResources(button_OK, "button_OK");
            button_OK.DialogResult = DialogResult.OK;
            button_OK.Name = "button_OK";
            button_OK.UseVisualStyleBackColor = true;
            button_OK.Click += new EventHandler(OkBtn_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(button_Cancel, "button_Cancel");
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Name = "button_Cancel";
            button_Cancel.UseVisualStyleBackColor = true;
            // 
            // lblTaskStartTime
            // 
            resources.ApplyResources(lblTaskStartTime, "lblTaskStartTime");
            lblTaskStartTime.Name = "lblTaskStartTime";
            // 
            // comboWakeupActiveTime
            // 
            resources.ApplyResources(comboWakeupActiveTime, "comboWakeupActiveTime");
            comboWakeupActiveTime.BackColor = SystemColors.Window;
            comboWakeupActiveTime.DropDownStyle = ComboBoxStyle.DropDownList;
            comboWakeupActiveTime.FormattingEnabled = true;
            comboWakeupActiveTime.Name = "comboWakeupActiveTime";
            comboWakeupActiveTime.SelectedIndexChanged += new EventHandler(comboWakeupActiveTime_SelectedIndexChanged);
            // 
            // groupBox_Notes
            // 
            resources.ApplyResources(groupBox_Notes, "groupBox_Notes");
            groupBox_Notes.Controls.Add(label_Notes);
            groupBox_Notes.Name = "groupBox_Notes";
            groupBox_Notes.TabStop = false;
            // 
            // label_Notes
            // 
            resources.ApplyResources(label_Notes, "label_Notes");
            label_Notes.Name = "label_Notes";
            // 
            // m_TimeNumericUpDown
            // 
            resources.ApplyResources(m_TimeNumericUpDown, "m_TimeNumericUpDown");
            m_TimeNumericUpDown.Name = "m_TimeNumericUpDown";
            // 
            // m_AutoWolCheckBox
            // 
            resources.ApplyResources(m_AutoWolCheckBox, "m_AutoWolCheckBox");
            m_AutoWolCheckBox.Name = "m_AutoWolCheckBox";
            m_AutoWolCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_ActiveCheckBox
            // 
            resources.ApplyResources(m_ActiveCheckBox, "m_ActiveCheckBox");
            m_ActiveCheckBox.Name = "m_ActiveCheckBox";
            m_ActiveCheckBox.UseVisualStyleBackColor = true;
            m_ActiveCheckBox.CheckedChanged += new EventHandler(m_ActiveCheckBox_CheckedChanged);
            // 
            // m_ActionNameTextBox
            // 
            resources.ApplyResources(m_ActionNameTextBox, "m_ActionNameTextBox");
            m_ActionNameTextBox.Name = "m_ActionNameTextBox";
            m_ActionNameTextBox.ReadOnly = true;
            m_ActionNameTextBox.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // button_RestoreDefaults
            // 
            resources.ApplyResources(button_RestoreDefaults, "button_RestoreDefaults");
            button_RestoreDefaults.Name = "button_RestoreDefaults";
            button_RestoreDefaults.UseVisualStyleBackColor = true;
            button_RestoreDefaults.Click += new EventHandler(RestoreDefaultsBtn_Click);
            // 
            // EditActionBehaviour
            // 
            AcceptButton = button_OK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button_Cancel;
            Controls.Add(lblTaskStartTime);
            Controls.Add(comboWakeupActiveTime);
            Controls.Add(groupBox_Notes);
            Controls.Add(m_TimeNumericUpDown);
            Controls.Add(m_AutoWolCheckBox);
            Controls.Add(m_ActiveCheckBox);
            Controls.Add(m_ActionNameTextBox);
            Controls.Add(label1);
            Controls.Add(button_RestoreDefaults);
            Controls.Add(button_Cancel);
            Controls.Add(button_OK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EditActionBehaviour";
            ShowIcon = false;
            ShowInTaskbar = false;
            FormClosing += new FormClosingEventHandler(EditActionBehaviour_FormClosing);
            groupBox_Notes.ResumeLayout(false);
            ((ISupportInitialize)m_TimeNumericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
