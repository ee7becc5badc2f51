using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// An invisible window whose message loop receives the system's time changes; the alert
    /// models' daily checks are then rescheduled against the new clock.
    /// </summary>
    internal class HiddenForm : Form
    {
        private AlertModelManager m_alertModelManager;

        public HiddenForm(AlertModelManager alertModelManager)
        {
            m_alertModelManager = alertModelManager;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Minimized;
            Opacity = 0;
            SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        protected override void SetVisibleCore(bool value)
        {
            // Creates the window handle without ever showing it.
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            base.SetVisibleCore(false);
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            m_alertModelManager.ResubscribeToAlerts();
        }

        protected override void Dispose(bool disposing)
        {
            SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
            base.Dispose(disposing);
        }
    }
}
