/*
 * Event contract: callers subscribe to or unsubscribe from a ServiceEvent, and anyone can publish
 * data for that event.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "EventService")]
    public interface IEventService : IObvilixWorkstationService
    {
        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void Subscribe(ServiceEvent id);

        [OperationContract]
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        void Unsubscribe(ServiceEvent id);

        /// <summary>
        /// One-way, so the publisher does not wait for delivery and gets no fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Publish(ServiceEvent id, OperationData eventData);
    }
}
