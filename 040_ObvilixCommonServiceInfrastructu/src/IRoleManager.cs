/*
 * Two WCF contracts for roles in the Obvilix.Services.Security namespace: the base covers
 * membership of users in roles (adding, removing and querying), and the derived contract adds
 * creating, listing and checking roles. Every operation allows a client transaction to flow in, so
 * a batch of role changes can commit or roll back with the caller's other work. A service
 * implementing the derived contract is exposed by WcfObjectFactory under that contract, which
 * includes the base operations.
 */
using Obvilix.Server.Common;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Obvilix.Common.ServiceInfrastructure
{
    // The service contract is defined in IRoleManager.
    [ServiceContract(Name = "RoleManager", Namespace = "Obvilix.Services.Security")]
    public interface IRoleManager : IRoleManagerBase
    {
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void CreateRole(String role);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String[] GetAllRoles();

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsRoleManagementEnabled();

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean RoleExists(String role);
    }

    // The service contract is defined in IRoleManagerBase.
    [ServiceContract(Name = "RoleManagerBase", Namespace = "Obvilix.Services.Security")]
    public interface IRoleManagerBase
    {
        /// <summary>
        /// Each single and array variant has its own method name because WCF operation names must
        /// be unique within a contract, so overloads sharing one name would fail when the host
        /// builds its description.
        /// </summary>
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void AddUsersToRole(String[] userNames, String role);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void AddUsersToRoles(String[] userNames, String[] roles);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void AddUserToRole(String userName, String role);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void AddUserToRoles(String userName, String[] roles);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void RemoveUserFromRole(String userName, String roleName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void RemoveUsersFromRole(String[] userNames, String roleName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void RemoveUserFromRoles(String userName, String[] roleNames);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void RemoveUsersFromRoles(String[] userNames, String[] roleNames);

        /// <summary>
        /// The method goes on the wire as IsInRole, so clients generated from metadata see that
        /// name, not IsUserInRole.
        /// </summary>
        [OperationContract(Name = "IsInRole")]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsUserInRole(String userName, String roleName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsCurrentUserInRole(String roleName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String[] GetRolesForUser(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String[] GetUsersInRole(String roleName);
    }
}
