/*
 * Lock identifier type built on UniqueId, with only a default constructor.
 */
#region Using Directives

using System;

#endregion

namespace Obvilix.Console.Common
{
    [Serializable]
    public sealed class LockId : UniqueId
    {
        public LockId() : base() { }
    }
}
