/*
 * Callback contract that receives each published event along with its data.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "EventSubscriber")]
    public interface IEventSubscriber : IObvilixWorkstationService
    {
        [OperationContract(IsOneWay = true)]
        void HandleEvent(ServiceEvent id, OperationData eventData);
    }
}
