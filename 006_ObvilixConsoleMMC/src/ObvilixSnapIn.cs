using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The snap-in MMC creates first: it creates the console host over a window of its own, loads
    /// the console's loadins, connects a client to the server named by ServerName ("host:port")
    /// and reports a failed connection in a message box.
    /// </summary>
    public class ObvilixSnapIn : SnapIn
    {
        private Control m_Window;                                            // marshals calls onto the snap-in's thread

        public string ServerName { get; set; }

        public MultiServerConsole Host { get; private set; }

        public ConsoleServiceClient Client { get; private set; }

        protected override void OnInitialize()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            m_Window = new Control();
            m_Window.CreateControl();
            Host = new MultiServerConsole(m_Window);
            Host.LoadLoadins();

            Client = new ConsoleServiceClient(Host, ServerName);
            try
            {
                Host.Connect(Client, new CoreServiceConnectStatus());
            }
            catch (Exception e)
            {
                Host.ShowMessageBox(e.Message, ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
