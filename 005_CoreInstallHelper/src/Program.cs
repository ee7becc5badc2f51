/*
 * Runs the CoreInstallHelper form as the application's single-threaded main window.
 */
using System;
using System.Windows.Forms;

namespace CoreInstallHelper
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new CoreInstallHelper());
        }
    }
}
