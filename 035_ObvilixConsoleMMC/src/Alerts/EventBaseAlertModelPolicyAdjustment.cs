/*
 * For each event routed to it, adds one alert (model id 2002) against the reporting workstation.
 * The description is the increase-sensitivity text, except for event code 1038, which gives the
 * decrease text.
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// This class adds a policy adjustment alert whenever a
    /// workstation raises one of the subscribed events
    /// </summary>
    public class EventBaseAlertModelPolicyAdjustment : EventBaseAlertModel
    {
        #region Member Variables

        private ICoreServer _OwnerServer;

        #endregion

        #region CTOR
        public EventBaseAlertModelPolicyAdjustment(ICoreServer ownerServer,LoadinUser user, List<int> powerSaveEvents)
        {
            _OwnerServer = ownerServer;
            // The manager builds its filter and routing from exactly these codes.
            EventIds = powerSaveEvents;
        }
        #endregion

        #region override methods
         public override void HandleEventNotification(WorkstationId WorkstationId, WorkstationProductEvent workstationProductEvent)
        {
            string alertDescription = PowerSaveResourceMgr.GetString("tag_ahi_IncreasePolicySensitivityRequest");
             
            int eventId = (int)workstationProductEvent.EventId.EventCode;
            if (eventId == 1038)
                alertDescription = PowerSaveResourceMgr.GetString("tag_ahi_DecreasePolicySensitivityRequest");

            AlertInfo alert = new AlertInfo(
                new AlertModelId(PowerSaveConstants.ProductId, 2002), 
                new List<WorkstationId>(){WorkstationId}, 
                alertDescription);
            // Exceptions are not caught here; they reach the manager's handler, which swallows
            // them.
            _OwnerServer.AlertsManager.AddAlert(alert);
        }
        #endregion
    }
}
