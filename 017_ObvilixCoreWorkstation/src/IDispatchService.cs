/*
 * Dispatch contract that switches named unsecure methods on or off and reports when the dispatcher
 * last had a connection.
 */
using System;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "Dispatch")]
    public interface IDispatchService : IObvilixWorkstationService
    {
        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void EnableUnsecureMethod(String methodName);

        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void DisableUnsecureMethod(String methodName);

        /// <summary>
        /// OperationContract is placed on the getter, so only reading the property is exposed.
        /// </summary>
        [ObvilixProperty]
        DateTime LastConnected { [OperationContract] get; }
    }
}
