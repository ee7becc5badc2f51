/*
 * Internal schedule kind of a task, with explicit values 0 to 3 that stay fixed if the names are
 * reordered.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Serializable]
    internal enum ETaskScheduleType
    {
        invalid = 0,
        notScheduled = 1,
        oneTime = 2,
        recurrent = 3
    }
}
