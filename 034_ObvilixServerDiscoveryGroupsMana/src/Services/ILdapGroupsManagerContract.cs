using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// LdapGroupsManager.svc: the directory connection roots the server keeps, and the groups and
    /// computers beneath them, read from the directory or from the server's cache. Failures of the
    /// directory come back as faults carrying an LdapConnectionResult.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Ldap")]
    public interface ILdapGroupsManagerContract : ILockableContract<LdapGroupId>, IRemoteLock
    {
        [OperationContract]
        List<LdapGroupId> GetConnectionRoots();

        [OperationContract]
        LdapGroupData GetGroupData(LdapGroupId id);

        [OperationContract]
        LdapConnectionResult TestConnection(LdapGroupData group);

        [OperationContract]
        [FaultContract(typeof(LdapConnectionResult))]
        void AddConnectionRoot(LdapGroupData root);

        [OperationContract]
        [FaultContract(typeof(LdapConnectionResult))]
        void UpdateConnectionRoot(LockId key, LdapGroupData root);

        [OperationContract]
        void DeleteConnectionRoot(LockId key, LdapGroupData root);

        [OperationContract]
        void ClearCachedData(LdapGroupId id);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(LdapConnectionResult))]
        IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state);

        List<LdapGroupData> EndGetChildren(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(LdapConnectionResult))]
        IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state);

        List<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult);
    }
}
