using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Reporting service options are linked to SendStatus and SendEvent options, and provide
    /// an option to make sure no status updates are lost if the caller wants to be sure everything
    /// is sent (Set Blocking to true)
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public abstract class ReportingServiceOptions
    {
        [DataMember]
        public bool Blocking { get; set; }

        protected ReportingServiceOptions()
        {
            Blocking = false;
        }
    }

    /// <summary>
    /// This class defines options that will be passed to the Core Report SendEvent
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class SendEventOptions : ReportingServiceOptions
    {
        public SendEventOptions()
        {
        }

        /// <summary>
        /// Preset options creating a new SendEventOptions.  The results are default SendEventOptions 
        /// (Blocking is false).
        /// </summary>
        public static readonly SendEventOptions Default = new SendEventOptions();

        /// <summary>
        /// Preset options creating a new SendEventOptions.  The results are SendEventOptions that 
        /// have Blocking set to true.
        /// </summary>
        public static readonly SendEventOptions Synchronous = new SendEventOptions() { Blocking = true };
    }

    /// <summary>
    /// This class defines options that will be passed to the Core Report SendStatus
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class SendStatusOptions : ReportingServiceOptions
    {
        /// <summary>
        /// Forces the client to send the status to the server.  It sends regardless of the client's 
        /// reporting policies.
        /// </summary>
        [DataMember]
        public bool Force { get; set; }

        public SendStatusOptions()
        {
            Force = false;
        }

        /// <summary>
        /// Preset options creating a new SendStatusOptions.  The results are default SendStatusOptions 
        /// (Blocking is false and Force is also false).
        /// </summary>
        public static readonly SendStatusOptions Default = new SendStatusOptions();

        /// <summary>
        /// Preset options creating a new SendStatusOptions.  The results are SendStatusOptions that 
        /// have Blocking set to true and Force set to false.
        /// </summary>
        public static readonly SendStatusOptions Synchronous = new SendStatusOptions() { Blocking = true };
    }

} // Obvilix.CoreWorkstation
