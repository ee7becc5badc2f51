using Obvilix.Console.SDK;
using System;

namespace Obvilix.CoreServer.Communication
{
    /// <summary>
    /// Communication result indicating an error communicating with the agent.
    /// </summary>
    [Serializable]
    public class WcfAgentCommunicationResult : CommunicationResult
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="resultCode">The result code.</param>
        public WcfAgentCommunicationResult(int resultCode) : base(resultCode)
        {
            // The base constructor also receives the code; it is assigned again here so the value
            // read by Succeeded is always the one passed in.
            ResultCode = resultCode;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="result">The task result.</param>
        protected WcfAgentCommunicationResult(WcfAgentCommunicationResult result) : base(result)
        {
            ResultCode = result.ResultCode;
        }

        /// <summary>
        /// Creates a clone of a CommunicationResult.
        /// </summary>
        /// <returns>A clone of the CommunicationResult.</returns>
        public override CommunicationResult Clone()
        {
            // Goes through the copy constructor so the clone keeps the same ResultCode and stays
            // this derived type rather than a plain CommunicationResult.
            return new WcfAgentCommunicationResult(this);
        }

        /// <summary>
        /// Indicates whether or not the CommunicationResult represents a success.
        /// </summary>
        public override bool Succeeded { get { return ResultCode == 0; } }

        /// <summary>
        /// Indicates whether or not the CommunicationResult represents a failure.
        /// </summary>
        public override bool Failed { get { return ! Succeeded; } }

        /// <summary>
        /// Gets the failure message.
        /// </summary>
        public override string FailureMessage
        {
            // This type carries no message of its own, so the text only reports the numeric code
            // to help trace where the result came from.
            get
            {
                return "Internal program error - WcfAgentCommunicationResult Failure Message has not been set. ResultCode=" + ResultCode.ToString();
            }
        }
    }
}
