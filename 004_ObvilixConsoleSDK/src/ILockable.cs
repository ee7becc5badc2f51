using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An object whose parts (named by T) are locked before they are changed.
    /// </summary>
    public interface ILockable<T>
    {
    }
}

// Named by using lines beside ILockable's users (IAlertsManager, the alert event handlers).
namespace Obvilix.Console.SDK.Collections
{
}
