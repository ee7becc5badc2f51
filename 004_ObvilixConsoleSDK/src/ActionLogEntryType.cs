/*
 * Kinds of action log entry, numbered 0 to 4 in declaration order.
 */
using System;

namespace Obvilix.Console.SDK
{
    public enum ActionLogEntryType
    {
        Started,
        Progressed,
        Completed,
        ApproveAction,
        Synchronize
    }

}
