/*
 * Declares power-save alert codes with explicit numbers 2000, 2001 and 2002.
 */
using System;

namespace Obvilix.Console.MMC.Alerts
{
    public enum PowerSaveAlertModel
    {
        WksRunningOlderProductVersion = 2000,
        ProductLicenseExpired = 2001,
        PolicyAdjustmentRequest = 2002
    }
}
