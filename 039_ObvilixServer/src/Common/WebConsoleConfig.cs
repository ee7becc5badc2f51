namespace Obvilix.Server.Common
{
    /// <summary>
    /// The IIS site that holds the Wake-on-LAN web console and the WakeupApi web service.
    /// </summary>
    public class WebConsoleConfig : ServerConfigXmlBase
    {
        public WebConsoleConfig()
        {
            SiteName = ServerConstants.WebSiteName;
            WebWolConsole = new WebWolConsoleConfig();
            WakeupAPI = new WakeupApiConfig();
        }

        public string SiteName { get; set; }
        public WebWolConsoleConfig WebWolConsole { get; set; }
        public WakeupApiConfig WakeupAPI { get; set; }
    }

    /// <summary>
    /// The Wake-on-LAN web console; before version 4.0 this was the whole WebConsole setting.
    /// </summary>
    public class WebWolConsoleConfig : ServerConfigXmlBase
    {
        public WebWolConsoleConfig()
        {
            SiteName = ServerConstants.WebSiteName;
            PortNumber = 80;
            Enabled = false;
            Created = false;
            ShowAllManagedWorkstations = false;
        }

        public string SiteName { get; set; }
        public int PortNumber { get; set; }
        public bool Enabled { get; set; }
        public bool Created { get; set; }
        public bool ShowAllManagedWorkstations { get; set; }
    }

    public class WakeupApiConfig : ServerConfigXmlBase
    {
        public WakeupApiConfig()
        {
            Enabled = false;
        }

        public bool Enabled { get; set; }
    }
}
