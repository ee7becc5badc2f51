/*
 * A result code from secure communication, stored as the integer form of an
 * ESecureCommunicationError value and read back through that enum. Clone copies the result through
 * the protected constructor, and only the None value counts as success.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;

namespace Obvilix.Server.SoapComm
{
    [Serializable]
    public class SecurityCommunicationResult : CommunicationResult
    {
        public SecurityCommunicationResult(ESecureCommunicationError resultCode)
            : base((int)(resultCode))
        {
        }

        /// <summary>
        /// Clone uses this copy constructor, so the copy keeps the exact stored code, including
        /// values that match no enum member.
        /// </summary>
        protected SecurityCommunicationResult(SecurityCommunicationResult result) : base(result) { }

        public override CommunicationResult Clone()
        {
            return new SecurityCommunicationResult(this);
        }

        /// <summary>
        /// Only the None code (no failure) counts as success; every other value, including unknown codes, is
        /// a failure.
        /// </summary>
        public override bool Succeeded
        {
            get
            {
                return ResultCode == (int)(ESecureCommunicationError.None);
            }
        }

        public override bool Failed
        {
            get
            {
                return !(ResultCode == (int)(ESecureCommunicationError.None));
            }
        }

        public override string FailureMessage
        {
            get
            {
                // The stored integer is cast back to the enum without a range check, so the text
                // comes from whatever GetDescription returns for that value.
                return ((ESecureCommunicationError)(ResultCode)).GetDescription();
            }
        }
    }
}
