/*
 * Sets the limits and timeouts the server's WCF services start with. Exception details are kept
 * out of faults by default.
 */
using System;
using Obvilix.CoreWorkstation.Hosting;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Limits and timeouts of the server's WCF services.
    /// </summary>
    public class WcfServiceConfig : ServerConfigXmlBase
    {
        public WcfServiceConfig()
        {
            IncludeExceptionDetailsInFaults = false;
            MaxConcurrentCalls = 64;
            MaxConcurrentInstances = 128;
            MaxConcurrentSessions = 64;
            // 65536000 bytes is 1000 × 65536, about 62.5 MiB, and the buffer, buffer pool and
            // message limits share this value.
            MaxBufferSize = 65536000;
            MaxBufferPoolSize = 65536000;
            MaxReceivedMessageSize = 65536000;
            // TimeSpan(hours, minutes, seconds): ten minutes each way.
            SendTimeout = new TimeSpan(0, 10, 0);
            ReceiveTimeout = new TimeSpan(0, 10, 0);
            // 10 × 65536.
            MaxItemsInObjectGraph = 655360;
            // Starts as a new XmlQuotas, not derived from the sizes above.
            ReaderQuotas = new XmlQuotas();
        }

        public bool IncludeExceptionDetailsInFaults { get; set; }
        public int MaxConcurrentCalls { get; set; }
        public int MaxConcurrentInstances { get; set; }
        public int MaxConcurrentSessions { get; set; }
        public int MaxBufferSize { get; set; }
        public int MaxBufferPoolSize { get; set; }
        public int MaxReceivedMessageSize { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }
        public int MaxItemsInObjectGraph { get; set; }
        public XmlQuotas ReaderQuotas { get; set; }
    }
}
