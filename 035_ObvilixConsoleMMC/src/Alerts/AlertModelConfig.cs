using System;

namespace Obvilix.Console.MMC.Alerts
{
    [Serializable]
    public class AlertModelConfig : Common.XmlSerializerComparable
    {
        /// <summary>
        /// Time to check Alert
        /// </summary>
        public TimeSpan CheckTime { get; set; }
        
        /// <summary>
        /// Setting for alert 'WksRunningOlderProductVersion'
        /// </summary>
        public AlertModelSettings WksRunningOlderProductVersion { get; set; }

        /// <summary>
        /// Settings for alert "LicenseExpiryStatus"
        /// </summary>
        public AlertModelSettings LicenseExpiryStatus { get; set; }

        #region CTOR

        /// <summary>
        /// Default constructor
        /// </summary>
        public AlertModelConfig()
        {
            //By default alerts would be checked at 10am
            CheckTime = new TimeSpan(10, 0, 0);
            //By default 30 days after last fired time
            WksRunningOlderProductVersion = new AlertModelSettings()
            {
                AlertScheduleTime = new TimeSpan(30, 0, 0, 0),
                AlertLastFireTime = default(DateTime),
            };

            //By default 7 days after last fired time
            LicenseExpiryStatus = new AlertModelSettings()
            {
                AlertScheduleTime = new TimeSpan(7, 0, 0, 0),
                AlertLastFireTime = default(DateTime),
            };
        }
        #endregion
    }
}
