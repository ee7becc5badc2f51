/*
 * Declares a change-notification delegate and a flags enum of filter change kinds, where
 * RefreshResynchronize has the same value as DynamicFilterChanged.
 */
using System;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    internal delegate void DataStoreChangedHandler(EnterpiseNotification notifyType, ChangeEventArgs args);

    [Flags]
    public enum FilterChangeType
    {
        FilterNotChanged = 0,
        DynamicFilterChanged = 1,
        StaticFilterChanged = 2,
        RefreshResynchronize = DynamicFilterChanged
    }
}
