/*
 * Contract for storing alerts and alert models and delivering their events. It can be locked over
 * lists of alert ids and over lists of model ids. Every delete and update takes a LockId key,
 * while adds and reads do not. Subscriptions are keyed by id, event type and callback, and each
 * has an unsubscribe that takes the same three values.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Collections;

namespace Obvilix.Console.SDK
{
    public interface IAlertsManager : ILockable<List<AlertModelId>>, ILockable<List<AlertId>>
    {
        //********************Alert**********************
        Alert AddAlert(AlertInfo alertInfo);

        /// <summary>
        /// Takes a list, so several alerts can be deleted under one lock; the Boolean reports the
        /// outcome.
        /// </summary>
        Boolean DeleteAlert(LockId key, List<AlertId> ids);

        Boolean UpdateAlertStatus(LockId key, List<AlertId> ids,Alert.EStatus newStatus);

        Alert GetAlertById(AlertId id);

        List<AlertId> GetAlerts();

        //********************AlertModel**********************
        void AddAlertModel(AlertModel alertModel);

        Boolean DeleteAlertModel(LockId key, AlertModelId id);

        Boolean UpdateAlertModel(LockId key, AlertModel alertModels);

        Boolean UpdateAlertModelDestinations(LockId key, AlertModel alertModel,AlertBehaviour.EActionType alertActionTypeId, String actionDestinationDescription);

        AlertModel GetAlertModelById(AlertModelId modelId);

        List<AlertModel> GetAlertModels();

        String GetAlertModelProductDisplayName(AlertModelId id);

        //********************Alert Event*********************
        void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback);

        void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback);

        //********************AlertModel Event*********************
        void SubscribeToAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback);

        void UnsubscribeFromAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback);
    }
}
