using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests.DataStoreAccess
{
    public class ComputedStatusTests
    {
        static readonly ProductId Product = new ProductId(Guid.NewGuid());
        static readonly StatusItemId Name = new StatusItemId(Product, "Name");
        static readonly StatusItemId Load = new StatusItemId(Product, "Load");

        static WorkstationStatus Status(WorkstationId wks, string name, int load)
        {
            return new WorkstationStatus(wks, new List<StatusItem> { new StatusItem(Name, typeof(string), name), new StatusItem(Load, typeof(int), load) });
        }

        [Fact]
        public void ProviderSendsComputedItemsToTheComputedStoreAndMergesBothOnRead()
        {
            var persisted = new ComputedStatusProvider();
            var computed = new ComputedStatusProvider();
            var provider = new WorkstationStatusProvider(persisted, computed);
            provider.ComputedItems.Add(Load);
            var wks = new WorkstationId(Guid.NewGuid());

            provider.Update(new[] { Status(wks, "pc1", 42) });

            Assert.Null(persisted.GetStatus(new[] { wks })[wks][Load]);
            Assert.Null(computed.GetStatus(new[] { wks })[wks][Name]);
            WorkstationStatus merged = provider.GetStatus(new[] { wks })[wks];
            Assert.Equal("pc1", merged[Name].Value);
            Assert.Equal(42, merged[Load].Value);

            var removed = new List<WorkstationId>();
            provider.StatusRemoved += list => removed.AddRange(list);
            Assert.Equal(new[] { wks }, provider.Remove(new[] { wks }));
            Assert.Empty(provider.GetStatus(new[] { wks }));
        }

        [Fact]
        public void ProductStatusHoldsOnlyThatProductsItems()
        {
            var provider = new ComputedStatusProvider();
            var other = new StatusItemId(new ProductId(Guid.NewGuid()), "Other");
            var wks = new WorkstationId(Guid.NewGuid());
            provider.Update(new[] { new WorkstationStatus(wks, new List<StatusItem> { new StatusItem(Load, typeof(int), 5), new StatusItem(other, typeof(int), 6) }) });

            WorkstationStatus status = provider.GetStatus(Product, new[] { wks })[wks];
            Assert.Equal(5, status[Load].Value);
            Assert.Null(status[other]);
        }

        [Fact]
        public void CombinedStoreRoutesRegisteredComputedItemsAndMergesResults()
        {
            var persisted = new ComputedStatusDataStoreAccess(false);
            var computed = new ComputedStatusDataStoreAccess(false);
            var combined = new CombinedStatusDataStore(persisted, computed);
            combined.ComputedItemsList.Add(Load);
            var wks = new WorkstationId(Guid.NewGuid());

            Assert.Equal(2, combined.UpdateStatus(Status(wks, "pc1", 7)));

            Assert.Null(persisted.GetStatusData(new List<WorkstationId> { wks }).Data[wks][Load]);
            WorkstationStatus merged = combined.GetStatusData(new List<WorkstationId> { wks }).Data[wks];
            Assert.Equal("pc1", merged[Name].Value);
            Assert.Equal(7, merged[Load].Value);
        }

        [Fact]
        public void ComputedStoreHandsEachRecentChangeOutOnceAndRefusesPersistedColumns()
        {
            var store = new ComputedStatusDataStoreAccess(true);
            var wks = new WorkstationId(Guid.NewGuid());
            int notified = 0;
            store.SubscribeToLksNotifications((s, a) => notified++, Obvilix.Console.SDK.Datastore.EnterpiseNotification.LKSInsertUpdate);

            store.UpdateStatus(Status(wks, "pc1", 1));

            Assert.Equal(1, notified);
            Assert.Equal(1, store.GetStatusDataRecent().DataTable.Rows.Count);
            Assert.Equal(0, store.GetStatusDataRecent().DataTable.Rows.Count);
            var persistedColumn = new StatusItemInfo(Name, typeof(string), StatusItemOptions.NormalOptions, "", "", "", 10, 0, 0);
            Assert.Throws<DataStoreException>(() => store.CreateProductStatusTable(null, new[] { persistedColumn }));
        }
    }
}
