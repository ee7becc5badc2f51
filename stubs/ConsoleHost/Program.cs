// Stand-in for MMC hosting the snap-in: creates the Obvilix snap-in as MMC would, gives it the
// server named on the command line ("host:port") and runs it in a WinForms window.
using System;
using System.Windows.Forms;
using Obvilix.Console.MMC;

namespace ConsoleHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var window = new Form { Text = "Obvilix Console" };
            var snapIn = new ObvilixSnapIn { ServerName = args.Length > 0 ? args[0] : "localhost:7753" };
            window.Shown += (s, e) => snapIn.Initialize();
            Application.Run(window);
        }
    }
}
