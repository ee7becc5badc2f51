/*
 * Base for models that react to workstation events: holds the event codes a model wants and an
 * enabled flag, which starts true. EventIds starts null until a subclass sets it.
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    public abstract class EventBaseAlertModel
    {
        #region Member methods

        public EventBaseAlertModel()
        {
            AlertModelEnabled = true;
        }
        #endregion

        #region API

        public List<int> EventIds { get; set; }

        public bool AlertModelEnabled { get; set; }

        public abstract void HandleEventNotification(WorkstationId workstationId, WorkstationProductEvent workstationProductEvent);

        #endregion
    }
}
