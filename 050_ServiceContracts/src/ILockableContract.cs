using System;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Locking of one kind of item across the service boundary. Lock returns null when the item
    /// is already locked by another key.
    /// </summary>
    [ServiceContract(Namespace = "Obvilix.Services.Locks")]
    public interface ILockableContract<T>
    {
        [OperationContract]
        LockId Lock(T item);

        [OperationContract]
        Boolean IsLocked(T item);

        [OperationContract]
        Boolean Unlock(LockId key, T item);
    }
}
