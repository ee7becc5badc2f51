using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Server.Common
{
    // Sections ServerConfig.xml keeps for the console's configuration pages (CoreConfig.svc hands
    // them out as the core configuration); of these the server itself reads only the SMTP server.

    public class SynchronousCoreActionsConfig : ServerConfigXmlBase
    {
        public ServerActionsFlags AllowedServerActions { get; set; }
        public int MaxWaitTimeForWorkstationWakeup { get; set; }
        public bool WakeupActionWaitsForPing { get; set; }
    }

    public class WorkstationNotificationsConfig : ServerConfigXmlBase
    {
    }

    public class UpdateWindowsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// The SMTP server alert e-mails are sent through; UserName is the sender's address.
    /// </summary>
    public class SmtpServerConfig : ServerConfigXmlBase
    {
        public SmtpServerConfig()
        {
            PortNumber = 25;
        }

        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public bool EnableSsl { get; set; }
        public string UserName { get; set; }

        [NoEvaluate]
        public string EncryptedPassword { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string Password
        {
            get { return string.IsNullOrEmpty(EncryptedPassword) ? string.Empty : Decrypt(System.Convert.FromBase64String(EncryptedPassword)); }
            set { EncryptedPassword = System.Convert.ToBase64String(Encrypt(value ?? string.Empty)); }
        }
    }

    public class CoreEtlConfig : ServerConfigXmlBase
    {
    }

    public class CoreStatusColumnConfiguration : ServerConfigXmlBase
    {
    }

    public class CoreAlertsConfig : ServerConfigXmlBase
    {
    }
}
