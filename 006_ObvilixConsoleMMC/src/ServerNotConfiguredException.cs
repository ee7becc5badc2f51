/*
 * Exception whose message explains why a server cannot be used, chosen from the server's reported
 * CoreStatus. The text is built once in the constructor and returned by the overridden Message, so
 * the base Exception message is never set.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    public class ServerNotConfiguredException : Exception
    {
        private string m_message;
        public ServerNotConfiguredException(string remoteHost, CoreStatus coreStatus, string defaultMessageTag)
        {
            m_message = CreateMessage(remoteHost, coreStatus, defaultMessageTag);
        }
        public override string Message
        {
            get
            {
                return m_message;
            }
        }

        /// <summary>
        /// Starts from the caller's resource tag formatted with the host. A null coreStatus, or a
        /// status that passes every check, keeps that default.
        /// </summary>
        private string CreateMessage(string remoteHost, CoreStatus coreStatus, string defaultMessageTag)
        {
            string message = string.Format(ConsoleResourceMgr.GetString(defaultMessageTag), remoteHost);
            if (coreStatus != null)
            {

                // Only the first failing check sets the message, in this order: certificate,
                // database connection, SQL Server state, the enterprise, membership and reporting
                // databases, database version, then server id. With both the enterprise and
                // membership databases unconfigured, only the enterprise text appears.
                if (false == coreStatus.IsCertificateInitialized)
                {
                    // if the server certificate is not yet configured, there's no need to check for other server configurations, since
                    // we need the certificate in order to talk to the server
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerCertificateNotConfigured"), remoteHost);
                }
                else if (false == coreStatus.IsDatabaseConnectionConfigured)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerDatabaseConnectionNotConfigured"), remoteHost);
                }
                else if (coreStatus.SqlServerStatus == ESqlServerStatus.SqlServerStatusNotCheckedYet)
                {
                    // This text takes no host and is not passed through Format.
                    message = ConsoleResourceMgr.GetString("tag_sncex_SqlServerNotCheckedYet");
                }
                else if (coreStatus.SqlServerStatus == ESqlServerStatus.SqlServerStatusNotRunning)
                {
                    // Names the host reported in the status, not remoteHost.
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_SqlServerNotRunning"), coreStatus.HostName);
                }
                else if (coreStatus.EnterpriceDatabaseStatus != EDatabaseStatus.EDatabaseConfigured)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerEnterpriseDBNotConfigured"), remoteHost);
                }
                else if (coreStatus.MembershipDatabaseStatus != EDatabaseStatus.EDatabaseConfigured)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerMembershipDBNotConfigured"), remoteHost);
                }
                else if (coreStatus.ReportingDatabaseStatus != EDatabaseStatus.EDatabaseConfigured)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerReportingDBNotConfigured"), remoteHost);
                }
                else if (coreStatus.CoreDatabaseVersion == EDatabaseVersion.EDatabaseOlderThanRequired)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerDatabaseVersionOlderThanServer"), remoteHost);
                }
                else if (coreStatus.CoreDatabaseVersion == EDatabaseVersion.EDatabaseNewerThanRequired)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerDatabaseVersionNewerThanServer"), remoteHost);
                }
                else if (coreStatus.CoreDatabaseVersion != EDatabaseVersion.EDatabaseEqualsToRequired)
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerDatabaseVersionMismatch"), remoteHost);
                }
                else if (coreStatus.ServerId.Equals(Guid.Empty))
                {
                    message = string.Format(ConsoleResourceMgr.GetString("tag_sncex_InvalidServerId"), remoteHost);
                }
            }
            return message;
        }
    }
}
