using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Adds only constructors; all data access comes from DataStoreAccessProxy. The internal
    /// constructor is the same as passing a null client.
    /// </summary>
    public class DataStoreAccess : DataStoreAccessProxy
    {
        /// <summary>
        /// Creation if only local data is needed
        /// </summary>
        /// <param name="enableNotification"></param>
        internal DataStoreAccess(bool enableNotification)
            : this(enableNotification, null)
        {
        }

        /// <summary>
        /// Creation for doing remote calls, calls local if client is null
        /// </summary>
        /// <param name="enableNotification"></param>
        /// <param name="client"></param>
        public DataStoreAccess(bool enableNotification, DataStoreAccessClient client)
            : base(enableNotification, client)
        {
        }
    }
}
