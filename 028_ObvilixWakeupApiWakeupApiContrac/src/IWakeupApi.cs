/*
 * Declares a WCF duplex service contract for finding workstations and waking them. The lookup
 * operations are request-reply and return workstation entries as strings. The wake and
 * subscription operations are one-way. The only channel this contract gives the service for
 * talking back to the client is IWakeupApiCallback.
 */
using System.ServiceModel;

namespace Obvilix.WakeupApi.WakeupApiContract
{

    [ServiceContract(Namespace = "http://Obvilix/WebServices/OpenWOLService/",
                     Name = "OpenWOLService",
                     CallbackContract = typeof(IWakeupApiCallback))]
    public interface IWakeupApi
    {
        [OperationContract(Name = "GetWorkstations", IsOneWay = false)]
        string[] GetWorkstations(string wksName);

        [OperationContract(Name = "GetAllWorkstations", IsOneWay = false)]
        string[] GetAllWorkstations();

        [OperationContract(Name = "GetWorkstationByIP", IsOneWay = false)]
        string GetWorkstationByIP(string ip);

        /// <summary>
        /// Both subnet bounds are bytes, so each is limited to 0–255.
        /// </summary>
        [OperationContract(Name = "GetWorkstationsBySubnet", IsOneWay = false)]
        string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax);

        [OperationContract(Name = "GetWorkstationsInGroup", IsOneWay = false)]
        string[] GetWorkstationsInGroup(string groupName);

        [OperationContract(Name = "GetWorkstationGroups", IsOneWay = false)]
        string[] GetWorkstationGroups();

        /// <summary>
        /// Because this is one-way, the caller gets no return value and no service fault.
        /// </summary>
        [OperationContract(Name = "WakeUpWorkstations", IsOneWay = true)]
        void WakeUpWorkstations(string[] wksNames);

        /// <summary>
        /// The wire name, WakeUpWorkstationsInGroup, differs from the method name, and clients see
        /// the wire name.
        /// </summary>
        [OperationContract(Name = "WakeUpWorkstationsInGroup", IsOneWay = true)]
        void WakeUpWorkstationsFromGroup(string wksGroupName);

        /// <summary>
        /// The client passes its own id here, and Unsubscribe takes the same type.
        /// </summary>
        [OperationContract(Name = "Subscribe", IsOneWay = true)]
        void Subscribe(WakeupApiClientId openWOLClientId);

        [OperationContract(Name = "UnSubscribe", IsOneWay = true)]
        void Unsubscribe(WakeupApiClientId openWOLClientId);

    }
}
