using System;

namespace Obvilix.Console.MMC.Alerts
{
    /// <summary>
    /// Serializable so it is stored inside the saved configuration.
    /// </summary>
    [Serializable]
    public class AlertModelSettings : Common.XmlSerializerComparable
    {
        /// <summary>
        /// Time between last alert and next alert
        /// </summary>
        public TimeSpan AlertScheduleTime { get; set; }
        
        /// <summary>
        /// Last time the Alert was fired
        /// </summary>
        public DateTime AlertLastFireTime { get; set; }
    }
}
