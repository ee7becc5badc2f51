/*
 * Maps each name a caller can watch to the ServerConfig.xml settings whose change concerns it. The
 * aliases at the end reuse the values of earlier members, so DataStore == SqlConfig == 2, and
 * ToString of a shared value may give either name. Each alias repeats its target's attribute list,
 * so reading the attribute by either name gives the same settings.
 */
using System.Diagnostics.CodeAnalysis;
using Obvilix.Console.SDK;
using Obvilix.Core.Computer;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Each member's Watchable attribute lists setting names. Names such as DataStore and
    /// DefaultCertificate appear under several members, so one changed setting can match more than
    /// one member.
    /// </summary>
    public enum EWatchableServerProperties
    {
        [Watchable("EnabledNamedPipeConnections")]
        EnableNetNamedPipeBinding,

        [Watchable("EnableCoreStatusService", "CoreStatusWebPageURL", "EnableCoreStatusWebPage")]
        EnableCoreStatusService,

        [Watchable("DataStore")]
        SqlConfig,

        [Watchable("WebConsole")]
        WebConsole,

        /// <summary>
        /// A change to any of these eleven settings matches this member as well as any narrower
        /// member for that setting. For example, Alerts matches both here and AlertsConfig.
        /// </summary>
        [Watchable("WebConsole", "DataStore", "TaskProcessor", "SoapComm", "DefaultCertificate", "Alerts", "LogEventsExpiry", "WorkstationCommunication", "WorkstationNotifications", "CoreActions", "SmtpServer")]
        CoreConfiguration,

        [Watchable("MachineId")]
        ServerId,

        [Watchable("DefaultCertificate")]
        CertificateConfiguration,

        [Watchable("ServicePortNumber")]
        ServicePortNumber,

        [Watchable("DataStore", "ServiceConfig", "ServicePortNumber", "DefaultCertificate")]
        ServiceConfiguration,

        [Watchable("Alerts")]
        AlertsConfig,

        [Watchable("SmtpServer")]
        SmtpServerConfig,

        /// <summary>
        /// The last implicit value is 11, so a new member appended after it gets 12.
        /// </summary>
        [Watchable("ServiceConfig")]
        ServerServices,

        // Other spellings callers use for the members above.
        [Watchable("EnabledNamedPipeConnections")]
        ENamedPipesEnabled = EnableNetNamedPipeBinding,

        [Watchable("EnableCoreStatusService", "CoreStatusWebPageURL", "EnableCoreStatusWebPage")]
        ECoreStatusServerEnabled = EnableCoreStatusService,

        [Watchable("DataStore")]
        DataStore = SqlConfig,

        [Watchable("WebConsole")]
        EWAPIAndWOLWebEnabled = WebConsole,

        [Watchable("DefaultCertificate")]
        DefaultCertificate = CertificateConfiguration,

        [Watchable("ServicePortNumber")]
        EServicePortNumber = ServicePortNumber,

        [Watchable("DataStore", "ServiceConfig", "ServicePortNumber", "DefaultCertificate")]
        ECoreServiceReset = ServiceConfiguration,

        /// <summary>
        /// A member added after this alias without an explicit value would get 10, the same value
        /// as SmtpServerConfig.
        /// </summary>
        [Watchable("Alerts")]
        Alerts = AlertsConfig,
    }

    /// <summary>
    /// Takes no arguments, so a handler is not told which setting changed.
    /// </summary>
    public delegate void ServerConfigReloadHanlder();
}
