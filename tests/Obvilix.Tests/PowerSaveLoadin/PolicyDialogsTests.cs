/*
 * Tests the PowerSave policy dialogs and provides the reflection and message-box helpers that
 * EnergyTests imports. HostProxy answers as the console or the server with a node name and a
 * reporting database, and returns null for everything else. OpenPolicy builds a loadin with a
 * fresh server configuration and a policy manager, opens the main policy dialog on a policy and
 * pumps messages once. SelectPage switches pages through the dialog's tree. Each test starts from
 * DefaultPolicy, then edits controls and calls button handlers. It checks either the saved policy
 * XML or the message texts collected by AnsweringMessageBoxes.
 */
extern alias PowerSave;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using PowerSave::Obvilix.Console.MMC.PolicyMaintenance;
using PowerSave::Obvilix.Console.MMC.PowerSaveConfigDlgs;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class PolicyDialogsTests
    {
        /// <summary>
        /// The console connected to this machine, or the server with a reporting database that can't be reached.
        /// </summary>
        private class HostProxy : RealProxy
        {
            public HostProxy(Type host) : base(host) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // Any other member returns null, and the two-second connect timeout limits how
                // long a reporting-database connection waits.
                object value = call.MethodName == "get_CoreServerNodeName" ? Environment.MachineName
                    : call.MethodName == "get_RDBConnectionString" ? "Data Source=127.0.0.1,1;Connect Timeout=2" : null;
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Both public and non-public instance fields are searched; the cast throws
        /// InvalidCastException if the field's value is not a T.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// Handlers are called with the given arguments, for example (null, EventArgs.Empty) for a
        /// click handler, and their return value is passed back.
        /// </summary>
        internal static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>
        /// Runs the user's step, answering OK to every message box it shows; returns their texts.
        /// </summary>
        internal static List<string> AnsweringMessageBoxes(Action step)
        {
            List<string> texts = new List<string>();
            // A WinForms timer ticks on the UI thread, so it fires only while the step pumps
            // messages, as a modal box does while it waits.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // OpenForms is copied first because closing a form during enumeration would change
                // the collection.
                foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                        {
                            // Every non-null private string field that differs from the caption is
                            // taken as message text, so a box with several such fields adds
                            // several entries.
                            if (field.FieldType == typeof(string) && field.GetValue(form) != null && field.GetValue(form) as string != form.Text)
                            {
                                texts.Add((string)field.GetValue(form));
                            }
                        }
                        // Setting DialogResult closes the modal box, and the step resumes.
                        form.DialogResult = DialogResult.OK;
                    }
                }
            };
            timer.Start();
            try
            {
                step();
            }
            finally
            {
                // The timer is stopped and disposed even when the step throws, so no later tick
                // answers boxes shown by a later step.
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        internal static Policy DefaultPolicy()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
            // Each call deserialises a new Policy, so tests that change it do not affect each
            // other.
            return ObjectToXmlSerializer.DeserializeXMLToObject<PowerSaveConfigSettings>((string)PowerSaveResourceMgr.GetObject("DefaultPsConfig")).Policy;
        }

        private static PowerSaveMainConfigDlg OpenPolicy(Policy policy, out PowerSaveLoadin loadin)
        {
            ICoreConsole console = (ICoreConsole)new HostProxy(typeof(ICoreConsole)).GetTransparentProxy();
            loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            loadin.ServerConfiguration = new PowerSaveServerConfiguration(true);
            // The policy manager lives in a private field and is set by reflection; policies
            // stored by Apply are later read from the loadin's _PolicyNameToSettings.
            typeof(PowerSaveLoadin).GetField("_PolicyManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, new PolicyManager(console, loadin.ProductInfo));
            PowerSaveMainConfigDlg dialog = new PowerSaveMainConfigDlg(console, loadin, policy);
            dialog.Show();
            // Pumping once lets the messages queued by Show run before the test touches the pages.
            Application.DoEvents();
            return dialog;
        }

        private static void SelectPage(PowerSaveMainConfigDlg dialog, string key)
        {
            TreeView tree = Field<TreeView>(dialog, "tvPowerSave");
            // Find searches all descendants by node name, and [0] throws if no node has the key.
            tree.SelectedNode = tree.Nodes.Find(key, true)[0];
        }

        [Fact]
        public void PolicyDetailsOpenOnTheDefaultPolicyAndApplyKeepsTheChangeInThePolicyXml()
        {
            PowerSaveLoadin server = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            // This second loadin gets a HostProxy server as its owner and starts its WCF services
            // before the dialog opens. Shutdown(0) runs in the finally block even when an
            // assertion fails.
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, new HostProxy(typeof(ICoreServer)).GetTransparentProxy());
            Call(server, "HostWCFServices");
            PowerSaveLoadin loadin;
            Policy policy = DefaultPolicy();
            try
            {
                PowerSaveMainConfigDlg dialog = OpenPolicy(policy, out loadin);
                Assert.EndsWith("Default", dialog.Text);
                // The default policy's schedule page holds three events.
                Assert.Equal(3, Field<DataGridView>(Field<Form>(dialog, "m_scheduleDlg"), "dgvCustomSchedule").Rows.Count);

                // From the configuration settings page the user follows the Windows power options link,
                // clears "Override Windows power options" and presses Apply.
                SelectPage(dialog, PowerSaveConstants.frmConfigurationSettings);
                Call(Field<Form>(dialog, "m_configSettingsDlg"), "linkWPO_LinkClicked", null, null);
                // Clicking the link moves the tree to the Windows power options page.
                Assert.Equal(PowerSaveConstants.frmWindowsPowerOption, Field<TreeView>(dialog, "tvPowerSave").SelectedNode.Name);
                Field<CheckBox>(Field<Form>(dialog, "m_windowsPowerOptionsDlg"), "cbOverrideWindowsOptions").Checked = false;
                Assert.True(dialog.ApplyEnabled);
                Field<Button>(dialog, "btnApply").PerformClick();

                // A successful Apply switches Apply off and stores the policy under its name,
                // Default.
                Assert.False(dialog.ApplyEnabled);
                Policy saved = Field<Dictionary<string, Policy>>(loadin, "_PolicyNameToSettings")["Default"];
                Assert.Contains("<OverrideWindowsPowerOptions Enabled=\"false\" />", ObjectToXmlSerializer.SerializeObjectToXML(saved));
                dialog.Dispose();
            }
            finally
            {
                server.Shutdown(0);
            }
        }

        [Fact]
        public void PolicyPagesRefuseEmptyOrInvalidSettings()
        {
            PowerSaveLoadin loadin;
            Policy policy = DefaultPolicy();
            using (PowerSaveMainConfigDlg dialog = OpenPolicy(policy, out loadin))
            {
                // No device wakes the computer: Apply is refused on the hardware page, nothing is saved.
                Form hardware = Field<Form>(dialog, "m_HardwareSettingsDlg");
                SelectPage(dialog, PowerSaveConstants.frmHardwareSettings);
                foreach (string box in new[] { "cbKeyboard", "cbMouse", "cbNIC" })
                {
                    Field<CheckBox>(hardware, box).Checked = false;
                }
                // Apply is switched on directly so that the click below runs its validation.
                dialog.ApplyEnabled = true;
                List<string> messages = AnsweringMessageBoxes(() => Field<Button>(dialog, "btnApply").PerformClick());
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_wo_AtLeastOneDeviceEnabled") }, messages);
                // The refusal keeps Apply on, stays on the hardware page and stores no policy.
                Assert.True(dialog.ApplyEnabled);
                Assert.Equal(PowerSaveConstants.frmHardwareSettings, Field<TreeView>(dialog, "tvPowerSave").SelectedNode.Name);
                Assert.Empty(Field<Dictionary<string, Policy>>(loadin, "_PolicyNameToSettings"));

                // Passwords that differ.
                Form admin = Field<Form>(dialog, "m_adminSettingsDlg");
                Field<CheckBox>(admin, "cbEnablePasswordProtection").Checked = true;
                Field<TextBox>(admin, "tbNewPassword").Text = "abc";
                Field<TextBox>(admin, "tbConfirmNewPassword").Text = "abd";
                // ValidatePage is reached through IPowerSaveConfigHelper, which the page forms
                // used here implement; each refusal returns false and shows one message.
                messages = AnsweringMessageBoxes(() => Assert.False(((IPowerSaveConfigHelper)admin).ValidatePage(false)));
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_pscs_NewAndConfirmPwdNotSame") }, messages);

                // Critical applications switched on with none listed.
                Form applications = Field<Form>(dialog, "m_policyApplicationDlg");
                Field<CheckBox>(applications, "cbInclRunningApps").Checked = true;
                messages = AnsweringMessageBoxes(() => Assert.False(((IPowerSaveConfigHelper)applications).ValidatePage(false)));
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_amd_msg_AtleastOneCriticalApp") }, messages);

                // A schedule without events.
                Form schedule = Field<Form>(dialog, "m_scheduleDlg");
                // Clearing the grid leaves the schedule with no events.
                Field<DataGridView>(schedule, "dgvCustomSchedule").Rows.Clear();
                messages = AnsweringMessageBoxes(() => Assert.False(((IPowerSaveConfigHelper)schedule).ValidatePage(false)));
                Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_Atleast_OneSchedule") }, messages);
            }
        }

        [Fact]
        public void PowerEventAddedToTheScheduleIsSavedAndAnEmptyNoteIsRefused()
        {
            Policy policy = DefaultPolicy();
            using (PowerScheduleDlg schedule = new PowerScheduleDlg(policy))
            {
                Assert.True(schedule.LoadConfigSettings());
                DataGridView grid = Field<DataGridView>(schedule, "dgvCustomSchedule");
                grid.ClearSelection();
                // The dialog receives the schedule's private set of used notes and the grid by
                // reference, so OK can add the row.
                using (PowerEventDlg add = new PowerEventDlg(Field<HashSet<string>>(schedule, "m_lstUniqueNotes"), ref grid, Field<System.Drawing.Image>(schedule, "m_imgBlackTickmark")))
                {
                    TextBox note = Field<TextBox>(add, "txtNote");
                    note.Text = " ";
                    List<string> messages = AnsweringMessageBoxes(() => Call(add, "btnOK_Click", null, EventArgs.Empty));
                    Assert.Equal(new[] { PowerSaveResourceMgr.GetString("tag_InvalidNoteMsg") }, messages);
                    // The refused note adds no row, so the default three remain.
                    Assert.Equal(3, grid.Rows.Count);

                    note.Text = "Lunch";
                    // A valid note with cbSa checked is accepted, and the dialog closes with OK.
                    Field<CheckBox>(add, "cbSa").Checked = true;
                    Assert.Empty(AnsweringMessageBoxes(() => Call(add, "btnOK_Click", null, EventArgs.Empty)));
                    Assert.Equal(DialogResult.OK, add.DialogResult);
                }
                // Saving writes the grid back into the policy, where the new note appears in the
                // XML.
                Assert.True(schedule.SaveConfigSettings());
                Assert.Contains("Note=\"Lunch\"", ObjectToXmlSerializer.SerializeObjectToXML(policy));
            }
        }

        [Fact]
        public void AnAfternoonEventEditedIn24HourModeKeepsItsTime()
        {
            Policy policy = DefaultPolicy();
            CultureInfo uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // German formats times on a 24-hour clock. The previous UI culture is restored in the
            // finally block, so later tests run as before.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            try
            {
                using (PowerScheduleDlg schedule = new PowerScheduleDlg(policy))
                {
                    Assert.True(schedule.LoadConfigSettings());
                    schedule.Show();
                    DataGridView grid = Field<DataGridView>(schedule, "dgvCustomSchedule");
                    DataGridViewRow evening = grid.Rows.Cast<DataGridViewRow>().Single(r => ((PowerEvent)r.Tag).Note == "Evening");
                    // The Evening row is made current and selected so the edit dialog opens on it.
                    grid.CurrentCell = evening.Cells[0];
                    evening.Selected = true;
                    using (PowerEventDlg edit = new PowerEventDlg(Field<HashSet<string>>(schedule, "m_lstUniqueNotes"), ref grid, Field<System.Drawing.Image>(schedule, "m_imgBlackTickmark")))
                    {
                        // The 12-hour text from the grid is read again when the start time box loses focus.
                        Call(edit, "cmbStartTime_Leave", null, EventArgs.Empty);
                        Assert.Empty(AnsweringMessageBoxes(() => Call(edit, "btnOK_Click", null, EventArgs.Empty)));
                    }
                    // 19 × 60 = 1140 minutes, the 7 PM start that the Evening event must keep
                    // after the edit.
                    Assert.Equal(19 * 60, ((PowerEvent)grid.Rows.Cast<DataGridViewRow>().Single(r => ((PowerEvent)r.Tag).Note == "Evening").Tag).StartTime);
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void CopyPolicyOffersOnlyOtherPoliciesAndWaitsForAChoice()
        {
            DefaultPolicy();
            // Three policy names, with Office as the current one.
            using (CopyPolicyDlg copy = new CopyPolicyDlg(new List<string> { "Default", "Office", "Lab" }, "Office"))
            {
                ComboBox targets = Field<ComboBox>(copy, "comboDestination");
                Button copyButton = Field<Button>(copy, "btnCopyPolicy");
                // The list holds a prompt entry followed by the names other than Default and
                // Office, which leaves only Lab.
                Assert.Equal(new object[] { PowerSaveResourceMgr.GetString("tag_ChoosePolicy"), "Lab" }, targets.Items.Cast<object>().ToArray());
                // Copy stays off while the prompt is selected.
                Assert.False(copyButton.Enabled);

                targets.SelectedIndex = 1;
                Assert.True(copyButton.Enabled);
                // Choosing Lab enables Copy. The click handler records Lab as DestPolicy and
                // closes the dialog with OK.
                Call(copy, "btnCopyPolicy_Click", null, EventArgs.Empty);
                Assert.Equal("Lab", copy.DestPolicy);
                Assert.Equal(DialogResult.OK, copy.DialogResult);
            }
        }
    }
}
