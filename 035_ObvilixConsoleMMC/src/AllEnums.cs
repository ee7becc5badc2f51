/*
 * Declares the enumerations shared by the console's power-save code: power-save modes, poweroff
 * states, power actions, license types, uninstall methods, action failure codes, bit-clause
 * operations, comparison operators and report types. Many members carry a Description attribute
 * whose text is a tag_ prefixed string, not display text, so anything reading those attributes
 * receives the tag.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Values are implicit from audit = 0, so full is 1, disable 2, deferredMode 3 and
    /// restartRequired 4; inserting a member before the end renumbers every later one.
    /// </summary>
    public enum EPowerSaveMode
    {
        audit = 0,
        full,
        disable,
        deferredMode,
        restartRequired,
    };

    /// <summary>
    /// None is -1, which keeps it outside the 0 to 2 range used by Standby, Hibernate and Shutdown.
    /// </summary>
    public enum EPoweroffState
    {
        // Used internally; not for client's consumption

        EPoweroffState_None = -1,

        //
        // Client's consumption only - use this
        //

        EPoweroffState_Standby = 0x0,
        EPoweroffState_Hibernate = 0x1,
        EPoweroffState_Shutdown = 0x2,
    };

    /// <summary>
    /// Values 0 to 11 pair a full, audit or native flavour with an action, while unknown (-1) and
    /// notPowerSaving (12) stand outside that scheme. The layout is not uniform: monitor actions
    /// take 0 to 2 in full, audit, native order, while the PC actions run in blocks of three, 3 to
    /// 5 full, 6 to 8 audit and 9 to 11 native.
    /// </summary>
    public enum PowerAction
    {
        unknown = -1,
        full_monitorStandbyAndOff = 0,
        audit_monitorStandbyAndOff = 1,
        native_monitorStandbyAndOff = 2,
        full_pcStandby = 3,
        full_pcHibernate = 4,
        full_pcOff = 5,
        audit_pcStandby = 6,
        audit_pcHibernate = 7,
        audit_pcOff = 8,
        native_pcStandby = 9,
        native_pcHibernate = 10,
        native_pcOff = 11,
        notPowerSaving = 12,
    };

    public enum EPowerSaveLicenseType
    {
        [Description("tag_pslt_None")]
        None = 0,

        [Description("tag_pslt_Full")]
        Full = 1,

        [Description("tag_pslt_Eval")]
        Eval = 2,

        [Description("tag_pslt_NotForResale")]
        NotForResale = 3,

        [Description("tag_pslt_Subscription")]
        Subscription = 4,

        [Description("tag_pslt_SubscriptionEval")]
        SubscriptionEval = 5,

        [Description("tag_pslt_SubscriptionNotForResale")]
        SubscriptionNotForResale = 6,

        /// <summary>
        /// Unmanaged reuses the Description of None, so looking a member up by its Description
        /// alone cannot tell these two apart.
        /// </summary>
        [Description("tag_pslt_None")]
        Unmanaged = 7,
    };

    public enum EPowerSaveUninstallMethod
    {
        byName = 0,
        byProductCode,
    };

    public enum PowerSaveActionFailureCode
    {
        [Description("tag_tar_invalid")]
        invalid = 0,

        [Description("tag_tar_no_failure")]
        no_failure = 1,

        [Description("tag_tar_failed")]
        failed = 2,

        [Description("tag_tar_taskCancelled")]
        taskCancelled = 3,

        [Description("tag_tar_accessDenied")]
        accessDenied = 4,

        [Description("tag_tar_systemMgmtException")]
        systemManagementException = 5,

        /// <summary>
        /// From notFound on, the codes restart at 0x500 (1280) and count up to platformNotSupported
        /// at 0x507 (1287), leaving a gap after systemManagementException (5).
        /// </summary>
        [Description("tag_tar_notFound")]
        notFound = 0x500,

        [Description("tag_tar_trialExpired")]
        trialExpired = 0x501,

        [Description("tag_tar_invalidLicenseKey")]
        invalidLicenseKey = 0x502,

        [Description("tag_tar_wksNeedToUpgrade")]
        wksNeedToUpgrade = 0x503,

        [Description("tag_tar_sameVersionAlreadyInstalled")]
        sameVersionAlreadyInstalled = 0x504,

        [Description("tag_tar_StatusNotMatched")]
        StatusNotMatched = 0x505,

        [Description("tag_tar_Timeout")]
        TimeOut = 0x506,

        [Description("tag_tar_platformNotSupported")]
        platformNotSupported = 0x507,
    };

    /// <summary>
    /// Invalid is 0, the default value of any enum field, so an uninitialized operation reads as
    /// Invalid.
    /// </summary>
    internal enum EBitClauseOperations
    {
        Invalid = 0,
        Set = 1,
        Unset = 2,
    };

    public enum OperationEnum
    {
        Equals = 0,
        LessThan = 1,
        LessThanEqualTo = 2,
        GreaterThan = 3,
        GreaterThanEqualTo = 4,
        NotEquals = 5,
    };

    [Serializable]
    public enum PSCustomReportType
    {
        customConsumptionProfile = 0,
        customPolicy = 1,
        customWorkstationGroup = 2,
        customTopPowerSavers = 3,
        customBottomPowerSavers = 4,
    };

    [Serializable]
    public enum PSReportType
    {
        full = 0,
        audit = 1,
        summaryFull = 2,
        detailedFull = 3,
        summaryAudit = 4,
        detailedAudit = 5,
        fullOperation = 6,
        auditOnly = 7,
        configurationSettings = 8,
        systemActivity = 9,
    };
}
