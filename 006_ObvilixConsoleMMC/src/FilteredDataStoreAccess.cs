/*
 * Provides data-store access through a workstation filter created by the groups manager's factory.
 * Change notifications are handed to the data-store client's PerformCallback rather than invoked
 * directly.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    public class FilteredDataStoreAccess : ConsoleDataStoreAccessEx_Filter
    {
        private CoreServiceClient CoreClient
        {
            get;
            set;
        }

        internal FilteredDataStoreAccess(CoreServiceClient coreClient, bool enableNotification, DataStoreAccessHelper datastore)
          : base(enableNotification, coreClient.GroupsManager.Factory.CreateFilter(), datastore)
        {
            CoreClient = coreClient;
        }

      protected override void NotifySubscribers(EnterpiseNotification notifyType, ChangeEventArgs args)
      {
          DataStoreAccessHelper.DBChanged handler = GetEventDelegate(notifyType);
          // When no delegate is registered for this notification type, nothing is dispatched.
          if (handler != null)
          {
              CoreClient.DataStoreClient.PerformCallback(handler, notifyType, args);
          }
      }
    }
}
