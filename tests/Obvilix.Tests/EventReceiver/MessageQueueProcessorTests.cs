/*
 * Checks what the queue processor does when a database write fails. A loopback listener that
 * accepts and closes every connection stands in for the database, and one message is queued. After
 * the first failed write, the processor must make no new connection for three seconds and must
 * leave the same message at the head of the queue.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.EventReceiver
{
    public class MessageQueueProcessorTests
    {
        [Fact]
        public void AFailedDatabaseWriteKeepsTheMessageQueuedAndBacksOffBeforeTheNextTry()
        {
            // Stands where SQL Server would: counts the connections and drops them.
            var sqlServer = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the host string.
            sqlServer.Start();
            int connections = 0;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        sqlServer.AcceptTcpClient().Close();
                        // Interlocked keeps the count exact while the test thread reads it. When
                        // Stop makes AcceptTcpClient throw, the empty catch ends the thread.
                        Interlocked.Increment(ref connections);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();

            SqlConfig old = ServerConfig.Instance.DataStore;
            // The setting is changed only in memory, since the processor runs in this process; the
            // finally block restores it.
            ServerConfig.Instance.DataStore = new SqlConfig { HostName = "127.0.0.1," + ((IPEndPoint)sqlServer.LocalEndpoint).Port, InstanceName = string.Empty, UseSqlAuthentication = true, UserId = "sa", Password = "pw" };
            var queue = new WorkstationMessageQueue(10);
            var processor = new MessageQueueProcessor(queue);
            try
            {
                var message = new WorkstationMessage(new WorkstationId(Guid.NewGuid()), new ProductEvent(new ProductId(Guid.NewGuid()), 7, "20240102030405.000000+000"));
                queue.EnqueueMessage(message);
                processor.StartProcessingMessages();

                // The writer holds the queue while it tries and lets it go when it starts waiting.
                Assert.True(SpinWait.SpinUntil(() => connections > 0 && QueueIsFree(queue), 30000));
                // The count is taken once the first try has failed. The same count after three
                // seconds means no retry in that time, and Assert.Same shows that the original
                // message object is still first in the queue.
                int tries = connections;
                Thread.Sleep(3000);

                Assert.Equal(tries, connections);
                Assert.Same(message, queue.Peek());
            }
            finally
            {
                processor.StopProcessingMessages();
                sqlServer.Stop();
                ServerConfig.Instance.DataStore = old;
            }
        }

        static bool QueueIsFree(WorkstationMessageQueue queue)
        {
            // TryEnter waits up to 100 ms and the lock is released at once, so this only tests
            // whether another thread holds the queue.
            if (!Monitor.TryEnter(queue, 100))
                return false;
            Monitor.Exit(queue);
            return true;
        }
    }
}
