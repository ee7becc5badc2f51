namespace Obvilix.Server.Common
{
    // Sections ServerConfig.xml keeps for the console's configuration pages; the server reads
    // none of their settings itself.

    public class SynchronousCoreActionsConfig : ServerConfigXmlBase
    {
    }

    public class WorkstationNotificationsConfig : ServerConfigXmlBase
    {
    }

    public class UpdateWindowsConfig : ServerConfigXmlBase
    {
    }

    public class SmtpServerConfig : ServerConfigXmlBase
    {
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
