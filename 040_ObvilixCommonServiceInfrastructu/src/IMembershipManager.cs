/*
 * Two WCF contracts for user accounts in the Obvilix.Services.Security namespace: the base gives
 * read-only lookups, and the derived contract adds creation, deletion, update, password, approval,
 * lock and activity operations. Every operation is marked TransactionFlowOption.Allowed, so it can
 * join a client transaction when the binding flows one and runs without one otherwise. A service
 * implementing the derived contract is exposed by WcfObjectFactory under that contract, because
 * GetServiceContract picks the most derived contract interface, and that contract also carries the
 * base's three operations.
 */
using Obvilix.Server.Common;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Obvilix.Common.ServiceInfrastructure
{
    // The service contract is defined in IMembershipManager.
    [ServiceContract(Name = "MembershipManager", Namespace = "Obvilix.Services.Security")]
    public interface IMembershipManager : IMembershipManagerBase
    {
        /// <summary>
        /// Void operations with no result, such as this one, can report failure to the caller only
        /// as a fault.
        /// </summary>
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void CreateUser(String userName, String password, String email, String passwordQuestion, String passwordAnswer, Boolean isApproved);

        /// <summary>
        /// The explicit Name fixes the wire operation name, so renaming the C# method later does
        /// not change what clients call.
        /// </summary>
        [OperationContract(Name = "DeleteUser")]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        bool DeleteUser(String userName, Boolean deleteAllRelatedData);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void DeleteAllUsers(Boolean deleteAllRelatedData);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String GetUserNameByEmail(String email);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Int32 GetNumberOfUsersOnline();

        /// <summary>
        /// Every field is passed on each call, so callers must send the current email and flags
        /// even when changing only one of them.
        /// </summary>
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        void UpdateUser(String userName, String email, String oldAnswer, String newQuestion, String newAnswer, Boolean isApproved, Boolean isLockedOut);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean ChangePassword(string userName, string oldPassword, string newPassword);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsApproved(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean ApproveUser(String userName, Boolean approveFlag);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsLockedOut(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean UnLockUser(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean IsActive(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean SetActive(String userName, Boolean active);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String GetLoggedInServiceUserName();
    }

    // The service contract is defined in IMembershipManagerBase.
    [ServiceContract(Name = "MembershipManagerBase", Namespace = "Obvilix.Services.Security")]
    public interface IMembershipManagerBase
    {
        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        String[] GetAllUsers();

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        UserInfo GetUserInfo(String userName);

        [OperationContract]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        Boolean UserExists(String userName);
    }
}
