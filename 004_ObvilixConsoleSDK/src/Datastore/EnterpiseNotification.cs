using System;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// Kinds of data store change a subscriber can be notified of. Subscriptions match by value,
    /// so the names each layer uses for one kind of change share that kind's value.
    /// </summary>
    [Serializable]
    public enum EnterpiseNotification
    {
        /// <summary>Workstation status inserted or updated.</summary>
        StatusInsertUpdate,
        CBQ                     = StatusInsertUpdate,
        LKSInsertUpdate         = StatusInsertUpdate,
        WORKSTATION_STATUS      = StatusInsertUpdate,
        LimitedUserAgentStatus  = StatusInsertUpdate,

        /// <summary>Workstations deleted (or no longer belonging to this server); carries their ids.</summary>
        StatusDelete,
        CBQDelete               = StatusDelete,
        WORKSTATION_DELETED     = StatusDelete,
        WksDeleted              = StatusDelete,
        WKS_DELETED             = StatusDelete,
        DeletedWorkstations     = StatusDelete,
        DeleteWorkstationEntry  = StatusDelete,
        BadServerSource         = StatusDelete,

        LogEventsInsert,
        LogEventsDelete,

        /// <summary>Workstation ids switched; carries the new id and the old ones.</summary>
        WorkstationIdChanged,
        WORKSTATION_ID_CHANGE   = WorkstationIdChanged,
        SwitchWorkstationId     = WorkstationIdChanged,
        Removed                 = WorkstationIdChanged,

        WORKSTATION_INSERTED,
        WORKSTATION_TEMP_STATUS,
        WorkstationChanged,
        ConfigChanged,
        PackageChanged,

        /// <summary>Delayed notification of some change in the data store.</summary>
        DBCONTEXT
    }
}

// Named by a using line in ChangeEventArgs.cs; its types are all in Datastore.
namespace Obvilix.Console.SDK.Licensing
{
}
