/*
 * Holds defaults for the SOAP channel: encryption switches, message size limits, timeouts and file
 * upload chunking. The class only stores the values.
 */
using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the SOAP communication with older workstation agents and of the event receiver.
    /// </summary>
    public class SoapConfig : ServerConfigXmlBase
    {
        public SoapConfig()
        {
            EventReceiverPort = ServerConstants.DefaultEventReceiverSvcPort;
            SoapEncryption = true;
            FileTransferEncryption = true;
            // 10485760 bytes is 10 × 1024 × 1024, or 10 MiB, and all three size limits start at
            // this same value.
            MaxBufferSize = 10485760;
            MaxReceivedMessageSize = 10485760;
            MaxStringContentLength = 10485760;
            // TimeSpan(hours, minutes, seconds): one minute for both the send and receive
            // timeouts.
            SendTimeout = new TimeSpan(0, 1, 0);
            ReceiveTimeout = new TimeSpan(0, 1, 0);
            TreatTimeoutAsEndpointNotFound = false;
            // A tenth of a second.
            SlowAgentWaitTime = TimeSpan.FromMilliseconds(100);
            // 64 × 1024 = 65536 bytes.
            FileChunkSize = 64 * 1024;
            FileChunkCacheSize = 32;
            FileChunkCacheOverdraft = 8;
            MaxFileUploadAttempts = 3;
            // Milliseconds, as the name says, so 1000 is one second.
            DelayBetweenFileUploadAttemptsMS = 1000;
        }

        public int EventReceiverPort { get; set; }
        public bool SoapEncryption { get; set; }
        public bool FileTransferEncryption { get; set; }
        public int MaxBufferSize { get; set; }
        public int MaxReceivedMessageSize { get; set; }
        public int MaxStringContentLength { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }
        public bool TreatTimeoutAsEndpointNotFound { get; set; }
        public TimeSpan SlowAgentWaitTime { get; set; }
        public int FileChunkSize { get; set; }
        public int FileChunkCacheSize { get; set; }
        public int FileChunkCacheOverdraft { get; set; }
        public int MaxFileUploadAttempts { get; set; }
        public int DelayBetweenFileUploadAttemptsMS { get; set; }
    }
}
