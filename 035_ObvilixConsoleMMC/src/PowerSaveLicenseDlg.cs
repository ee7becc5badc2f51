/*
 * Reads and sets the Power Save licence of the selected workstation by running tasks through an
 * ITaskProcessor. A button handler builds the task parameters and StartTask creates the task for
 * immediate run, subscribes to its finish event, enqueues it and locks the buttons and key box.
 * OnTaskEvent moves to the UI thread, ignores any task but the current one, reads the first
 * workstation's result and unlocks the dialog. The state saved at start decides whether that
 * result fills the licence fields or reports an apply. SetTaskProcessor and SelectedWorkstations
 * must be set before an action, or StartTask returns false and nothing runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Shows the Power Save licence of the selected workstation (retrieved with a
    /// GetPSLicenseInfo task) and sends it a licence key typed in (SetPSLicenseInfo task). The
    /// workstation judges the key; the dialog only reports what the task returns.
    /// </summary>
    public class PowerSaveLicenseDlg : CoreForm, ITaskDialog, ITaskEventSubscriber
    {
        private ICoreConsole m_OwnerConsole;
        private ITaskProcessor m_TaskProcessor;
        private TaskWorkstations m_SelectedWorkstations;
        /// <summary>
        /// Id of the only task whose finish event is handled; null while no task is being watched.
        /// </summary>
        private TaskId m_CurrentTaskId;
        /// <summary>
        /// Kind of task now running; OnTaskEvent reads it to choose between showing licence fields
        /// and reporting an apply.
        /// </summary>
        private ETaskDialogState m_State = ETaskDialogState.idle;

        private Label lblLicenseType;
        private Label lblLicenseTypeValue;
        private Label lblExpiry;
        private Label lblExpiryValue;
        private Label lblLicenseKey;
        private TextBox tbLicenseKey;
        private Label lblStatus;
        private Button btnRetrieve;
        private Button btnApply;
        private Button btnClose;

        public PowerSaveLicenseDlg(ICoreConsole ownerConsole)
        {
            m_OwnerConsole = ownerConsole;
            InitializeComponent();
            Text = PowerSaveResourceMgr.GetString("tag_wlv_ApplyWksLicenseDisplayName");
            lblLicenseType.Text = PowerSaveResourceMgr.GetString("tag_wlv_ColumnLicenseType");
            lblExpiry.Text = PowerSaveResourceMgr.GetString("tag_LicenseExpiresOnWithColon");
            lblLicenseKey.Text = PowerSaveResourceMgr.GetString("tag_LicenseKeyWithColon");
            btnRetrieve.Text = PowerSaveResourceMgr.GetString("tag_RetrieveButtonText");
            btnApply.Text = PowerSaveResourceMgr.GetString("tag_ApplyButtonText");
            btnClose.Text = PowerSaveResourceMgr.GetString("tag_ButtonCloseText");
        }

        #region ITaskDialog Members

        public bool RetrieveEnabled
        {
            get { return btnRetrieve.Enabled; }
            set { btnRetrieve.Enabled = value; }
        }

        public bool ApplyEnabled
        {
            get { return btnApply.Enabled; }
            set { btnApply.Enabled = value; }
        }

        public string StatusMessage
        {
            get { return lblStatus.Text; }
            set { lblStatus.Text = value; }
        }

        public void SetTaskProcessor(ITaskProcessor taskProcessor)
        {
            m_TaskProcessor = taskProcessor;
        }

        public TaskWorkstations SelectedWorkstations
        {
            get { return m_SelectedWorkstations; }
            set { m_SelectedWorkstations = value; }
        }

        public void BlankOutSettings()
        {
            lblLicenseTypeValue.Text = string.Empty;
            lblExpiryValue.Text = string.Empty;
            tbLicenseKey.Text = string.Empty;
            StatusMessage = string.Empty;
        }

        #endregion

        /// <summary>
        /// Forgets any task still running from an earlier showing.
        /// </summary>
        public void InitializeDialogState()
        {
            // Unsubscribing clears the task id, so a late finish event from an earlier showing
            // fails the id check in OnTaskEvent.
            StopWatchingTask();
            m_State = ETaskDialogState.idle;
            tbLicenseKey.ReadOnly = false;
        }

        /// <summary>
        /// Enqueues the task that reads the licence of the selected workstation.
        /// </summary>
        public void HandleRetrieveAction()
        {
            GetPSLicenseInfoActionParams taskParams = new GetPSLicenseInfoActionParams();
            taskParams.TaskName = PowerSaveResourceMgr.GetString("tag_pc_RetrieveLicenseInfoTaskName");
            // On false the status text is left as it was.
            if (StartTask(taskParams, ETaskDialogState.retrieveInProgress))
            {
                StatusMessage = string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgRetrievingLicenseInfoFor"), WorkstationName);
            }
        }

        #region ITaskEventSubscriber Members

        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            // Task events can arrive off the UI thread; BeginInvoke reposts the same call to the
            // form's thread and this call returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<TaskId, Task, ETaskEventType>(OnTaskEvent), taskId, task, taskEventType);
                return;
            }
            // Drops events of other tasks and any event arriving after StopWatchingTask has set
            // the id to null.
            if (m_CurrentTaskId == null || !taskId.Equals(m_CurrentTaskId))
            {
                return;
            }
            TaskWorkstations status = m_TaskProcessor.GetTaskWorkstationsStatus(taskId);
            TaskActionResult result = null;
            // Only the first workstation's result is read; with no status or an empty list, result
            // stays null and counts as a failure.
            if (status != null && status.All.Length > 0)
            {
                result = status.All[0].ActionResult;
            }
            // Saved before the reset to idle below, which would otherwise lose which task
            // finished.
            ETaskDialogState finishedState = m_State;
            StopWatchingTask();
            m_State = ETaskDialogState.idle;
            // Retrieve comes back only for exactly one workstation; with two selected it stays
            // disabled.
            RetrieveEnabled = m_SelectedWorkstations != null && m_SelectedWorkstations.Count == 1;

            if (finishedState == ETaskDialogState.retrieveInProgress)
            {
                GetPSLicenseInfoActionResult licenseInfo = result as GetPSLicenseInfoActionResult;
                if (licenseInfo != null && licenseInfo.Succeeded)
                {
                    lblLicenseTypeValue.Text = licenseInfo.GetPSLicenseTypeAsString();
                    lblExpiryValue.Text = licenseInfo.ExpiryDate;
                    tbLicenseKey.Text = licenseInfo.LicenseKey;
                    StatusMessage = string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgRetrievedLicenseInfoFor"), WorkstationName);
                }
                else
                {
                    StatusMessage = string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgFailedToRetrieveLicenseInfoFor"), WorkstationName);
                }
                // Apply is re-enabled whether or not the read succeeded.
                ApplyEnabled = true;
            }
            else
            {
                // Every state other than retrieve is reported as an apply.
                StatusMessage = (result != null && result.Succeeded) ?
                    PowerSaveResourceMgr.GetString("tag_pc_StatusMsgApplyLicenseSucceeded") :
                    string.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgFailedToApplyLicenseFor"), WorkstationName);
                ApplyEnabled = true;
            }
            tbLicenseKey.ReadOnly = false;
        }

        #endregion

        #region Private Methods

        private string WorkstationName
        {
            get
            {
                // An empty name lets the status formats still produce text when nothing is
                // selected.
                if (m_SelectedWorkstations == null || m_SelectedWorkstations.Count == 0)
                {
                    return string.Empty;
                }
                return m_SelectedWorkstations.All[0].WorkstationDisplayName;
            }
        }

        /// <summary>
        /// False when there is no task processor or no workstation to run on.
        /// </summary>
        private bool StartTask(TaskActionParams taskParams, ETaskDialogState state)
        {
            // On this path the buttons and key box keep their current state.
            if (m_TaskProcessor == null || m_SelectedWorkstations == null || m_SelectedWorkstations.Count == 0)
            {
                return false;
            }
            Task task = m_TaskProcessor.Factory.CreateTask(taskParams, m_SelectedWorkstations, ETaskTense.NOW);
            if (task == null)
            {
                return false;
            }
            // The previous task is unsubscribed before its id is replaced, so only one task is
            // watched at a time.
            StopWatchingTask();
            m_State = state;
            m_CurrentTaskId = task.Id;
            RetrieveEnabled = false;
            ApplyEnabled = false;
            tbLicenseKey.ReadOnly = true;
            // The listener is registered before the task is queued.
            m_TaskProcessor.SubscribeToTaskEvents(task.Id, ETaskEventType.taskFinished, this);
            m_TaskProcessor.EnqueueTask(task);
            return true;
        }

        private void StopWatchingTask()
        {
            if (m_CurrentTaskId != null && m_TaskProcessor != null)
            {
                m_TaskProcessor.UnsubscribeFromTaskEvents(m_CurrentTaskId, this);
            }
            // The id is cleared even without a processor to unsubscribe from.
            m_CurrentTaskId = null;
        }

        private void btnRetrieve_Click(object sender, EventArgs e)
        {
            BlankOutSettings();
            HandleRetrieveAction();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            SetPSLicenseInfoActionParams taskParams = new SetPSLicenseInfoActionParams();
            taskParams.TaskName = PowerSaveResourceMgr.GetString("tag_pc_ApplyLinceseTaskName");
            // Surrounding spaces are trimmed; an empty key is still sent for the workstation to
            // judge.
            taskParams.LicenseKey = tbLicenseKey.Text.Trim();
            if (StartTask(taskParams, ETaskDialogState.applyInProgress))
            {
                StatusMessage = PowerSaveResourceMgr.GetString("tag_pc_StatusMsgApplyingLicense");
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribing on close stops the processor from calling back into the closed form.
            StopWatchingTask();
            m_State = ETaskDialogState.idle;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The close button is the CancelButton, so Esc closes the dialog with a Cancel result.
        /// </summary>
        private void InitializeComponent()
        {
            lblLicenseType = new Label();
            lblLicenseTypeValue = new Label();
            lblExpiry = new Label();
            lblExpiryValue = new Label();
            lblLicenseKey = new Label();
            tbLicenseKey = new TextBox();
            lblStatus = new Label();
            btnRetrieve = new Button();
            btnApply = new Button();
            btnClose = new Button();
            SuspendLayout();
            lblLicenseType.Location = new Point(12, 15);
            lblLicenseType.Size = new Size(120, 20);
            lblLicenseTypeValue.Location = new Point(140, 15);
            lblLicenseTypeValue.Size = new Size(250, 20);
            lblExpiry.Location = new Point(12, 40);
            lblExpiry.Size = new Size(120, 20);
            lblExpiryValue.Location = new Point(140, 40);
            lblExpiryValue.Size = new Size(250, 20);
            lblLicenseKey.Location = new Point(12, 68);
            lblLicenseKey.Size = new Size(120, 20);
            tbLicenseKey.Location = new Point(140, 65);
            tbLicenseKey.Size = new Size(250, 20);
            lblStatus.Location = new Point(12, 98);
            lblStatus.Size = new Size(378, 36);
            btnRetrieve.Location = new Point(153, 142);
            btnRetrieve.Size = new Size(75, 23);
            btnRetrieve.Click += new EventHandler(btnRetrieve_Click);
            btnApply.Location = new Point(234, 142);
            btnApply.Size = new Size(75, 23);
            btnApply.Click += new EventHandler(btnApply_Click);
            btnClose.Location = new Point(315, 142);
            btnClose.Size = new Size(75, 23);
            btnClose.DialogResult = DialogResult.Cancel;
            CancelButton = btnClose;
            ClientSize = new Size(404, 177);
            Controls.AddRange(new Control[] { lblLicenseType, lblLicenseTypeValue, lblExpiry, lblExpiryValue, lblLicenseKey, tbLicenseKey, lblStatus, btnRetrieve, btnApply, btnClose });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ResumeLayout(false);
        }

        #endregion
    }
}
