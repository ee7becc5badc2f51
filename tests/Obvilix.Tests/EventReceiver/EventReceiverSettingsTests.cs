/*
 * Checks the receiver's filter settings. Each case writes a config file with one key and loads
 * ReceiverInDomain in a new application domain that reads it. It then posts one event and one
 * status and compares a result string of the two reported counts and the kinds queued. For
 * example, "0 1 S" means the event was refused and only the status reached the queue.
 */
using System;
using System.IO;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiverWebService;
using Xunit;

namespace Obvilix.Tests.EventReceiver
{
    public class EventReceiverSettingsTests
    {
        /// <summary>
        /// Fixed ids let the InlineData cases name the posted workstation or product, or Other,
        /// which matches neither.
        /// </summary>
        const string Wks = "0F0E0D0C-0B0A-4908-8706-050403020100";
        const string Product = "1A2B3C4D-5E6F-4A0B-9C1D-2E3F4A5B6C7D";
        const string Other = "99999999-8888-4777-8666-555555555555";

        /// <summary>
        /// The receiver reads its settings from the application configuration, so each case runs in
        /// an application domain of its own with those settings.
        /// </summary>
        [Theory]
        [InlineData("LogEventStabilizer", "true", "1 1 S")]
        [InlineData("WriteStatusStabilizer", "true", "1 1 E")]
        [InlineData("WorkstationsToExcludeEvent", Wks, "0 1 S")]
        [InlineData("WorkstationsToIncludeStatus", Other, "1 0 E")]
        [InlineData("ProductsToExcludeEvent", Product, "1 1 S")]
        [InlineData("ProductsToIncludeEvent", Other, "1 1 S")]
        [InlineData("ProductsToIncludeStatus", Other + "," + Product, "1 1 ES")]
        public void SettingsKeepFilteredMessagesOutOfTheQueue(string key, string value, string processedAndQueued)
        {
            string config = Path.GetTempFileName();
            // The posted ids are upper case and the written values lower case, so the expected
            // results hold only if ids match regardless of letter case.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"" + key + "\" value=\"" + value.ToLowerInvariant() + "\"/></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain(key, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // ReceiverInDomain derives from MarshalByRefObject, so this is a proxy, and
                // Receive runs inside the new domain with its settings.
                var receiver = (ReceiverInDomain)domain.CreateInstanceAndUnwrap(typeof(ReceiverInDomain).Assembly.FullName, typeof(ReceiverInDomain).FullName);
                Assert.Equal(processedAndQueued, receiver.Receive(Wks, Product));
            }
            finally
            {
                // Unloading the domain drops the settings it read, so no case affects the next
                // one.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        public class ReceiverInDomain : MarshalByRefObject
        {
            /// <summary>
            /// Posts one event and one status of the product to the queueing receiver: gives the
            /// counts it reports and the kinds of the messages queued (E event, S status).
            /// </summary>
            public string Receive(string wks, string product)
            {
                var queue = new WorkstationMessageQueue(10);
                var receiver = new Obvilix.Console.EventReceiverWebService.EventReceiver(queue, new AutoResetEvent(false));
                var wksId = new WorkstationId(wks);
                var productId = new ProductId(new Guid(product));
                // A count of 1 with no letter for that message, as in the ProductsToExcludeEvent
                // case "1 1 S", shows that a message can be reported as received yet kept out of
                // the queue.
                string result = receiver.ReceiveEvents(Messages.Event(wksId, productId)) + " " + receiver.ReceiveStatus(Messages.Status(wksId, productId)) + " ";
                while (!queue.QueueEmpty())
                    result += queue.DequeueMessage().IsEventMessage() ? "E" : "S";
                return result;
            }
        }
    }
}
