/*
 * Declares the WCF contract for alerts and alert models. Adds and reads take no lock, while
 * deletes and updates take the LockId that the matching Lock call returned. Overloaded methods get
 * distinct wire names, because WCF needs each operation name in one contract to be unique.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// AlertsManager.svc: alert history and alert models, each with its own locks (taken on lists
    /// of ids and kept alive with RefreshLock). Changes arrive as "AlertManager/Alert" and
    /// "AlertManager/AlertModel" events.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Alerts")]
    public interface IAlertsManagerContract
    {
        [OperationContract]
        Alert AddAlert(AlertInfo alertInfo);

        /// <summary>
        /// Expects a key from LockAlerts; alert locks and model locks are separate.
        /// </summary>
        [OperationContract]
        bool DeleteAlert(LockId key, List<AlertId> ids);

        [OperationContract]
        bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus);

        [OperationContract]
        Alert GetAlertById(AlertId id);

        [OperationContract]
        List<AlertId> GetAlerts();

        [OperationContract]
        void AddAlertModel(AlertModel alertModel);

        /// <summary>
        /// Expects a key from LockModels.
        /// </summary>
        [OperationContract]
        bool DeleteAlertModel(LockId key, AlertModelId id);

        [OperationContract]
        bool UpdateAlertModel(LockId key, AlertModel alertModel);

        [OperationContract]
        bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription);

        [OperationContract]
        AlertModel GetAlertModelById(AlertModelId id);

        [OperationContract]
        List<AlertModel> GetAlertModels();

        [OperationContract]
        string GetAlertModelProductDisplayName(AlertModelId id);

        /// <summary>
        /// Clients see this operation as LockModels, not Lock; each Name value is the operation's
        /// name on the wire.
        /// </summary>
        [OperationContract(Name = "LockModels")]
        LockId Lock(List<AlertModelId> ids);

        [OperationContract(Name = "IsLockedModels")]
        bool IsLocked(List<AlertModelId> ids);

        [OperationContract(Name = "UnlockModels")]
        bool Unlock(LockId key, List<AlertModelId> ids);

        [OperationContract(Name = "LockAlerts")]
        LockId Lock(List<AlertId> ids);

        [OperationContract(Name = "IsLockedAlerts")]
        bool IsLocked(List<AlertId> ids);

        [OperationContract(Name = "UnlockAlerts")]
        bool Unlock(LockId key, List<AlertId> ids);

        /// <summary>
        /// Takes only the key, so the same call renews locks from either LockModels or LockAlerts.
        /// </summary>
        [OperationContract]
        bool RefreshLock(LockId key);
    }
}
