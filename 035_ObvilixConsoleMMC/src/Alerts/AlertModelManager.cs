using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    public class AlertModelManager
    {
        #region Member variables

        Dictionary<AlertModelId, AlertModelBase> _PowerSaveAlertModels;

        #endregion

        #region CTOR

        public AlertModelManager(Dictionary<AlertModelId, AlertModelBase> powerSaveAlertModels)
        {
            // The dictionary is held, not copied, so later changes to it are seen here.
            _PowerSaveAlertModels = powerSaveAlertModels;

            // Start hidden form for timer processing
            new Thread(new ThreadStart(RunMessagePump)).Start();
        }

        #endregion

        #region Helper methods

        private void RunMessagePump()
        {
            // Blocks this thread for the life of the hidden form.
            Application.Run(new HiddenForm(this));
        }

        #endregion 

        #region API's

        /// <summary>
        /// API to initiate subcribe for all the product supported alert models
        /// </summary>
        public void SubscribeForAlerts()
        {
            foreach (AlertModelBase alertModelBase in _PowerSaveAlertModels.Values)
            {
                alertModelBase.SubscribeForAlert();
            }
        }

        /// <summary>
        /// Configure the subscription for an alert
        /// </summary>
        /// <param name="alertModelId">The alert model id</param>
        /// <param name="bEnableAlert">Determines if the Alert needs to be enabled</param>
        public void ConfigureAlertDetection(AlertModelId alertModelId, bool bEnableAlert)
        {
            // Unknown ids are ignored.
            if (_PowerSaveAlertModels.ContainsKey(alertModelId))
            {
                if (bEnableAlert)
                {
                    _PowerSaveAlertModels[alertModelId].SubscribeForAlert();
                }
                else
                {
                    _PowerSaveAlertModels[alertModelId].UnsubscribeToAlert();
                }
            }
        }

        /// <summary>
        /// Method to unsubscribe all the product supported alert models
        /// </summary>
        public void UnsubscribeToAlerts()
        {
            foreach (AlertModelBase alertModelBase in _PowerSaveAlertModels.Values)
            {
                alertModelBase.UnsubscribeToAlert();
            }
        }

        /// <summary>
        /// Resubscribe all the product supported alert model
        /// </summary>
        public void ResubscribeToAlerts()
        {
            // Unsubscribing first clears each model's subscribed flag; without it
            // SubscribeForAlerts would return early and keep the old schedule.
            UnsubscribeToAlerts();
            SubscribeForAlerts();
        }

        #endregion 
    }
}
