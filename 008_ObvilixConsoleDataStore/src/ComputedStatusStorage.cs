/*
 * Keeps computed status values in memory in a DataTable. The table has one row per workstation,
 * keyed by the workstation id string in MachineId, and one column per status item, added the first
 * time that item is written. Every read and write of the table and the id sets happens under
 * m_Lock, and reads hand back new tables. Updates raise OnStatusChanged after the lock is
 * released, listing the workstations that carried items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore {
  public class ComputedStatusStorage {
    private object m_Lock;
    public event Action<IEnumerable<WorkstationStatus>> OnStatusChanged;

    private DataTable Status { get; set; }
    private HashSet<StatusItemId> Columns { get; set; }
    private HashSet<WorkstationId> Workstations { get; set; }

    public ComputedStatusStorage() {
      m_Lock = new object();
      Status = CreateTable();
      Columns = new HashSet<StatusItemId>();
      Workstations = new HashSet<WorkstationId>();
    }

    public void ClearEventHandlers() {
      OnStatusChanged = null;
    }

    public IEnumerable<StatusItemId> GetColumns() {
      lock (m_Lock) {
        return Columns.ToList();
      }
    }

    public StatusDataResult GetAllStatus() {
      lock (m_Lock) {
        return new DSAHStatusDataResult(Status.Copy());
      }
    }

    public StatusDataResult GetStatus(IEnumerable<WorkstationId> workstations) {
      return GetStatus(workstations, Columns);
    }

    public StatusDataResult GetStatus(IEnumerable<StatusItemId> items) {
      return GetStatus(Workstations, items);
    }

    /// <summary>
    /// The result has MachineId plus one column for each requested item that exists. Unknown items
    /// and unknown workstations are skipped, so an empty request gives an empty table. ImportRow
    /// fills the new row only in the columns the result shares with the table by name.
    /// </summary>
    public StatusDataResult GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items) {
      if (workstations == null) {
        throw new ArgumentNullException("workstations");
      }
      if (items == null) {
        throw new ArgumentNullException("items");
      }
      var result = CreateTable();
      lock (m_Lock) {
        // items is enumerated here, inside the lock, which also covers the lazily filtered Columns
        // passed by the product overload.
        var columns = items.Where(item => Columns.Contains(item)).Select(item => new { item, col = Status.Columns[GetColumnName(item)] })
                           .Select(c => new DataColumn(c.col.ColumnName, c.col.DataType)).ToArray();
        result.Columns.AddRange(columns);

        foreach (var workstationId in workstations) {
          var row = Status.Rows.Find(workstationId.ToString());
          if (row != null) {
            result.ImportRow(row);
          }
        }
        result.AcceptChanges();
      }
      return new DSAHStatusDataResult(result);
    }

    public StatusDataResult GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations) {
      // Matches on the product Guid only. A product with no stored items yields just the MachineId
      // column.
      return GetStatus(workstations, Columns.Where(item => item.ProductId.Guid == productId.Guid));
    }

    public IEnumerable<WorkstationStatus> UpdateStatus(IEnumerable<WorkstationStatus> workstationStatus) {
      if (workstationStatus == null) {
        throw new ArgumentNullException("workstationStatus");
      }
      var updatedItems = new List<WorkstationStatus>();
      lock (m_Lock) {
        foreach (var workstation in workstationStatus) {
          var wsId = workstation.WorkstationId.ToString();
          var row = Status.Rows.Find(wsId);
          // A first-seen workstation gets a row even if it carries no items, but it is reported as
          // updated only when it has items.
          if (row == null) {
            row = Status.NewRow();
            row["MachineId"] = wsId;
            Status.Rows.Add(row);
            Workstations.Add(workstation.WorkstationId);
          }

          if (workstation.StatusItems.Any()) {
            updatedItems.Add(workstation);
          }

          foreach (var item in workstation.StatusItems) {
            var columnName = GetColumnName(item.StatusItemId);
            // HashSet.Add returns true only the first time, so each column is created once, with
            // the type of the first value seen. Rows written earlier hold DBNull in that column.
            if (Columns.Add(item.StatusItemId)) {
              Status.Columns.Add(columnName, item.Type);
            }
            row[columnName] = item.Value;
          }

          Status.AcceptChanges();
        }
      }
      if (updatedItems.Any()) {
        NotifyStatusChanged(updatedItems);
      }
      return updatedItems;
    }

    public IEnumerable<WorkstationId> RemoveWorkstation(IEnumerable<WorkstationId> workstations) {
      if (workstations == null) {
        throw new ArgumentNullException("workstations");
      }
      // A set, so a repeated id counts once, and the return holds only ids that had a row. No
      // event is raised here.
      var removed = new HashSet<WorkstationId>();
      lock (m_Lock) {
        foreach (var workstation in workstations) {
          var row = Status.Rows.Find(workstation.ToString());
          if (row != null) {
            Status.Rows.Remove(row);
            Workstations.Remove(workstation);
            removed.Add(workstation);
          }
        }
      }
      return removed;
    }

    private void NotifyStatusChanged(IEnumerable<WorkstationStatus> status) {
      if (OnStatusChanged != null)
        OnStatusChanged(status);
    }

    private DataTable CreateTable() {
      var result = new DataTable();
      result.Columns.Add("MachineId");
      result.PrimaryKey = new[] { result.Columns[0] };
      return result;
    }

    /// <summary>
    /// Example: Id 5 of product 11111111-2222-3333-4444-555555555555 gives
    /// tbl11111111_2222_3333_4444_555555555555_Status_5.
    /// </summary>
    private string GetColumnName(StatusItemId item) {
      return "tbl" + item.ProductId.Guid.ToString("D").Replace("-", "_") + "_Status_" + item.Id;
    }
  }
}
