/*
 * WCF contract, named by the factory's router-security constant, to create a security session from
 * session info, retrieve its symmetric key and check whether it is valid.
 */
using System.ServiceModel;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
    [ServiceContract(Name = WorkstationClientFactory.RouterSecurityServiceName, Namespace = "http://www.obvilix.com")]
    public interface IRouterSecurityContract
    {
        [OperationContract]
        SecuritySessionId GenerateSessionKey(SecuritySessionInfo sessionInfo);

        [OperationContract]
        ObvilixSymmetricKey RetrieveSessionKey(SecuritySessionId session);

        [OperationContract]
        bool IsValid(SecuritySessionId session);
    }

}
