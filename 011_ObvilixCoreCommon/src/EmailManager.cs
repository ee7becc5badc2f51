/*
 * Builds email messages and delivers them in one of two ways: it starts an external report program
 * with a command line (Mapi), or it sends through a configured SmtpClient (Smtp).
 * ConfigureSmtpServerInfo must run before any SMTP send, because SendEmailThroughSmtp throws when
 * no client is stored. The Create methods return the concrete message, recipient and attachment
 * types from this library. Both delivery paths check each recipient address with the same regex
 * and stop at the first bad one. The sender address is taken from the user name of the client's
 * NetworkCredential.
 */
using System;
using System.Net;
using System.Net.Mail;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obvilix.Core.Common
{
    public class EmailManager : IEmailManager
    {
        private SmtpClient m_smtpClient;
        private Tracing m_tracer = new Tracing("CoreCommon", "EmailManager");
        private EEmailClientStatus m_emailClientStatus;
        private readonly string EmailAddressFormat = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";


        /// <summary>
        /// Stores the given client reference, so every later SMTP send uses its host, port,
        /// credentials and SSL setting, and marks the status Available.
        /// </summary>
        public void ConfigureSmtpServerInfo(SmtpClient smtpClient)
        {
            m_smtpClient = smtpClient;
            m_emailClientStatus = EEmailClientStatus.Available;
        }
        public EEmailClientStatus GetEmailClientStatus()
        {
            return m_emailClientStatus;
        }
		public EmailMessage CreateEmailMessage()
        {
            return new EmailMessageImpl();
        }

        public EmailRecipient CreateEmailRecipient()
        {
            return new EmailRecipientImpl();
        }

        public EmailAttachment CreateEmailAttachment()
        {
            return new EmailAttachmentImpl ();
        }

        /// <summary>
        /// Only the Smtp case sends anything; it passes false so that SendEmail does not block.
        /// Mapi and OutlookPlugin throw, and any other SendMethod value does nothing.
        /// </summary>
        public void SendEmailMessageAsync(EmailMessage message, SendMethod sendMethod)
        {
            switch (sendMethod)
            {
                case SendMethod.Mapi:
                    throw new NotImplementedException("You can send asynchronous emails through SMTP only.");

                case SendMethod.OutlookPlugin:
                    throw new NotImplementedException("You can send asynchronous emails through SMTP only.");

                case SendMethod.Smtp:
                    SendEmailThroughSmtp(message, false);
                    break;
            }
        }
        /// <summary>
        /// This is the blocking variant, except on the Mapi path. There Process.Start returns once
        /// the program is launched, so no delivery result comes back to the caller.
        /// </summary>
        public void SendEmailMessage(EmailMessage message, SendMethod sendMethod)
        {
            switch (sendMethod)
            {
                case SendMethod.Mapi:

                    // The executable is looked for in the current execution directory, and the
                    // 64-bit build is chosen on a 64-bit OS.
                    string emailReportFileName = ConsoleConstants.CurrentExecutionDir() +
                                                 (ConsoleConstants.Is64BitOS ? @"\EmailReport64.exe" : @"\EmailReport.exe");
                    // Recipient validation happens inside CreateCommandline, so an invalid address
                    // throws here before any process starts.
                    string arguments = CreateCommandline(message);
                    Process.Start(emailReportFileName, arguments);

                    break;

                case SendMethod.OutlookPlugin:
                    throw new NotImplementedException();

                case SendMethod.Smtp:
                    SendEmailThroughSmtp(message);
                    break;
            }
        }
        /// <summary>
        /// Check the validation of recipient email address
        /// </summary>
        /// <param name="recipient"></param>
        /// <returns></returns>
        private bool ValidateRecipient(EmailRecipient recipient)
        {
            // This method never returns false: it throws for a null recipient and for an empty or
            // non-matching address, so the callers' if-checks always pass.
            if (recipient == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_NullRecipientsFound"));
            }

            Regex regex = new Regex(EmailAddressFormat);
            if (String.IsNullOrEmpty(recipient.RecipientAddress) || !regex.IsMatch(recipient.RecipientAddress))
            {
                throw new Exception(string.Format(ConsoleResourceMgr.GetString("tag_em_InvalidEmailFormat"), recipient.RecipientAddress));
            }

            return true;
        }
        /// <summary>
        /// Create command line arguments for external email client program
        /// When this method gets called, there is no guarantee that all recipients will succeed to get command line arguments because
        /// email address validation gets done inside this method.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string CreateCommandline(EmailMessage message)
        {
            StringBuilder commandLineArgsBuilder = new StringBuilder();

            // 1. Add subject
            if (!String.IsNullOrEmpty(message.Subject))
            {
                commandLineArgsBuilder.Append("/s=");
                commandLineArgsBuilder.Append(message.Subject);
            }

            // 2. Add recipients
            if (message.Recipients != null && message.Recipients.Length > 0)
            {
                commandLineArgsBuilder.Append("/r=");
                foreach (EmailRecipient recipient in message.Recipients)
                {
                    // The first invalid recipient throws and aborts the whole command line.
                    ValidateRecipient(recipient);
					
                    commandLineArgsBuilder.Append(recipient.ToString());
                    commandLineArgsBuilder.Append(";");
                }
                // This drops the trailing ';'. It is safe because the Length > 0 check guarantees
                // the loop appended at least once.
                commandLineArgsBuilder.Remove(commandLineArgsBuilder.Length - 1, 1);
            }

            // 3. Add attachments
            if (message.Attachments != null && message.Attachments.Length > 0)
            {
                commandLineArgsBuilder.Append("/a=");
                foreach (EmailAttachment attachment in message.Attachments)
                {
                    commandLineArgsBuilder.Append(attachment.FilePath);
                    commandLineArgsBuilder.Append(";");
                }
                // This trims the trailing ';' after the last attachment path. The paths themselves
                // are appended without any check.
                commandLineArgsBuilder.Remove(commandLineArgsBuilder.Length - 1, 1);
            }

            // 4. Add body
            if (!String.IsNullOrEmpty(message.Body))
            {
                commandLineArgsBuilder.Append("/b=");
                commandLineArgsBuilder.Append(message.Body);
            }

            return commandLineArgsBuilder.ToString();
        }
        /// <summary>
        /// SendEmailMessage passes true by default and SendEmailMessageAsync passes false. Every
        /// failure is rethrown, so the method only ever returns true.
        /// </summary>
        private bool SendEmailThroughSmtp(EmailMessage message, Boolean bSendSync = true)
        {
            bool bSuccess = false;

            MailMessage mailMessage = new MailMessage();

            if (m_smtpClient == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_SMTPServerNotConfigured"));
            }
            if (message == null)
            {
                throw new Exception(ConsoleResourceMgr.GetString("tag_em_NullEmailMessage"));
            }

            // The fallback subject is used both in the message and in the trace lines below.
            string subject  = String.IsNullOrEmpty(message.Subject) ? "Unknown Subject" : message.Subject;

            try
            {
                // Only a NetworkCredential is accepted, because its user name doubles as the
                // sender address.
                NetworkCredential smptServerCredential = m_smtpClient.Credentials as NetworkCredential;
                if (smptServerCredential == null)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_InvalidCredentialsForSMTPServer"));
                }
                string senderEmailAddress = smptServerCredential.UserName;

                // Wrapping the sender in a recipient object runs it through the same regex as real
                // recipients.
                EmailRecipient emailRecipient = this.CreateEmailRecipient(); // to check the validation of sender email address
                emailRecipient.RecipientAddress = senderEmailAddress;
                ValidateRecipient(emailRecipient);

                // Use email address part before '@' as display name, if it's required, change it
                String senderDisplayName = senderEmailAddress.Substring(0, senderEmailAddress.IndexOf('@'));
                mailMessage.From = new MailAddress(senderEmailAddress, senderDisplayName);

                // A null array throws, but an empty array passes and leaves To empty.
                if (message.Recipients == null)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_InvalidRecipientsFound"));
                }

                foreach (EmailRecipient recipient in message.Recipients)
                {
                    if (ValidateRecipient(recipient))
                    {
                        mailMessage.To.Add(new MailAddress(recipient.RecipientAddress, recipient.RecipientName));
                    }
                }

                mailMessage.Subject = subject;
                mailMessage.IsBodyHtml = false;
                mailMessage.BodyEncoding = Encoding.UTF8;
                mailMessage.Body = message.Body;

                if (message.Attachments != null)
                {
                    foreach (EmailAttachment attachment in message.Attachments)
                    {
                        // Each FilePath is opened as an Attachment from disk.
                        Attachment mailAttachment = new Attachment(attachment.FilePath);
                        mailMessage.Attachments.Add(mailAttachment);
                    }
                }

                // SendEmail chooses the transport from the client's port (465 versus any other
                // port).
                m_smtpClient.SendEmail(mailMessage, bSendSync);

                m_tracer.Trace(String.Format("Send email successfully with subject '{0}'", subject));
                bSuccess = true;
            }
            catch (SmtpException ex)
            {
                bSuccess = false;
                m_tracer.Warning(String.Format("Failed to send email with subject '{0}'", subject), ex);

                // A STARTTLS rejection is replaced by a localized message without the original
                // exception. An exception thrown from this catch is not caught by the general
                // catch below.
                if (ex.StatusCode == SmtpStatusCode.MustIssueStartTlsFirst)
                {
                    throw new Exception(ConsoleResourceMgr.GetString("tag_em_MustIssueStartTlsFirst"));
                }

                throw;
            }
            catch (Exception ex)
            {
                bSuccess = false;
                m_tracer.Warning(String.Format("Failed to send email with subject '{0}'", subject), ex);
                throw;
            }

            return bSuccess;
        }
    }
}
