using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Invalid is 0; the rest place a task in time.
    /// </summary>
    [Serializable]
    public enum ETaskTense
    {
        invalid,
        past,
        present,
        future
    }
}
