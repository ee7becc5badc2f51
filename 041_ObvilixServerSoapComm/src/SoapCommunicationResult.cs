/*
 * A SOAP communication result whose integer code is either an ESoapCommunicationError value or a
 * raw WMI HRESULT. Both kinds share one stored field, so success, failure and message text are all
 * judged against the SOAP error enum.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;

namespace Obvilix.Server.SoapComm
{
    [Serializable]
    public class SoapCommunicationResult : CommunicationResult
    {
        public SoapCommunicationResult(int wmiHResult)
            : base(wmiHResult)
        {
        }

        public SoapCommunicationResult(ESoapCommunicationError resultCode)
            : base((int)(resultCode))
        {
        }
        /// <summary>
        /// Going from int to enum and back to int keeps every bit. A clone made from a raw HRESULT
        /// therefore holds the same number, even though it is rebuilt through the enum constructor.
        /// </summary>
        public override CommunicationResult Clone()
        {
            return new SoapCommunicationResult((ESoapCommunicationError)ResultCode);
        }

        /// <summary>
        /// Only the None code (no failure) counts as success; raw HRESULTs therefore succeed only if they
        /// equal that value.
        /// </summary>
        public override bool Succeeded
        {
            get
            {
                return ResultCode == (int)(ESoapCommunicationError.None);
            }
        }

        public override bool Failed
        {
            get
            {
                return !(ResultCode == (int)(ESoapCommunicationError.None));
            }
        }

        public override string FailureMessage
        {
            get
            {
                // For raw HRESULTs the cast usually gives an enum value with no named member, so
                // the message depends on how GetDescription handles that value.
                return ((ESoapCommunicationError)(ResultCode)).GetDescription();
            }
        }
    }
}
