/*
 * WCF contract whose single operation accepts any action and returns a raw reply Message, so every
 * routed request passes through it.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.Core;

namespace Obvilix.CoreCommon
{

    [ServiceContract(Name = WorkstationClientFactory.RouterServiceName, Namespace = "http://www.obvilix.com")]
    public interface IWorkstationRouterService
    {
        [OperationContract(Action= "*", ReplyAction = "*")]
        Message ProcessMessage(Message requestMessage);
    }
}
