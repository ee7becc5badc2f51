/*
 * Bit flags describing how a console action is shown, selected, scheduled and run, combined with
 * bitwise OR and tested by masking. Most names own one bit, from 0x1 up to 0x40000000. The aliases
 * at the end reuse existing bits, so setting ShowInActionList is exactly the same as setting
 * Visible.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Flags]
    public enum ActionAttributes : int
    {
        /// <summary>
        /// None is zero, so masking any value with it gives zero, and Enum.HasFlag(None) is true
        /// for every value.
        /// </summary>
        None                        = 0x00000,
        /// <summary>The console asks before a task runs it on the management server.</summary>
        WarnIfTargetCoreServer      = 0x00001,
        Visible                     = 0x00002,
        SingleWorkstationAction     = 0x00004,
        MultiWorkstationAction      = 0x00008,
        CanRunImmediate             = 0x00010,
        CanBeScheduled              = 0x00020,
        RequiresConfiguration       = 0x00040,
        ManagedWorkstationAction    = 0x00080,
        UnmanagedWorkstationAction  = 0x00100,
        DoubleWorkstationAction     = 0x00200,
        SeparatorAbove				= 0x00400,
        SeparatorBelow				= 0x00800,
        InstallApplication          = 0x01000,
        /// <summary>
        /// InstallTrustedApplication is 0x03000, which contains the InstallApplication bit 0x01000
        /// plus 0x02000, so a mask test for InstallApplication also succeeds on a trusted install;
        /// 0x02000 has no name of its own.
        /// </summary>
        InstallTrustedApplication   = 0x03000,
        UninstallApplication        = 0x04000,
        DoesNotRequireLatestAgent   = 0x08000,
        PerformReboot               = 0x10000, 
        CanBeScheduledSingleTimeOnly = 0x20000,
        ForceUserConfirmation       = 0x40000,
        ConfirmBeforeSend           = 0x80000,
        ShowTaskStatus              = 0x100000,
        ShowProgressBar             = 0x200000,
        AddDownloadMessage          = 0x400000,
        ReportCoreAction            = 0x800000,
        IsSingleInstanceTimedAction = 0x1000000,
        EnableMultipleSelectionLimited = 0x2000000,
        SUPPORTS_WAKEUP             = 0x4000000,
        ACTION_REQUIRES_PROTECTION_DISABLED = 0x8000000,
        ACTION_REQUIRES_AE_UNLOCKED = 0x10000000,
        /// <summary>The action may not be installed on the management server.</summary>
        NoServerInstall             = 0x20000000,
        /// <summary>The action may not run on the management server.</summary>
        NoServerExecution           = 0x40000000,

        // Other names callers give the flags above.
        ShowInActionList            = Visible,
        EnableSingleSelection       = SingleWorkstationAction,
        EnableForMultipleSelections = MultiWorkstationAction,
        ShowSchedulingOptions       = CanBeScheduled
    }
}
