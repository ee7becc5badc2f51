using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The core server, host of a loadin on the server side.
    /// </summary>
    public interface ICoreServer : ICoreBase
    {
        /// <summary>
        /// Connection string of the reporting database.
        /// </summary>
        string RDBConnectionString { get; }

        IEventFilterFactory EventFilterManager { get; }

        IEventFilterSubscriptionManager EventNotificationManager { get; }
    }
}
