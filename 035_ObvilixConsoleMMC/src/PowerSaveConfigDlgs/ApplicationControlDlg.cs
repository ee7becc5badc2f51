using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Microsoft.ManagementConsole;

using Obvilix.Core.LoadinServiceExtensions.Configuration;


namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    /// <summary>
    /// This class handles Application Control tab which has two groups 
    /// 1) Critical Application and 2) non-critical application
    /// Each group has grid where user can add or delete respective applications.
    /// </summary>
    /// 
    public partial class ApplicationControlDlg : Form, IPowerSaveConfigHelper
    {
        #region Private Members
        
        
        /// <summary>
        /// This variable denotes whether page is dirty or not.
        /// </summary>
        private bool m_bIsPageDirty = false;	

        /// <summary>
        /// Column header for Mange column in critical data grid view.
        /// </summary>
        private DGVColumnHeader m_chkColumnHeaderManage {get;set;}

        /// <summary>
        /// Column header for Ignore column in Ignore data grid view.
        /// </summary>
        private DGVColumnHeader m_chkColumnHeaderIgnore { get; set; }

        /// <summary>
        /// It save power save configuration object.
        /// </summary>
        private Policy m_powerSavePolicyConfig { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Paramaterize constructor
        /// </summary>
        /// <param name="policyToUse">policyToUse</param>
        public ApplicationControlDlg(Policy policyToUse)
        {
            // InitializeComponent must run first because it creates the grids that InitializeGrid
            // rebuilds.
            InitializeComponent();
            InitializeGrid();
            // The policy is only stored here. The grids are filled when LoadConfigSettings is
            // called.
            m_powerSavePolicyConfig = policyToUse;
            SetLocalizedStrings();
        }

        #endregion

        #region Initialiazers

        /// <summary>
        /// Thid method initializes both grids with their columns and add respective header for each.
        /// </summary>
        private void InitializeGrid()
        {
            // The designer adds its own columns. They are dropped and rebuilt here so the indexes
            // are fixed: 0 is the enabled checkbox, 1 the read-only name, and 2, in the critical
            // grid only, the monitor-management checkbox. Load, save, the duplicate check and the
            // click handlers all address cells by these positions.
            dgvCriticalApp.Columns.Clear();
            dgvIgnoreApp.Columns.Clear();

            m_chkColumnHeaderManage = new DGVColumnHeader();
            m_chkColumnHeaderIgnore = new DGVColumnHeader();

            dgvCriticalApp.Columns.Add(new System.Windows.Forms.DataGridViewCheckBoxColumn());
            // The column is named "Application" so it can be looked up by name below to make it
            // read-only.
            dgvCriticalApp.Columns.Add("Application", PowerSaveResourceMgr.GetString("tag_Application"));
            dgvCriticalApp.Columns.Add(new System.Windows.Forms.DataGridViewCheckBoxColumn());

            dgvIgnoreApp.Columns.Add(new System.Windows.Forms.DataGridViewCheckBoxColumn());
            dgvIgnoreApp.Columns.Add("Application", PowerSaveResourceMgr.GetString("tag_Application"));

            // Column 0 gets the custom header whose CheckAll value the header click handler copies
            // into every row.
            dgvCriticalApp.Columns[0].HeaderCell = m_chkColumnHeaderManage;
            dgvCriticalApp.Columns[0].Width = 24;
            dgvCriticalApp.Columns[1].Width = 150;
            dgvCriticalApp.Columns[2].Name = PowerSaveResourceMgr.GetString("tag_Manage_Monitor");
            dgvCriticalApp.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dgvCriticalApp.Columns[2].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvCriticalApp.Columns["Application"].ReadOnly = true;
            // Disables the user to remove column
            dgvCriticalApp.Columns[0].Resizable = DataGridViewTriState.False;

            dgvIgnoreApp.Columns[0].HeaderCell = m_chkColumnHeaderIgnore;
            dgvIgnoreApp.Columns[0].Width = 24;
            dgvIgnoreApp.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dgvIgnoreApp.Columns["Application"].ReadOnly = true;
            // Disables the user to remove column
            dgvIgnoreApp.Columns[0].Resizable = DataGridViewTriState.False;

            // Rows are only added by hand, so no columns may be generated from a data source.
            dgvCriticalApp.AutoGenerateColumns = false;
            dgvIgnoreApp.AutoGenerateColumns = false;
        }

        /// <summary>
        /// This method set custom string to controls.
        /// </summary>
        private void SetLocalizedStrings()
        {
            lblApplicationControl.Text = PowerSaveResourceMgr.GetString("tag_Application_Ctrl");

            cbInclRunningApps.Text = PowerSaveResourceMgr.GetString("tag_amd_InclRunningApps");
            lbAppNameInclApp.Text = PowerSaveResourceMgr.GetString("tag_amd_ApplicationName");
            btnAddInclApp.Text = PowerSaveResourceMgr.GetString("tag_AddButtonText");
            btnRemoveInclApp.Text = PowerSaveResourceMgr.GetString("tag_RemoveButtonText");

            cbIgnrAppsAcivities.Text = PowerSaveResourceMgr.GetString("tag_amd_IgnrAppActivities");
            lbAppNameIgnrApps.Text = PowerSaveResourceMgr.GetString("tag_amd_ApplicationName");
            btnAddIgnrApps.Text = PowerSaveResourceMgr.GetString("tag_AddButtonText");
            btnRemoveIgnrApps.Text = PowerSaveResourceMgr.GetString("tag_RemoveButtonText");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This method check for application in the grid already present or not.
        /// </summary>
        /// <param name="dgvToCheck">Grid to Check for value</param>
        /// <param name="indexToIgnore">Index to ignore if applicaiton already presetn which is updating</param>
        /// <param name="strValueToCheck">Value to Check</param>
        /// <returns>True:if application already present, False: Not present in grid</returns>
        private bool IsDuplicateItem(DataGridView dgvToCheck, int indexToIgnore, string strValueToCheck)
        {
            bool bDuplicate = false;

            string strTempToCheck;

            // An indexToIgnore of -1 matches no row, so the whole grid is searched. "App.exe" and
            // "APP.EXE" count as the same name. Every row must hold a non-null value in column 1.
            foreach (DataGridViewRow oRow in dgvToCheck.Rows)
            {
                if (oRow.Index != indexToIgnore)
                {
                    strTempToCheck = oRow.Cells[1].Value.ToString();

                    // Check not case sensitive
                    if (strTempToCheck.Equals(strValueToCheck, StringComparison.CurrentCultureIgnoreCase))
                    {
                        bDuplicate = true;
                        break;
                    }
                }
            }

            if (bDuplicate)
            {
                // The message is shown once per call. Callers join two calls with ||, so a hit in
                // the first grid skips the second and only one message appears.
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_App_PresentEither"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);

                return bDuplicate;
            }

            return bDuplicate;
        }

        /// <summary>
        /// This method check for file is valid or not.
        /// </summary>
        /// <param name="strfileName">File file to check</param>
        /// <returns>True:if file is valid, False: Invalid when file has any invalid char</returns>
        private bool IsValidFileName(string strfileName)
        {
            // A name passes only if it is non-empty, at least five characters long, ends in ".exe"
            // in any case, and holds no invalid file-name character. Example: "a.exe" passes.
            // ".exe" fails on length. "C:\Tools\a.exe" fails because ':' and '\' are invalid in a
            // file name, so only a bare file name is accepted.
            bool bValid = false;

            // if it is null or empty return immediately
            if (string.IsNullOrEmpty(strfileName))
                return bValid;

            // a name holding an invalid path char cannot pass, so return before reading its extension
            if (strfileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return bValid;

            // if extension is empty return immediately
            if (string.IsNullOrEmpty(Path.GetExtension(strfileName)))
                return bValid;

            // if length is less than or equal to 4 then return immediately
            // extension is 4 char so if length<=4 then it has to be invalid
            // i.e .exe<5 char
            if (strfileName.Length < 5)
                return bValid;

            if (!strfileName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase))
                return bValid;

            // The pattern is a character class holding every char from GetInvalidFileNameChars. It
            // is escaped so the backslash stays literal inside the class.
            Regex isValidName = new System.Text.RegularExpressions.Regex(
               "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");


            if (isValidName.IsMatch(strfileName))
                return bValid;

            bValid = true;

            return bValid;
        }

        /// <summary>
        /// This method handle Remove button enable disable for critical application.
        /// </summary>
        private void HandleCriticalRemomeEnabled()
        {
            // Called after rows are removed. It keys on row count, not on selection, so the button
            // stays enabled while any row is left.
            if (dgvCriticalApp.Rows.Count > 0)
            {
                btnRemoveInclApp.Enabled = true;
            }
            else
            {
                btnRemoveInclApp.Enabled = false;
            }
        }

        /// <summary>
        /// This method handle Remove button enable disable for non-critical application.
        /// </summary>
        private void HandleIgnoredRemomeEnabled()
        {
            if (dgvIgnoreApp.Rows.Count > 0)
            {
                btnRemoveIgnrApps.Enabled = true;
            }
            else
            {
                btnRemoveIgnrApps.Enabled = false;
            }
        }

        #endregion

        #region IPowerSaveConfigHelper members
        /// <summary>
        /// Implementation of interface IPowerSaveConfigHelper.
        /// This method will save configuration to the policy object
        /// </summary>
        /// <returns>
        /// True - Configuration saved successfully
        /// False - Failed to save configuration.
        /// </returns>
        public bool SaveConfigSettings()
        {
            bool bIsSuccess = false;

            try
            {
                // Both lists are cleared and rebuilt from the grids in row order, so the policy
                // ends up holding exactly what the grids show. The enable flags are written even
                // for empty lists. ValidatePage is what stops a checked box with an empty list.
                ApplicationControl objiApp = m_powerSavePolicyConfig.ConfigurationSettings.ApplicationControl;

                objiApp.CriticalProgramsEnabled = cbInclRunningApps.Checked;
                objiApp.IgnoredProgramsEnabled = cbIgnrAppsAcivities.Checked;
                objiApp.CriticalPrograms.Clear();
                objiApp.IgnoredPrograms.Clear();

                CriticalProgram criticalProgram;

                foreach (DataGridViewRow row in dgvCriticalApp.Rows)
                {
                    criticalProgram = new CriticalProgram();

                    // Cell values are the bools put in on load or add, so ToString yields "True"
                    // or "False", which Boolean.Parse accepts. A null cell throws, and the catch
                    // makes the method return false.
                    criticalProgram.Enabled = Boolean.Parse(row.Cells[0].Value.ToString());
                    criticalProgram.Name = row.Cells[1].Value.ToString();
                    criticalProgram.PowerManageOnMonitor = Boolean.Parse(row.Cells[2].Value.ToString());

                    objiApp.CriticalPrograms.Add(criticalProgram);
                }

                IgnoredProgram ignoredProgram;

                foreach (DataGridViewRow row in dgvIgnoreApp.Rows)
                {
                    ignoredProgram = new IgnoredProgram();

                    ignoredProgram.Enabled = Boolean.Parse(row.Cells[0].Value.ToString());
                    ignoredProgram.Name = row.Cells[1].Value.ToString();
                    
                    objiApp.IgnoredPrograms.Add(ignoredProgram);
                }

                bIsSuccess = true;
            }
            catch (Exception)
            {
            }

            return bIsSuccess;
        }

        /// <summary>
        /// Implementation of interface IPowerSaveConfigHelper
        /// This method will load configuration data and set in controls present in page.
        /// </summary>
        /// <returns>
        /// True - Configuration loaded successfully
        /// False - Unable to load configuration
        /// </returns>
        public bool LoadConfigSettings()
        {
            bool bIsSuccess = false;

            try
            {
                ApplicationControl objAPP = m_powerSavePolicyConfig.ConfigurationSettings.ApplicationControl;
                // Setting Checked to true raises CheckedChanged, which enables the panel and
                // writes IsPageDirty. The page therefore has to be hosted in the main dialog by
                // now. An exception from that parent chain is caught below and makes this method
                // return false.
                cbInclRunningApps.Checked = objAPP.CriticalProgramsEnabled;
                cbIgnrAppsAcivities.Checked = objAPP.IgnoredProgramsEnabled;

                // Rows are appended to whatever the grids already hold, so this expects empty
                // grids. Each value array follows the column order set in InitializeGrid.
                foreach (CriticalProgram criticalProgram in objAPP.CriticalPrograms)
                {
                    object[] ValueToAdd = {criticalProgram.Enabled,
                                                criticalProgram.Name,
                                                criticalProgram.PowerManageOnMonitor};

                    dgvCriticalApp.Rows.Add(ValueToAdd);
                }

                foreach (IgnoredProgram ignoredProgram in objAPP.IgnoredPrograms)
                {
                    object[] ValueToAdd = {ignoredProgram.Enabled,
                                                ignoredProgram.Name};

                    dgvIgnoreApp.Rows.Add(ValueToAdd);
                }

                // Handle the enable disable of panel
                if (cbInclRunningApps.Checked == false)
                {
                    panCriticalApp.Enabled = false;
                }

                if (cbIgnrAppsAcivities.Checked == false)
                {
                    panNonCritical.Enabled = false;
                }

                // Adding rows can leave a current cell and a selected row. Both are cleared so no
                // row starts selected and Remove starts disabled.
                dgvCriticalApp.ClearSelection();
                if (dgvCriticalApp.CurrentCell != null)
                    dgvCriticalApp.CurrentCell.Selected = false;
                dgvIgnoreApp.ClearSelection();
                if (dgvIgnoreApp.CurrentCell != null)
                    dgvIgnoreApp.CurrentCell.Selected = false;

                // disable the remove button if not selected
                if (dgvCriticalApp.SelectedRows.Count == 0)
                {
                    btnRemoveInclApp.Enabled = false;
                }
                else
                {
                    btnRemoveInclApp.Enabled = true;
                }

                // disable the remove button if not selected
                if (dgvIgnoreApp.SelectedRows.Count == 0)
                {
                    btnRemoveIgnrApps.Enabled = false;
                }
                else
                {
                    btnRemoveIgnrApps.Enabled = true;
                }

                bIsSuccess = true;
            }
            catch (Exception)
            {
            }

            return bIsSuccess;
        }

        /// <summary>
        /// This method will validate the configuration values.
        /// </summary>
        /// <param name="i_bIsCancel">True if cancel button clicked else false.</param>
        /// <returns></returns>
        public bool ValidatePage(bool i_bIsCancel)
        {
            // Only the first failing check is reported, and the critical list is tested before the
            // ignored one. An empty list passes when its checkbox is off.
            bool bIsValidConfig = false;

            // if a check box is enabled it should not have an empty datagridview
            if ((cbInclRunningApps.Checked == true) && (dgvCriticalApp.RowCount <= 0))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_amd_msg_AtleastOneCriticalApp"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
            }
            else if ((cbIgnrAppsAcivities.Checked == true) && (dgvIgnoreApp.RowCount <= 0))
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_amd_msg_AtleastOneNonCriticalApp"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
            }
            else
            {
                bIsValidConfig = true;
            }

            return bIsValidConfig;
        }

        /// <summary>
        /// Implementation of interface IPowerSaveConfigHelper
        /// This property return and set whethe configuraitons in current page have been modified or not
        /// </summary>
        public bool IsPageDirty
        {
            get
            {
                return m_bIsPageDirty;
            }

            set
            {
                string strCurrentMenu = PowerSaveResourceMgr.GetString("tag_Application_Ctrl");

                // Only when this page is the current node of the main configuration dialog the value is stored
                if (((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).CurrentTreeNode == strCurrentMenu)
                {
                    m_bIsPageDirty = value;
                    ((PowerSaveMainConfigDlg)this.Parent.Parent.Parent.Parent).ApplyEnabled = value;
                }
            }
        }

        #endregion
        #region Critical Application UI Events

        /// <summary>
        /// Get file name from file dialog.
        /// </summary>
        /// <param name="sender">In Critical application group button click to open file dialog</param>
        /// <param name="e">EVent arguement</param>
        private void btnBrowseInclApp_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofDialog = new OpenFileDialog();

            // Add the filter 
            ofDialog.Filter = PowerSaveResourceMgr.GetString("tag_All_AppFilter");

            // Disable the multi selecting of files
            ofDialog.Multiselect = false;


            // If User clicked Ok button
            if (DialogResult.OK == ofDialog.ShowDialog())
            {
                // Only the file name is kept, since IsValidFileName rejects anything with a path
                // separator or drive colon.
                this.tbInclApp.Text = System.IO.Path.GetFileName(ofDialog.FileName);
            }
        }

        /// <summary>
        /// Add critical application to grid view
        /// </summary>
        /// <param name="sender">In critical application group this button to add critical application in grid view</param>
        /// <param name="e">Event Args</param>
        private void btnAddInclApp_Click(object sender, EventArgs e)
        {
            // The trimmed text is written back so validation, the duplicate check and the stored
            // name all use the same value. The write raises TextChanged, which disables Add if
            // nothing is left.
            tbInclApp.Text = tbInclApp.Text.Trim();

            if (IsValidFileName(tbInclApp.Text) == false)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_InvalidApp"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                tbInclApp.Focus();

                return;
            }

            // When inserting first item, index should be -1 as we need to search in complete grid
            if ((IsDuplicateItem(dgvCriticalApp, -1, tbInclApp.Text.Trim()) ||
                IsDuplicateItem(dgvIgnoreApp, -1, tbInclApp.Text.Trim())) == true)
            {
                tbInclApp.Focus();
                return;
            }

            // Both grids were searched, so a name sits in at most one of the two lists. New
            // critical rows start enabled and with monitor management allowed.
            object[] ValueToAdd = { true, tbInclApp.Text, true };
            dgvCriticalApp.Rows.Add(ValueToAdd);

            // Clearing the text disables Add through TextChanged. Clearing the selection leaves
            // Remove disabled through SelectionChanged.
            tbInclApp.Text = "";

            dgvCriticalApp.ClearSelection();
            IsPageDirty = true;
        }

        /// <summary>
        /// Remove route entry from grid.
        /// </summary>
        /// <param name="sender">Removes selected application from grid</param>
        /// <param name="e">Event Args</param>
        private void btnRemoveInclApp_Click(object sender, EventArgs e)
        {
            // Remove can be enabled with nothing selected after a removal, since the RowsRemoved
            // handler keys on row count. This message covers that case.
            if (dgvCriticalApp.SelectedRows.Count < 1)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_AtleastOne"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            DialogResult messageBoxResult = MessageBox.Show(PowerSaveResourceMgr.GetString("tag_Sure_Delete"),
                PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question);

            // if user has clicked on Yes, then delete the records
            if (messageBoxResult == DialogResult.Yes)
            {
                // In case if user has selected all rows, only call clear as it internally removes row also
                if (dgvCriticalApp.SelectedRows.Count == dgvCriticalApp.Rows.Count)
                {
                    dgvCriticalApp.Rows.Clear();
                    IsPageDirty = true;
                }
                else
                {
                    int index = 0;
                    int nSelectedRows = dgvCriticalApp.SelectedRows.Count;

                    // Removal walks by index and advances only past unselected rows, because
                    // RemoveAt shifts the next row into the same index. Example: four rows with
                    // rows 1 and 2 selected. Index 0 is skipped and row 1 is removed. The old row
                    // 2 now sits at index 1 and is removed too, and the count reaches 0. The count
                    // was taken before the loop, and each removal brings it one step nearer to
                    // ending.
                    while (nSelectedRows > 0)
                    {
                        if (dgvCriticalApp.Rows[index].Selected)
                        {
                            dgvCriticalApp.Rows.RemoveAt(index);
                            nSelectedRows--;
                        }
                        else
                        {
                            index++;
                        }
                    }

                    IsPageDirty = true;
                }
            }
        }
        #endregion

        #region Ignored Application UI Events

        /// <summary>
        /// Get file name from file dialog.
        /// </summary>
        /// <param name="sender">In critical application group button click to open file dialog</param>
        /// <param name="e">Event Arguement</param>
        private void btnBrowseIgnrApp_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofDialog = new OpenFileDialog();

            // Add the filter 
            ofDialog.Filter = PowerSaveResourceMgr.GetString("tag_All_AppFilter");

            // Disable the multi selecting of files
            ofDialog.Multiselect = false;

            // If User clicked Ok button
            if (DialogResult.OK == ofDialog.ShowDialog())
            {
                this.tbIgnrApp.Text = System.IO.Path.GetFileName(ofDialog.FileName);
            }
        }

        /// <summary>
        /// Add file name to grid for non critical applications.
        /// </summary>
        /// <param name="sender">In critical application button to add critical application to grid view</param>
        /// <param name="e">Event Args</param>
        private void btnAddIgnrApps_Click(object sender, EventArgs e)
        {
            tbIgnrApp.Text = tbIgnrApp.Text.Trim();

            if (IsValidFileName(tbIgnrApp.Text) == false)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_InvalidApp"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                tbIgnrApp.Focus();

                return;
            }

            // When inserting first item, index should be -1 as we need to search in complete grid
            if ((IsDuplicateItem(dgvIgnoreApp, -1, tbIgnrApp.Text.Trim()) ||
                IsDuplicateItem(dgvCriticalApp, -1, tbIgnrApp.Text.Trim())) == true)
            {
                tbIgnrApp.Focus();

                return;
            }

            // Both grids were searched, so a name sits in at most one list. New ignored rows start
            // enabled.
            object[] ValueToAdd = { true, tbIgnrApp.Text };
            dgvIgnoreApp.Rows.Add(ValueToAdd);

            tbIgnrApp.Text = "";

            dgvIgnoreApp.ClearSelection();
            IsPageDirty = true;
        }

        /// <summary>
        /// Remove file name from grid for non critical applications.
        /// </summary>
        /// <param name="sender">In ignored panel remove button to remove selected application</param>
        /// <param name="e">Event Args</param>
        private void btnRemoveIgnrApps_Click(object sender, EventArgs e)
        {
            if (dgvIgnoreApp.SelectedRows.Count < 1)
            {
                MessageBox.Show(PowerSaveResourceMgr.GetString("tag_AtleastOne"),
                    PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"),
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            DialogResult messageBoxResult = MessageBox.Show(PowerSaveResourceMgr.GetString("tag_Sure_Delete"),
                PowerSaveResourceMgr.GetString("tag_PowerSaveProductMotto"), MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question);

            // if user has clicked on Yes, then delete the records
            if (messageBoxResult == DialogResult.Yes)
            {
                // In case if user has selected all rows, only call clear as it internally removes row also
                if (dgvIgnoreApp.SelectedRows.Count == dgvIgnoreApp.Rows.Count)
                {
                    dgvIgnoreApp.Rows.Clear();
                    IsPageDirty = true;
                }
                else
                {
                    int index = 0;
                    int nSelectedRows = dgvIgnoreApp.SelectedRows.Count;

                    // Same index walk as in the critical grid: the index advances only past
                    // unselected rows, because RemoveAt shifts the next row into the current
                    // index.
                    while (nSelectedRows > 0)
                    {
                        if (dgvIgnoreApp.Rows[index].Selected)
                        {
                            dgvIgnoreApp.Rows.RemoveAt(index);
                            nSelectedRows--;
                        }
                        else
                        {
                            index++;
                        }
                    }

                    IsPageDirty = true;
                }
            }
        }
        #endregion

        #region Grid View UI Events

        /// <summary>
        /// This method handle the event when checkbox header is clicked over not manage grid. If checked all rows for this
        /// field should get checked.
        /// </summary>
        /// <param name="sender">Grid view nont manage where user can check all checkbox</param>
        /// <param name="e">DataGridViewCellEventArgs</param>
        private void dgvNotManage_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Column 0 is the enabled checkbox. Header clicks on other columns leave the rows
            // untouched.
            if (e.ColumnIndex == 0)
            {
                foreach (DataGridViewRow row in dgvCriticalApp.Rows)
                {
                    // if cell containg checkbox is in edit mode, then cell would not be updated because cell would be locked in edit mode.
                    // To avoid such sitduaiton cell is end
                    // http://stackoverflow.com/questions/4385173/how-to-programmatically-select-and-deselect-checkbox-in-datagridview
                    if (row.Cells[0].Selected)
                        dgvCriticalApp.BeginEdit(false);

                    row.Cells[0].Value = m_chkColumnHeaderManage.CheckAll;

                    if (row.Cells[0].Selected)
                        dgvCriticalApp.EndEdit();
                }

                // Reloads the cell under edit so it shows the value just written.
                dgvCriticalApp.RefreshEdit();

                IsPageDirty = true;
            }
        }

        /// <summary>
        /// This method handle the event when checkbox header is clicked over ignore grid. If checked all rows for this
        /// field should get checked.
        /// </summary>
        /// <param name="sender">Grid view ignore where user can check all checkbox</param>
        /// <param name="e">DataGridViewCellEventArgs</param>
        private void dgvIgnore_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                foreach (DataGridViewRow row in dgvIgnoreApp.Rows)
                {
                    // if cell containg checkbox is in edit mode, then cell would not be updated because cell would be locked in edit mode.
                    // To avoid such sitduaiton cell is end
                    // http://stackoverflow.com/questions/4385173/how-to-programmatically-select-and-deselect-checkbox-in-datagridview
                    if (row.Cells[0].Selected)
                        dgvIgnoreApp.BeginEdit(false);

                    row.Cells[0].Value = m_chkColumnHeaderIgnore.CheckAll;

                    if (row.Cells[0].Selected)
                        dgvIgnoreApp.EndEdit();
                }

                dgvIgnoreApp.RefreshEdit();
                IsPageDirty = true;
            }
        }

        /// <summary>
        /// This method handle event when any individual check box on  not manage grid is either checked or unchecked.
        /// </summary> 
        /// <param name="sender">Grid view nont manage</param>
        /// <param name="e">DataGridViewCellEventArgs</param>
        private void dgvNotManage_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Columns 0 and 2 are the checkboxes. Column 1 is the read-only name, so a click there
            // changes nothing.
            if (e.ColumnIndex != 1)
            {
                IsPageDirty = true;
            }
        }

        /// <summary>
        /// This method handle event when any individual check box on  Ignore grid is either checked or unchecked.
        /// </summary> 
        /// <param name="sender">Grid view Ignore</param>
        /// <param name="e">DataGridViewCellEventArgs</param>
        private void dgvIgnore_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only column 0 is editable in this grid.
            if (e.ColumnIndex == 0)
            {
                IsPageDirty = true;
            }
        }
        #endregion

        #region Other ui Events

        /// <summary>
        /// This method checked Critical Pane page dirty whenever the checkbox value is changed
        /// </summary>
        /// <param name="sender">Checkbox to manage Critical Pane</param>
        /// <param name="e">Event Args</param>
        private void cbInclRunningApps_CheckedChanged(object sender, EventArgs e)
        {
            // The panel holds the grid and its buttons, so unchecking greys out the whole list.
            // The rows stay and are still saved.
            panCriticalApp.Enabled = cbInclRunningApps.Checked;
            this.IsPageDirty = true;
        }

        /// <summary>
        /// This method checked Ignore Pane page dirty whenever the checkbox value is changed
        /// </summary>
        /// <param name="sender">Checkbox to manage Ingnore Pane</param>
        /// <param name="e">Event Args</param>
        private void cbIgnrAppsAcivities_CheckedChanged(object sender, EventArgs e)
        {
            panNonCritical.Enabled = cbIgnrAppsAcivities.Checked;
            IsPageDirty = true;
        }

        /// <summary>
        /// Handlers to enable and disable Remove button based on selection changed.
        /// </summary>
        /// <param name="sender">grid view</param>
        /// <param name="e">Eventain</param>
        private void dgvCriticalApp_SelectionChanged(object sender, EventArgs e)
        {
            // FullRowSelect makes a click on any cell select its row, so Remove follows row
            // selection.
            if (dgvCriticalApp.SelectedRows.Count > 0)
            {
                btnRemoveInclApp.Enabled = true;
            }
            else
            {
                btnRemoveInclApp.Enabled = false;
            }
        }

        /// <summary>
        /// Handlers to enable and disable Remove button based on selection changed.
        /// </summary>
        /// <param name="sender">Grid View</param>
        /// <param name="e">Event Args</param>
        private void dgvIgnoreApp_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvIgnoreApp.SelectedRows.Count > 0)
            {
                btnRemoveIgnrApps.Enabled = true;
            }
            else
            {
                btnRemoveIgnrApps.Enabled = false;
            }
        }

        /// <summary>
        /// This method handle the UI state if data grid view rows are removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvCriticalApp_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            HandleCriticalRemomeEnabled();
        }

        private void dgvIgnoreApp_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            HandleIgnoredRemomeEnabled();
        }

        /// <summary>
        /// Add is enabled for any non-empty text, including blanks. The validation run on Add then
        /// rejects text without a ".exe" name.
        /// </summary>
        private void tbInclApp_TextChanged(object sender, EventArgs e)
        {
            // enable and disable add button based on content.
            btnAddInclApp.Enabled = !(string.IsNullOrEmpty(tbInclApp.Text));
        }

        private void tbIgnrApp_TextChanged(object sender, EventArgs e)
        {
            // enable and disable add button based on content.
            btnAddIgnrApps.Enabled = !(string.IsNullOrEmpty(tbIgnrApp.Text));
        }

        #endregion

        
    }
}
