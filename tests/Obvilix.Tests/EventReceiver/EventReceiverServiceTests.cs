/*
 * Drives the event receiver as a separate process and inspects its message queue. A posted event
 * and a posted status go into the queue, and the queue is saved to EventReceiverQueue.bin when the
 * service stops. It still holds both messages after a second start and stop, because the database
 * setting points at a port where no SQL Server answers. A second test checks that the event-list
 * parser gets past an extra element after an event. The nested Service class starts the host,
 * waits for the port to open and for SIGTERM to be caught, and on dispose sends SIGTERM and waits
 * for the lock file to disappear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiver;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.EventReceiver
{
    /// <summary>
    /// Builds the XML for one event and one status of a product. The settings tests use it too, to
    /// post messages to the receiver.
    /// </summary>
    static class Messages
    {
        public static string Event(WorkstationId wks, ProductId product)
        {
            return new ProductEvent(product, 7, "20240102030405.000000+000").ToXml(wks);
        }

        public static string Status(WorkstationId wks, ProductId product)
        {
            return new WorkstationStatus(wks, new List<StatusItem> { new StatusItem(product, "Version", StatusItemType._String, "1.0") }).ToXml();
        }
    }

    public class EventReceiverServiceTests : IDisposable
    {
        // The product's data folder, put back as this test found it.
        readonly DataFolder m_DataFolder = new DataFolder();

        public void Dispose()
        {
            m_DataFolder.Dispose();
        }

        static readonly string QueueFile = ServerConstants.ServerConfigPath + "EventReceiverQueue.bin";

        [Fact]
        public void ServiceQueuesAPostedEventAndStatusAndKeepsTheQueueAcrossStopAndStart()
        {
            int port = ServerConfig.Instance.SoapComm.EventReceiverPort;
            var wks = new WorkstationId(Guid.NewGuid());
            var product = new ProductId(Guid.NewGuid());
            SqlConfig old = ServerConfig.Instance.DataStore;
            // No SQL Server listens on port 1: the queue's writer fails at once and backs off.
            ServerConfig.Instance.DataStore = new SqlConfig { HostName = "127.0.0.1,1", InstanceName = string.Empty, UseSqlAuthentication = true, UserId = "sa", Password = "pw" };
            // The settings are saved to disk because the service reads them in its own process;
            // the finally block puts back and saves the old settings.
            ServerConfig.Save();
            // Deleting any earlier queue file means the saved queue holds only this test's two
            // messages.
            File.Delete(QueueFile);
            try
            {
                using (new Service(port))
                {
                    var factory = new ChannelFactory<IEventReceiverContract>(new BasicHttpBinding(), "http://localhost:" + port + "/ObvilixService/EventReceiver");
                    IEventReceiverContract receiver = factory.CreateChannel();
                    Assert.Equal(1, receiver.ReceiveEvents(Messages.Event(wks, product)));
                    Assert.Equal(1, receiver.ReceiveStatus(Messages.Status(wks, product)));
                    factory.Close();
                }
                // Disposing Service already waited for the stop to finish, so the file read here
                // is the one written on stop.
                AssertSavedQueue(wks, product);

                // The saved queue is loaded on start and saved again on stop.
                using (new Service(port))
                {
                }
                AssertSavedQueue(wks, product);
            }
            finally
            {
                ServerConfig.Instance.DataStore = old;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void AnotherElementAfterAnEventDoesNotStopTheEventListBeingRead()
        {
            var wks = new WorkstationId(Guid.NewGuid());
            var product = new ProductId(Guid.NewGuid());
            string events = Messages.Event(wks, product).Replace("</event>", "</event><note />");
            // The parse runs on a task with a 10-second limit, so a parser that keeps looping on
            // the extra element fails the test instead of hanging it.
            System.Threading.Tasks.Task<List<WorkstationMessage>> parse = System.Threading.Tasks.Task.Run(() => new WorkstationMessageParser().ParseLogEvents(events));
            Assert.True(parse.Wait(10000), "the event list was not read to its end");
            Assert.Equal(product, parse.Result.Single().EventMessage.EventId.ProductId);
        }

        static void AssertSavedQueue(WorkstationId wks, ProductId product)
        {
            // Messages come back in the order they were posted: the event first, then the status.
            WorkstationMessageQueue queue = WorkstationMessageQueue.Load(QueueFile);
            WorkstationMessage evt = queue.DequeueMessage();
            WorkstationMessage status = queue.DequeueMessage();
            Assert.True(queue.QueueEmpty());
            Assert.Equal(wks, evt.WorkstationId);
            Assert.Equal(product, evt.EventMessage.EventId.ProductId);
            Assert.Equal(wks, status.StatusMessage.WorkstationId);
            Assert.Equal("1.0", status.StatusMessage.StatusItems[0].Value);
        }

        /// <summary>
        /// The service started as its host would, by mono-service (see stubs/EventReceiverServiceStart),
        /// and stopped by SIGTERM.
        /// </summary>
        class Service : IDisposable
        {
            readonly string m_lockFile = Path.Combine(Path.GetTempPath(), "EventReceiverTest.lock");
            readonly Process m_process;

            public Service(int port)
            {
                // The lock file is passed to mono-service with -l, and Dispose takes its removal
                // as the sign of a finished stop; a stale copy is deleted first.
                File.Delete(m_lockFile);
                // --no-daemon keeps mono-service in the foreground, so m_process is the service
                // itself and its Id is valid for /proc and kill.
                m_process = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + m_lockFile + " EventReceiverServiceStart.exe")
                {
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    UseShellExecute = false,
                });
                Assert.True(SpinWait.SpinUntil(() => Listens(port), 30000), "the service did not open its port");
                // mono-service starts to catch SIGTERM just after OnStart has returned.
                Assert.True(SpinWait.SpinUntil(CatchesSigterm, 10000));
            }

            bool CatchesSigterm()
            {
                // SigCgt is a hexadecimal mask of the caught signals in which bit n-1 stands for
                // signal n. Bit 14 is therefore signal 15, SIGTERM. Substring(7) drops the
                // "SigCgt:" label.
                string caught = File.ReadAllLines("/proc/" + m_process.Id + "/status").First(line => line.StartsWith("SigCgt:"));
                return (Convert.ToUInt64(caught.Substring(7).Trim(), 16) & (1UL << 14)) != 0;
            }

            static bool Listens(int port)
            {
                try
                {
                    using (new TcpClient("localhost", port))
                        return true;
                }
                catch (SocketException)
                {
                    // SpinUntil calls this check again straight away, so the sleep spaces out the
                    // connect attempts.
                    Thread.Sleep(200);
                    return false;
                }
            }

            public void Dispose()
            {
                // kill is run as its own process to send SIGTERM; WaitForExit waits only for kill,
                // not for the service.
                Process.Start("kill", "-TERM " + m_process.Id).WaitForExit();
                // mono-service removes its lock file once OnStop has returned; the queue's writer
                // may still be waiting out its back-off, which would keep the process alive.
                bool stopped = SpinWait.SpinUntil(() => !File.Exists(m_lockFile), 30000);
                // A process still running after the wait is killed, so later tests find the port
                // free. The assert comes last, so this cleanup runs even when the stop failed.
                if (!m_process.HasExited)
                    m_process.Kill();
                Assert.True(stopped, "the service did not stop");
            }
        }
    }
}
