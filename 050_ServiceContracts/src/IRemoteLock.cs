using System;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Keep-alive for a lock held on the server: a lock whose key is not refreshed within the
    /// server's keep-alive period is released. Servers implement it as part of their contract;
    /// console proxies implement it so that RemoteLockClient can refresh through them.
    /// </summary>
    [ServiceContract(Name = "RemoteLock", Namespace = "Obvilix.Services.Locks")]
    public interface IRemoteLock
    {
        [OperationContract]
        Boolean RefreshLock(LockId key);
    }
}
