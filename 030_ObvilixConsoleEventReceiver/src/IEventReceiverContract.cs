using System;
using System.ServiceModel;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// SOAP contract of the event receiver service (ObvilixService/EventReceiver): the workstations
    /// post their product events, status and installed products here as XML documents.
    /// </summary>
    [ServiceContract(Namespace = "http://www.obvilix.com")]
    public interface IEventReceiverContract
    {
        [OperationContract]
        void AddLogEvent(string eventInfoXml);

        [OperationContract]
        bool AddStatusUpdate(string statusInfoXml);

        [OperationContract]
        int ReceiveEvents(string eventInfoXml);

        [OperationContract]
        int ReceiveStatus(string statusInfoXml);

        [OperationContract]
        int UnitTestControl(int cmd, int param);

        [OperationContract]
        bool VerifyInstalledProducts(string productsInfoXml);

        [OperationContract]
        bool UpdateWorkstationId(string wksIdInfo);
    }
}
