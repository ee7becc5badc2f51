/*
 * WCF status contract, named by the factory's constant, that returns communication factory
 * settings for secure and for unsecure bindings.
 */
using System.ServiceModel;
using Obvilix.Core;

namespace Obvilix.CoreCommon
{
    [ServiceContract(Name = WorkstationClientFactory.StatusServiceName,
        Namespace = "http://www.obvilix.com")]
    public interface IWorkstationStatus
    {
        [OperationContract]
        CommunicationFactorySettings GetSecureBindingParameters();

        [OperationContract]
        CommunicationFactorySettings GetUnsecureBindingParameters();
    }
}
