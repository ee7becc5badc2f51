/*
 * Checks that EmailManager sends an alert over SMTP to a server on a free loopback port, with the
 * subject and the recipient in the message and the configured credential's user name in it as
 * well. ReceiveOneMail runs on a worker task and plays the server side of one SMTP session,
 * returning the message text that came after DATA.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Obvilix.Console.SDK;
using Obvilix.Core.Common;
using Xunit;

namespace Obvilix.Tests.Core
{
    public class AlertsTests
    {
        /// <summary>
        /// A one-message SMTP server: returns what the client sent after DATA.
        /// </summary>
        static string ReceiveOneMail(TcpListener listener)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends each reply at once so the client
                // never waits on buffered output.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var data = new StringBuilder();
                bool inData = false;
                writer.WriteLine("220 localhost");
                string line;
                // Commands other than DATA and QUIT get a 250 reply, EHLO included, so no
                // extensions and no authentication are advertised and the client goes straight on
                // to sending.
                while ((line = reader.ReadLine()) != null)
                {
                    if (inData)
                    {
                        // A line holding only "." ends the message; it is answered with 250 and
                        // not added to the data, while every other line is kept exactly as
                        // received.
                        inData = line != ".";
                        if (inData) data.AppendLine(line); else writer.WriteLine("250 OK");
                    }
                    else if (line.StartsWith("DATA")) { writer.WriteLine("354 go on"); inData = true; }
                    else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine(line.StartsWith("EHLO") ? "250 localhost" : "250 OK");
                }
                return data.ToString();
            }
        }

        [Fact]
        public void AlertEmailGoesToTheSmtpServerAsTheConfiguredSender()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The accept loop has to run on another task because the send below runs on this
                // thread.
                Task<string> received = System.Threading.Tasks.Task.Run(() => ReceiveOneMail(listener));
                var emailManager = new EmailManager();
                emailManager.ConfigureSmtpServerInfo(new SmtpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port)
                {
                    Credentials = new NetworkCredential("core@example.com", "secret")
                });

                EmailMessage message = emailManager.CreateEmailMessage();
                message.Subject = "Agent is outdated";
                message.Body = "Computers: WKS1";
                EmailRecipient recipient = emailManager.CreateEmailRecipient();
                recipient.RecipientAddress = "admin@example.com";
                message.Recipients = new[] { recipient };
                emailManager.SendEmailMessage(message, SendMethod.Smtp);

                // The wait is capped at 10 seconds, so a send that never completes the session
                // fails the test instead of hanging it.
                Assert.True(received.Wait(10000));
                Assert.Contains("Subject: Agent is outdated", received.Result);
                Assert.Contains("admin@example.com", received.Result);
                // This passes only if the configured account's user name appears somewhere in the
                // received message.
                Assert.Contains("core@example.com", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
