/*
 * Shows a borderless page of five links that let the user jump to configuration sections by
 * selecting nodes in a policy tree the caller supplies. The constructor builds the controls,
 * replaces their designer text with localized strings, then keeps the tree. Each link handler
 * finds a child of the "ConfigurationSettings" node by key and makes it the tree's selected node.
 * For the helper interface, load, save and validation succeed at once, and the dirty flag is plain
 * stored state.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Obvilix.Core.Logging;
using Microsoft.ManagementConsole;
using Obvilix.Core.LoadinService;
using System.ServiceModel;

namespace Obvilix.Console.MMC.PowerSaveConfigDlgs
{
    public partial class ConfigSettingsDlg : Form, IPowerSaveConfigHelper
    {

        /// <summary>
        /// Tree owned by the caller; the link handlers change only its selection.
        /// </summary>
        private TreeView m_tvPolicy;
        private bool m_bIsPageDirty;
        
        #region CONSTRUCTOR
        public ConfigSettingsDlg(TreeView tvPolicy)
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the controls it relabels are created there.
            SetLocalizedStrings();
            m_tvPolicy = tvPolicy;
        }
        #endregion

        #region SET LOCALIZED STRINGS
        private void SetLocalizedStrings()
        {
            lblConfigSettings.Text = PowerSaveResourceMgr.GetString("tag_wlv_ConfigurationSettingsReport");
            linkAppCtrl.Text = PowerSaveResourceMgr.GetString("tag_Application_Ctrl");
            linkWPO.Text = PowerSaveResourceMgr.GetString("tag_wlv_ColumnWindowsPowerOptions");
            linkHWSettings.Text = PowerSaveResourceMgr.GetString("tag_HW_Settings");
            linkUserExperience.Text = PowerSaveResourceMgr.GetString("tag_User_Experience");
            linkAppSettings.Text = PowerSaveResourceMgr.GetString("tag_Admin_Settings");
        }
        #endregion

        #region GET APP Settings
        /// <summary>
        /// Returns true without reading or writing any settings; load below does the same.
        /// </summary>
        public bool SaveConfigSettings()
        {
            return true;
        }

        public bool LoadConfigSettings()
        {
            return true;
        }
        #endregion

        #region VALIDATE PAGE
        /// <summary>
        /// Accepts the page in every case, whether or not the check is for a cancel.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }
        #endregion

        #region PAGE DIRTY PROPERTY
        /// <summary>
        /// Nothing in this class sets the flag, so it stays false unless a caller sets it.
        /// </summary>
        public bool IsPageDirty
        {
            get { return m_bIsPageDirty; }
            set { m_bIsPageDirty = value; }
        }
        #endregion
        
        // Links

        #region APP CTRL LINK CLICKED
        private void linkAppCtrl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A missing "ConfigurationSettings" key yields null and throws here; a missing child
            // key sets SelectedNode to null and clears the selection.
            m_tvPolicy.SelectedNode = m_tvPolicy.Nodes["ConfigurationSettings"].Nodes["ApplicationControl"];
        }
        #endregion

        #region WPO LINK CLICKED
        private void linkWPO_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_tvPolicy.SelectedNode = m_tvPolicy.Nodes["ConfigurationSettings"].Nodes["WindowsPowerOption"];
        }
        #endregion

        #region HW SETTINGS LINK CLICKED
        private void linkHWSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_tvPolicy.SelectedNode = m_tvPolicy.Nodes["ConfigurationSettings"].Nodes["HardwareSettings"];
        }
        #endregion

        #region USER EXPERIENCE LINK CLICKED
        private void linkUserExperience_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_tvPolicy.SelectedNode = m_tvPolicy.Nodes["ConfigurationSettings"].Nodes["UserExperience"];
        }
        #endregion

        #region APP SETTINGS LINK CLICKED
        private void linkAppSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_tvPolicy.SelectedNode = m_tvPolicy.Nodes["ConfigurationSettings"].Nodes["AdministrationSettings"];
        }
        #endregion

        #region LINK MOUSE ENTER
        /// <summary>
        /// Shared by all five links; the underline on hover comes from HoverUnderline, so entering
        /// and leaving need no code.
        /// </summary>
        private void link_MouseEnter(object sender, EventArgs e)
        {
            
        }
        #endregion

        #region LINK MOUSE LEAVE
        private void link_MouseLeave(object sender, EventArgs e)
        {
  
        }

        #endregion

    }
}
