/*
 * Exercises the energy dialogs of the PowerSave console: creating and editing a consumption
 * profile, applying it to a workstation, adding a timed energy cost, and the failure path of the
 * cost lookup. A RealProxy answers as the console. It hands out an in-memory status store and
 * records each configuration passed to SaveConfiguration, so the test can check both the saves and
 * the applied status. Helpers imported statically from PolicyDialogsTests reach private controls
 * and handlers by reflection. They also answer message boxes and collect their texts. Each test
 * calls DefaultPolicy first, because it also sets up the resource manager that the dialogs and the
 * assertions read.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using PowerSave::Obvilix.Console.MMC.PowerSaveConfigDlgs;
using Xunit;
using static Obvilix.Tests.PowerSave.PolicyDialogsTests;

namespace Obvilix.Tests.PowerSave
{
    public class EnergyTests
    {
        /// <summary>
        /// The console's status store, in memory; it lists the workstations it holds.
        /// </summary>
        private class Store : ComputedStatusDataStoreAccess
        {
            public Store() : base(false) { }
            /// <summary>
            /// The list comes from the keys of the full status data, so a workstation appears once
            /// UpdateStatus has stored a status for it.
            /// </summary>
            public override List<WorkstationId> GetAllWorkstations() { return GetStatusDataAll().Data.Keys.ToList(); }
        }

        /// <summary>
        /// The console connected to a server on this machine without the PowerSave service; it records saved configurations.
        /// </summary>
        private class ConsoleProxy : RealProxy
        {
            /// <summary>
            /// One store is shared by every CreateDataStoreAccessHelper call, so the test can read
            /// back status written by a dialog.
            /// </summary>
            public readonly Store Store = new Store();
            /// <summary>
            /// Holds the second argument of each SaveConfiguration call, in call order.
            /// </summary>
            public readonly List<object> Saved = new List<object>();

            public ConsoleProxy() : base(typeof(ICoreConsole)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object value = null;
                // Only three members get an answer: the node name, the store and the save result.
                // Every other member returns null, and no out arguments are passed back.
                switch (call.MethodName)
                {
                    case "get_CoreServerNodeName": value = "127.0.0.1"; break;
                    case "CreateDataStoreAccessHelper": value = Store; break;
                    // The configuration is the call's second argument, and true is returned as the
                    // result of the save.
                    case "SaveConfiguration": Saved.Add(call.Args[1]); value = true; break;
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ConsumptionProfilesAreCreatedEditedAndApplied()
        {
            DefaultPolicy();
            ConsoleProxy consoleProxy = new ConsoleProxy();
            ICoreConsole console = (ICoreConsole)consoleProxy.GetTransparentProxy();
            PowerSaveServerConfiguration configuration = new PowerSaveServerConfiguration(true);
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            // The dialog receives the proxy console, the loadin's product information, a new lock
            // id and the configuration it edits and saves.
            using (ConfigureEnergyConsumptionProfileDlg configure = new ConfigureEnergyConsumptionProfileDlg(console, loadin.ProductInfo, new LockId(), configuration))
            {
                configure.Show();
                ComboBox profiles = Field<ComboBox>(configure, "comboBox_ECPName");
                TextBox name = Field<TextBox>(configure, "textBox_ECPName");
                TextBox monitorOn = Field<TextBox>(configure, "textBox_MonitorOnWatts");
                TextBox computerOn = Field<TextBox>(configure, "textBox_ComputerOnWatts");

                // A new profile: an empty name and "on" watts below standby are refused.
                profiles.SelectedIndex = 0;
                // Index 0 loads the defaults for a new profile, so the monitor-on box shows 60.
                Assert.Equal("60", monitorOn.Text);
                // A name made of a single space counts as empty.
                name.Text = " ";
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_ECPNameCantEmpty") },
                    AnsweringMessageBoxes(() => Call(configure, "btnSave_Click", null, EventArgs.Empty)));
                name.Text = "Office";
                // Each refusal shows exactly one message box and leaves SaveConfiguration
                // uncalled, as the check after the second refusal confirms.
                computerOn.Text = "5";
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_WrongOnValue") },
                    AnsweringMessageBoxes(() => Call(configure, "btnSave_Click", null, EventArgs.Empty)));
                Assert.Empty(consoleProxy.Saved);

                computerOn.Text = "90";
                // With 90 W the save shows no message box. The combo box then selects the new
                // name, and the same configuration object that was passed in is saved once.
                Assert.Empty(AnsweringMessageBoxes(() => Call(configure, "btnSave_Click", null, EventArgs.Empty)));
                Assert.Equal("Office", profiles.SelectedItem);
                Assert.Same(configuration, Assert.Single(consoleProxy.Saved));
                Assert.Contains("Office", configuration.ConsumptionProfileIdToName.Values);

                // Edited: the monitor draws 40 W.
                monitorOn.Text = "40";
                // btnOK_Click stores the edited watts in the dialog's private profile table, which
                // is read back below by profile name.
                Call(configure, "btnOK_Click", null, EventArgs.Empty);
                ConsumptionProfile office = Field<Dictionary<int, ConsumptionProfile>>(configure, "_AllConsumptionProfiles").Values.Single(p => p.Name == "Office");
                Assert.Equal(40f, office.MonitorOnPowerW);
                Assert.Equal(90f, office.ComputerOnPowerW);
                // Id 5 matches the key of the profile table built for the apply dialog below.
                office.ECPId = 5;
            }

            // Applied to a workstation that reports to the console.
            WorkstationId pc = new WorkstationId(Guid.NewGuid());
            // The workstation's status carries a last event and OS information, after which the
            // store lists it through GetAllWorkstations.
            consoleProxy.Store.UpdateStatus(new WorkstationStatus(pc, new List<StatusItem> {
                new StatusItem(new StatusItemId(PowerSaveConstants.ProductId, "LastEvent"), StatusItemType.Integer, (int)EPowerSaveEvent.MonitorOff),
                new StatusItem(PowerSaveConstants.sidCoreOsInfo, StatusItemType.String, "Windows 10") }));
            Dictionary<int, ConsumptionProfile> all = new Dictionary<int, ConsumptionProfile> {
                { 5, new ConsumptionProfile { ECPId = 5, Name = "Office", MonitorOnPowerW = 40, MonitorStandbyPowerW = 15, ComputerOnPowerW = 90, ComputerStandbyPowerW = 10 } } };
            // The apply dialog gets its own profile table, keyed 5 with the same watts, and a
            // single target workstation.
            using (ApplyEnergyConsumptionProfileDlg apply = new ApplyEnergyConsumptionProfileDlg(console, all, new TaskWorkstations(new[] { new WorkstationInfo(pc, "PC-01") })))
            {
                apply.Show();
                Field<ComboBox>(apply, "comboBox_ECPName").SelectedItem = "Office";
                // Choosing the profile fills the watt boxes from it, so the monitor-on box shows
                // 40.
                Assert.Equal("40", Field<TextBox>(apply, "textBox_MonitorOnWatts").Text);
                // Applying writes the profile id into the workstation's status in the shared
                // store, where the test reads it back as 5.
                Call(apply, "btnApply_Click", null, EventArgs.Empty);

                Assert.Equal(PowerSaveResourceMgr.GetString("tag_pc_StatusMsgApplyConfigSucceeded"), apply.StatusMessage);
                Assert.Equal(5, consoleProxy.Store.GetStatusDataAll().Data[pc].GetStatusItemValue(new StatusItemId(PowerSaveConstants.ProductId, "ConsumptionProfileId")));
            }
        }

        [Fact]
        public void EnergyCostEntryIsAddedToThePolicyAndAnInvalidCostIsRefused()
        {
            Policy policy = DefaultPolicy();
            PowerSaveServerConfiguration configuration = new PowerSaveServerConfiguration(true);
            using (EnergyCostDlg costs = new EnergyCostDlg(policy, configuration))
            {
                // Loading fills the cost grid from the default policy, which holds one cost row.
                Assert.True(costs.LoadConfigSettings());
                DataGridView grid = Field<DataGridView>(costs, "dgvCustomCost");
                Assert.Equal(1, grid.Rows.Count);
                // No row is selected when the add dialog opens. The grid is passed by reference
                // and has gained a row after OK.
                grid.ClearSelection();
                using (AddEnergyCostDlg add = new AddEnergyCostDlg(configuration, ref grid, Field<System.Drawing.Image>(costs, "m_imgTickmark")))
                {
                    Field<ComboBox>(add, "cmbStartTime").SelectedIndex = 36; // 6 PM
                    Field<CheckBox>(add, "cbSa").Checked = true;
                    TextBox cost = Field<TextBox>(add, "txtCostPerKwh");
                    // Typing a non-number shows the format message at once, and the text box does
                    // not keep the text.
                    Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_EnteredValueWrongFormat") },
                        AnsweringMessageBoxes(() => cost.Text = "abc"));
                    Assert.NotEqual("abc", cost.Text);
                    // A zero cost passes the format check but is refused when OK is pressed.
                    cost.Text = "0";
                    Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_VaildCost") },
                        AnsweringMessageBoxes(() => Call(add, "btnOK_Click", null, EventArgs.Empty)));

                    cost.Text = "21";
                    Assert.Empty(AnsweringMessageBoxes(() => Call(add, "btnOK_Click", null, EventArgs.Empty)));
                    Assert.Equal(DialogResult.OK, add.DialogResult);
                }
                Assert.Equal(2, grid.Rows.Count);
                // Saving copies the grid's two rows into policy.EnergyCosts. 1080 is 18 × 60, the
                // 6 PM start expressed in minutes.
                Assert.True(costs.SaveConfigSettings());
                Assert.Equal(2, policy.EnergyCosts.Count);
                Assert.Contains("StartTime=\"1080\"", ObjectToXmlSerializer.SerializeObjectToXML(policy));
            }
        }

        [Fact]
        public void CostLookupReportsThatTheCostListCannotBeFetched()
        {
            DefaultPolicy();
            PowerSaveServerConfiguration configuration = new PowerSaveServerConfiguration(true);
            using (LookupEnergyCostDlg lookup = new LookupEnergyCostDlg(configuration))
            {
                lookup.Show();
                Label status = Field<Label>(lookup, "lblUpdateStatus");
                List<string> messages = AnsweringMessageBoxes(() =>
                {
                    // The loop pumps messages every 50 ms, up to 300 times (about 15 seconds),
                    // until the status label reports no new updates. The pumping also lets the
                    // message-box timer answer the download error.
                    Call(lookup, "btnUpdateData_Click", null, EventArgs.Empty);
                    for (int i = 0; i < 300 && status.Text != PowerSaveResourceMgr.GetString("tag_lecd_NoNewUpdates"); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }
                });
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_FileDownloadException") }, messages);
                Assert.Equal(PowerSaveResourceMgr.GetString("tag_lecd_NoNewUpdates"), status.Text);
                // After the failure the update button is enabled again.
                Assert.True(Field<Button>(lookup, "btnUpdateData").Enabled);
            }
        }
    }
}
