/*
 * Declares the one-way operation the service calls on a connected client, passing a success flag
 * and a status message.
 */
using System.ServiceModel;

namespace Obvilix.WakeupApi.WakeupApiContract
{
    [ServiceContract(Namespace = "http://Obvilix/WebServices/OpenWOLService/",
                     Name = "IOpenWolCallback",
                     CallbackContract = typeof(IWakeupApiCallback))]
    public interface IWakeupApiCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnOpenWolResult(bool succeeded, string statusMessage);
    }
}
