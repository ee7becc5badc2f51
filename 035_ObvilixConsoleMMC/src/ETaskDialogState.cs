/*
 * Task dialog states; invalid is 0, the enum default.
 */
using System;

namespace Obvilix.Console.MMC
{
    public enum ETaskDialogState
    {
        invalid = 0,
        idle,
        retrieveInProgress,
        applyInProgress
    }
}
