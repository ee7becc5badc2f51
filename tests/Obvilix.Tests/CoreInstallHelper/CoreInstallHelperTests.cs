/*
 * Runs the install helper's own entry point on an STA thread and checks that, without a network,
 * its setup window shows a download status and an error box titled "Core Setup Error". A WinForms
 * timer on that thread polls the open forms every 200 ms. Once both the setup window and the error
 * box are up, it reads the status label, closes the box and stops.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Obvilix.Tests.CoreInstallHelper
{
    public class CoreInstallHelperTests
    {
        [Fact]
        public void WithoutNetworkTheDownloadFailureIsShownAndTheWindowCloses()
        {
            string status = null;
            string error = null;
            // Main runs its message loop on this thread, so the timer created on the same thread
            // ticks inside that loop.
            var ui = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, args) =>
                {
                    var forms = Application.OpenForms.Cast<Form>().ToList();
                    var setup = forms.FirstOrDefault(form => form is global::CoreInstallHelper.CoreInstallHelper);
                    var messageBox = forms.FirstOrDefault(form => form.Text == "Core Setup Error");
                    if (setup != null && messageBox != null)
                    {
                        status = setup.Controls["lblStatus"].Text;
                        error = messageBox.Text;
                        messageBox.Close();
                        timer.Stop();
                    }
                };
                timer.Start();
                // The program's own Main: it shows the setup window, whose worker downloads SQL Server Express.
                typeof(global::CoreInstallHelper.CoreInstallHelper).Assembly.EntryPoint.Invoke(null, null);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // Join waits at most 60 seconds; false means the program's Main never returned.
            Assert.True(ui.Join(60000), "the setup window did not close");
            Assert.StartsWith("Downloading SQL Server", status);
            Assert.Equal("Core Setup Error", error);
        }
    }
}
