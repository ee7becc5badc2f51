/*
 * Combines every event-based model's codes into one server event filter and subscribes a handler
 * that the server polls each minute. The handler passes each event to each enabled model listing
 * its code. UnsubscribeToAlerts does nothing until SubscribeForAlerts has created the filter.
 * ConfigureAlertDetection only toggles a model's flag, so the server subscription stays unchanged.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    public class EventBaseAlertModelManager
    {
        /// <summary>
        /// Makes event dispatch and unsubscription wait for each other, so Unsubscribe never runs
        /// in the middle of a batch.
        /// </summary>
        private object _EventLock;

        #region Member variables

        private ICoreServer _OwnerServer;
       
        /// <summary>
        /// The values supply the codes and receive the events; the keys are used only by
        /// ConfigureAlertDetection.
        /// </summary>
        private Dictionary<AlertModelId, EventBaseAlertModel> _AlertModelIdToEventAlertModel;

        /// <summary>
        /// Stays null until SubscribeForAlerts obtains a filter; UnsubscribeToAlerts relies on that
        /// to detect no subscription.
        /// </summary>
        private EventFilter _EventFiler = null;

        private Tracing _Tracer = new Tracing("Power Save", "EventBaseAlertModelManager");
        #endregion

        #region CTOR

        public EventBaseAlertModelManager(ICoreServer ownerServer,
            Dictionary<AlertModelId, EventBaseAlertModel> eventModelToEventAlertModel)
        {
            _EventLock = new object();
            _OwnerServer = ownerServer;
            this._AlertModelIdToEventAlertModel = eventModelToEventAlertModel;    
        }
        #endregion

        #region Subscription API

        public void SubscribeForAlerts()
        {
            List<ProductEventId> lstProductEventIds = new List<ProductEventId>();

            foreach (EventBaseAlertModel eventBaseAlertModel in _AlertModelIdToEventAlertModel.Values)
            {
                // Each model's EventIds must be non-null here. A model with an empty list adds
                // nothing to the filter.
                if (eventBaseAlertModel.EventIds.Count != 0)
                {
                    foreach (int eventId in eventBaseAlertModel.EventIds)
                    {
                        // Every code is paired with this product's id. A code listed by two models
                        // appears twice in the list.
                        lstProductEventIds.Add(new ProductEventId(PowerSaveConstants.ProductId, eventId));
                    }
                }
            }

            _EventFiler = _OwnerServer.EventFilterManager.CreateFilter(lstProductEventIds);
            // When the server returns no filter, no subscription is made and later unsubscription
            // returns at once.
            if (null != (_EventFiler))
            {
                TimeSpan pollInterval = new TimeSpan(0, 1, 0);
                _OwnerServer.EventNotificationManager.Subscribe(_EventFiler, EventNotificationHandler, pollInterval);
                
            }
        }

        #endregion 
        #region Handlers

        /// <summary>
        /// Called by the server with a batch of events that matched the filter.
        /// </summary>
        private void EventNotificationHandler(Object sender, EventFilter filter, List<WorkstationProductEvent> events)
        {
            lock (_EventLock)
            {
                try
                {
                    if (null != filter)
                    {
                        if (events != null && events.Count > 0)
                        {
                            foreach (WorkstationProductEvent workstationProductEvent in events)
                            {
                                foreach (EventBaseAlertModel eventBaseAlertModel in _AlertModelIdToEventAlertModel.Values)
                                {
                                    // One event can reach several models. If two enabled models
                                    // both list its code, each one handles it.
                                    if (eventBaseAlertModel.EventIds.Contains(workstationProductEvent.EventId.EventCode) && eventBaseAlertModel.AlertModelEnabled)
                                    {
                                        // An exception from any model ends the rest of this batch,
                                        // and the catch below swallows it.
                                        eventBaseAlertModel.HandleEventNotification(workstationProductEvent.Workstation, workstationProductEvent);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Unsubscription API 

        public void UnsubscribeToAlerts()
        {
            if (_EventFiler == null)
            {
                return;
            }

            // Takes the same lock as the handler, so this waits for any batch still being
            // dispatched.
            lock (_EventLock)
            {
                try
                {
                    this._OwnerServer.EventNotificationManager.Unsubscribe(_EventFiler,EventNotificationHandler);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Configuration Methods

        /// <summary>
        /// Configure the subscription for an alert
        /// </summary>
        /// <param name="alertModelId">The alert model id</param>
        /// <param name="bEnableAlert">Determines if the Alert needs to be enabled</param>
        public void ConfigureAlertDetection(AlertModelId alertModelId, bool bEnableAlert)
        {
            // Unknown ids are ignored.
            if (_AlertModelIdToEventAlertModel.ContainsKey(alertModelId))
            {
                _AlertModelIdToEventAlertModel[alertModelId].AlertModelEnabled = bEnableAlert;
            }
        }
        #endregion

    }
}
