/*
 * Two internal timing points for a prompt, numbered 0 and 1.
 */
using System;

namespace Obvilix.Console.SDK
{
    internal enum EPromptTime
    {
        BeforeCreateAndConfigure,
        DuringEnqueueTask
    }
}
