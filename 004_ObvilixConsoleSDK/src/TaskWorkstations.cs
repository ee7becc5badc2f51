/*
 * Tracks the state of every workstation in one task in a dictionary keyed by WorkstationId,
 * together with an optional GroupId. Workstations start as pending when they are added, move
 * through states via UpdateStatus or the indexer, and are read back as counts, arrays filtered by
 * state, or all-succeeded/all-failed flags. Custom serialization always writes version 24, which
 * holds the dictionary and the group id. Reading accepts that layout or falls back to the
 * version-23 layout, which holds the dictionary alone. Entry names get a "TaskWorkstations+"
 * prefix when the runtime type is a subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using System.Threading;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
  /// <summary>
  /// Contains a list of workstations for a task.
  /// </summary>
  [Serializable]
  public class TaskWorkstations : ISerializable
  {
    /// <summary>
    /// Name of the serialized entry that holds the layout version; it is prefixed the same way as
    /// the data entries.
    /// </summary>
    [NonSerialized]
    private static readonly string SerializationVersionID = "FCC_TASK_VERSION_ID";
    private Dictionary<WorkstationId, WorkstationTaskStatus> m_workstations;
    /// <summary>
    /// Remains null unless it is set directly or read from version-24 data.
    /// </summary>
    private Obvilix.Console.SDK.Groups.GroupId m_GroupId;

    #region ISerializable Members

    protected TaskWorkstations( SerializationInfo info, StreamingContext context )
    {
      // For TaskWorkstations itself the keys are bare, such as "m_workstations"; for a subclass
      // they become "TaskWorkstations+m_workstations". This must match the prefix that
      // GetObjectData writes.
      string type = ( this.GetType().Name == "TaskWorkstations" ) ? "" : "TaskWorkstations+";
      m_GroupId = null;

      try
      {
        // If the version entry is missing, or Deserialize24 throws partway, the catch reads the
        // dictionary-only layout and m_GroupId stays null.
        if ( info.GetInt32( type + SerializationVersionID ) == 24 )
          Deserialize24( type, info );
        else
          Deserialize23( type, info );
      }
      catch ( Exception ) // In case we missed a version
      {
        // An exception thrown from this fallback read is not caught, so deserialization fails.
        Deserialize23( type, info );
      }
    }

    public void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      string type = ( this.GetType().Name == "TaskWorkstations" ) ? "" : "TaskWorkstations+";
      Serialize( type, info );
    }

    // Deserialize the  versions
    private void Deserialize23( string type, SerializationInfo info )
    {
      // Both layouts store the workstation dictionary under the same key, so version 24 reuses
      // this reader.
      m_workstations = ( Dictionary<WorkstationId, WorkstationTaskStatus> ) info.GetValue( type + "m_workstations", typeof( Dictionary<WorkstationId, WorkstationTaskStatus> ) );
    }

    private void Deserialize24( string type, SerializationInfo info )
    {
      m_GroupId = ( Obvilix.Console.SDK.Groups.GroupId ) info.GetValue( type + "m_GroupId", typeof( Obvilix.Console.SDK.Groups.GroupId ) );
      Deserialize23( type, info );
    }

    //Serialization version
    private void Serialize( string type, SerializationInfo info )
    {
      // Always writes 24, so data written by this class is read back through Deserialize24.
      info.AddValue( type + SerializationVersionID, 24 );
      info.AddValue( type + "m_workstations", m_workstations );
      info.AddValue( type + "m_GroupId", m_GroupId );
    }
    #endregion

    private TaskWorkstations()
    {
    }

    public TaskWorkstations( IEnumerable<WorkstationInfo> workstations )
    {
      // A null sequence gives an empty task rather than an exception.
      m_workstations = new Dictionary<WorkstationId, WorkstationTaskStatus>();

      if ( workstations != null )
      {
        foreach ( WorkstationInfo wksInfo in workstations )
        {
          // Each entry starts as pending; if the same id appears twice, the later WorkstationInfo
          // overwrites the earlier one.
          m_workstations[wksInfo.Id] = new WorkstationTaskStatus( wksInfo, EWksState.pending );
        }
      }

      m_GroupId = null;
    }

    public TaskWorkstations( TaskWorkstations src )
    {
      // Each status entry is copied, but the GroupId reference is shared with the source.
      m_GroupId = src.m_GroupId;
      m_workstations = new Dictionary<WorkstationId, WorkstationTaskStatus>();
      foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in src.m_workstations )
      {
        // Copies each status so that state changes on the new task leave the source untouched.
        m_workstations[kvp.Key] = new WorkstationTaskStatus( kvp.Value );
      }
    }

    public Obvilix.Console.SDK.Groups.GroupId GroupId
    {
      get
      {
        return m_GroupId;
      }
      set
      {
        m_GroupId = value;
      }
    }

    public int Count
    {
      get
      {
        return m_workstations.Count;
      }
    }

    /// <summary>
    /// An empty task returns true, because no entry can fail the check.
    /// </summary>
    public bool AllWorkstationsSucceeded
    {
      get
      {
        bool allSucceeded = true;
        foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in m_workstations )
        {
          if ( kvp.Value.WksState != EWksState.succeeded )
          {
            allSucceeded = false;
            break;
          }
        }
        return allSucceeded;
      }
    }

    /// <summary>
    /// Any state other than succeeded counts here, so {failed, pending} returns true, and an empty
    /// task reports true for both this and AllWorkstationsSucceeded.
    /// </summary>
    public bool AllWorkstationsFailed
    {
      get
      {
        bool allFailed = true;
        foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in m_workstations )
        {
          // Cancelled workstations are considered "Failed", for this purpose
          if ( kvp.Value.WksState == EWksState.succeeded )
          {
            allFailed = false;
            break;
          }
        }
        return allFailed;
      }
    }

    /// <summary>
    /// Exposes the dictionary's own enumerator so foreach yields id/status pairs; changing the set
    /// during enumeration makes the enumerator throw InvalidOperationException.
    /// </summary>
    public Dictionary<WorkstationId, WorkstationTaskStatus>.Enumerator GetEnumerator()
    {
      return m_workstations.GetEnumerator();
    }

    /// <summary>
    /// Reading an unknown id throws KeyNotFoundException; writing adds the id or replaces its
    /// existing status.
    /// </summary>
    public WorkstationTaskStatus this[WorkstationId wksId]
    {
      get
      {
        return m_workstations[wksId];
      }
      set
      {
        m_workstations[wksId] = value;
      }
    }

    public bool ContainsWorkstation( WorkstationId wksId )
    {
      return m_workstations.ContainsKey( wksId );
    }

    public void UpdateStatus( WorkstationId wksId, EWksState eNewStatus )
    {
      // Only this method locks; other members read and write without the lock, and the monitor
      // is released even when the lookup throws.
      Monitor.Enter( m_workstations );
      try
      {
        // Changes the stored status object in place, so arrays already returned by All or the
        // state properties show the new state; an unknown id throws KeyNotFoundException.
        m_workstations[wksId].WksState = eNewStatus;
      }
      finally
      {
        Monitor.Exit( m_workstations );
      }
    }

    /// <summary>
    /// Returns a new array on each call, but its elements are the live status objects.
    /// </summary>
    private WorkstationTaskStatus[] GetWorkstationsByStatus( EWksState status )
    {
      List<WorkstationTaskStatus> wksInfo = new List<WorkstationTaskStatus>();
      foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in m_workstations )
      {
        if ( kvp.Value.WksState == status )
        {
          wksInfo.Add( kvp.Value );
        }
      }
      return wksInfo.ToArray();
    }

    /// <summary>
    /// States outside these five cases are counted only in the total; for example, 3 pending and 1
    /// succeeded gives total 4, pending 3, succeeded 1 and 0 for the others.
    /// </summary>
    public void GetSummary( out int totalWks, out int pendingWks, out int activeWks, out int succeededWks, out int failedWks, out int cannotRun )
    {
      int nTotalCount = 0;
      int nPendingCount = 0;
      int nActiveCount = 0;
      int nSucceededCount = 0;
      int nFailedCount = 0;
      int nCannotRunCount = 0;

      foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in m_workstations )
      {
        nTotalCount++;
        switch ( kvp.Value.WksState )
        {
          case EWksState.pending:
            nPendingCount++;
            break;
          case EWksState.active:
            nActiveCount++;
            break;
          case EWksState.succeeded:
            nSucceededCount++;
            break;
          case EWksState.failed:
            nFailedCount++;
            break;
          case EWksState.cannotRun:
            nCannotRunCount++;
            break;
        }
      }

      totalWks = nTotalCount;
      pendingWks = nPendingCount;
      activeWks = nActiveCount;
      succeededWks = nSucceededCount;
      failedWks = nFailedCount;
      cannotRun = nCannotRunCount;
    }

    /// <summary>
    /// The order follows dictionary enumeration, not the order in which workstations were added.
    /// </summary>
    public WorkstationTaskStatus[] All
    {
      get
      {
        List<WorkstationTaskStatus> wksInfo = new List<WorkstationTaskStatus>();
        foreach ( KeyValuePair<WorkstationId, WorkstationTaskStatus> kvp in m_workstations )
        {
          wksInfo.Add( kvp.Value );
        }
        return wksInfo.ToArray();
      }
    }

    public WorkstationTaskStatus[] Pending
    {
      get
      {
        return GetWorkstationsByStatus( EWksState.pending );
      }
    }

    public WorkstationTaskStatus[] Active
    {
      get
      {
        return GetWorkstationsByStatus( EWksState.active );
      }
    }

    public WorkstationTaskStatus[] Succeeded
    {
      get
      {
        return GetWorkstationsByStatus( EWksState.succeeded );
      }
    }

    public WorkstationTaskStatus[] Failed
    {
      get
      {
        return GetWorkstationsByStatus( EWksState.failed );
      }
    }

    public WorkstationTaskStatus[] CannotRun
    {
      get
      {
        return GetWorkstationsByStatus( EWksState.cannotRun );
      }
    }

    /// <summary>
    /// Returns a separate list, so adding or removing ids in it does not change the task.
    /// </summary>
    public List<WorkstationId> WorkstationIds
    {
      get
      {
        List<WorkstationId> ids = new List<WorkstationId>();
        foreach ( WorkstationId id in m_workstations.Keys )
        {
          ids.Add( id );
        }
        return ids;
      }
    }

    /// <summary>
    /// Adding an id that is already present replaces its entry with a fresh pending status and
    /// drops any action result.
    /// </summary>
    public void addWorkstations( List<WorkstationInfo> wksInfoList )
    {
      if ( wksInfoList != null )
      {
        foreach ( WorkstationInfo info in wksInfoList )
        {
          m_workstations[info.Id] = new WorkstationTaskStatus( info, EWksState.pending );
        }
      }
    }

    /// <summary>
    /// A null list, null ids and ids that are not in the task are all skipped without error.
    /// </summary>
    public void removeWorkstations( List<WorkstationId> workstations )
    {
      if ( workstations != null )
      {
        foreach ( WorkstationId id in workstations )
        {
          if ( id != ( WorkstationId ) null )
          {
            if ( m_workstations.ContainsKey( id ) )
            {
              m_workstations.Remove( id );
            }
          }
        }
      }
    }
  }
}
