using System;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// The server configuration of the core loadin as CoreConfig.svc hands it to consoles. The
    /// server fills it from ServerConfig.xml and writes a changed one back there.
    /// </summary>
    [Serializable]
    public class CoreConfiguration : ServerLoadinConfiguration
    {
        public CoreConfiguration()
            : base(new Tracing("CoreCommon", "CoreConfiguration"), ObvilixCoreConstants.CoreLoadinProductId)
        {
            Certificate = new CertificateConfiguration();
            DataStore = new SqlConfiguration();
            WebConsole = new WebConsoleConfiguration();
            Alerts = new AlertsConfiguration();
            SmtpServer = new SmtpServerConfiguration();
            CoreEtl = new CoreEtlConfiguration();
            CoreAlertsConfig = new CoreAlertsConfiguration();
            ServerHostName = Environment.MachineName;
        }

        /// <summary>
        /// The machine the configuration was made on: the server's, for the one CoreConfig.svc hands out.
        /// </summary>
        public string ServerHostName { get; set; }

        public CertificateConfiguration Certificate { get; set; }
        public SqlConfiguration DataStore { get; set; }
        public WebConsoleConfiguration WebConsole { get; set; }
        public AlertsConfiguration Alerts { get; set; }
        public SmtpServerConfiguration SmtpServer { get; set; }
        public CoreEtlConfiguration CoreEtl { get; set; }
        public CoreAlertsConfiguration CoreAlertsConfig { get; set; }
        public ServerActionsFlags AllowedServerActions { get; set; }
        public int MaxWaitTimeForWorkstationWakeup { get; set; }
        public bool WakeupActionWaitsForPing { get; set; }

        /// <summary>
        /// Core actions always run on the core server; the actions of other loadins only when the
        /// settings allow actions on every type of workstation.
        /// </summary>
        public bool AllowOnCoreServer(ActionInfo actionInfo, Tracing tracer)
        {
            if (actionInfo.ActionId.ProductId == ObvilixCoreConstants.CoreLoadinProductId)
            {
                return true;
            }

            bool allowed = (AllowedServerActions & ServerActionsFlags.AllowOnAllWorkstationTypesFlag) == ServerActionsFlags.AllowOnAllWorkstationTypesFlag;
            if (!allowed)
            {
                tracer.Trace("Action " + actionInfo.ActionId + " is not allowed on the core server");
            }
            return allowed;
        }
    }

    [Flags]
    public enum ServerActionsFlags
    {
        None = 0,
        AllowOnAllWorkstationTypesFlag = 1,
    }

    [Serializable]
    public class CertificateConfiguration : XmlSerializerBase
    {
        public string CertificateName { get; set; }
        public string CertificateThumbprint { get; set; }
    }

    [Serializable]
    public class WebConsoleConfiguration : XmlSerializerBase
    {
        public int PortNumber { get; set; }
        public bool WebWolEnabled { get; set; }
        public bool WakeupApiEnabled { get; set; }
        public bool ShowAllManagedWorkstations { get; set; }
    }

    [Serializable]
    public class AlertsConfiguration : XmlSerializerBase
    {
        public bool AlertsEnabled { get; set; }
        public int AlertsRDBExpiryDays { get; set; }
        public int AlertsODBExpiryDays { get; set; }
        public bool EnableAlertsEmailNotification { get; set; }
    }

    /// <summary>
    /// The SMTP server alert e-mails go through; the user name is also the sender's address.
    /// </summary>
    [Serializable]
    public class SmtpServerConfiguration : XmlSerializerBase
    {
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public bool EnableSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class CoreEtlConfiguration : XmlSerializerBase
    {
    }

    [Serializable]
    public class CoreAlertsConfiguration : XmlSerializerBase
    {
    }
}
