using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Xunit;

namespace Obvilix.Tests.DataStoreAccess
{
    public class DataStoreAccessTests
    {
        private class DelayStore : ConsoleDataStoreAccessEx_Delay
        {
            public DelayStore() : base(false) { }
            public void StatusChanged() { NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.StatusInsertUpdate)); }
        }

        [Fact]
        public void AStatusChangeWhileTheSubscriberRunsGivesItAnotherCallback()
        {
            using (var store = new DelayStore())
            {
                store.SubscribeToLksNotifications((s, a) => { }, EnterpiseNotification.CBQ, 50);
                int calls = 0;
                var second = new ManualResetEvent(false);
                store.StatusInsertUpdate += (s, a) =>
                {
                    if (Interlocked.Increment(ref calls) == 1)
                        store.StatusChanged();
                    else
                        second.Set();
                };

                store.StatusChanged();
                Assert.True(second.WaitOne(5000));
            }
        }

        [Fact]
        public void UnreachableServerFailsTheCallWithADataStoreExceptionCarryingTheServersMessage()
        {
            SqlConfig old = ServerConfig.Instance.DataStore;
            ServerConfig.Instance.DataStore = new SqlConfig { HostName = "127.0.0.1", InstanceName = string.Empty, UseSqlAuthentication = true, UserId = "sa", Password = "pw" };
            try
            {
                using (var dataStore = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false))
                {
                    var ex = Assert.Throws<DataStoreException>(() => dataStore.UpdateStatus(new WorkstationStatus(new WorkstationId(Guid.NewGuid()))));
                    Assert.False(string.IsNullOrEmpty(ex.ORIGINALDESCRIPTION));
                    Assert.DoesNotContain("deadlock", ex.ORIGINALDESCRIPTION);
                }
            }
            finally
            {
                ServerConfig.Instance.DataStore = old;
            }
        }

        [Fact]
        public void ServerFilterKeepsThisServersRowsAndTagsUpdatesWithItsId()
        {
            var inner = new ComputedStatusDataStoreAccess(false);
            var filter = new DataStoreAccessServerFilter(inner);
            var mine = new WorkstationId(Guid.NewGuid());
            var other = new WorkstationId(Guid.NewGuid());
            var name = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MachineName");

            filter.UpdateStatus(new WorkstationStatus(mine, new List<StatusItem> { new StatusItem(name, typeof(string), "mine") }));
            inner.UpdateStatus(new WorkstationStatus(other, new List<StatusItem>
            {
                new StatusItem(name, typeof(string), "other"),
                new StatusItem(StatusItemIdConstants.ServerId, typeof(Guid), Guid.NewGuid())
            }));

            Assert.Equal(2, inner.GetStatusDataAll().DataTable.Rows.Count);
            DataTable rows = filter.GetStatusDataAll().DataTable;
            Assert.Equal(mine.ToString(), (string)Assert.Single(rows.Rows.Cast<DataRow>())["MachineId"]);
        }
    }
}
