using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Bit flags; zero means shown in every task view.
    /// </summary>
    [Flags]
    public enum EDisplayOptions
    {
		none	= 0,
		doNotShowInScheduled = 0x01,
        doNotShowInActive = 0x02,
        doNotShowInHistory = 0x04,
        /// <summary>
        /// The task can only run now: the console does not offer to schedule it.
        /// </summary>
        nowOnly = 0x08,
        /// <summary>
        /// The task was made for a workstation agent that called in; the server keeps it one day.
        /// </summary>
        CALLING_AGENT = 0x10,

        // Other names the task processor and its console give the same options.
        HideInScheduledMode = doNotShowInScheduled, HideInImmediateMode = doNotShowInActive, HideInCompletedMode = doNotShowInHistory,
        NowOnly = nowOnly,
        DISPLAY_IN_TASKS_TAB_ONLY = doNotShowInActive,
        DISPLAY_IN_WORKSTATIONS_TAB_ONLY = doNotShowInScheduled | doNotShowInHistory
    }
}
