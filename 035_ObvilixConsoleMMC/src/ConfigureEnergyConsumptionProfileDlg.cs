/*
 * A modal WinForms dialog for viewing, creating, editing and deleting energy consumption profiles,
 * each holding on and standby wattages for monitors and computers. The constructor loads the
 * profiles once through ECPManager into a dictionary keyed by ECPId. The Load handler builds the
 * combo box from that dictionary and shows the selected profile's values in four text boxes. The
 * dialog has a browse mode (combo, OK, Delete) and a new-profile entry mode (name box, Save), and
 * NewECPActionHandler swaps between them. Save, OK and Delete write through ECPManager and keep
 * the dictionary and the server configuration's id-to-name map in step; Save, and Delete when the
 * map held the id, then push that configuration through the owner console. Many handlers raise one
 * another by setting Text or SelectedItem, so OK is disabled again after each programmatic fill.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Microsoft.ManagementConsole.Advanced;

namespace Obvilix.Console.MMC
{
    public class ConfigureEnergyConsumptionProfileDlg : CoreForm
    {
        /// <summary>
        /// AllConsumptionProfiles fill in from DB
        /// </summary>
        private Dictionary<int, ConsumptionProfile> _AllConsumptionProfiles;
        /// <summary>
        /// Owner console: supplies the data store helpers, the Yes/No confirmation box used by
        /// Delete and the configuration save call.
        /// </summary>
        private Obvilix.Console.SDK.ICoreConsole _OwnerConsole;
        private ProductInfo _ProductInfo;
        /// <summary>
        /// Used only for the initial load; SaveConsumptionProfile and btnDelete_Click create their
        /// own ECPManager instances.
        /// </summary>
        private ECPManager _ECPManager;
        /// <summary>
        /// When null, SaveConfiguration does nothing, so profile changes still go through
        /// ECPManager but the server configuration is not saved.
        /// </summary>
        private LockId _LockId;
        /// <summary>
        /// Its ConsumptionProfileIdToName map is updated on every save and delete, so it tracks the
        /// dictionary by ECPId.
        /// </summary>
        private PowerSaveServerConfiguration _PowerSaveServerConfiguration;

        /// <summary>
        /// Text of the first combo entry. Choosing it switches the dialog into new-profile entry
        /// mode, and DrawItem paints it bold with a rule beneath.
        /// </summary>
        private string m_csCreateNewECP = PowerSaveResourceMgr.GetString("tag_NewECP");
        /// <summary>
        /// Characters that make ValidateUserInput reject a wattage outright, so signed input such
        /// as a leading minus never passes even where it would parse.
        /// </summary>
        private string sign = "+-*/";
        /// <summary>
        /// These four strings hold the last text that passed validation in each wattage box, and an
        /// invalid edit is replaced by that value. They start empty, so a first invalid edit
        /// empties the box, and its handler then turns the empty text into "0".
        /// </summary>
        private string oldMonitorOnWatts = "";
        private string oldMonitorStandbyWatts = "";
        private string oldComputerOnWatts = "";
        private string oldComputerStandbyWatts = "";
        /// <summary>
        /// Separator row placed above every profile whose ECPId is 2000 or more. Selecting the
        /// separator or any row below it locks editing in UpdateControlEnableState.
        /// </summary>
        private string prepopulatedString = "----- " + PowerSaveResourceMgr.GetString("tag_psmf_prePopulatedMacProfiles") + " -----";

        private IContainer components = null;
        private GroupBox groupBox_ECP;
        private Button btnDelete;
        private Label label_ECPName;
        private Label lblMonWattsStandBy;
        private TextBox textBox_MonitorStandbyWatts;
        private Label lblComWattsStandBy;
        private TextBox textBox_ComputerStandbyWatts;
        private Label lblComWattsOn;
        private TextBox textBox_ComputerOnWatts;
        private Label lblComputers;
        private Label lblMonWattsOn;
        private TextBox textBox_MonitorOnWatts;
        private Label lblMonitors;
        private ComboBox comboBox_ECPName;
        private TextBox textBox_ECPName;
        private Button btn_cancel;
        private Button btnOK;
        private Button btnSave;
        private Label lbECPName;

        /// <summary>
        /// Result of ValidateUserInput; the wattage handlers compare only against IsOK.
        /// </summary>
        private enum PwSaveDataErr
        {
            IsOK = 0,
            IsErr = 1,
        }

        /// <summary>
        /// InitializeComponent runs first because SetDefaultValues and SetLocalizeString write to
        /// the controls it creates. Profiles are read only here; the combo is filled later by the
        /// Load handler.
        /// </summary>
        public ConfigureEnergyConsumptionProfileDlg(ICoreConsole ownerConsole, ProductInfo productInfo, LockId lockId, PowerSaveServerConfiguration powerSaveServerConfiguration)
        {
            InitializeComponent();

            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;
            WorkstationStatusItemHelper wksStatusItemHelper = new WorkstationStatusItemHelper(_OwnerConsole.CreateDataStoreAccessHelper());
            
            // The flag is handed to GetAllConsumptionProfile along with the load request.
            bool anyMacWksReportingToConsole = wksStatusItemHelper.IsMacWksReportingToConsole();
            _ECPManager = new ECPManager(_OwnerConsole, _ProductInfo);
            _AllConsumptionProfiles = _ECPManager.GetAllConsumptionProfile(anyMacWksReportingToConsole);
            _LockId = lockId;
            _PowerSaveServerConfiguration = powerSaveServerConfiguration;

            SetDefaultValues();
            SetLocalizeString();
        }

        /// <summary>
        /// SetLocalizeString
        /// </summary>
        private void SetLocalizeString()
        {
            // Runs after InitializeComponent, so these resource strings replace the designer's
            // English texts. The two standby labels share one key, and so do the two on labels.
            this.Text = PowerSaveResourceMgr.GetString("tag_wlv_configureECP");
            btnOK.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
            btn_cancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
            btnSave.Text = PowerSaveResourceMgr.GetString("tag_SaveButtonText");
            btnDelete.Text = PowerSaveResourceMgr.GetString("tag_DeleteButtonText");
            lblMonWattsStandBy.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattsstandby");
            lblComWattsStandBy.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattsstandby");
            lblMonWattsOn.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattson");
            lblComWattsOn.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattson");
            lblMonitors.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Monitors");
            lblComputers.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Computers");
            label_ECPName.Text = PowerSaveResourceMgr.GetString("tag_Report_name");
            groupBox_ECP.Text = PowerSaveResourceMgr.GetString("tag_pspc_ECPImageButtonText");
        }


        /// <summary>
        /// Initial the default value
        /// </summary>
        private void SetDefaultValues()
        {
            // The label is only shown as an overlay while the drop-down is open, and
            // comboBox_ECPName_DropDown replaces this text before showing it.
            lbECPName.Text = "Default Power Plan";
            lbECPName.Visible = false;
        }

        /// <summary>
        /// Fill the combobox with the name store in the DB.
        /// PLUS a prepopulated combobox item to seprate all the ECP comes from MAC
        /// </summary>
        internal void FillECPComboBox()
        {
            // Clearing first makes the method safe to call again. The final order is: the
            // create-new entry, the default profile, the profiles with ECPId below 2000, then the
            // separator and the profiles at 2000 or above.
            comboBox_ECPName.Items.Clear();

            bool isFirstMacProfile = true;
            int lastNormalItemIndex=0;
            
            
            foreach (ConsumptionProfile _cp in _AllConsumptionProfiles.Values)
            {
                // The default profile is skipped here and inserted at index 1 at the end, so it
                // always sits directly under the create-new entry.
                if (_cp.Name.Equals("Default Consumption Profile"))
                    continue;

                // Profiles at 2000 or above are appended after the separator, which is added just
                // before the first of them.
                if (_cp.ECPId >= 2000) 
                {
                    if (isFirstMacProfile)
                    {
                        comboBox_ECPName.Items.Add(prepopulatedString);
                        lastNormalItemIndex = comboBox_ECPName.Items.IndexOf(prepopulatedString);
                        isFirstMacProfile = false;
                    }

                    comboBox_ECPName.Items.Add(_cp.Name);
                    lastNormalItemIndex++;
                }
                else
                {
                    // Lower ids go before the separator once it exists, so their order does not
                    // depend on whether they come before or after the high ids. Example: A(5),
                    // M(2001), B(7) give [A], then [A, sep, M], then B is inserted at index 1 for
                    // [A, B, sep, M], and the last two inserts make [new, default, A, B, sep, M].
                    int prepopulatedStringIndex = comboBox_ECPName.Items.IndexOf(prepopulatedString);
                    
                    if (prepopulatedStringIndex != -1)
                        comboBox_ECPName.Items.Insert(prepopulatedStringIndex, _cp.Name);
                    else
                        comboBox_ECPName.Items.Add(_cp.Name);
                        
                }
            }

            comboBox_ECPName.Items.Insert(0, m_csCreateNewECP);
            comboBox_ECPName.Items.Insert(1, "Default Consumption Profile");
        }


        /// <summary>
        /// Fill the ECP detail data from the DB. It should controled by the comboBox_ECPName selectedValue
        /// </summary>
        private void FillConsumptionProfileDataInControl()
        {
            // Setting SelectedItem raises SelectedIndexChanged, which calls this method again with
            // the default profile selected before this call continues.
            if (comboBox_ECPName.SelectedItem == null) comboBox_ECPName.SelectedItem = "Default Consumption Profile";
            // Selecting the separator leaves the text boxes holding the previous profile's values;
            // only the enable state changes.
            if (!comboBox_ECPName.SelectedItem.Equals(prepopulatedString))
            {
                foreach (ConsumptionProfile _cp in _AllConsumptionProfiles.Values)
                {
                    // Profiles are matched by display name, and the first profile whose Name
                    // equals the selected item is shown.
                    if (_cp.Name.Equals(comboBox_ECPName.SelectedItem.ToString()))
                    {
                        textBox_MonitorOnWatts.Text = _cp.MonitorOnPowerW.ToString();
                        textBox_MonitorStandbyWatts.Text = _cp.MonitorStandbyPowerW.ToString();
                        textBox_ComputerOnWatts.Text = _cp.ComputerOnPowerW.ToString();
                        textBox_ComputerStandbyWatts.Text = _cp.ComputerStandbyPowerW.ToString();
                        break;
                    }
                }
            }
            
            // This call runs for every selection, including the separator, so the lock always
            // follows the current selection.
            UpdateControlEnableState();
        }


        private void UpdateControlEnableState()
        {
            int prepopulatedStringIndex = comboBox_ECPName.Items.IndexOf(prepopulatedString);
            
            // Editing is locked when a separator exists and the selection is at or below it. With
            // [new, default, A, B, sep, M] the separator is at index 4. Selecting M (5) or the
            // separator disables OK, Delete and the four wattage boxes, while A (2) or an index of
            // -1 leaves them enabled.
            bool lockButtonAndControlFlag = (prepopulatedStringIndex != -1 && prepopulatedStringIndex <= comboBox_ECPName.SelectedIndex);
            bool disableButtonAndControlFlag = !lockButtonAndControlFlag;
            
            btnOK.Enabled = disableButtonAndControlFlag;
            btnDelete.Enabled = disableButtonAndControlFlag;

            textBox_MonitorOnWatts.Enabled = disableButtonAndControlFlag;
            textBox_MonitorStandbyWatts.Enabled = disableButtonAndControlFlag;
            textBox_ComputerOnWatts.Enabled = disableButtonAndControlFlag;
            textBox_ComputerStandbyWatts.Enabled = disableButtonAndControlFlag;
        }



        /// <summary>
        /// ECP new profile handler
        /// </summary>
        private void NewECPActionHandler(bool bEnable, String gbText)
        {
            // When bEnable is true, the name box and Save replace the combo, OK and Delete. Each
            // pair shares a screen position, so only one control of a pair should be visible at a
            // time. The group box caption changes with the mode.
            comboBox_ECPName.Visible = !bEnable;
            btnOK.Visible = !bEnable;
            btnDelete.Visible = !bEnable;
            
            textBox_ECPName.Visible = bEnable;
            btnSave.Visible = bEnable;
            
            groupBox_ECP.Text = gbText;
        }


        private PwSaveDataErr ValidateUserInput(string ctrlText, string type)
        {
            try
            {
                // Any of +, -, * or / fails before parsing, so "-5" is rejected even though Int16
                // would accept it.
                if (ctrlText.IndexOfAny(sign.ToCharArray()) != -1)
                {
                    throw new Exception();
                }
                else
                {
                    decimal validateValue;
                    // Type "I" and any unknown type parse as Int16, so only whole numbers from
                    // -32768 to 32767 pass; "1.5" and "40000" both fail. Type "D" accepts
                    // decimals. Every caller here passes "I", and the parsed value is discarded
                    // because only success matters.
                    switch (type)
                    {
                        case "I":
                            validateValue = Convert.ToInt16(ctrlText);
                            break;
                        case "D":
                            validateValue = Convert.ToDecimal(ctrlText);
                            break;
                        default:
                            validateValue = Convert.ToInt16(ctrlText);
                            break;
                    }
                }

            }
            catch
            {
                // Every parse failure, including overflow, lands here: the format error is shown
                // and IsErr is returned.
                ShowCustomMessage(PowerSaveResourceMgr.GetString("tag_EnteredValueWrongFormat"),
                           PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                return PwSaveDataErr.IsErr;
            }
            return PwSaveDataErr.IsOK;
        }


        /// <summary>
        /// Check the input values
        /// </summary>
        /// <returns></returns>
        private bool TestTheValues(ConsumptionProfile consumptionProfile)
        {
            // Trimming writes back to the name box, which raises its TextChanged character check
            // before the rules below run.
            textBox_ECPName.Text = textBox_ECPName.Text.Trim();
            // On must be strictly greater than standby: 60 and 15 pass, 15 and 15 fail. Monitors
            // are checked before computers, only the first failing rule is reported, and focus
            // moves to the field that needs correcting.
            if (consumptionProfile.MonitorOnPowerW <= consumptionProfile.MonitorStandbyPowerW)
            {
                ShowCustomMessage(PowerSaveResourceMgr.GetString("tag_WrongOnValue"),
                            PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_MonitorOnWatts.Focus();
                textBox_MonitorOnWatts.SelectAll();
                return false;
            }
            else if (consumptionProfile.ComputerOnPowerW <= consumptionProfile.ComputerStandbyPowerW)
            {
                ShowCustomMessage(PowerSaveResourceMgr.GetString("tag_WrongOnValue"),
                            PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_ComputerOnWatts.Focus();
                textBox_ComputerOnWatts.SelectAll();
                return false;
            }
            
            // Name rules apply only in new-profile mode, where the name box is visible; in browse
            // mode the name comes from the combo.
            if (textBox_ECPName.Visible)
            {
                // The placeholder text set by the create-new selection counts as no name.
                if (String.IsNullOrEmpty(textBox_ECPName.Text) || textBox_ECPName.Text.Equals(PowerSaveResourceMgr.GetString("tag_ECPName")))
                {
                    ShowCustomMessage(PowerSaveResourceMgr.GetString("tag_ECPNameCantEmpty"),
                            PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    textBox_ECPName.Focus();
                    textBox_ECPName.SelectAll();
                    return false;
                }
            }

            // check the list which has existed
            if (textBox_ECPName.Visible && comboBox_ECPName.Items.Contains(textBox_ECPName.Text))
            {
                ShowCustomMessage(String.Format(PowerSaveResourceMgr.GetString("tag_SameECPNameExist"), textBox_ECPName.Text),
                        PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                textBox_ECPName.Focus();
                textBox_ECPName.SelectAll();
                return false;
            }

            return true;
        }


        #region Control Method - message box wrapper
        /// <summary>
        /// Shows title as the message text and caption as the window title in a standard message
        /// box with an OK button and error icon; every call in this dialog asks for exactly that.
        /// </summary>
        protected void ShowCustomMessage(String title, String caption, MessageBoxButtons btn, MessageBoxIcon icon)
        {
            MessageBoxParameters m_MyParameters = new MessageBoxParameters();
            m_MyParameters.Text = title;
            m_MyParameters.Caption = caption;
            m_MyParameters.Buttons = MessageBoxButtons.OK;
            m_MyParameters.Icon = MessageBoxIcon.Error;

            MessageBox.Show(title,
                                        caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion Control Method

        /// <summary>
        /// Counts workstations whose ConsumptionProfileId status resolves, through
        /// _AllConsumptionProfiles, to a profile with the given name. Any workstation whose
        /// LastEvent parses as 1022 is left out. The method returns 0 without querying status when
        /// there are no workstations.
        /// </summary>
        private int GetWksCountAssociatedWithECP(string ConsumptionProfileName)
        {
            int wksCount = 0;
            SDK.Datastore.DataStoreAccessHelper dataStoreAccessHelper = _OwnerConsole.CreateDataStoreAccessHelper();
            List<WorkstationId> wksIdList = dataStoreAccessHelper.GetAllWorkstations();
            if (wksIdList.Count != 0)
            {
                // Status for all workstations is fetched in one call, and only the keys of the
                // result are visited.
                SDK.Datastore.StatusDataResult wksStatusDataResult = dataStoreAccessHelper.GetStatusData(PowerSaveConstants.ProductId, wksIdList);
                foreach (WorkstationId wksId in wksStatusDataResult.Data.Keys)
                {
                    WorkstationStatus wksStatus = new WorkstationStatus(wksId);
                    wksStatusDataResult.Data.TryGetValue(wksId, out wksStatus);
                    if (null != wksStatus)
                    {
                        StatusItemId statusItemId = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
                        Object consumptionProfileIdEntityValue = wksStatus.GetStatusItemValue(statusItemId);
                        if (null != consumptionProfileIdEntityValue)
                        {
                            Int32 statusIdValue = 0;
                            // Values that are not integers, or are not a loaded ECPId, are
                            // skipped, so a workstation pointing at an unknown profile never
                            // counts.
                            if (Int32.TryParse(consumptionProfileIdEntityValue.ToString(), out statusIdValue) && _AllConsumptionProfiles.ContainsKey(statusIdValue)) // If its a proper consumption profile
                            {
                                String configuredConsumptionProfileName = _AllConsumptionProfiles[statusIdValue].Name;
                                // The comparison is by name, so every loaded profile with that
                                // name matches.
                                if (ConsumptionProfileName.Equals(configuredConsumptionProfileName))
                                { // Count the number of workstation using this ECP 
                                    bool isWksUnmanaged = false;
                                    statusItemId = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
                                    Object lastEventEntityValue = wksStatus.GetStatusItemValue(statusItemId);
                                    if (null != lastEventEntityValue)
                                    {
                                        int lastEventId = 0;
                                        if (Int32.TryParse(lastEventEntityValue.ToString(), out lastEventId) && lastEventId.Equals(1022))
                                        {
                                            isWksUnmanaged = true;
                                        }
                                    }
                                    if (!isWksUnmanaged)
                                    {
                                        wksCount++;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return wksCount;
        }


        /// <summary>
        /// Reset the controls to the default consumption profile
        /// </summary>
        internal void RefreshData()
        {
            // Key 0 serves as the fallback profile; without it nothing changes. Selecting it
            // raises SelectedIndexChanged, which already fills the boxes, and the explicit fill
            // below repeats that.
            if (_AllConsumptionProfiles.ContainsKey(0))
            {
                ConsumptionProfile loadinDefaultProfile = _AllConsumptionProfiles[0];
                comboBox_ECPName.SelectedItem = loadinDefaultProfile.Name;
                textBox_MonitorOnWatts.Text = loadinDefaultProfile.MonitorOnPowerW.ToString();
                textBox_MonitorStandbyWatts.Text = loadinDefaultProfile.MonitorStandbyPowerW.ToString();
                textBox_ComputerOnWatts.Text = loadinDefaultProfile.ComputerOnPowerW.ToString();
                textBox_ComputerStandbyWatts.Text = loadinDefaultProfile.ComputerStandbyPowerW.ToString();
                // OK is disabled last because each wattage TextChanged handler enables it;
                // otherwise the programmatic fill would look like a user edit.
                btnOK.Enabled = false;
            }
            
        }
        #region Control events


        internal void SaveConfiguration()
        {
            // Without a lock id the server configuration is not saved, and its changes stay only
            // in the in-memory object.
            if (_LockId != null)
            {
                _OwnerConsole.SaveConfiguration(_LockId, _PowerSaveServerConfiguration);
            }

        }


        /// <summary>
        /// ComboBox_ECPName change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_ECPName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 comes from the DropDown handler clearing the selection. Returning here
            // keeps the boxes and the mode unchanged while the list is open.
            if (comboBox_ECPName.SelectedIndex == -1)
                return;

            lbECPName.Visible = false;

            string selectedItem = comboBox_ECPName.SelectedItem.ToString();

            // Choosing the create-new entry switches to entry mode. The boxes are seeded from
            // profile key 0, or, when key 0 is missing, from fixed values that satisfy the
            // on-above-standby rule.
            if (selectedItem.Equals(m_csCreateNewECP))
            {
                NewECPActionHandler(true, PowerSaveResourceMgr.GetString("tag_ReprotValuesPropPageGroupBoxText"));

                // populate the text
                textBox_ECPName.Text = PowerSaveResourceMgr.GetString("tag_ECPName");

                textBox_ECPName.Focus();
                
                if (_AllConsumptionProfiles.ContainsKey(0))
                {
                    ConsumptionProfile loadinDefaultProfile = _AllConsumptionProfiles[0];
                    textBox_MonitorOnWatts.Text = loadinDefaultProfile.MonitorOnPowerW.ToString();
                    textBox_MonitorStandbyWatts.Text = loadinDefaultProfile.MonitorStandbyPowerW.ToString();
                    textBox_ComputerOnWatts.Text = loadinDefaultProfile.ComputerOnPowerW.ToString();
                    textBox_ComputerStandbyWatts.Text = loadinDefaultProfile.ComputerStandbyPowerW.ToString();
                }
                else //safety net
                {
                    textBox_MonitorOnWatts.Text = "60";
                    textBox_MonitorStandbyWatts.Text = "15";
                    textBox_ComputerOnWatts.Text = "150";
                    textBox_ComputerStandbyWatts.Text = "10";
                }
                // Save stays disabled until a key press or a click in the name box clears the
                // placeholder.
                btnSave.Enabled = false;
            }
            else
            {
                // Any other entry, including the separator, is shown through
                // FillConsumptionProfileDataInControl.
                FillConsumptionProfileDataInControl();
            }

        }

        /// <summary>
        /// Window load event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigureEnergyConsumptionProfileDlg_Load(object sender, EventArgs e)
        {
            // The combo must be filled before the data fill, which selects the default profile by
            // name and so needs that name in the list.
            FillECPComboBox();
            FillConsumptionProfileDataInControl();
            // Disabled after the fill because filling the boxes raises TextChanged, which enables
            // OK.
            btnOK.Enabled = false;
        }

        /// <summary>
        /// Save the new profile
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // The new profile gets Id and ECPId of zero and takes its values from the current
            // boxes. The boxes' TextChanged handlers have kept that text to whole numbers that
            // Single.Parse can read.
            ConsumptionProfile consumptionProfile = GetConsumptionProfile(textBox_ECPName.Text);
            if (TestTheValues(consumptionProfile))
            {
                SaveConsumptionProfile(consumptionProfile);
                // The ECPId returned by the save decides placement. Above 2000 the name is
                // appended at the end; otherwise it goes before the separator, or at the end when
                // there is no separator.
                if (consumptionProfile.ECPId > 2000)
                {
                    comboBox_ECPName.Items.Add(consumptionProfile.Name);
                }
                else
                {
                    int prepopulatedStringIndex = comboBox_ECPName.Items.IndexOf(prepopulatedString);

                    if (prepopulatedStringIndex != -1)
                        comboBox_ECPName.Items.Insert(prepopulatedStringIndex, consumptionProfile.Name);
                    else
                        comboBox_ECPName.Items.Add(consumptionProfile.Name);
                }

                // Selecting the new name raises SelectedIndexChanged, which refills the boxes and
                // reapplies the lock before the dialog leaves entry mode.
                comboBox_ECPName.SelectedItem = consumptionProfile.Name;
                btnSave.Enabled = false;
                // The placeholder is restored so the next create-new starts from the same state.
                // The dialog then returns to browse mode, and OK is disabled because the refill
                // enabled it.
                textBox_ECPName.Text = PowerSaveResourceMgr.GetString("tag_ECPName");
                NewECPActionHandler(false, PowerSaveResourceMgr.GetString("tag_pspc_ECPImageButtonText"));
                btnOK.Enabled = false;
                // Pushes the id-to-name map that SaveConsumptionProfile has just updated.
                SaveConfiguration();
            }
        }
        #region Save changes - writing back to base
        /// <summary>
        /// The profile returned by the manager replaces the argument, so the ECPId used below is
        /// the one the manager returned. The dictionary entry for that id is replaced or added, and
        /// the configuration map gets the same id and name.
        /// </summary>
        private void SaveConsumptionProfile(ConsumptionProfile consumptionProfile)
        {
            ECPManager ecpManager = new ECPManager(_OwnerConsole, _ProductInfo);
            consumptionProfile = ecpManager.InsertOrUpdateConsumptionProfile(consumptionProfile);

            if (_AllConsumptionProfiles.ContainsKey(consumptionProfile.ECPId))
            {
                _AllConsumptionProfiles[consumptionProfile.ECPId] = consumptionProfile;
            }
            else
            {
                _AllConsumptionProfiles.Add(consumptionProfile.ECPId, consumptionProfile);
            }
            //Inserting into PowerSaveConfiguration to push the updated to the Client WKS
            _PowerSaveServerConfiguration.ConsumptionProfileIdToName[consumptionProfile.ECPId] = consumptionProfile.Name;
        }

        /// <summary>
        /// Reads all four boxes with Single.Parse, which throws on text it cannot parse. The ids
        /// start at zero; btnOK_Click fills them in for an existing profile.
        /// </summary>
        private ConsumptionProfile GetConsumptionProfile(string ecpName)
        {
            return new ConsumptionProfile
            {
                Id = 0,
                ECPId = 0,
                Name = ecpName,
                MonitorOnPowerW = Single.Parse(textBox_MonitorOnWatts.Text),
                MonitorStandbyPowerW = Single.Parse(textBox_MonitorStandbyWatts.Text),
                ComputerOnPowerW = Single.Parse(textBox_ComputerOnWatts.Text),
                ComputerStandbyPowerW = Single.Parse(textBox_ComputerStandbyWatts.Text)
            };
        }
        #endregion Save changes - writing back to base

        /// <summary>
        /// Save and exit dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The edited profile is found by display name, and its Id and ECPId are copied over so
            // the save carries that profile's ids.
            ConsumptionProfile consumptionProfile = GetConsumptionProfile(comboBox_ECPName.SelectedItem.ToString());
            foreach (ConsumptionProfile profile in _AllConsumptionProfiles.Values)
            {
                if (profile.Name.Equals(comboBox_ECPName.SelectedItem.ToString()))
                {
                    consumptionProfile.Id = profile.Id;
                    consumptionProfile.ECPId = profile.ECPId;
                    break;
                }
            }
            if (consumptionProfile != null)
            {
                // The dialog closes only when validation passes and the save returns. A rejected
                // value keeps it open, with focus on the field to correct.
                if (TestTheValues(consumptionProfile))
                {
                    SaveConsumptionProfile(consumptionProfile);
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }


        /// <summary>
        /// Delete one ECP from the DB
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            var selectedItemEntryText = comboBox_ECPName.SelectedItem.ToString();
            // The default profile is refused by its literal name before any data store work.
            if (selectedItemEntryText == "Default Consumption Profile")
            {
                ShowCustomMessage(PowerSaveResourceMgr.GetString("tag_CantDeleteDefaultECP"),
                            PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A profile still used by any counted workstation is not deleted, and the count is
            // shown in the message.
            int wksCount = GetWksCountAssociatedWithECP(selectedItemEntryText);
            if (wksCount > 0)
            {
                string warnMessage = string.Format(PowerSaveResourceMgr.GetString("tag_CurrentlyECPInUseWarning"), wksCount);
                ShowCustomMessage(warnMessage,
                            PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string confMessage = string.Format(PowerSaveResourceMgr.GetString("tag_DeleteECPConfirmationMsg"), selectedItemEntryText);
            // Deletion goes ahead only when the user answers Yes in the owner console's message
            // box.
            if (_OwnerConsole.ShowMessageBox(confMessage, PowerSaveResourceMgr.GetString("tag_DeleteECPConfirmationTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            { return; }


            ECPManager ecpManager = new ECPManager(_OwnerConsole, _ProductInfo);
            int id = 0, ECPId = 0;

            // get the id and ECP ID
            foreach (ConsumptionProfile _cp in _AllConsumptionProfiles.Values)
            {
                if (_cp.Name.Equals(comboBox_ECPName.SelectedItem.ToString()))
                {
                    id = _cp.Id;
                    ECPId = _cp.ECPId;
                    break;
                }
            }

            // Both ids must be non-zero. A name with no match, or a profile whose Id or ECPId is
            // zero, is not deleted, and the dialog is left as it is.
            if (ECPId != 0 && id != 0)
            {
                // The database row is deleted by Id, while the dictionary, the combo and the
                // configuration map are cleaned up by ECPId.
                ecpManager.DeleteConsumptionProfile(id);
                if (_AllConsumptionProfiles.ContainsKey(ECPId))
                {
                    String ecpName = _AllConsumptionProfiles[ECPId].Name;
                    comboBox_ECPName.Items.Remove(ecpName);
                    _AllConsumptionProfiles.Remove(ECPId);
                }
                // The configuration is saved only when the map held this ECPId.
                if (_PowerSaveServerConfiguration.ConsumptionProfileIdToName.ContainsKey(ECPId))
                {
                    _PowerSaveServerConfiguration.ConsumptionProfileIdToName.Remove(ECPId);
                    SaveConfiguration();
                }
                // Reselects profile key 0 so the combo no longer points at the removed item.
                RefreshData();

            }
        }

        /// <summary>
        /// Cancel or back to old status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            // A visible Save button means entry mode. In that mode Cancel abandons the new profile
            // and returns to browse mode on the default profile instead of closing the dialog.
            if (btnSave.Visible)
            {
                // select the 'Default Consumption Profile' ECP
                comboBox_ECPName.SelectedItem = "Default Consumption Profile";
                NewECPActionHandler(false, PowerSaveResourceMgr.GetString("tag_pspc_ECPImageButtonText"));
                btnOK.Enabled = false;
                return;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Owner draw
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_ECPName_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The combo is owner-drawn, so every item is painted here. DrawBackground paints the
            // highlight, and the text is white on the focused item and black otherwise.
            e.DrawBackground();
            if (e.Index != -1)
            {
                Brush brush = ((e.State & DrawItemState.Focus) == DrawItemState.Focus) ? Brushes.White : Brushes.Black;

                // The create-new entry is drawn bold with a line along its bottom edge, which sets
                // it apart from the profile names below.
                if (comboBox_ECPName.Items[e.Index].ToString().Equals(m_csCreateNewECP))
                {
                    Font boldFont = new Font(e.Font.FontFamily, e.Font.Size, (FontStyle.Bold));
                    e.Graphics.DrawString(comboBox_ECPName.Items[e.Index].ToString(), boldFont, brush, new RectangleF(e.Bounds.X, e.Bounds.Y,
                                                                e.Bounds.Width, e.Bounds.Height));
                    Pen pen = new Pen(System.Drawing.Brushes.Black);
                    e.Graphics.DrawLine(pen, new System.Drawing.Point(e.Bounds.X, e.Bounds.Bottom - 1),
                       new System.Drawing.Point(e.Bounds.Right, e.Bounds.Bottom - 1));
                }
                else
                {
                    e.Graphics.DrawString(comboBox_ECPName.Items[e.Index].ToString(), comboBox_ECPName.Font, brush, new RectangleF(e.Bounds.X, e.Bounds.Y,
                                                                e.Bounds.Width, e.Bounds.Height));
                }
            }
        }

        // show the selected name in the label and clear the selection while the list is open
        private void comboBox_ECPName_DropDown(object sender, EventArgs e)
        {
            // Opening the list shows the label over the combo with the current name and clears the
            // selection. Because the selection was cleared, picking the same item again still
            // raises SelectedIndexChanged.
            lbECPName.Visible = true;
            string selectedValue = string.Empty;
            try
            {
                // With no selection, SelectedItem is null and ToString throws; the catch and the
                // check below turn that into the default profile's name.
                selectedValue = comboBox_ECPName.SelectedItem.ToString();
            }
            catch
            {
                selectedValue = string.Empty;
            }
            if (string.IsNullOrEmpty(selectedValue)) { selectedValue = "Default Consumption Profile"; }
            lbECPName.Text = selectedValue;
            // Index -1 is ignored by SelectedIndexChanged, so the boxes keep their values while
            // the list is open.
            comboBox_ECPName.SelectedIndex = -1;
        }

        private void comboBox_ECPName_DropDownClosed(object sender, EventArgs e)
        {
            // If the list closes with nothing chosen, the combo text is empty, and the name shown
            // in the label is put back through Text.
            lbECPName.Visible = false;
            string comboxText = comboBox_ECPName.Text;
            if (string.IsNullOrEmpty(comboxText))
            {
                comboBox_ECPName.Text = lbECPName.Text;
            }
        }

        private void textBox_ECPName_MouseDown(object sender, MouseEventArgs e)
        {
            // Clicking into the name box clears the placeholder, compared case-insensitively, and
            // enables Save; a click on a real name changes nothing.
            if (textBox_ECPName.Text.Equals(PowerSaveResourceMgr.GetString("tag_ECPName"), StringComparison.CurrentCultureIgnoreCase))
            {
                textBox_ECPName.Text = "";
                btnSave.Enabled = true;
            }
        }

        private void textBox_MonitorOnWatts_TextChanged(object sender, EventArgs e)
        {
            // Clearing the box sets it to "0", which raises this handler again and records "0" as
            // the last good value before this call goes on.
            if (textBox_MonitorOnWatts.Text == string.Empty)
            {
                textBox_MonitorOnWatts.Text = "0";
            }

            // Each valid change enables OK, whether typed or set by code, which is why code that
            // fills the boxes disables OK afterwards.
            if (ValidateUserInput(textBox_MonitorOnWatts.Text.ToString(), "I") == PwSaveDataErr.IsOK)
            {
                oldMonitorOnWatts = textBox_MonitorOnWatts.Text;
                btnOK.Enabled = true;
            }
            else
            {
                // Restoring the last good text raises this handler again, which validates that
                // text.
                textBox_MonitorOnWatts.Text = oldMonitorOnWatts;
                textBox_MonitorOnWatts.Focus();
            }
        }

        private void textBox_MonitorStandbyWatts_TextChanged(object sender, EventArgs e)
        {
            // Same pattern as the monitor-on box: empty becomes "0", a valid value is remembered
            // and enables OK, and an invalid one is replaced by the last good text.
            if (textBox_MonitorStandbyWatts.Text == string.Empty)
            {
                textBox_MonitorStandbyWatts.Text = "0";
            }

            if (ValidateUserInput(textBox_MonitorStandbyWatts.Text.ToString(), "I") == PwSaveDataErr.IsOK)
            {
                oldMonitorStandbyWatts = textBox_MonitorStandbyWatts.Text;
                btnOK.Enabled = true;
            }
            else
            {
                textBox_MonitorStandbyWatts.Text = oldMonitorStandbyWatts;
                textBox_MonitorStandbyWatts.Focus();
            }
        }

        private void textBox_ComputerOnWatts_TextChanged(object sender, EventArgs e)
        {
            // Same pattern as the monitor-on box. The on-above-standby rule is not checked here;
            // TestTheValues checks it at save time.
            if (textBox_ComputerOnWatts.Text == string.Empty)
            {
                textBox_ComputerOnWatts.Text = "0";
            }

            if (ValidateUserInput(textBox_ComputerOnWatts.Text.ToString(), "I") == PwSaveDataErr.IsOK)
            {
                oldComputerOnWatts = textBox_ComputerOnWatts.Text;
                btnOK.Enabled = true;
            }
            else
            {
                textBox_ComputerOnWatts.Text = oldComputerOnWatts;
                textBox_ComputerOnWatts.Focus();
            }
        }

        private void textBox_ComputerStandbyWatts_TextChanged(object sender, EventArgs e)
        {
            // Same pattern as the other wattage boxes, each of which keeps its own last good
            // value.
            if (textBox_ComputerStandbyWatts.Text == string.Empty)
            {
                textBox_ComputerStandbyWatts.Text = "0";
            }

            if (ValidateUserInput(textBox_ComputerStandbyWatts.Text.ToString(), "I") == PwSaveDataErr.IsOK)
            {
                oldComputerStandbyWatts = textBox_ComputerStandbyWatts.Text;
                btnOK.Enabled = true;
            }
            else
            {
                textBox_ComputerStandbyWatts.Text = oldComputerStandbyWatts;
                textBox_ComputerStandbyWatts.Focus();
            }
        }

        private void textBox_ECPName_TextChanged(object sender, EventArgs e)
        {
            // Checks the trimmed name for invalid path characters first and the extra set second,
            // handling one offending character per pass.
            string eNTName = textBox_ECPName.Text.Trim();
            char[] invalidChars = Path.GetInvalidPathChars();
            char[] additionalInvalidChars = { '?', '.', '*', '\\', '/', '&' };
            int indexOfIChar = eNTName.IndexOfAny(invalidChars);
            if (indexOfIChar == -1)
                indexOfIChar = eNTName.IndexOfAny(additionalInvalidChars);

            if (indexOfIChar != -1)
            {
                ShowCustomMessage(string.Format(PowerSaveResourceMgr.GetString("tag_ECPNameInvalidCharacters"), textBox_ECPName.Text),
                                    PowerSaveResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Removes only the first offending character from the trimmed text. Setting Text
                // raises this handler again, so "a?b*" shows two messages and ends as "ab".
                // Leading and trailing spaces are also dropped here.
                textBox_ECPName.Text = eNTName.Remove(indexOfIChar, 1);
                textBox_ECPName.Focus();
                // Puts the caret at the end after the text is rewritten.
                textBox_ECPName.Select(textBox_ECPName.Text.Length, 0);
            }
        }

        private void textBox_ECPName_KeyDown(object sender, KeyEventArgs e)
        {
            // The first key press clears the placeholder so the typed character starts a fresh
            // name. Save is enabled on any key.
            if (textBox_ECPName.Text.Equals(PowerSaveResourceMgr.GetString("tag_ECPName"), StringComparison.CurrentCultureIgnoreCase))
            {
                textBox_ECPName.Text = "";
            }

            btnSave.Enabled = true;
        }

        #endregion

        /// <summary>
        /// Releases the designer component container when disposing, then lets the base form
        /// release the rest.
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
        /// Creates and lays out every control. The monitor-on box gets its " " text before its
        /// TextChanged handler is attached, so that assignment triggers no validation. OK starts
        /// disabled and the name box and Save start hidden, which matches browse mode. The combo is
        /// a drop-down list painted by comboBox_ECPName_DrawItem.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigureEnergyConsumptionProfileDlg));
            this.groupBox_ECP = new GroupBox();
            this.btnDelete = new Button();
            this.label_ECPName = new Label();
            this.lblMonWattsStandBy = new Label();
            this.textBox_MonitorStandbyWatts = new TextBox();
            this.lblComWattsStandBy = new Label();
            this.textBox_ComputerStandbyWatts = new TextBox();
            this.lblComWattsOn = new Label();
            this.textBox_ComputerOnWatts = new TextBox();
            this.lblComputers = new Label();
            this.lblMonWattsOn = new Label();
            this.textBox_MonitorOnWatts = new TextBox();
            this.lblMonitors = new Label();
            this.comboBox_ECPName = new ComboBox();
            this.textBox_ECPName = new TextBox();
            this.btn_cancel = new Button();
            this.btnOK = new Button();
            this.btnSave = new Button();
            this.lbECPName = new Label();
            this.groupBox_ECP.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_ECP
            // 
            this.groupBox_ECP.Controls.Add(this.btnDelete);
            this.groupBox_ECP.Controls.Add(this.label_ECPName);
            this.groupBox_ECP.Controls.Add(this.lblMonWattsStandBy);
            this.groupBox_ECP.Controls.Add(this.textBox_MonitorStandbyWatts);
            this.groupBox_ECP.Controls.Add(this.lblComWattsStandBy);
            this.groupBox_ECP.Controls.Add(this.textBox_ComputerStandbyWatts);
            this.groupBox_ECP.Controls.Add(this.lblComWattsOn);
            this.groupBox_ECP.Controls.Add(this.textBox_ComputerOnWatts);
            this.groupBox_ECP.Controls.Add(this.lblComputers);
            this.groupBox_ECP.Controls.Add(this.lblMonWattsOn);
            this.groupBox_ECP.Controls.Add(this.textBox_MonitorOnWatts);
            this.groupBox_ECP.Controls.Add(this.lblMonitors);
            this.groupBox_ECP.Controls.Add(this.comboBox_ECPName);
            this.groupBox_ECP.Controls.Add(this.textBox_ECPName);
            this.groupBox_ECP.Location = new System.Drawing.Point(5, 7);
            this.groupBox_ECP.Name = "groupBox_ECP";
            this.groupBox_ECP.Size = new System.Drawing.Size(425, 127);
            this.groupBox_ECP.TabIndex = 3;
            this.groupBox_ECP.TabStop = false;
            this.groupBox_ECP.Text = "Energy Consumption Profiles";
            // 
            // btnDelete
            // 
            this.btnDelete.ImeMode = ImeMode.NoControl;
            this.btnDelete.Location = new System.Drawing.Point(338, 25);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // label_ECPName
            // 
            this.label_ECPName.AutoSize = true;
            this.label_ECPName.ImeMode = ImeMode.NoControl;
            this.label_ECPName.Location = new System.Drawing.Point(14, 31);
            this.label_ECPName.Name = "label_ECPName";
            this.label_ECPName.Size = new System.Drawing.Size(35, 13);
            this.label_ECPName.TabIndex = 0;
            this.label_ECPName.Text = "Name";
            // 
            // lblMonWattsStandBy
            // 
            this.lblMonWattsStandBy.AutoSize = true;
            this.lblMonWattsStandBy.ImeMode = ImeMode.NoControl;
            this.lblMonWattsStandBy.Location = new System.Drawing.Point(281, 64);
            this.lblMonWattsStandBy.Name = "lblMonWattsStandBy";
            this.lblMonWattsStandBy.Size = new System.Drawing.Size(87, 13);
            this.lblMonWattsStandBy.TabIndex = 7;
            this.lblMonWattsStandBy.Text = "(Watts - standby)";
            // 
            // textBox_MonitorStandbyWatts
            // 
            this.textBox_MonitorStandbyWatts.Location = new System.Drawing.Point(241, 62);
            this.textBox_MonitorStandbyWatts.Name = "textBox_MonitorStandbyWatts";
            this.textBox_MonitorStandbyWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_MonitorStandbyWatts.TabIndex = 6;
            this.textBox_MonitorStandbyWatts.TextAlign = HorizontalAlignment.Right;
            this.textBox_MonitorStandbyWatts.TextChanged += new EventHandler(this.textBox_MonitorStandbyWatts_TextChanged);
            // 
            // lblComWattsStandBy
            // 
            this.lblComWattsStandBy.AutoSize = true;
            this.lblComWattsStandBy.ImeMode = ImeMode.NoControl;
            this.lblComWattsStandBy.Location = new System.Drawing.Point(281, 99);
            this.lblComWattsStandBy.Name = "lblComWattsStandBy";
            this.lblComWattsStandBy.Size = new System.Drawing.Size(87, 13);
            this.lblComWattsStandBy.TabIndex = 12;
            this.lblComWattsStandBy.Text = "(Watts - standby)";
            // 
            // textBox_ComputerStandbyWatts
            // 
            this.textBox_ComputerStandbyWatts.Location = new System.Drawing.Point(241, 97);
            this.textBox_ComputerStandbyWatts.Name = "textBox_ComputerStandbyWatts";
            this.textBox_ComputerStandbyWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_ComputerStandbyWatts.TabIndex = 11;
            this.textBox_ComputerStandbyWatts.TextAlign = HorizontalAlignment.Right;
            this.textBox_ComputerStandbyWatts.TextChanged += new EventHandler(this.textBox_ComputerStandbyWatts_TextChanged);
            // 
            // lblComWattsOn
            // 
            this.lblComWattsOn.AutoSize = true;
            this.lblComWattsOn.ImeMode = ImeMode.NoControl;
            this.lblComWattsOn.Location = new System.Drawing.Point(129, 99);
            this.lblComWattsOn.Name = "lblComWattsOn";
            this.lblComWattsOn.Size = new System.Drawing.Size(62, 13);
            this.lblComWattsOn.TabIndex = 10;
            this.lblComWattsOn.Text = "(Watts - on)";
            // 
            // textBox_ComputerOnWatts
            // 
            this.textBox_ComputerOnWatts.Location = new System.Drawing.Point(90, 97);
            this.textBox_ComputerOnWatts.Name = "textBox_ComputerOnWatts";
            this.textBox_ComputerOnWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_ComputerOnWatts.TabIndex = 9;
            this.textBox_ComputerOnWatts.TextAlign = HorizontalAlignment.Right;
            this.textBox_ComputerOnWatts.TextChanged += new EventHandler(this.textBox_ComputerOnWatts_TextChanged);
            // 
            // lblComputers
            // 
            this.lblComputers.AutoSize = true;
            this.lblComputers.ImeMode = ImeMode.NoControl;
            this.lblComputers.Location = new System.Drawing.Point(14, 99);
            this.lblComputers.Name = "lblComputers";
            this.lblComputers.Size = new System.Drawing.Size(60, 13);
            this.lblComputers.TabIndex = 8;
            this.lblComputers.Text = "Computers:";
            // 
            // lblMonWattsOn
            // 
            this.lblMonWattsOn.AutoSize = true;
            this.lblMonWattsOn.ImeMode = ImeMode.NoControl;
            this.lblMonWattsOn.Location = new System.Drawing.Point(129, 64);
            this.lblMonWattsOn.Name = "lblMonWattsOn";
            this.lblMonWattsOn.Size = new System.Drawing.Size(62, 13);
            this.lblMonWattsOn.TabIndex = 5;
            this.lblMonWattsOn.Text = "(Watts - on)";
            // 
            // textBox_MonitorOnWatts
            // 
            this.textBox_MonitorOnWatts.Location = new System.Drawing.Point(90, 62);
            this.textBox_MonitorOnWatts.Name = "textBox_MonitorOnWatts";
            this.textBox_MonitorOnWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_MonitorOnWatts.TabIndex = 4;
            this.textBox_MonitorOnWatts.Text = " ";
            this.textBox_MonitorOnWatts.TextAlign = HorizontalAlignment.Right;
            this.textBox_MonitorOnWatts.TextChanged += new EventHandler(this.textBox_MonitorOnWatts_TextChanged);
            // 
            // lblMonitors
            // 
            this.lblMonitors.AutoSize = true;
            this.lblMonitors.ImeMode = ImeMode.NoControl;
            this.lblMonitors.Location = new System.Drawing.Point(14, 64);
            this.lblMonitors.Name = "lblMonitors";
            this.lblMonitors.Size = new System.Drawing.Size(50, 13);
            this.lblMonitors.TabIndex = 3;
            this.lblMonitors.Text = "Monitors:";
            // 
            // comboBox_ECPName
            // 
            this.comboBox_ECPName.DrawMode = DrawMode.OwnerDrawVariable;
            this.comboBox_ECPName.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_ECPName.FormattingEnabled = true;
            this.comboBox_ECPName.IntegralHeight = false;
            this.comboBox_ECPName.ItemHeight = 13;
            this.comboBox_ECPName.Location = new System.Drawing.Point(90, 27);
            this.comboBox_ECPName.Name = "comboBox_ECPName";
            this.comboBox_ECPName.Size = new System.Drawing.Size(240, 19);
            this.comboBox_ECPName.TabIndex = 1;
            this.comboBox_ECPName.DrawItem += new DrawItemEventHandler(this.comboBox_ECPName_DrawItem);
            this.comboBox_ECPName.DropDown += new EventHandler(this.comboBox_ECPName_DropDown);
            this.comboBox_ECPName.SelectedIndexChanged += new EventHandler(this.comboBox_ECPName_SelectedIndexChanged);
            this.comboBox_ECPName.DropDownClosed += new EventHandler(this.comboBox_ECPName_DropDownClosed);
            // 
            // textBox_ECPName
            // 
            this.textBox_ECPName.Location = new System.Drawing.Point(89, 27);
            this.textBox_ECPName.MaxLength = 35;
            this.textBox_ECPName.Name = "textBox_ECPName";
            this.textBox_ECPName.Size = new System.Drawing.Size(279, 20);
            this.textBox_ECPName.TabIndex = 2;
            this.textBox_ECPName.Visible = false;
            this.textBox_ECPName.TextChanged += new EventHandler(this.textBox_ECPName_TextChanged);
            this.textBox_ECPName.KeyDown += new KeyEventHandler(this.textBox_ECPName_KeyDown);
            this.textBox_ECPName.MouseDown += new MouseEventHandler(this.textBox_ECPName_MouseDown);
            // 
            // btn_cancel
            // 
            this.btn_cancel.Location = new System.Drawing.Point(350, 139);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(80, 23);
            this.btn_cancel.TabIndex = 26;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(264, 138);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 27;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(264, 138);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(80, 23);
            this.btnSave.TabIndex = 28;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Visible = false;
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // lbECPName
            // 
            this.lbECPName.AutoSize = true;
            this.lbECPName.BackColor = System.Drawing.Color.White;
            this.lbECPName.ImeMode = ImeMode.NoControl;
            this.lbECPName.Location = new System.Drawing.Point(99, 36);
            this.lbECPName.Name = "lbECPName";
            this.lbECPName.Size = new System.Drawing.Size(35, 13);
            this.lbECPName.TabIndex = 29;
            this.lbECPName.Text = "label8";
            // 
            // ConfigureEnergyConsumptionProfileDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 168);
            this.Controls.Add(this.lbECPName);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.groupBox_ECP);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureEnergyConsumptionProfileDlg";
            this.Text = "Energy Consumption Profiles";
            this.Load += new EventHandler(this.ConfigureEnergyConsumptionProfileDlg_Load);
            this.groupBox_ECP.ResumeLayout(false);
            this.groupBox_ECP.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
