using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Obvilix.Common.Server.Security;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Contract definition to use for generating proxy (client) classes.
    /// </summary>
    [ServiceContract(Namespace = "", 
                        Name = "EmbeddedSoapMethodHandlers")]
    public interface ISoapMethods
    {
        #region encrypted functions
        // (sending an encrypted message, receiving a possibly encrypted message)
        [OperationContract(IsOneWay = false, Name="Base64EncodedInvoke")]
        [FaultContractAttribute(typeof(System.Exception))]
        string Base64EncodedInvoke(string encodedMethod);
        #endregion

        #region unencrypted functions
        // Negotiate a session key with the client (agent)
        [OperationContract(IsOneWay = false, Name="NegotiateSessionKey")]
        [FaultContractAttribute(typeof(System.Exception))]
        string NegotiateSessionKey(Int64 clientTime_secsSinceEpoch);

        // Invoke an unencrypted function call on the client.  This function is meant to be used with agents ONLY.
        [OperationContract(IsOneWay = false, Name="UnencryptedMethodInvoke")]
        [FaultContractAttribute(typeof(System.Exception))]
        string UnencryptedMethodInvoke(string methodXML);
        #endregion
    }
}
