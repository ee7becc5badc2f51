/*
 * Result code in which 10000 alone means success and any other value is a failure. The failure
 * message is the name of the matching EHttpCommunicationError value.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Core.WorkstationCommunication.Abstraction;

namespace Obvilix.CoreServer.Communication
{
    [Serializable]
    public class HttpAgentCommunicationResult : CommunicationResult
    {
        public HttpAgentCommunicationResult(int resultCode) : base(resultCode)
        {
            ResultCode = resultCode;
        }

        /// <summary>
        /// Copy constructor used by Clone so the copy keeps this concrete type.
        /// </summary>
        protected HttpAgentCommunicationResult(HttpAgentCommunicationResult result) : base(result)
        {
            ResultCode = result.ResultCode;
        }

        public override CommunicationResult Clone()
        {
            return new HttpAgentCommunicationResult(this);
        }

        public override bool Succeeded => ResultCode == 10000;

        public override bool Failed => !Succeeded;

        public override string FailureMessage
        {
            get
            {
                // A code with no named enum member formats as its plain number.
                return ((EHttpCommunicationError)ResultCode).ToString();
            }
        }
    }

}
