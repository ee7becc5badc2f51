/*
 * Covers the licence handling of the PowerSave loadin: the fall-back to an evaluation licence when
 * a key is refused, the licence dialog's refusal, and the texts of the expiry alert and
 * notification. A PsHost proxy answers as the core server or as its alert manager. It records the
 * calls, so the test can inspect saved configurations and added alerts. Two reflection helpers
 * read private fields and run private parameterless methods; this is how the tests reach
 * SaveLicenseDetails, CheckAndAddAlertIfRequired and the dialog controls.
 */
extern alias PowerSave;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using PowerSave::Obvilix.Console.MMC;
using PowerSave::Obvilix.Console.MMC.Alerts;
using PowerSave::Obvilix.Console.MMC.PowerSaveConfigDlgs;
using Xunit;

namespace Obvilix.Tests.PowerSave
{
    public class LicenceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the resource manager is set up before
        /// every one.
        /// </summary>
        public LicenceTests()
        {
            PowerSaveResourceMgr.Initialize("Obvilix.Console.MMC.PowerSaveResources", typeof(Policy).Assembly);
        }

        /// <summary>
        /// Only non-public instance fields are searched. A wrong name yields a null FieldInfo and
        /// therefore a NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// The method is invoked with no arguments, so only parameterless non-public methods can be
        /// run.
        /// </summary>
        private static void Run(object owner, string method)
        {
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, null);
        }

        [Fact]
        public void ServerRunsOnTheEvaluationLicenceCountedFromTheInstallDateWhenTheKeyIsRefused()
        {
            // The install date the installer keeps encrypted, ten days ago at this version.
            DateTime installed = DateTime.Now.AddDays(-10);
            string encrypted;
            // The stored value is the install time in ticks and the assembly version joined by a
            // bar, encrypted the same way as the licence key below.
            Assert.True(MsiHelper.EncryptString(installed.Ticks + "|" + PowerSaveConstants.AssemblyVersion, out encrypted));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Classes\\{14DFA1D6-2BD1-462d-AAFE-315A2280DAF0}"))
            {
                // An empty value name writes the registry key's default value.
                key.SetValue("", encrypted);
            }
            PowerSaveLoadin loadin = new PowerSaveLoadin(CultureInfo.InvariantCulture, false);
            PowerSaveServerConfiguration configuration = (PowerSaveServerConfiguration)loadin.ServerConfiguration;
            MsiHelper.EncryptString("AAAAA-BBBBB-CCCCC-DDDDD", out encrypted);
            configuration.LicenseInfoDetails.Key = encrypted;
            PsHost server;
            ICoreServer owner = PsHost.Of<ICoreServer>(out server);
            // The server answers its Lock member with this LockId.
            server.Values["Lock"] = new LockId();
            typeof(Loadin).GetField("m_ownerServer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loadin, owner);

            // The key is refused, so the licence becomes an evaluation one: the key is cleared,
            // expiry is set 29 days after the install date read from the registry, and the
            // configuration is saved through the server.
            Run(loadin, "SaveLicenseDetails");

            LicenseInfo licence = configuration.LicenseInfoDetails;
            Assert.Equal((int)PowerSaveLicnseType.LicenseType_Eval, licence.Type);
            Assert.Equal("", licence.Key);
            Assert.Equal(installed.AddDays(29).Ticks, licence.ExpiryDate);
            // The configuration is the second argument of the first SaveConfiguration call.
            Assert.Same(configuration, server.CallsTo("SaveConfiguration")[0].Args[1]);
        }

        [Fact]
        public void EditLicenseDialogRefusesAKeyTheValidatorRejects()
        {
            using (EditLicenseDialog dialog = new EditLicenseDialog(false, 0))
            {
                ((TextBox)Field(dialog, "tbLicenseKey")).Text = "AAAAA-BBBBB-CCCCC-DDDDD";
                string shown = null;
                // The refusal box runs its own modal loop, so this WinForms timer still fires
                // every 200 ms while PerformClick waits, and it closes the box.
                Timer closer = new Timer { Interval = 200 };
                closer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        // The refusal's message box, captioned as the dialog.
                        if (form != dialog && form.Text == dialog.Text) { shown = form.Text; form.Close(); closer.Stop(); break; }
                    }
                };
                closer.Start();
                dialog.Show();

                ((Button)Field(dialog, "btnOk")).PerformClick();

                // The click leaves the dialog open with no result and no key.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Equal("", dialog.LicenseKey);
                Assert.NotNull(shown);
            }
        }

        [Fact]
        public void ExpiryAlertAndNotificationShowTheirCounts()
        {
            PowerSaveServerConfiguration configuration = new PowerSaveServerConfiguration(true);
            configuration.LicenseInfoDetails.Key = "key";
            configuration.LicenseInfoDetails.Type = (int)PowerSaveLicnseType.LicenseType_Subscription;
            // A subscription licence that expires in 30 days.
            configuration.LicenseInfoDetails.ExpiryDate = DateTime.Now.AddDays(30).Ticks;
            PsHost server, alerts;
            ICoreServer owner = PsHost.Of<ICoreServer>(out server);
            server.Values["AlertsManager"] = PsHost.Of<IAlertsManager>(out alerts);

            // The alert goes to the proxied alert manager; the test checks its type id and that
            // the product name appears in its description.
            Run(new AlertModelProductLicenseExpiryStatus(owner, configuration), "CheckAndAddAlertIfRequired");

            AlertInfo alert = (AlertInfo)alerts.CallsTo("AddAlert")[0].Args[0];
            Assert.Equal(2001, alert.ModelId.AlertTypeId);
            Assert.Equal(string.Format(PowerSaveResourceMgr.GetString("tag_am_ProductLicenseAboutExpireDetails"), "Obvilix Power Save Enterprise"), alert.Description);
            Assert.Contains("Obvilix Power Save Enterprise", alert.Description);

            using (ExpiryNotificationDlg dialog = new ExpiryNotificationDlg(""))
            {
                dialog.NumberOfExpiredWks = 3;
                dialog.NumberOfWksExpireWithin10Days = 2;
                // Only the expired and ten-day counts are set, so the five-day box stays empty
                // once the texts are built.
                dialog.SetLocalizedStrings();

                Assert.Contains("3 workstation(s) have expired", ((RichTextBox)Field(dialog, "rtb_ExpiredWks")).Text);
                Assert.Equal("", ((RichTextBox)Field(dialog, "rtb_WksExpireWithin5Days")).Text);
                Assert.Contains("2 workstation(s) expire within " + PowerSaveResourceMgr.GetString("tag_end_tenDays"),
                    ((RichTextBox)Field(dialog, "rtb_WksExpireWithin10Days")).Text);
            }
        }
    }
}
