/*
 * Splits a status data store into a persisted part and a computed part and presents them as one
 * store. Product setup calls sort columns by the Computed_Value option, record the computed item
 * ids in ComputedItemsList, and forward each half to its own store. Updates are then routed per
 * item by that list. Reads query both stores and join the answers through StatusResultMerger, or
 * through RecentStatusMerger for recent-change reads. CBQ notifications from the computed store
 * are re-raised through the persisted store's subscribers, and this object disposes both inner
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
  public class CombinedStatusDataStore : DataStoreAccessDecorator
  {
    protected DataStoreAccessBase Persisted { get; set; }
    protected DataStoreAccessBase Computed { get; set; }
    protected StatusResultMerger Merger { get; set; }
    protected RecentStatusMerger RecentChangesMerger { get; set; }

    /// <summary>
    /// Ids of items known to be computed. Only CheckProductLoadin and CreateProductStatusTable add
    /// to it, and nothing removes from it. UpdateStatus and the per-product GetStatusData read it
    /// to decide which store holds an item.
    /// </summary>
    public List<StatusItemId> ComputedItemsList { get; private set; }

    public CombinedStatusDataStore(DataStoreAccessBase persisted, DataStoreAccessBase computed) : this(persisted, computed, new StatusResultMerger()) { }

    /// <summary>
    /// The persisted store is also passed to the decorator base. The computed-store subscription
    /// made here is undone only in Dispose.
    /// </summary>
    public CombinedStatusDataStore(DataStoreAccessBase persisted, DataStoreAccessBase computed, StatusResultMerger merger) : base(persisted)
    {
      if (persisted == null)
        throw new ArgumentNullException("persisted");

      if (computed == null)
        throw new ArgumentNullException("computed");

      if (merger == null)
        throw new ArgumentNullException("merger");

      Persisted = persisted;
      Computed = computed;
      ComputedItemsList = new List<StatusItemId>();
      Merger = merger;
      RecentChangesMerger = new RecentStatusMerger(persisted, computed);
      Computed.SubscribeToLksNotifications(HandleComputedStatusChange, EnterpiseNotification.CBQ);
    }

    protected override void Dispose(bool isDisposing)
    {
      base.Dispose(isDisposing);
      if (isDisposing)
      {
        Computed.UnsubscribeFromNotifications(HandleComputedStatusChange);
        Computed.Dispose();
        Persisted.Dispose();
      }
    }

    public override bool CheckProductLoadin(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
    {
      var persistedItems = columns.Where(column => (column.Options & StatusItemOptions.Computed_Value) != StatusItemOptions.Computed_Value);
      var computedItems = columns.Where(column => (column.Options & StatusItemOptions.Computed_Value) == StatusItemOptions.Computed_Value);
      // Items are registered before the calls are forwarded, so later UpdateStatus calls already
      // route them to the computed store.
      UpdateComputedItems(computedItems);
      // Both stores are always checked; the result is true when either returns true.
      return Persisted.CheckProductLoadin(productInfo, persistedItems) | Computed.CheckProductLoadin(productInfo, computedItems);
    }

    public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
    {
      var persistedItems = columns.Where(column => (column.Options & StatusItemOptions.Computed_Value) != StatusItemOptions.Computed_Value);
      var computedItems = columns.Where(column => (column.Options & StatusItemOptions.Computed_Value) == StatusItemOptions.Computed_Value);
      UpdateComputedItems(computedItems);
      // Both tables are always created; the result is true when either call returns true.
      return Persisted.CreateProductStatusTable(productInfo, persistedItems) | Computed.CreateProductStatusTable(productInfo, computedItems);
    }

    public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
    {
      var persistedResult = Persisted.GetStatusData(statusItemsIds);
      var computedResult = Computed.GetStatusData(statusItemsIds);
      return Merger.Merge(persistedResult, computedResult);
    }

    public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
    {
      var persistedResult = Persisted.GetStatusData(workstationGuids);
      var computedResult = Computed.GetStatusData(workstationGuids);
      return Merger.Merge(persistedResult, computedResult);
    }

    public override StatusDataResult GetStatusData(ProductId product, List<WorkstationId> workstationGuids)
    {
      var persistedResult = Persisted.GetStatusData(product, workstationGuids);
      // The computed store is queried only if a computed item of this product has been registered.
      // Otherwise the persisted result is returned unmerged.
      if (ComputedItemsList.Where(item => item.ProductId.Equals(product)).Any())
      {
        var computedResult = Computed.GetStatusData(product, workstationGuids);
        return Merger.Merge(persistedResult, computedResult);
      }
      return persistedResult;
    }

    public override StatusDataResult GetStatusDataAll()
    {
      var persistedResult = Persisted.GetStatusDataAll();
      var computedResult = Computed.GetStatusDataAll();
      return Merger.Merge(persistedResult, computedResult);
    }

    public override StatusDataResult GetStatusDataRecent()
    {
      var persistedResult = Persisted.GetStatusDataRecent();
      var computedResult = Computed.GetStatusDataRecent();
      return RecentChangesMerger.Merge(persistedResult, computedResult);
    }

    public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
    {
      var persistedResult = Persisted.GetStatusDataRecent2(prm);
      var computedResult = Computed.GetStatusDataRecent2(prm);
      return RecentChangesMerger.Merge(persistedResult, computedResult);
    }

    /// <summary>
    /// Splits the items by ComputedItemsList and sends each non-empty group to its store under the
    /// same workstation id. Example: items A (registered as computed) and B send B to Persisted and
    /// A to Computed, and the result is the sum of both counts. An item not yet registered goes to
    /// the persisted store. A status with no items returns 0 without calling either store.
    /// </summary>
    public override int UpdateStatus(WorkstationStatus workstationStatus)
    {
      var persistedCount = 0;
      var persistedItems = (from item in workstationStatus.StatusItems where !ComputedItemsList.Contains(item.StatusItemId) select item).ToList();
      if (persistedItems.Any())
      {
        var persistedStatus = new WorkstationStatus(workstationStatus.WorkstationId, persistedItems);
        persistedCount = Persisted.UpdateStatus(persistedStatus);
      }
      var computedCount = 0;
      var computedItems = (from item in workstationStatus.StatusItems where ComputedItemsList.Contains(item.StatusItemId) select item).ToList();
      if (computedItems.Any())
      {
        var computedStatus = new WorkstationStatus(workstationStatus.WorkstationId, computedItems);
        computedCount = Computed.UpdateStatus(computedStatus);
      }
      return persistedCount + computedCount;
    }

    public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
    {
      // Both stores are asked to remove every id, and their counts are added.
      var countP = Persisted.RemoveWorkstation(workstationGuids);
      var countC = Computed.RemoveWorkstation(workstationGuids);
      return countP + countC;
    }

    /// <summary>
    /// Adds each id once; ids already present are skipped, so repeated product setup leaves no
    /// duplicates.
    /// </summary>
    private void UpdateComputedItems(IEnumerable<StatusItemInfo> items)
    {
      foreach (StatusItemInfo info in items)
      {
        if (!ComputedItemsList.Contains(info.StatusItemId))
        {
          ComputedItemsList.Add(info.StatusItemId);
        }
      }
    }

    /// <summary>
    /// Computed-store changes are passed on through the persisted store, so its listeners also hear
    /// of them.
    /// </summary>
    private void HandleComputedStatusChange(object sender, ChangeEventArgs args)
    {
      Persisted.NotifySubscribers(sender, args);
    }
  }
}
