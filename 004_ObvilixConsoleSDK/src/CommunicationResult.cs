/*
 * Abstract base for the result of a communication request: it stores an integer result code and
 * leaves Clone and the Succeeded, Failed and FailureMessage readings to subclasses, which decide
 * how a code maps to success. The copy constructor lets a subclass's Clone carry the code over.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public abstract class CommunicationResult
    {
        // defines whether the operation requested succeded or failed.
        private int m_Result;

        protected CommunicationResult(Int32 resultCode)
        {
            ResultCode = resultCode;
        }

        protected CommunicationResult(CommunicationResult result)
        {
            ResultCode = result.ResultCode;
        }

        public abstract CommunicationResult Clone();

        public int ResultCode
        {
            get { return m_Result; }
            protected set { m_Result = value; }
        }

        public abstract Boolean Succeeded { get; }
        public abstract Boolean Failed { get; }
        public abstract String FailureMessage { get; }
    }
}
