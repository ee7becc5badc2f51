namespace Obvilix.Server.Common
{
    /// <summary>
    /// Whether alerts run, how long their history is kept and whether they are e-mailed.
    /// </summary>
    public class AlertsConfig : ServerConfigXmlBase
    {
        public AlertsConfig()
        {
            AlertsEnabled = ServerConstants.DefaultAlertsEnabled;
            AlertsRDBExpiryDays = ServerConstants.DefaultRDBExpiryDays;
            AlertsODBExpiryDays = ServerConstants.DefaultODBExpiryDays;
            EnableAlertsEmailNotification = ServerConstants.DefaultEnableEmailNotification;
        }

        public bool AlertsEnabled { get; set; }
        public int AlertsRDBExpiryDays { get; set; }
        public int AlertsODBExpiryDays { get; set; }
        public bool EnableAlertsEmailNotification { get; set; }
    }
}
