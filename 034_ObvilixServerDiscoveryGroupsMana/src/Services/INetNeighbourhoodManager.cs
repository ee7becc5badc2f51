using System;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// NetNeighbourhoodManager.svc: the Windows network's root container, and the computers and
    /// workgroups found in a container.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.NetNeighbourhood")]
    public interface INetNeighbourhoodManager
    {
        [OperationContract]
        NetResource GetRootNetResource();

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, object state);

        NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult);
    }
}
