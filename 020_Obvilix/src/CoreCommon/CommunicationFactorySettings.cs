/*
 * Holds the tunable WCF limits, concurrency caps and timeouts as a data contract, with defaults
 * set in the constructor. The factories copy these values into their bindings, and
 * CommunicationSettingsSerializer writes them to XML and reads them back.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Obvilix.CoreWorkstation.Hosting;

namespace Obvilix.CoreCommon
{
    [DataContract(Namespace="http://schemas.example")]
    public class CommunicationFactorySettings
    {
        [DataMember]
        public Boolean IncludeExceptionDetailsInFaults { get; set; }
        
        [DataMember]
        public int MaxConcurrentCalls { get; set; }
        [DataMember]
        public int MaxConcurrentInstances { get; set; }
        [DataMember]
        public int MaxConcurrentSessions { get; set; }

        [DataMember]
        public TimeSpan SendTimeout { get; set; }
        [DataMember]
        public TimeSpan ReceiveTimeout { get; set; }

        [DataMember]
        public int MaxBufferSize { get; set; }
        [DataMember]
        public int MaxBufferPoolSize { get; set; }
        [DataMember]
        public int MaxReceivedMessageSize { get; set; }
        [DataMember]
        public int MaxItemsInObjectGraph { get; set; }

        /// <summary>
        /// Has no DataMember, so it is left out of the data contract, but the property-based
        /// serializer still saves and restores it because the property is public and settable.
        /// </summary>
        public XmlQuotas ReaderQuotas { get; set; }

        public CommunicationFactorySettings()
        {
            IncludeExceptionDetailsInFaults = false;

            // One call and one session at a time, with no cap on instances.
            MaxConcurrentCalls = 1;
            MaxConcurrentInstances = Int32.MaxValue;
            MaxConcurrentSessions = 1;

            SendTimeout = new TimeSpan(0, 5, 0);
            ReceiveTimeout = new TimeSpan(0, 10, 0);

            // Buffer defaults are taken from a default named-pipe binding rather than written as
            // literals.
            var binding = new NetNamedPipeBinding();
            MaxBufferSize = binding.MaxBufferSize;
            // The binding exposes the pool size as a long, so it is narrowed to int here.
            MaxBufferPoolSize = (int) binding.MaxBufferPoolSize;
            // Received size and object-graph count are left unbounded by default, and the
            // factories pass MaxReceivedMessageSize straight to their bindings.
            MaxReceivedMessageSize = Int32.MaxValue;
            MaxItemsInObjectGraph = Int32.MaxValue;

            // Array and string-content quotas are also raised to Int32.MaxValue, so large payloads
            // are not rejected by the reader quotas by default.
            ReaderQuotas = new XmlQuotas();
            ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
        }
    }
}
