/*
 * Declares the enumerations for workstation power modes, power-save install state, status column
 * values, license types and timeout actions. The file holds no logic.
 */
using System;
using Microsoft.ManagementConsole;
using System.Timers;
using System.Windows.Forms;
using Obvilix.SDK.Common;
using CommonTypes;
using Obvilix.Console.MMC.WCF;
using WinAuditSDK;
using System.ServiceModel;
using Obvilix.SDK.Logger;
using Obvilix.Database.SDK;
using Obvilix.Console.Core.Helpers;
using ConsoleSDK;

namespace Obvilix.Console.MMC
{
    #region Enums

    /// <summary>
    /// Values are implicit, from standby = 0 to notPowerSaving = 12, so inserting a member shifts
    /// every later value.
    /// </summary>
    internal enum WorkstationPowerMode
    {
        standby,
        hibernate,
        off,
        full_standby,
        full_hibernate,
        full_off,
        audit_standby,
        audit_hibernate,
        audit_off,
        native_standby,
        native_hibernate,
        native_off,
        notPowerSaving
    }

    public enum PowerSaveState
    {
        notInstalled,
        installed,
        uninstalled,
    }

    public enum StatusColumnValues
    {
        Unkown = 0,
        Pending = 1,
        Online = 2,
        Offline = 3,
    }

    public enum PowerSaveLicnseType
    {
        /// <summary>
        /// First equals None and Last equals SubscriptionNotForResale, so the values 0 and 6 may
        /// each print as either name.
        /// </summary>
        LicenseType_First = 0,
        LicenseType_None = 0,
        LicenseType_Standard = 1,
        LicenseType_Eval = 2,
        LicenseType_NotForResale = 3,
        LicenseType_Subscription = 4,
        LicenseType_SubscriptionEval = 5,
        LicenseType_SubscriptionNotForResale = 6,
        LicenseType_Last = 6
    }

    enum TIMEOUT_ACTION
    {
        /// <summary>
        /// The values skip 2 and 3, so casting either of those numbers gives an unnamed value.
        /// </summary>
        TA_NONE = 0,
        TA_MONITOR = 1,
        TA_SHUTDOWN = 4
    }

    #endregion
}
