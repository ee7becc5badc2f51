/*
 * A WinForms dialog in the console that picks an energy consumption profile and writes its id as
 * the ConsumptionProfileId status item of the selected workstations through the data store. The
 * constructor lists profile names in the combo box. On Load, HandleRetrieve reads the profile
 * currently stored for a single selected workstation and selects it, and the wattage boxes are
 * then filled from the selected profile. _CurrentConsumptionProfile holds the last retrieved or
 * applied name, and the selection-change handler compares against it to enable or disable Apply
 * and Retrieve. Apply and OK send one status update per eligible workstation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvilix.Core.LoadinServiceExtensions;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.ServiceModel;
using Obvilix.Console.Common.WCFSessionTypes;
using Obvilix.Console.SDK.Lib;
using Msg = Microsoft.ManagementConsole.MessageBox;
using Obvilix.Console.SDK.Datastore;
using System.Threading;
using OsType = Obvilix.Console.MMC.OsType;

namespace Obvilix.Console.MMC
{
    public class ApplyEnergyConsumptionProfileDlg: CoreForm
    {
        /// <summary>
        /// Supplies the data store helpers used for both reading and writing status.
        /// </summary>
        ICoreConsole _OwnerConsole;
        /// <summary>
        /// Profiles keyed by their id, which HandleRetrieve looks up directly; name lookups scan
        /// the values instead.
        /// </summary>
        Dictionary<int, ConsumptionProfile> _AllConsumptionProfiles;
        TaskWorkstations _SelectedWorkstations;
        /// <summary>
        /// Name of the profile known to be stored, or empty until a retrieve or apply succeeds; a
        /// selection equal to it disables Apply.
        /// </summary>
        string _CurrentConsumptionProfile;        

        public ApplyEnergyConsumptionProfileDlg(ICoreConsole ownerConsole, Dictionary<int, ConsumptionProfile> allConsumptionProfiles, TaskWorkstations selectedWorkstations)
        {
            InitializeComponent();
            _OwnerConsole = ownerConsole;
            _AllConsumptionProfiles = allConsumptionProfiles;
            _SelectedWorkstations = selectedWorkstations;
            _CurrentConsumptionProfile = "";

            FillECPComboBox();
            SetLocalizeString();
            // Retrieve reads one station's setting, so it is offered only when exactly one
            // workstation is selected; a null selection also disables it.
            btnRetrieve.Enabled = (_SelectedWorkstations != null && _SelectedWorkstations.Count == 1);

        }

        private void SetLocalizeString()
        {
            this.Text = PowerSaveResourceMgr.GetString("tag_pc_ApplyConsumptionProfileTaskName");
            btnApply.Text = PowerSaveResourceMgr.GetString("tag_ApplyButtonText");
            btn_cancel.Text = PowerSaveResourceMgr.GetString("tag_CancelButtonText");
            btn_ok.Text = PowerSaveResourceMgr.GetString("tag_OKButtonText");
            btnRetrieve.Text = PowerSaveResourceMgr.GetString("tag_RetrieveButtonText");
            lblMonWattsStandBy.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattsstandby");
            lblComWattsStandBy.Text =PowerSaveResourceMgr.GetString("tag_ecpd_Wattsstandby");        
            lblMonWattsOn.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Wattson");            
            lblComWattsOn.Text =PowerSaveResourceMgr.GetString("tag_ecpd_Wattson");
            lblMonitors.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Monitors");
            lblComputers.Text = PowerSaveResourceMgr.GetString("tag_ecpd_Computers");
            label_ECPName.Text = PowerSaveResourceMgr.GetString("tag_Report_name");            
            groupBox_ECP.Text = PowerSaveResourceMgr.GetString("tag_pspc_ECPImageButtonText");
            groupBox_status.Text = PowerSaveResourceMgr.GetString("tag_sar_status");
        }
      
        /// <summary>
        /// Rebuilds the list on every call, so repeated calls do not duplicate names.
        /// </summary>
        internal void FillECPComboBox()
        {
            comboBox_ECPName.Items.Clear();
            foreach (ConsumptionProfile ecpd in _AllConsumptionProfiles.Values)
            {
                // The default profile is skipped here and inserted at index 0 below, so it is
                // always first and listed once, even when the dictionary has no profile of that
                // name.
                if(!ecpd.Name.Equals("Default Consumption Profile"))
                {
                    comboBox_ECPName.Items.Add(ecpd.Name);
                }
            }

            comboBox_ECPName.Items.Insert(0, "Default Consumption Profile" );
        }

        private void FillConsumptionProfileDataInControl()
        {
            // With nothing selected, the default profile is chosen; setting SelectedItem raises
            // SelectedIndexChanged, whose handler calls this method again before this call
            // continues.
            if (comboBox_ECPName.SelectedItem == null)
            {
                comboBox_ECPName.SelectedItem = "Default Consumption Profile";
            }
                       
            // The first profile whose name matches the selection is shown; if none matches, the
            // text boxes keep their previous values.
            foreach (ConsumptionProfile ecpd in _AllConsumptionProfiles.Values)
            {
                if (ecpd.Name.Equals(comboBox_ECPName.SelectedItem.ToString()))
                {
                    textBox_MonitorOnWatts.Text = ecpd.MonitorOnPowerW.ToString();
                    textBox_MonitorStandbyWatts.Text = ecpd.MonitorStandbyPowerW.ToString();
                    textBox_ComputerOnWatts.Text = ecpd.ComputerOnPowerW.ToString();
                    textBox_ComputerStandbyWatts.Text = ecpd.ComputerStandbyPowerW.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the LastEvent and ConsumptionProfileId status items for the one selected
        /// workstation and reflects them in the combo box and status label.
        /// </summary>
        internal void HandleRetrieve()
        {
            // Guards the Load path, which calls this method regardless of how many workstations
            // are selected.
            if (_SelectedWorkstations.Count != 1)
            {
                return;
            }

            DataStoreAccessHelper dataStoreHelper = _OwnerConsole.CreateDataStoreAccessHelper();

            StatusDataResult result = dataStoreHelper.GetStatusData(PowerSaveConstants.ProductId, _SelectedWorkstations.WorkstationIds);

            foreach (WorkstationId workstationId in result.Data.Keys)
            {
                WorkstationStatus ws = result.Data[workstationId];

                StatusItemId lastEvent = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
                object lastEventValue = ws.GetStatusItemValue(lastEvent);

                // A missing LastEvent, or the value 1022, is reported as not found and the stored
                // profile is not read.
                if (lastEventValue == null || (int)lastEventValue == 1022)
                {
                    StatusMessage = PowerSaveResourceMgr.GetString("tag_tar_notFound");
                }
                else
                {
                    StatusItemId ecpid = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
                    object ecpidValue = ws.GetStatusItemValue(ecpid);

                    int ecpIdValue = 0;

                    // A missing profile id leaves ecpIdValue at 0, so the lookup uses key 0; a
                    // value that does not parse as an integer skips the lookup and sets no status
                    // message.
                    if (ecpidValue == null || Int32.TryParse(ecpidValue.ToString(), out ecpIdValue))
                    {
                        if (_AllConsumptionProfiles.ContainsKey(ecpIdValue))
                        {
                             ConsumptionProfile ecpd =  _AllConsumptionProfiles[ecpIdValue];

                             if(!String.IsNullOrEmpty(ecpd.Name))
                             {
                                 // The field is set before SelectedItem so that the
                                 // SelectedIndexChanged handler sees the new selection as already
                                 // stored and disables Apply and Retrieve.
                                 _CurrentConsumptionProfile = ecpd.Name;
                                 comboBox_ECPName.SelectedItem = _CurrentConsumptionProfile;

                             }
                                // The message names the station through the first entry of
                                // WorkstationIds, which is the only one given the count check
                                // above.
                                StatusMessage = String.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgRetrievedConfigFor"), _SelectedWorkstations[_SelectedWorkstations.WorkstationIds[0]].WorkstationDisplayName);

                        }
                    }
                }
            }
            // Retrieve stays disabled after any run, whatever was found; a later change to a
            // different profile enables it again.
            btnRetrieve.Enabled = false;


        }
      
        /// <summary>
        /// Only OK and the combo box are toggled; callers set Apply and Retrieve themselves.
        /// </summary>
        private void SetDialogFrozenState(bool bDoFreezeDialog, string statusMessage)
        {
            btn_ok.Enabled = !bDoFreezeDialog;
            comboBox_ECPName.Enabled = !bDoFreezeDialog;

            StatusMessage = statusMessage;
         }

        /// <summary>
        /// Reads and writes the status label text directly, with no separate backing value.
        /// </summary>
        public string StatusMessage
        {
            get { return lbStatus.Text; }
            set { lbStatus.Text = value;}
        }

        private void ApplyEnergyConsumptionProfileDlg_Load(object sender, EventArgs e)
        {
            // Retrieve runs first so the stored profile, if found, is already selected when the
            // wattage boxes are filled.
            HandleRetrieve();
            FillConsumptionProfileDataInControl();
        }

        private void btnRetrieve_Click(object sender, EventArgs e)
        {
            HandleRetrieve();
        }

        /// <summary>
        /// Writes the selected profile id to each workstation that has a LastEvent other than 1022
        /// and has OS info whose type is not Mac OS; other stations are skipped without a message.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            if (_SelectedWorkstations.Count > 0)
            {
                btnRetrieve.Enabled = false;

                DataStoreAccessHelper dsHelper = _OwnerConsole.CreateDataStoreAccessHelper();

                WorkstationStatusItemHelper workstationStatusItemHelper = new WorkstationStatusItemHelper(dsHelper);

                StatusDataResult currentStatus = dsHelper.GetStatusData(_SelectedWorkstations.WorkstationIds);

                if (currentStatus != null && currentStatus.Data != null)
                {
                    // The status text receives the count of selected workstations, not the number
                    // that are eventually updated.
                    SetDialogFrozenState(true, String.Format(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgApplyingSettings"), _SelectedWorkstations.Count));
                    btnApply.Enabled = false;
                    // Sum of the UpdateStatus return values; any positive total counts as success,
                    // so one updated station is enough.
                    int result = 0;

                    foreach (WorkstationId workstationId in currentStatus.Data.Keys)
                    {
                        WorkstationStatus ws = currentStatus.Data[workstationId];

                        StatusItemId lastEvent = new StatusItemId(PowerSaveConstants.ProductId, "LastEvent");
                        object lastEventValue = ws.GetStatusItemValue(lastEvent);

                        if (lastEventValue == null || (int)lastEventValue == 1022)
                        {
                            continue;
                        }

                        object osInfo = ws.GetStatusItemValue(PowerSaveConstants.sidCoreOsInfo);
                        if (osInfo != null)
                        {
                            WksOsInfo osinf = workstationStatusItemHelper.GetOsInfoFromString(osInfo.ToString());
                            if (osinf.OsType != OsType.MacOs)
                            {
                                List<StatusItem> statusItems = new List<StatusItem>();

                                StatusItemId cpId = new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId");
                                int ecpID = 0;

                                // If no profile name matches the selection, ecpID stays 0 and 0 is
                                // written.
                                foreach (ConsumptionProfile ecpd in _AllConsumptionProfiles.Values)
                                {
                                    if (ecpd.Name.Equals(comboBox_ECPName.SelectedItem.ToString()))
                                    {
                                        ecpID = ecpd.ECPId;
                                        break;
                                    }
                                }

                                StatusItem cpStatus = new StatusItem(cpId, StatusItemType.Integer, ecpID);
                                statusItems.Add(cpStatus);
                                // Each update carries only the ConsumptionProfileId item for that
                                // workstation.
                                WorkstationStatus workStationStatus = new WorkstationStatus(workstationId, statusItems);
                                result += dsHelper.UpdateStatus(workStationStatus);
                            }
                        }
                    }

                    if (result > 0)
                    {
                        _CurrentConsumptionProfile = comboBox_ECPName.SelectedItem.ToString();
                        // Waits 3000 ms on the calling thread before the success message is shown
                        // and the dialog is unfrozen.
                        Thread.Sleep(3000);
                        SetDialogFrozenState(false, PowerSaveResourceMgr.GetString("tag_pc_StatusMsgApplyConfigSucceeded"));
                    }
                    else
                    {
                        SetDialogFrozenState(false, PowerSaveResourceMgr.GetString("tag_pc_StatusMsgFailedToApplyConfig"));

                        // After a failure, Retrieve is offered again only for a single selected
                        // workstation.
                        if (_SelectedWorkstations != null && _SelectedWorkstations.Count == 1)
                        {
                            btnRetrieve.Enabled = true;
                        }
                    }
                }        
            }
        }

        /// <summary>
        /// FillConsumptionProfileDataInControl runs first, so a null selection is replaced by the
        /// default profile before SelectedItem is read below.
        /// </summary>
        private void comboBox_ECPName_SelectedIndexChanged(object sender, EventArgs e)
        {
            FillConsumptionProfileDataInControl();

            // A selection different from the stored profile enables Apply; choosing the stored
            // profile again disables both Apply and Retrieve. For example, after retrieving a
            // profile named A, choosing B enables Apply, and choosing A again disables it.
            if (!comboBox_ECPName.SelectedItem.ToString().Equals(_CurrentConsumptionProfile))
            {
                if (_SelectedWorkstations != null && _SelectedWorkstations.Count == 1)
                {
                    btnRetrieve.Enabled = true;
                }
                btnApply.Enabled = true;
            }
            else
            {
                btnApply.Enabled = false;
                btnRetrieve.Enabled = false;
            }

        }

        /// <summary>
        /// Applies a pending change first, so OK with a changed selection behaves like Apply
        /// followed by close; closing proceeds whatever the apply result.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            if (btnApply.Enabled)
            {
                btnApply_Click(sender, e);
            }
            Close();
        }
        #region snippet
        /// <summary>
        /// Holds designer-created components released in Dispose; it stays null when none are
        /// created.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(Obvilix.Console.MMC.ApplyEnergyConsumptionProfileDlg));
            this.groupBox_ECP = new System.Windows.Forms.GroupBox();
            this.label_ECPName = new System.Windows.Forms.Label();
            this.lblMonWattsStandBy = new System.Windows.Forms.Label();
            this.textBox_MonitorStandbyWatts = new System.Windows.Forms.TextBox();
            this.lblComWattsStandBy = new System.Windows.Forms.Label();
            this.textBox_ComputerStandbyWatts = new System.Windows.Forms.TextBox();
            this.lblComWattsOn = new System.Windows.Forms.Label();
            this.textBox_ComputerOnWatts = new System.Windows.Forms.TextBox();
            this.lblComputers = new System.Windows.Forms.Label();
            this.lblMonWattsOn = new System.Windows.Forms.Label();
            this.textBox_MonitorOnWatts = new System.Windows.Forms.TextBox();
            this.lblMonitors = new System.Windows.Forms.Label();
            this.comboBox_ECPName = new System.Windows.Forms.ComboBox();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btnRetrieve = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.groupBox_status = new System.Windows.Forms.GroupBox();
            this.lbStatus = new System.Windows.Forms.Label();
            this.groupBox_ECP.SuspendLayout();
            this.groupBox_status.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_ECP
            // 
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
            this.groupBox_ECP.Location = new System.Drawing.Point(12, 10);
            this.groupBox_ECP.Name = "groupBox_ECP";
            this.groupBox_ECP.Size = new System.Drawing.Size(425, 127);
            this.groupBox_ECP.TabIndex = 3;
            this.groupBox_ECP.TabStop = false;
            this.groupBox_ECP.Text = "Energy Consumption Profiles";
            // 
            // label_ECPName
            // 
            this.label_ECPName.AutoSize = true;
            this.label_ECPName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label_ECPName.Location = new System.Drawing.Point(14, 31);
            this.label_ECPName.Name = "label_ECPName";
            this.label_ECPName.Size = new System.Drawing.Size(35, 13);
            this.label_ECPName.TabIndex = 0;
            this.label_ECPName.Text = "Name";
            // 
            // lblMonWattsStandBy
            // 
            this.lblMonWattsStandBy.AutoSize = true;
            this.lblMonWattsStandBy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMonWattsStandBy.Location = new System.Drawing.Point(281, 65);
            this.lblMonWattsStandBy.Name = "lblMonWattsStandBy";
            this.lblMonWattsStandBy.Size = new System.Drawing.Size(87, 13);
            this.lblMonWattsStandBy.TabIndex = 7;
            this.lblMonWattsStandBy.Text = "(Watts - standby)";
            // 
            // textBox_MonitorStandbyWatts
            // 
            this.textBox_MonitorStandbyWatts.Enabled = false;
            this.textBox_MonitorStandbyWatts.Location = new System.Drawing.Point(241, 62);
            this.textBox_MonitorStandbyWatts.Name = "textBox_MonitorStandbyWatts";
            this.textBox_MonitorStandbyWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_MonitorStandbyWatts.TabIndex = 6;
            this.textBox_MonitorStandbyWatts.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblComWattsStandBy
            // 
            this.lblComWattsStandBy.AutoSize = true;
            this.lblComWattsStandBy.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblComWattsStandBy.Location = new System.Drawing.Point(281, 100);
            this.lblComWattsStandBy.Name = "lblComWattsStandBy";
            this.lblComWattsStandBy.Size = new System.Drawing.Size(87, 13);
            this.lblComWattsStandBy.TabIndex = 12;
            this.lblComWattsStandBy.Text = "(Watts - standby)";
            // 
            // textBox_ComputerStandbyWatts
            // 
            this.textBox_ComputerStandbyWatts.Enabled = false;
            this.textBox_ComputerStandbyWatts.Location = new System.Drawing.Point(241, 97);
            this.textBox_ComputerStandbyWatts.Name = "textBox_ComputerStandbyWatts";
            this.textBox_ComputerStandbyWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_ComputerStandbyWatts.TabIndex = 11;
            this.textBox_ComputerStandbyWatts.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblComWattsOn
            // 
            this.lblComWattsOn.AutoSize = true;
            this.lblComWattsOn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblComWattsOn.Location = new System.Drawing.Point(129, 100);
            this.lblComWattsOn.Name = "lblComWattsOn";
            this.lblComWattsOn.Size = new System.Drawing.Size(62, 13);
            this.lblComWattsOn.TabIndex = 10;
            this.lblComWattsOn.Text = "(Watts - on)";
            // 
            // textBox_ComputerOnWatts
            // 
            this.textBox_ComputerOnWatts.Enabled = false;
            this.textBox_ComputerOnWatts.Location = new System.Drawing.Point(90, 97);
            this.textBox_ComputerOnWatts.Name = "textBox_ComputerOnWatts";
            this.textBox_ComputerOnWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_ComputerOnWatts.TabIndex = 9;
            this.textBox_ComputerOnWatts.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblComputers
            // 
            this.lblComputers.AutoSize = true;
            this.lblComputers.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblComputers.Location = new System.Drawing.Point(14, 100);
            this.lblComputers.Name = "lblComputers";
            this.lblComputers.Size = new System.Drawing.Size(60, 13);
            this.lblComputers.TabIndex = 8;
            this.lblComputers.Text = "Computers:";
            // 
            // lblMonWattsOn
            // 
            this.lblMonWattsOn.AutoSize = true;
            this.lblMonWattsOn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMonWattsOn.Location = new System.Drawing.Point(129, 65);
            this.lblMonWattsOn.Name = "lblMonWattsOn";
            this.lblMonWattsOn.Size = new System.Drawing.Size(62, 13);
            this.lblMonWattsOn.TabIndex = 5;
            this.lblMonWattsOn.Text = "(Watts - on)";
            // 
            // textBox_MonitorOnWatts
            // 
            this.textBox_MonitorOnWatts.Enabled = false;
            this.textBox_MonitorOnWatts.Location = new System.Drawing.Point(90, 62);
            this.textBox_MonitorOnWatts.Name = "textBox_MonitorOnWatts";
            this.textBox_MonitorOnWatts.Size = new System.Drawing.Size(33, 20);
            this.textBox_MonitorOnWatts.TabIndex = 4;
            this.textBox_MonitorOnWatts.Text = " ";
            this.textBox_MonitorOnWatts.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMonitors
            // 
            this.lblMonitors.AutoSize = true;
            this.lblMonitors.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMonitors.Location = new System.Drawing.Point(14, 65);
            this.lblMonitors.Name = "lblMonitors";
            this.lblMonitors.Size = new System.Drawing.Size(50, 13);
            this.lblMonitors.TabIndex = 3;
            this.lblMonitors.Text = "Monitors:";
            // 
            // comboBox_ECPName
            // 
            this.comboBox_ECPName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_ECPName.FormattingEnabled = true;
            this.comboBox_ECPName.IntegralHeight = false;
            this.comboBox_ECPName.ItemHeight = 13;
            this.comboBox_ECPName.Location = new System.Drawing.Point(90, 27);
            this.comboBox_ECPName.Name = "comboBox_ECPName";
            this.comboBox_ECPName.Size = new System.Drawing.Size(278, 21);
            this.comboBox_ECPName.TabIndex = 1;
            this.comboBox_ECPName.SelectedIndexChanged += new System.EventHandler(this.comboBox_ECPName_SelectedIndexChanged);
            // 
            // btn_ok
            // 
            this.btn_ok.Location = new System.Drawing.Point(185, 233);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new System.Drawing.Size(80, 23);
            this.btn_ok.TabIndex = 21;
            this.btn_ok.Text = "&OK";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Location = new System.Drawing.Point(271, 233);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(80, 23);
            this.btn_cancel.TabIndex = 22;
            this.btn_cancel.Text = "&Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            // 
            // btnRetrieve
            // 
            this.btnRetrieve.Location = new System.Drawing.Point(12, 233);
            this.btnRetrieve.Name = "btnRetrieve";
            this.btnRetrieve.Size = new System.Drawing.Size(75, 23);
            this.btnRetrieve.TabIndex = 24;
            this.btnRetrieve.Text = "&Retrieve";
            this.btnRetrieve.UseVisualStyleBackColor = true;
            this.btnRetrieve.Click += new System.EventHandler(this.btnRetrieve_Click);
            // 
            // btnApply
            // 
            this.btnApply.Enabled = false;
            this.btnApply.Location = new System.Drawing.Point(357, 233);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(80, 23);
            this.btnApply.TabIndex = 25;
            this.btnApply.Text = "&Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // groupBox_status
            // 
            this.groupBox_status.Controls.Add(this.lbStatus);
            this.groupBox_status.Location = new System.Drawing.Point(12, 151);
            this.groupBox_status.Name = "groupBox_status";
            this.groupBox_status.Size = new System.Drawing.Size(425, 76);
            this.groupBox_status.TabIndex = 23;
            this.groupBox_status.TabStop = false;
            this.groupBox_status.Text = "Status:";
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(6, 16);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(413, 53);
            this.lbStatus.TabIndex = 0;
            // 
            // ApplyEnergyConsumptionProfileDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new System.Drawing.Size(449, 266);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btnRetrieve);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.groupBox_status);
            this.Controls.Add(this.groupBox_ECP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplyEnergyConsumptionProfileDlg";
            this.Text = "Apply Energy Consumption Profiles";
            this.Load += new System.EventHandler(this.ApplyEnergyConsumptionProfileDlg_Load);
            this.groupBox_ECP.ResumeLayout(false);
            this.groupBox_ECP.PerformLayout();
            this.groupBox_status.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Controls created in InitializeComponent; the wattage text boxes are disabled there, so
        /// they only display the selected profile's values.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox_ECP;
        private System.Windows.Forms.Label label_ECPName;
        private System.Windows.Forms.Label lblMonWattsStandBy;
        private System.Windows.Forms.TextBox textBox_MonitorStandbyWatts;
        private System.Windows.Forms.Label lblComWattsStandBy;
        private System.Windows.Forms.TextBox textBox_ComputerStandbyWatts;
        private System.Windows.Forms.Label lblComWattsOn;
        private System.Windows.Forms.TextBox textBox_ComputerOnWatts;
        private System.Windows.Forms.Label lblComputers;
        private System.Windows.Forms.Label lblMonWattsOn;
        private System.Windows.Forms.TextBox textBox_MonitorOnWatts;
        private System.Windows.Forms.Label lblMonitors;
        private System.Windows.Forms.ComboBox comboBox_ECPName;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btnRetrieve;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.GroupBox groupBox_status;
        private System.Windows.Forms.Label lbStatus;
        #endregion snippet
    }
}
