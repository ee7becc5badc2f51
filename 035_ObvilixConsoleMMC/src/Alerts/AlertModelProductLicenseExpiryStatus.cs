/*
 * Checks whether the product license has expired or is exactly 30 days from expiry, and adds one
 * server alert when either holds. The base class's daily timer calls CheckAndAddAlertIfRequired.
 * That method reads the license from the shared configuration and picks the description, then
 * hands it to AddAlert. AddAlert posts the alert, stores today's date as the last fire time in
 * both the base field and the configuration, and saves the configuration between a server Lock and
 * Unlock.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// Class to check product license is about to expire/has expired
    /// </summary>
    public class AlertModelProductLicenseExpiryStatus : AlertModelBase
    {
        #region member variables
        /// <summary>
        /// Server whose AlertsManager receives the alert and which locks and saves the
        /// configuration.
        /// </summary>
        private ICoreServer _OwnerServer;
        /// <summary>
        /// The same configuration object supplies the license details and the alert settings, and
        /// it is saved back after each alert.
        /// </summary>
        private PowerSaveServerConfiguration _PowerSaveServerConfiguration;
        #endregion

        #region CTOR
        public AlertModelProductLicenseExpiryStatus(ICoreServer ownerServer, PowerSaveServerConfiguration powerSaveServerConfiguration)
        {
            _OwnerServer = ownerServer;

            _PowerSaveServerConfiguration = powerSaveServerConfiguration;

            //Get alert settings
            _AlertModelCheckTime = _PowerSaveServerConfiguration.AlertModelConfiguration.CheckTime;

            //Get License expiry status alert settings
            _AlertLastFireTime = _PowerSaveServerConfiguration.AlertModelConfiguration.LicenseExpiryStatus.AlertLastFireTime;
            // The base class compares this interval with the days since _AlertLastFireTime before
            // calling CheckAndAddAlertIfRequired.
            _AlertScheduleTime = _PowerSaveServerConfiguration.AlertModelConfiguration.LicenseExpiryStatus.AlertScheduleTime;
            
        }
        #endregion

        #region Override from AlertModelBase
        protected override void CheckAndAddAlertIfRequired()
        {
            LicenseInfo licenseInfo = _PowerSaveServerConfiguration.LicenseInfoDetails;
            // An empty or null key counts as unlicensed, so no alert is raised.
            if (string.IsNullOrEmpty(licenseInfo.Key))
            {
                // Unlicensed
                // No alert needs to be added
                return;
            }

            bool isToAddAlert = false;
            string alertDescription = "";
            // Evaluation and rental licenses never produce an alert here; only other types reach
            // the expiry test.
            if (licenseInfo.Type != LicenseType.ProductEvaluation && 
                licenseInfo.Type != LicenseType.Rental)
            {
                // ExpiryDate is used as a tick count, which is what the DateTime(long) constructor
                // expects.
                DateTime licenseExpiryDateTime = new DateTime(licenseInfo.ExpiryDate);
                // Only calendar dates are compared, so the time of day is dropped. For example,
                // expiry on the 10th checked on the 8th gives 2.
                int numberOfDaysForExpiry = (licenseExpiryDateTime.Date - DateTime.Now.Date).Days;
                // Zero means the license expires today, and a negative count means it has already
                // expired; both produce the expired alert.
                if (numberOfDaysForExpiry <= 0)
                {
                    isToAddAlert = true;
                    alertDescription = string.Format(PowerSaveResourceMgr.GetString("tag_am_ProductLicenseHasExpiredDetails"),
                        "Obvilix Power Save Enterprise");
                }
                else if (numberOfDaysForExpiry == 30)
                {
                    // Only an exact count of 30 days qualifies, so the about-to-expire alert
                    // appears only when a check runs on that day.
                    isToAddAlert = true;
                    alertDescription = string.Format(PowerSaveResourceMgr.GetString("tag_am_ProductLicenseAboutExpireDetails"),
                        "Obvilix Power Save Enterprise");
                }
            }

            if (isToAddAlert)
            {
                // AddAlert runs only after one of the two branches has set a description.
                AddAlert(alertDescription);
            }
        }

        #endregion

        #region Backend methods 

        /// <summary>
        /// Add the alert to server
        /// </summary>
        /// <param name="alertDescription">Description to display</param>
        private void AddAlert(string alertDescription)
        {
            try
            {
                // The alert carries an empty workstation list because it concerns the product, not
                // any single workstation.
                AlertInfo alert = new AlertInfo(new AlertModelId(PowerSaveConstants.ProductId, 
                    2001), 
                    new System.Collections.Generic.List<WorkstationId>(), alertDescription);

                // If this call throws, the catch below swallows the exception and the last fire
                // time is not updated.
                _OwnerServer.AlertsManager.AddAlert(alert);

                //Save last fire time to powersave configuration
                _AlertLastFireTime =
                    _PowerSaveServerConfiguration.AlertModelConfiguration.LicenseExpiryStatus.AlertLastFireTime = DateTime.Now.Date;
                // The configuration must be locked to get the LockId that SaveConfiguration and
                // Unlock require.
                LockId id = _OwnerServer.Lock(_PowerSaveServerConfiguration);
                _OwnerServer.SaveConfiguration(id, _PowerSaveServerConfiguration);
                _OwnerServer.Unlock(id, _PowerSaveServerConfiguration);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
