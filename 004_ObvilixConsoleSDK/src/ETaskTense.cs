/*
 * Places a task relative to now as past, present or future, valued 1 to 3, with invalid as 0. The
 * many aliases, such as RUNNING and Scheduled, only rename these three.
 */
using System;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public enum ETaskTense
    {
        invalid,
        past,
        present,
        future,

        // Other names callers give the same tenses.
        PAST = past, ETT_PAST = past, Completed = past, NO_LONGER_ACTIVE = past,
        Present = present, ETT_PRESENT = present, NOW = present, Now = present, immediate = present, Immediate = present, RUNNING = present,
        Future = future, FUTURE = future, Scheduled = future, SCHEDULED = future
    }
}
