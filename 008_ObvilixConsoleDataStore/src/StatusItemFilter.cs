/*
 * Splits status items by the Computed_Value option flag, using the same test as the combined
 * store's setup methods. The null check runs when the method is called, but the filtering is
 * deferred until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
  public class StatusItemFilter
  {
    public IEnumerable<StatusItemInfo> GetComputedItems(IEnumerable<StatusItemInfo> items)
    {
      if (items == null)
        throw new ArgumentNullException("items");
      return items.Where(item => (item.Options & StatusItemOptions.Computed_Value) == StatusItemOptions.Computed_Value);
    }

    public IEnumerable<StatusItemInfo> GetPersistedItems(IEnumerable<StatusItemInfo> items)
    {
      if (items == null)
        throw new ArgumentNullException("items");
      return items.Where(item => (item.Options & StatusItemOptions.Computed_Value) != StatusItemOptions.Computed_Value);
    }
  }
}
