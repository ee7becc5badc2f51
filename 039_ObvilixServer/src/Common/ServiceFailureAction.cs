/*
 * Names the service failure actions, numbered as the Win32 SC_ACTION_TYPE values 0 to 3.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Server.Common
{
    public enum ServiceFailureAction
    {
        SC_ACTION_NONE = 0,
        SC_ACTION_RESTART = 1,
        SC_ACTION_REBOOT = 2,
        SC_ACTION_RUN_COMMAND = 3
    }
}
