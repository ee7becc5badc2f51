using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// An object whose parts (named by T) are locked before they are changed; the LockId that Lock
    /// returns is the key for the change and for Unlock.
    /// </summary>
    public interface ILockable<T>
    {
        LockId Lock(T item);

        bool IsAnyPartLocked(T item);

        bool Unlock(LockId key, T item);
    }
}

// Named by using lines beside ILockable's users (IAlertsManager, the alert event handlers).
namespace Obvilix.Console.SDK.Collections
{
}
