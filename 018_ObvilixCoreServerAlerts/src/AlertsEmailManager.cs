/*
 * Builds an e-mail from an alert and its model and sends it over SMTP. EmailAlert looks up the
 * model's e-mail destinations, composes the subject and body, and queues the send on the thread
 * pool. A shared lock, m_sendLock, keeps sends one at a time and stops the SMTP client from being
 * replaced in the middle of a send. Initialize must be called before the first alert: it applies
 * the current SMTP settings and subscribes to later changes to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common;
using Obvilix.Core.Server.Alerts;
using Obvilix.Server.Common;

namespace Obvilix.Server.Alerts.Email
{
    /// <summary>
    /// E-mails an alert to the addresses its model lists for e-mail alerts, through the SMTP server
    /// of ServerConfig.xml. Messages go out one at a time on a pool thread, so adding an alert
    /// never waits for the SMTP server.
    /// </summary>
    internal class AlertsEmailManager : IDisposable
    {
        private static readonly Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        private readonly AlertsManager m_alertsManager;
        private readonly EmailManager m_emailManager;
        /// <summary>
        /// Shared by Send and OnSmtpServerConfigChanged, so configuration changes and sends never
        /// overlap.
        /// </summary>
        private readonly object m_sendLock;

        public AlertsEmailManager(AlertsManager alertsManager)
        {
            m_alertsManager = alertsManager;
            m_emailManager = new EmailManager();
            m_sendLock = new object();
        }

        public void Initialize()
        {
            // Applies the current settings once, before subscribing, so the manager is configured
            // even if the settings never change.
            OnSmtpServerConfigChanged(null, null);
            ServerConfig.Subscribe(EWatchableServerProperties.SmtpServerConfig, OnSmtpServerConfigChanged);
        }

        public void Dispose()
        {
            // Removes only the subscription; the e-mail manager itself is left as it is.
            ServerConfig.Unsubscribe(EWatchableServerProperties.SmtpServerConfig, OnSmtpServerConfigChanged);
        }

        public void EmailAlert(Alert alert)
        {
            AlertModel model = m_alertsManager.GetAlertModelById(alert.Info.ModelId);
            IList<string> destinations;
            // A missing model, a missing behaviour, no e-mail action or an empty address list all
            // end in a trace and no message.
            if (model == null || model.AlertBehaviour == null
                || !model.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.emailAlerts, out destinations)
                || destinations.Count == 0)
            {
                g_tracer.Trace("No e-mail destinations for alert " + alert.Id);
                return;
            }

            var body = new StringBuilder();
            body.AppendLine(alert.Info.Description);
            body.AppendLine();
            body.AppendLine("Severity: " + model.Severity);
            body.AppendLine("Time: " + alert.DateTime);
            // Lists the names of all machines tied to the alert, separated by commas.
            body.AppendLine("Computers: " + string.Join(", ", m_alertsManager.GetAlertMachineNames(alert.Id)));

            EmailMessage message = m_emailManager.CreateEmailMessage();
            message.Subject = model.ShortName;
            message.Body = body.ToString();
            message.Recipients = destinations.Select(address =>
            {
                EmailRecipient recipient = m_emailManager.CreateEmailRecipient();
                recipient.RecipientAddress = address;
                return recipient;
            }).ToArray();

            // The message is fully built before it is queued, so the pool thread only sends it.
            ThreadPool.QueueUserWorkItem(state => Send(message));
        }

        private void Send(EmailMessage message)
        {
            lock (m_sendLock)
            {
                try
                {
                    m_emailManager.SendEmailMessage(message, SendMethod.Smtp);
                }
                catch (Exception e)
                {
                    // The exception is traced and not rethrown. An unhandled exception on a
                    // thread-pool thread would end the process.
                    g_tracer.Warning("Failed to e-mail the alert '" + message.Subject + "'", e);
                }
            }
        }

        /// <summary>
        /// With no SMTP host configured the e-mail manager has no client and refuses to send.
        /// </summary>
        private void OnSmtpServerConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            SmtpServerConfig smtp = ServerConfig.Instance.SmtpServer;
            SmtpClient client = null;
            // An empty host name leaves client null, which ConfigureSmtpServerInfo then receives.
            if (!string.IsNullOrEmpty(smtp.HostName))
            {
                client = new SmtpClient(smtp.HostName, smtp.PortNumber)
                {
                    EnableSsl = smtp.EnableSsl,
                    Credentials = new NetworkCredential(smtp.UserName, smtp.Password)
                };
            }

            lock (m_sendLock)
            {
                m_emailManager.ConfigureSmtpServerInfo(client);
            }
        }
    }
}
