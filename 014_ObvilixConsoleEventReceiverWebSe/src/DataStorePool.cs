using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Obvilix.Console.EventReceiverWebService
{
    /// <summary>
    /// DataStorePool is used to supply the SoapReceiver service with DataStoreAccessHelper objects.
    /// Each access to a DataStoreAccessHelper should be gained using the WaitOne() method and then freed using the Release() method of the DataStorePool.
    /// The number of DataStoreAccessHelper objects created by DataStorePool is determined by the poolSize constructor parameter.
    /// </summary>
    public class DataStorePool
    {
        private Tracing _tracer = new Tracing(
             "CoreConsole", "SoapReceiver");

        private int _poolSize = 0;

        Semaphore _semaphore = null;

        // Semaphore allows up to the same number of threads as the number of DataStoreAccessHelper objects in the pool.
        private object _lock = new object(); // Guards access to the pool of DataStoreAccessHelper objects.

        // Key: DataStoreAccessHelper Value: ID of the thread holding it. -1 if not in use.
        private Dictionary<DataStoreAccessHelper, int> _dataStores = new Dictionary<DataStoreAccessHelper, int>();

        /// <summary>
        /// The constructor of the DataStorePool class takes the number of DataStoreAccessHelper objects the user wants stored in the pool. That is the poolSize.
        /// The constructor creates dataStore objects and adds them to a pool.
        /// DataStoreAccessHelper objects are created using the CreateServerDataStoreAccess() function.
        /// </summary>
        /// <param name="poolSize"></param>
        public DataStorePool(int poolSize)
        {
            _poolSize = poolSize;

            // Starting and maximum counts both equal the pool size, so every helper begins as
            // available. A count of 0 makes every wait block, and a negative size makes the
            // Semaphore constructor throw.
            _semaphore = new Semaphore(_poolSize, _poolSize);

            for (int i = 0; i < _poolSize; ++i)
            {
                // Each helper starts with the value -1, which marks it as free; any other value is
                // the managed ID of the thread holding it.
                _dataStores.Add((DataStoreAccessHelper)ConsoleDataStoreAccess.CreateServerDataStoreAccess(false), -1);
            }

            _tracer.Trace("DataStorePool: Created pool of size: " + _poolSize);
        }

        /// <summary>
        /// The WaitOne() method is to be used by threads that require access to a DataStoreAccessHelper.
        /// This method calls the WaitOne function of the contained semaphore to determine if any DataStoreAccessHelpers are available in the pool.
        /// If a DataStoreAccessHelper is available the thread is allowed to continue executing, but at most poolSize threads will have access to a DataStoreAccessHelper.
        /// Any thread without access to a DataStoreAccessHelper is placed in a wait state by the Semaphore and will continue executing when another thread is finished with its DataStoreAccessHelper and calls the Release() method.
        /// The Release() method is called by each thread that gained access to a DataStoreAccessHelper once it is finished using that DataStoreAccessHelper.
        /// If a DataStoreAccessHelper is available then the pool is searched and the first available DataStoreAccessHelper is marked as taken and returned from this function.
        /// </summary>
        /// <returns>The DataStoreAccessHelper that this thread is allowed to use or null if no DataStoreAccessHelper is available.</returns>
        public DataStoreAccessHelper WaitOne()
        {
            _tracer.Trace("DataStorePool: WaitOne entered for thread: " + Thread.CurrentThread.ManagedThreadId);
            DataStoreAccessHelper dataStore = null;
            try
            {
                // Waits with no time limit; this call returns only once a slot is free.
                if (_semaphore.WaitOne() == true)
                {
                    try
                    {
                        lock (_lock)
                        {
                            // Holding a semaphore slot should guarantee a free entry, because at
                            // most poolSize threads pass the wait and there are exactly poolSize
                            // entries. If none is found, First throws, the error is logged and
                            // null is returned while the slot stays taken.
                            dataStore = _dataStores.First(kvp => kvp.Value.Equals(-1)).Key;
                            _dataStores[dataStore] = Thread.CurrentThread.ManagedThreadId;
                        }
                    }
                    catch
                    {
                        _tracer.Error("DataStorePool: Semaphore available for thread: " + Thread.CurrentThread.ManagedThreadId + " but no DataStoreAccessHelper available in pool.");
                    }
                }
            }
            catch
            {
                _tracer.Error("DataStorePool: Unexpected exception for thread: " + Thread.CurrentThread.ManagedThreadId + " while waiting for DataStorePool."); 
            }
            // Logs a null result when the wait failed or no free entry was found, so a caller must
            // check for null before using the helper.
            _tracer.Trace("DataStorePool: WaitOne for thread: " + Thread.CurrentThread.ManagedThreadId + " returning dataStore hash: " + (dataStore != null ? dataStore.GetHashCode().ToString() : "null"));
            return dataStore;
        }

        /// <summary>
        /// The WaitOne() method is to be used by threads that require access to a DataStoreAccessHelper.
        /// This method calls the WaitOne function of the contained semaphore to determine if any DataStoreAccessHelpers are available in the pool.
        /// If a DataStoreAccessHelper is available the thread is allowed to continue executing, but at most poolSize threads will have access to a DataStoreAccessHelper.
        /// Any thread without access to a DataStoreAccessHelper is placed in a wait state by the Semaphore and will continue executing when another thread is finished with its DataStoreAccessHelper and calls the Release() method.
        /// The Release() method is called by each thread that gained access to a DataStoreAccessHelper once it is finished using that DataStoreAccessHelper.
        /// </summary>
        /// <returns>The DataStoreAccessHelper that this thread is allowed to use or null if no DataStoreAccessHelper is available.</returns>
        public DataStoreAccessHelper WaitOne(TimeSpan timeout)
        {
            _tracer.Trace("DataStorePool: WaitOne entered for thread: " + Thread.CurrentThread.ManagedThreadId);
            DataStoreAccessHelper dataStore = null;
            try
            {
                // Returns false once the timeout passes with no slot free, and the method then
                // returns null. A zero timeout only tests the semaphore and returns at once.
                if (_semaphore.WaitOne(timeout) == true)
                {
                    try
                    {
                        lock (_lock)
                        {
                            // Holding a semaphore slot should guarantee a free entry, because at
                            // most poolSize threads pass the wait and there are exactly poolSize
                            // entries. If none is found, First throws, the error is logged and
                            // null is returned while the slot stays taken.
                            dataStore = _dataStores.First(kvp => kvp.Value.Equals(-1)).Key;
                            _dataStores[dataStore] = Thread.CurrentThread.ManagedThreadId;
                        }
                    }
                    catch
                    {
                        _tracer.Error("DataStorePool: Semaphore available for thread: " + Thread.CurrentThread.ManagedThreadId + " but no DataStoreAccessHelper available in pool.");
                    }
                }
            }
            catch
            {
                _tracer.Error("DataStorePool: Unexpected exception for thread: " + Thread.CurrentThread.ManagedThreadId + " while waiting for DataStorePool.");
            }
            _tracer.Trace("DataStorePool: WaitOne for thread: " + Thread.CurrentThread.ManagedThreadId + " returning dataStore hash: " + (dataStore != null ? dataStore.GetHashCode().ToString() : "null"));
            return dataStore;
        }

        /// <summary>
        /// The Release() method is to be called to mark the DataStoreAccessHelper in use as available once more.
        /// It also increments the semaphore in use for the DataStoreAccessHelper pool if the DataStoreAccessHelper is part of this pool.
        /// This method finds the DataStoreAccessHelper passed in in the pool and marks it as available or returns that it is not there.
        /// </summary>
        /// <param name="dataStore">The DataStoreAccessHelper that is being released for use by another thread.</param>
        /// <returns>The value of the semaphore used by the DataStorePool.</returns>
        public int Release(DataStoreAccessHelper dataStore)
        {
            // A null argument throws here, outside the lock, before any pool state is read.
            _tracer.Trace("DataStorePool: Release entered for thread: " + Thread.CurrentThread.ManagedThreadId + " and dataStore hash: " + dataStore.GetHashCode());
            // Stays -1 when the helper is unknown or owned by another thread, so callers can tell
            // a refused release from a real count.
            int semaphoreCount = -1;
            lock (_lock)
            {
                // Ownership is keyed by managed thread ID, so a helper must be released on the
                // same thread that took it; a release from any other thread falls to the warning
                // branch and neither frees the helper nor returns a semaphore slot.
                if (_dataStores.ContainsKey(dataStore) && _dataStores[dataStore] == Thread.CurrentThread.ManagedThreadId)
                {
                    _tracer.Trace("DataStorePool: Found key in use for dataStore hash: " + dataStore.GetHashCode());
                    try
                    {
                        _tracer.Trace("DataStorePool: About to release semaphore for thread: " + Thread.CurrentThread.ManagedThreadId + " and dataStore hash: " + dataStore.GetHashCode());
                        // The slot is returned before the entry is marked free, but both happen
                        // inside the lock, so a waiter that wakes from the semaphore blocks on the
                        // lock until the entry reads -1 and can then find it.
                        semaphoreCount = _semaphore.Release();
                        _dataStores[dataStore] = -1;
                    }
                    catch
                    {
                        // When Release throws, the entry keeps the current thread ID, so that
                        // helper stays marked as taken; the pool size is returned in place of the
                        // semaphore count.
                        semaphoreCount = _poolSize;
                        _tracer.Warning("DataStorePool: Unexpected exception releasing semaphore for thread: " + Thread.CurrentThread.ManagedThreadId);
                    }
                }
                else
                {
                    _tracer.Warning("DataStorePool: DataStoreAccessHelper not in pool, not in use, or not owned by thread: " + Thread.CurrentThread.ManagedThreadId);
                }
            }
            return semaphoreCount;
        }
    }
}
