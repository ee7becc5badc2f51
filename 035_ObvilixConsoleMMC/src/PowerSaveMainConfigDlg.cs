/*
 * Hosts a power-save policy editor, with a tree on the left and a panel on the right that shows
 * one of eight page forms at a time. The constructor builds the tree nodes, creates the pages on
 * the policy object, pairs each page with its node in a list matched by localized node text,
 * embeds the pages in the panel, then loads every page and selects the first node. Selecting a
 * node hides the current page and shows the matching one. Apply validates every page before saving
 * any, passes the policy to the loadin and clears the dirty flags that drive the Apply button; OK
 * applies first and closes only when that worked. Closing asks before discarding unsaved changes,
 * then removes temporary power-plan data from the shared server configuration and releases any
 * lock.
 */
using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;
using Obvilix.Console.MMC.PowerSaveConfigDlgs;
using System.Collections.Generic;
using Obvilix.Console.LoadinServiceExt;
using Obvilix.Console.Common;
using System.Threading;


namespace Obvilix.Console.MMC
{
    public class PowerSaveMainConfigDlg : Obvilix.Console.SDK.CoreForm
    {
        #region class
        /// <summary>
        /// Pairs a page form with the tree node that selects it: strFormName holds the localized
        /// node text used for lookups on selection and dirty checks, while strKey holds the node
        /// key used with TreeNodeCollection.Find when validation fails.
        /// </summary>
        private class PowerSaveForms
        {
            public string strFormName; // some string like (startup, shutdown, defrag, ThawSpace)
            public string strKey;      // a string to be used as key for TreeNode addition (i.e. use PS_stl as key for startup)
            /// <summary>
            /// Each form stored here is cast to IPowerSaveConfigHelper by the load, save, validate
            /// and dirty loops, so a form that does not implement it makes those casts throw
            /// InvalidCastException.
            /// </summary>
            public Form frmForm;       // what is the backen form (not IPolicyConfigHelper)
        }
        #endregion

        #region ####################################### Members ####################################
        // Callers
        private HelpProvider m_hlpProvider = null;
        /// <summary>
        /// Used when closing, to show the discard prompt and to release the settings lock.
        /// </summary>
        private ICoreConsole m_console = null;

        /// <summary>
        /// Node whose page is showing; it is set by LoadAllPages and by AfterSelect when a page
        /// matches, and a left click restores the selection to it.
        /// </summary>
        private TreeNode                m_CurrentTreeNode = null;
        private TaskWorkstations        m_selectedWorkstations = null;

        // this configuration object that will be passed forward and back from the UI (contains rules)
        private Policy                  m_PolicyConfig = null;
        private Tracing m_Tracer = new Tracing("PowerSave", "console");

        // Page objects that reside inside the tree control
        private PowerSaveConfigDlgs.ConfigSettingsDlg       m_configSettingsDlg         = null;
        private PowerSaveConfigDlgs.ApplicationControlDlg   m_policyApplicationDlg      = null;
        private PowerSaveConfigDlgs.WindowsPowerOptionsDlg  m_windowsPowerOptionsDlg    = null;
        private PowerSaveConfigDlgs.HardwareSettingsDlg     m_HardwareSettingsDlg       = null;
        private PowerSaveConfigDlgs.UserExperienceDlg       m_userExperienceDlg         = null;
        private PowerSaveConfigDlgs.PowerScheduleDlg        m_scheduleDlg               = null;
        private PowerSaveConfigDlgs.AdminSettingsDlg        m_adminSettingsDlg         = null;
        private PowerSaveConfigDlgs.EnergyCostDlg           m_energyCostDlg             = null;

        /// <summary>
        /// Holds the eight page entries in the order InitPowerSaveFormsList builds them; every
        /// load, save, validate and dirty loop walks that order, so the first invalid page in it is
        /// the one Apply jumps to.
        /// </summary>
        private List<PowerSaveForms> m_lstForms = null;     // form list enclosures (see above for a description)

        private Form m_CurrentForm = null;                  // current form that is displayed
        /// <summary>
        /// True after a right click on a node while a context menu is attached; while set,
        /// AfterSelect leaves the shown page unchanged. A left click or a failed validation clears
        /// it.
        /// </summary>
        private bool m_bNodeClicked = false;                // mouseclick flag for the treectrl

        private PowerSaveConfiguration  m_CurrState          = null;
        private ETaskDialogState        m_eCurrDialogState;
        private TaskId                  m_CurrTaskId         = null;
        private LockId                  m_lockId;
        private PowerSaveLoadin         m_PSLoading;                            // the boss
        /// <summary>
        /// Server configuration taken from the loadin; cleanup on close deletes temporary power
        /// plans from it, and the lock is released against it.
        /// </summary>
        private PowerSaveServerConfiguration    m_PowerSaveSettings  = null;

        // Designer controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tvPowerSave;
        private System.Windows.Forms.Panel panelPage;
        #endregion

        #region ################################# Constructor/Destructor ############################

        /// <summary>
        /// Order matters here: InitializeComponent creates the controls before SetLocalizedStrings
        /// writes their text, m_PolicyConfig is set before the title reads its Name, and the tree
        /// nodes exist before the pages are created, because ConfigSettingsDlg receives the tree
        /// itself.
        /// </summary>
        public PowerSaveMainConfigDlg(ICoreConsole i_Console, PowerSaveLoadin powerSave, Policy policyToUse)
        {
            InitializeComponent();

            m_PolicyConfig = policyToUse;
            SetLocalizedStrings();
            m_PowerSaveSettings = (PowerSaveServerConfiguration)powerSave.ServerConfiguration;
            m_PSLoading = powerSave;
            m_console   = i_Console;
            m_lockId = null;
            
            InitializeTreeCtrl();
            m_CurrState = new PowerSaveConfiguration(m_PowerSaveSettings);
            // InitializePowerSaveForm returns true on its only path, so construction goes on to
            // build the form list.
            if (InitializePowerSaveForm(powerSave) == false) return;

            /* Initializes the backing form list */
            InitPowerSaveFormsList();
            
            /* associate forms with MainForm */
            AddFormsToMainForm();
            
            // Turns on help display for the tree and the three buttons; InitializeComponent
            // enables the form's title-bar help button.
            m_hlpProvider = new HelpProvider();
            m_hlpProvider.SetShowHelp(this.tvPowerSave, true);
            m_hlpProvider.SetShowHelp(this.btnOk,       true);
            m_hlpProvider.SetShowHelp(this.btnCancel,   true);
            m_hlpProvider.SetShowHelp(this.btnApply,    true);

            // Expands Configuration Settings so its five child pages are visible from the start.
            tvPowerSave.ExpandAll();
            
            LoadAllPages();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ################################ PRIVATE################################

        void SetLocalizedStrings()
        {
            // The title is the localized caption followed directly by the policy name, with no
            // separator added here; it replaces the designer's placeholder text.
            this.Text = PowerSaveResourceMgr.GetString("tag_avPolicyCtrlDlg_TitleText") + m_PolicyConfig.Name;

            btnOk.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
            btnCancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
            btnApply.Text = PowerSaveResourceMgr.GetString("tag_ApplyButtonText");
        }

        #endregion

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp; so every page loads even after one fails: for results
        /// true, false, true the return is false, but the third page still loaded. It then selects
        /// the first root node, which raises AfterSelect and shows the schedule page, and sets
        /// m_CurrentForm from the entry found for that node.
        /// </summary>
        public bool LoadAllPages()
        {
            bool bRet = true;

            foreach (PowerSaveForms frm in m_lstForms)
            {
                bRet &= ((IPowerSaveConfigHelper)frm.frmForm).LoadConfigSettings();
            }

            m_CurrentTreeNode = tvPowerSave.Nodes[0];
            tvPowerSave.SelectedNode = m_CurrentTreeNode;
            // If no entry's name matches the node text, GetFormFromTreeNode returns an empty entry
            // and m_CurrentForm becomes null.
            m_CurrentForm = GetFormFromTreeNode(m_CurrentTreeNode).frmForm;

            tvPowerSave.Focus();

            return bRet;
        }

        void SetDialogState(ETaskDialogState newState, TaskId tid)
        {
            m_eCurrDialogState  = newState;
            m_CurrTaskId        = tid;
        }

        /// <summary>
        /// Like LoadAllPages, it saves every page even after a failure and returns false if any
        /// save failed; unlike SaveConfigToPolicyObject, it does not validate first.
        /// </summary>
        public bool SaveAllPages()
        {
            bool bRet = true;

            foreach (PowerSaveForms frm in m_lstForms)
            {
                bRet &= ((IPowerSaveConfigHelper)frm.frmForm).SaveConfigSettings();
            }
            return bRet;
        }

        /// <summary>
        /// Validates every page, passing false to each, and returns true only when all of them
        /// pass; it does not select a node for a failing page.
        /// </summary>
        public bool ValidateAllPages()
        {
            bool bRet = true;

            foreach (PowerSaveForms frm in m_lstForms)
            {
                bRet &= ((IPowerSaveConfigHelper)frm.frmForm).ValidatePage(false);
            }
            return bRet;
        }
       
        /// <summary>
        /// Matches on node text, ignoring case under the current culture, and returns the first
        /// matching entry; with no match it returns a new entry whose fields are all null, never
        /// null itself.
        /// </summary>
        PowerSaveForms GetFormFromTreeNode(TreeNode i_TreeNode)
        {
            //enclosure to be returned
            PowerSaveForms c = new PowerSaveForms();

            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (i_TreeNode.Text.Equals(frm.strFormName, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    c = frm;
                    break;
                }
            }
            return c;
        }

        /// <summary>
        /// Searches the root nodes and their direct children for a node whose text equals the
        /// entry's name, ignoring case; deeper levels are not searched, and treeNode is left as
        /// passed in when nothing matches.
        /// </summary>
        private void GetTreeNodeFromForm(PowerSaveForms frm, ref TreeNode treeNode)
        {
            //
            // Find the treeview node corresponding to this form
            //
            foreach (TreeNode node in tvPowerSave.Nodes)
            {
                if (frm.strFormName.Equals(node.Text, StringComparison.CurrentCultureIgnoreCase))
                {
                    treeNode = node;
                    break;
                }
                else if (node.Nodes.Count > 0)
                {
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        if (frm.strFormName.Equals(subNode.Text, StringComparison.CurrentCultureIgnoreCase))
                        {
                            treeNode = subNode;
                            break;
                        }
                    }
                }
            }
        }
        
        #region #################################################### GETTER SETTER #####################################
        public string CurrentTreeNode
        {
            // Returns the shown node's text, or an empty string before any node has been recorded.
            get { return m_CurrentTreeNode != null ? m_CurrentTreeNode.Text : ""; }
        }

        public Policy PowerSavePolicy
        {
            get { return m_PolicyConfig;  }
            set { m_PolicyConfig = value; }
        }

        /// <summary>
        /// Writes the value to Enabled on the current page, the tree and OK, so false disables all
        /// three and true enables them; Apply is not touched, and m_CurrentForm must not be null.
        /// </summary>
        bool DisableControlsForApplySettings
        {
            set 
            {
                m_CurrentForm.Enabled = value;
                tvPowerSave.Enabled = value;
                btnOk.Enabled = value;
            }
        }

        /// <summary>
        /// Apply's Enabled state also serves as the dialog's unsaved-changes flag: OK, closing and
        /// SetAllPagesDirtyState all read or set it.
        /// </summary>
        public bool ApplyEnabled
        {
            get { return btnApply.Enabled;  }
            set { btnApply.Enabled = value; }
        }

        public TaskWorkstations SelectedWorkstations
        {
            get { return m_selectedWorkstations;  }
            set { m_selectedWorkstations = value; }
        }

        public bool SelectedNodeClicked
        {
            get { return m_bNodeClicked;    }
            set { m_bNodeClicked = value;   }
        }

        /// <summary>
        /// When this is set, the lock is released through the console once a close goes ahead.
        /// </summary>
        public LockId PSSettingLockId
        {
            get { return m_lockId; }
            set { m_lockId = value; }
        }
        #endregion

        #region ################################## FORM WIDE INITIALIZATION ############################

        /// <summary>
        /// Every page except ConfigSettingsDlg is built on the same policy object, read through
        /// PowerSavePolicy; ConfigSettingsDlg gets the tree view instead, and EnergyCostDlg also
        /// gets the server configuration.
        /// </summary>
        public bool InitializePowerSaveForm(PowerSaveLoadin powerSave)
        {
            m_scheduleDlg           = new PowerSaveConfigDlgs.PowerScheduleDlg(PowerSavePolicy);
            m_configSettingsDlg     = new PowerSaveConfigDlgs.ConfigSettingsDlg(tvPowerSave);
            m_policyApplicationDlg  = new PowerSaveConfigDlgs.ApplicationControlDlg(PowerSavePolicy);
            m_windowsPowerOptionsDlg = new PowerSaveConfigDlgs.WindowsPowerOptionsDlg(PowerSavePolicy);
            m_HardwareSettingsDlg   = new PowerSaveConfigDlgs.HardwareSettingsDlg(PowerSavePolicy);
            m_userExperienceDlg     = new PowerSaveConfigDlgs.UserExperienceDlg(PowerSavePolicy);
            m_adminSettingsDlg      = new PowerSaveConfigDlgs.AdminSettingsDlg(PowerSavePolicy);
            /* make sure EnergyCostDlg is initialized last */
            m_energyCostDlg         = new PowerSaveConfigDlgs.EnergyCostDlg(PowerSavePolicy, m_PowerSaveSettings);

            return true;
        }

        /// <summary>
        /// Builds three root nodes, with Configuration Settings at index 1 holding five children;
        /// Add(key, text) gives each node a constant key and localized text. Each text must equal
        /// the strFormName that InitPowerSaveFormsList sets from the same resource tag, because
        /// selection matches on text.
        /// </summary>
        public void InitializeTreeCtrl()
        {
            /* root nodes */
            tvPowerSave.Nodes.Add(PowerSaveConstants.frmNamePowerSchedule, PowerSaveResourceMgr.GetString("tag_Power_Schedule"));
            tvPowerSave.Nodes.Add(PowerSaveConstants.frmConfigurationSettings, PowerSaveResourceMgr.GetString("tag_wlv_ConfigurationSettingsReport"));

            //Add child nodes to ConfigurationSettings
            tvPowerSave.Nodes[1].Nodes.Add(PowerSaveConstants.frmApplicationControl, PowerSaveResourceMgr.GetString("tag_Application_Ctrl"));
            tvPowerSave.Nodes[1].Nodes.Add(PowerSaveConstants.frmWindowsPowerOption, PowerSaveResourceMgr.GetString("tag_wlv_ColumnWindowsPowerOptions"));
            tvPowerSave.Nodes[1].Nodes.Add(PowerSaveConstants.frmHardwareSettings, PowerSaveResourceMgr.GetString("tag_HW_Settings"));
            tvPowerSave.Nodes[1].Nodes.Add(PowerSaveConstants.frmUserExperience, PowerSaveResourceMgr.GetString("tag_User_Experience"));
            tvPowerSave.Nodes[1].Nodes.Add(PowerSaveConstants.frmAdministrationSettings, PowerSaveResourceMgr.GetString("tag_Admin_Settings"));

            tvPowerSave.Nodes.Add(PowerSaveConstants.frmEnergyCosts, PowerSaveResourceMgr.GetString("tag_Energy_Costs"));

            tvPowerSave.Update();
        }
    
        #endregion

        #region ##################################################### MAINFORM/LOWER LEVEL FORM ASSOCIATION ###################################

        /* build the list */
        private void InitPowerSaveFormsList()
        {
            // Each entry reuses the resource tag and key constant of its tree node so that node
            // text and strFormName match; for example, the schedule entry and Nodes[0] both use
            // "tag_Power_Schedule".
            m_lstForms = new List<PowerSaveForms>();

            //add form, form key, and form name here
            PowerSaveForms schedule = new PowerSaveForms();
            schedule.frmForm = m_scheduleDlg;
            schedule.strKey = PowerSaveConstants.frmNamePowerSchedule;
            schedule.strFormName = PowerSaveResourceMgr.GetString("tag_Power_Schedule");
            m_lstForms.Add(schedule);

            PowerSaveForms configSettings = new PowerSaveForms();
            configSettings.frmForm = m_configSettingsDlg;
            configSettings.strKey = PowerSaveConstants.frmConfigurationSettings;
            configSettings.strFormName = PowerSaveResourceMgr.GetString("tag_wlv_ConfigurationSettingsReport");
            m_lstForms.Add(configSettings);

            PowerSaveForms appControl = new PowerSaveForms();
            appControl.frmForm = m_policyApplicationDlg;
            appControl.strKey = PowerSaveConstants.frmApplicationControl;
            appControl.strFormName = PowerSaveResourceMgr.GetString("tag_Application_Ctrl");
            m_lstForms.Add(appControl);

            PowerSaveForms powerOption = new PowerSaveForms();
            powerOption.frmForm = m_windowsPowerOptionsDlg;
            powerOption.strKey = PowerSaveConstants.frmWindowsPowerOption;
            powerOption.strFormName = PowerSaveResourceMgr.GetString("tag_wlv_ColumnWindowsPowerOptions");
            m_lstForms.Add(powerOption);

            PowerSaveForms hwSettings = new PowerSaveForms();
            hwSettings.frmForm = m_HardwareSettingsDlg;
            hwSettings.strKey = PowerSaveConstants.frmHardwareSettings;
            hwSettings.strFormName = PowerSaveResourceMgr.GetString("tag_HW_Settings");
            m_lstForms.Add(hwSettings);

            PowerSaveForms userExp = new PowerSaveForms();
            userExp.frmForm = m_userExperienceDlg;
            userExp.strKey = PowerSaveConstants.frmUserExperience;
            userExp.strFormName = PowerSaveResourceMgr.GetString("tag_User_Experience");
            m_lstForms.Add(userExp);

            PowerSaveForms adminSettings = new PowerSaveForms();
            adminSettings.frmForm = m_adminSettingsDlg;
            adminSettings.strKey = PowerSaveConstants.frmAdministrationSettings;
            adminSettings.strFormName = PowerSaveResourceMgr.GetString("tag_Admin_Settings");
            m_lstForms.Add(adminSettings);

            PowerSaveForms energyCost = new PowerSaveForms();
            energyCost.frmForm = m_energyCostDlg;
            energyCost.strKey = PowerSaveConstants.frmEnergyCosts;
            energyCost.strFormName = PowerSaveResourceMgr.GetString("tag_Energy_Costs");
            m_lstForms.Add(energyCost);
        }

        /* bind main form with sub-forms */
        private void AddFormsToMainForm()
        {
            foreach (PowerSaveForms frm in m_lstForms)
            {
                // TopLevel must be false before Parent is set, because WinForms refuses to place a
                // top-level form inside another control.
                frm.frmForm.TopLevel = false; // convert it from a top level form to a lower level form
                frm.frmForm.Parent = panelPage;
                frm.frmForm.Location = new System.Drawing.Point(0, 0);
                // Pages take the panel's size at this moment and stay hidden until AfterSelect
                // calls Show on one of them.
                frm.frmForm.Size = panelPage.Size;
            }
        }
        #endregion

        #region ###################### Events ################################
        private void tvPowerSave_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Hides the shown page, then shows the entry whose name equals the node text using an
        /// ordinal, case-sensitive comparison; if no entry matches, the old page stays hidden and
        /// m_CurrentForm and m_CurrentTreeNode keep their old values.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // If right click, only show context menu. Don't change selection
            if (SelectedNodeClicked == true) return;

            // Remember the currently selected node for next time.
            string strTreeNodeText = e.Node.Text;

            /* hide the old one */
            if (m_CurrentForm != null)
            {
                m_CurrentForm.Hide();
            }
            
            /* show the newly selected form */
            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (frm.strFormName == strTreeNodeText)
                {
                    m_CurrentForm = frm.frmForm;
                    m_CurrentForm.Show();
                    m_CurrentTreeNode = e.Node;
                    break;
                }
            }
        }
        
        public bool IsThreadCultureJapanese()
        {
            // Returns true when the current culture's display name contains "Japanese" or
            // "Chinese", so the result is true for both.
            string strDisplayName = System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName;

            if (strDisplayName.Contains("Japanese") || strDisplayName.Contains("Chinese")) 
                return true;
            return false;
        }
        #endregion

        #region ###################### PREDEFINED CONTROLS #########################
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which may prompt and cancel; the button's DialogResult is
            // also set to Cancel.
            Close();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // On success it disables Apply, sends the policy to the loadin to update and sync,
            // then clears every page's dirty flag, which leaves Apply disabled. On failure Apply
            // stays enabled, and btnOk_Click relies on that to keep the dialog open.
            if (SaveConfigToPolicyObject() == true)
            {
                /* turn off the button */
                btnApply.Enabled = false;

                /* update policy and re-load server configuration */
                m_PSLoading.UpdatePolicyGroupAndSyncSettings(m_PolicyConfig);
                
                /* reset each page dirty state to false */
                SetAllPagesDirtyState(false);
                return;
            }
            return;
        }
        
        /// <summary>
        /// Validates every page before saving any, so one failing page leaves all pages unsaved;
        /// saving stops at the first page whose save fails, and the pages after it stay unsaved.
        /// </summary>
        private bool SaveConfigToPolicyObject()
        {
            /* Validate all pages first */
            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (((IPowerSaveConfigHelper)frm.frmForm).ValidatePage(false) == false)
                {
                    // Clearing the flag lets the AfterSelect raised by the next assignment switch
                    // to the failing page; Find searches all levels by key and [0] takes the first
                    // hit, so every strKey must exist in the tree.
                    SelectedNodeClicked = false;
                    tvPowerSave.SelectedNode = tvPowerSave.Nodes.Find(frm.strKey, true)[0]; 
                    return false;
                }
            }

            /* if validation succeeds then save */
            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (((IPowerSaveConfigHelper)frm.frmForm).SaveConfigSettings() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when an entry whose name equals i_strFormName, ignoring case, reports
        /// itself dirty; the first such dirty entry ends the scan.
        /// </summary>
        private bool IsPageDirty(TreeNodeCollection i_ParentNode, string i_strFormName)
        {
            bool dirty = false;
            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (frm.strFormName.Equals(i_strFormName, StringComparison.CurrentCultureIgnoreCase) &&
                    ((IPowerSaveConfigHelper)frm.frmForm).IsPageDirty)
                {
                    dirty = true;
                    break;
                }
            }
            return dirty;
        }

        /// <summary>
        /// Checks each entry's name through IsPageDirty and stops at the first dirty page.
        /// </summary>
        bool IsAnyPageDirty()
        {
            bool bRet = false;

            foreach (PowerSaveForms frm in m_lstForms)
            {
                if (IsPageDirty(tvPowerSave.Nodes, frm.strFormName))
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes the flag into every page and sets Apply to the same value, so a call with no
        /// argument clears all changes and disables Apply.
        /// </summary>
        void SetAllPagesDirtyState(bool i_bDirty = false)
        {
            foreach (PowerSaveForms frm in m_lstForms)
            {
                ((IPowerSaveConfigHelper)frm.frmForm).IsPageDirty = i_bDirty;
            }

            btnApply.Enabled = i_bDirty;
        }

        private void PowerSaveMainConfigDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            //apply the settings changes
            if (ApplyEnabled == true) //user made at least one change on a page
            {
                // When Apply is enabled, the user must confirm discarding the changes; answering
                // No cancels the close, and none of the steps below run.
                if (m_console.ShowMessageBox(PowerSaveResourceMgr.GetString("tag_pc_ConfigCancelInformationMsg"),
                    PowerSaveResourceMgr.GetString("tag_pc_psConfigDlgTitle"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }

            if (e.Cancel == false)
            {
                // A close that goes ahead clears the dirty flags, re-enables OK and the current
                // page in case the apply-time disabling left them off, and removes the temporary
                // plans.
                SetAllPagesDirtyState(false);
                btnOk.Enabled = true;
                m_CurrentForm.Enabled = true;
                CleanupPowerSaveSettings();
            }
            if( e.Cancel == false && PSSettingLockId != null )
            {
                m_console.Unlock(PSSettingLockId, m_PowerSaveSettings);
            }
        }

        public void CleanupPowerSaveSettings()
        {
            // m_oldPowerPolicyObj must be set whenever m_oldPowerPlanObj is, because its name is
            // read here without a null check.
            if (m_PowerSaveSettings.m_oldPowerPlanObj != null)
            {
                m_PowerSaveSettings.DeletePowerPlan(m_PowerSaveSettings.m_oldPowerPlanObj.PowerPlanName);
                m_PowerSaveSettings.PowerPolicyNameToValue.Remove(m_PowerSaveSettings.m_oldPowerPolicyObj.PowerPolicyName);
            }

            if (m_PowerSaveSettings.m_strImportedPowerPlanName != null)
            {
                m_PowerSaveSettings.DeletePowerPlan(m_PowerSaveSettings.m_strImportedPowerPlanName);

                // Imported policy names are removed only when an imported plan name is also set.
                if (m_PowerSaveSettings.m_importedPowerPolicyList != null)
                {
                    foreach (string policyName in m_PowerSaveSettings.m_importedPowerPolicyList)
                    {
                        m_PowerSaveSettings.PowerPolicyNameToValue.Remove(policyName);
                    }
                }
            }

            // Nulling all four fields makes a second cleanup call do nothing.
            m_PowerSaveSettings.m_oldPowerPlanObj = null;
            m_PowerSaveSettings.m_oldPowerPolicyObj = null;
            m_PowerSaveSettings.m_strImportedPowerPlanName = null;
            m_PowerSaveSettings.m_importedPowerPolicyList = null;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With unsaved changes it runs Apply first; the second check reads Apply again, so a
            // failed validation or save leaves it enabled and the dialog open on the failing page,
            // while no changes or a successful apply closes the dialog.
            if (btnApply.Enabled == true)
            {
                btnApply_Click(sender, e);
            }
            if (btnApply.Enabled == false)
            {
                Close();
            }
        }

        private void tvPowerSave_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // If right click, only show context menu. Don't change selection which might cause dirty
            if (e.Button == MouseButtons.Right)
            {
                if (tvPowerSave.ContextMenuStrip != null)
                {
                    SelectedNodeClicked = true;
                    tvPowerSave.SelectedNode = e.Node;
                }
            }
            else /* revert back to treeView_AfterSelect */
            {
                SelectedNodeClicked = false;
                tvPowerSave.SelectedNode = m_CurrentTreeNode;
            }
        }
        #endregion ###################### PREDEFINED CONTROLS #########################

        #region ###################### Designer ################################
        /// <summary>
        /// Lays out the tree in the fixed-width left panel and the page panel on the right, wires
        /// the button, tree and closing handlers, and starts with Apply disabled; OK is the accept
        /// button and Cancel the cancel button, so Enter and Esc run their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PowerSaveMainConfigDlg));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvPowerSave = new System.Windows.Forms.TreeView();
            this.panelPage = new System.Windows.Forms.Panel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(628, 445);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(709, 445);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(795, 445);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 3;
            this.btnApply.Text = "&Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(12, 12);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel1.Controls.Add(this.tvPowerSave);
            this.splitContainer1.Panel2.Controls.Add(this.panelPage);
            this.splitContainer1.Size = new System.Drawing.Size(858, 427);
            this.splitContainer1.SplitterDistance = 211;
            this.splitContainer1.SplitterWidth = 1;
            this.splitContainer1.TabIndex = 0;
            // 
            // tvPowerSave
            // 
            this.tvPowerSave.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvPowerSave.Location = new System.Drawing.Point(0, 5);
            this.tvPowerSave.Name = "tvPowerSave";
            this.tvPowerSave.ShowLines = false;
            this.tvPowerSave.Size = new System.Drawing.Size(209, 410);
            this.tvPowerSave.TabIndex = 0;
            this.tvPowerSave.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvPowerSave_BeforeSelect);
            this.tvPowerSave.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.tvPowerSave.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvPowerSave_NodeMouseClick);
            // 
            // panelPage
            // 
            this.panelPage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panelPage.Location = new System.Drawing.Point(0, 0);
            this.panelPage.Name = "panelPage";
            this.panelPage.Size = new System.Drawing.Size(645, 425);
            this.panelPage.TabIndex = 0;
            // 
            // PowerSaveMainConfigDlg
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(882, 480);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnApply);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(888, 508);
            this.Name = "PowerSaveMainConfigDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Policy Details: Default";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PowerSaveMainConfigDlg_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
