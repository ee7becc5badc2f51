/*
 * Defines the WCF contract for asynchronous operations. Each operation is identified by an
 * AsyncToken: a caller starts it with input data, progress is reported against it, and it ends
 * with either a completion result or a cancellation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// These three event names match the start, cancel and progress paths of the contract.
    /// </summary>
    [ObvilixEvent("OperationCompleted")]
    [ObvilixEvent("OperationCancelled")]
    [ObvilixEvent("OperationProgress")]
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "AsyncService")]
    public interface IAsyncService : IObvilixWorkstationService
    {
        /// <summary>
        /// Not one-way, so the caller waits for the reply and can receive the declared fault.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void StartOperation(AsyncToken token, OperationData parameters);

        /// <summary>
        /// Maps each active token to its operation data.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        Dictionary<AsyncToken, OperationData> GetActiveOperations();

        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void NotifyProgress(AsyncToken token, String message, double complete);

        /// <summary>
        /// The result stored here is what GetOperationResult returns for that token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void Complete(AsyncToken token, OperationData result);

        [OperationContract]
        void CancelOperation(AsyncToken token);

        [OperationContract]
        bool IsCompleted(AsyncToken token);

        [OperationContract]
        OperationData GetOperationResult(AsyncToken token);
    }
}
