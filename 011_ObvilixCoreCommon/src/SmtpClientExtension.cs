/*
 * Extension helpers for SmtpClient: cloning a client through reflection, deep-copying an object
 * through binary serialization, and sending a message. SendEmail sends through System.Web.Mail
 * when the port is 465, configuring it with CDO fields, and through SmtpClient.Send or SendAsync
 * on any other port. An asynchronous port-465 send runs on a new thread that logs and swallows its
 * errors. The System.Web.Mail path writes each attachment to its own temporary directory and
 * deletes those directories afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace Obvilix.Core.Common
{
    public static class SmtpClientExtension
    {
        /// <summary>
        /// Copies every public writable instance property onto a new client. Collection-typed
        /// properties that are neither arrays nor dictionaries are deep-copied; every other
        /// property, dictionaries and arrays included, is assigned by reference.
        /// </summary>
        public static SmtpClient CreateClone(this SmtpClient smtpClient)
        {
            SmtpClient smtpClientCopy = new SmtpClient();

            BindingFlags findFlags = BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public;
            foreach (PropertyInfo property in smtpClient.GetType().GetProperties(findFlags))
            {
                // The CanWrite check is what skips read-only properties.
                if (!property.CanWrite)
                {
                    continue;
                }

                bool bDeepCopy = false;
                // The IDictionary test must come first because IDictionary also implements
                // ICollection. If the order were reversed, dictionaries would fall into the
                // deep-copy branch.
                if (property.PropertyType.GetInterface(typeof(IDictionary).FullName) != null)
                {
                    bDeepCopy = false; // not supported now
                }
                else if (property.PropertyType.GetInterface(typeof(ICollection).FullName) != null && !property.PropertyType.IsArray)
                {
                    bDeepCopy = true; // supported
                }

                if (bDeepCopy)
                {
                    // DeepCopyObject needs the collection's runtime type to be serializable,
                    // otherwise the BinaryFormatter throws here.
                    ICollection propertyClone = DeepCopyObject((ICollection)property.GetValue(smtpClient, null));
                    property.SetValue(smtpClientCopy, propertyClone, null);
                }
                else
                {
                    property.SetValue(smtpClientCopy, property.GetValue(smtpClient, null), null);
                }
            }

            return smtpClientCopy;
        }
        /// <summary>
        /// Serializes the object graph into memory and reads it back as a new instance. Every type
        /// in the graph must be marked serializable.
        /// </summary>
        public static T DeepCopyObject<T>(T obj)
        {
            T objectCopy = default(T);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, obj);

                // The stream must be rewound, otherwise Deserialize would start reading at the end
                // of what was just written.
                memoryStream.Position = 0;
                objectCopy = (T)binaryFormatter.Deserialize(memoryStream);
            }

            return objectCopy;
        }
        
        /// <summary>
        /// Port 465 goes through System.Web.Mail, and every other port goes through SmtpClient.
        /// Synchronous sends on either path let exceptions reach the caller, while asynchronous
        /// sends do not.
        /// </summary>
        public static void SendEmail(this SmtpClient smtpClient, MailMessage mailMessage, Boolean sendSync = true)
        {
            if (smtpClient.Port == 465)
            {
                // Implemented by using web mail
                if (sendSync)
                {
                    SendMailUsingWebMail(smtpClient, mailMessage);
                }
				else
				{
                    // A Thread is a foreground thread unless IsBackground is set, so a pending
                    // send keeps the process alive until it finishes.
                    Thread sendMailThread = new Thread(new ParameterizedThreadStart(SendMailUsingWebMailThreadProc));
                    MailInfo mailInfo = new MailInfo();
                    mailInfo.SmtpClient = smtpClient;
                    mailInfo.MailMessage = mailMessage;
                    sendMailThread.Start(mailInfo);
				}
            }
			else
			{
				// Implemented by using SmtpClient
				if (sendSync)
				{
                    smtpClient.Send(mailMessage);
				}
				else
				{
                    // The subject is passed as the user token, and completion is reported only
                    // through the client's SendCompleted event. Starting another send on the same
                    // client while this one is pending throws.
                    smtpClient.SendAsync(mailMessage, mailMessage.Subject);
				}
			}
        }

        /// <summary>
        /// Bundles the client and the message into the single object that ParameterizedThreadStart
        /// can pass.
        /// </summary>
        class MailInfo
        {
            public SmtpClient SmtpClient;
            public MailMessage MailMessage;
        }
        /// <summary>
        /// An argument that is not a MailInfo is ignored. Errors go to Trace.TraceError and are not
        /// rethrown, so the original caller never learns that the send failed.
        /// </summary>
        private static void SendMailUsingWebMailThreadProc(object obj)
        {
            MailInfo mailInfo = obj as MailInfo;

            if (mailInfo != null)
            {
                try
                {
                    SendMailUsingWebMail(mailInfo.SmtpClient, mailInfo.MailMessage);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Maps host, port, credentials and SSL onto CDO configuration fields of a System.Web.Mail
        /// message, then copies the sender, recipients, subject, body and attachments onto it.
        /// </summary>
        private static void SendMailUsingWebMail(this SmtpClient smtpClient, MailMessage mailMessage)
        {
            int cdoSendUsingPort = 2;
            int cdoBasic = 1;

            NetworkCredential smptServerCredential = smtpClient.Credentials as NetworkCredential;

            System.Web.Mail.MailMessage webMailMessage = new System.Web.Mail.MailMessage();
            webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", smtpClient.Host);
            webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", smtpClient.Port);
            webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", cdoSendUsingPort);
            // The authentication fields are added only when the client holds a NetworkCredential;
            // otherwise the message is sent without SMTP authentication.
            if (smptServerCredential != null)
            {
                webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", cdoBasic);
                webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", smptServerCredential.UserName);
                webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", smptServerCredential.Password);
            }
            webMailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", smtpClient.EnableSsl);

            // Only the sender's bare address is copied, so the display name set by EmailManager is
            // not used here.
            webMailMessage.From = mailMessage.From.Address;
            StringBuilder toAddressesStringBuilder = new StringBuilder();
            // The recipients are joined with ';' between entries and none after the last. For
            // example, three recipients give two separators, each entry being the MailAddress
            // string form.
            for (int i = 0; i < mailMessage.To.Count; i++)
            {
                toAddressesStringBuilder.Append(mailMessage.To[i]);

                if (i != mailMessage.To.Count - 1)
                {
                    toAddressesStringBuilder.Append(";");
                }
            }
            webMailMessage.To = toAddressesStringBuilder.ToString();
            webMailMessage.Subject = mailMessage.Subject;
            webMailMessage.BodyFormat = mailMessage.IsBodyHtml ? System.Web.Mail.MailFormat.Html : System.Web.Mail.MailFormat.Text;
            webMailMessage.Body = mailMessage.Body;

            // The list records every directory created, so the finally block can remove them even
            // when writing an attachment or sending fails.
            ArrayList attachmentDirectories = new ArrayList();
            try
            {
                if (mailMessage.Attachments != null)
                {
                    foreach (Attachment attachment in mailMessage.Attachments)
                    {
                        // A fresh GUID-named directory is made for each attachment, so two
                        // attachments with the same file name do not overwrite each other.
                        // GetFileName strips any path from the attachment's name.
                        string attachmentDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(attachmentDirectory);
                        attachmentDirectories.Add(attachmentDirectory);
                        string attachmentPath = Path.Combine(attachmentDirectory, Path.GetFileName(attachment.Name));
                        using (FileStream fileStream = File.Create(attachmentPath))
                        {
                            // The attachment's content stream is copied from its current position
                            // into the temporary file that System.Web.Mail attaches by path.
                            attachment.ContentStream.CopyTo(fileStream);
                        }
                        webMailMessage.Attachments.Add(new System.Web.Mail.MailAttachment(attachmentPath));
                    }
                }

                // SmtpServer is a static, process-wide setting, so concurrent sends on different
                // threads all write to the same value.
                System.Web.Mail.SmtpMail.SmtpServer = smtpClient.Host;
                System.Web.Mail.SmtpMail.Send(webMailMessage);
            }
            finally
            {
                foreach (string attachmentDirectory in attachmentDirectories)
                {
                    // The recursive delete also removes the temporary attachment file inside each
                    // directory.
                    Directory.Delete(attachmentDirectory, true);
                }
            }
        }
    }
}
