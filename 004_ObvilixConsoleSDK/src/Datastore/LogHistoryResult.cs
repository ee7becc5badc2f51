/*
 * Holds a raw DataTable of log history together with the workstations that were queried, and turns
 * it into a per-workstation map of ProductEvents the first time DataMap is read. A subclass
 * implements InitDataMap to fill Map from the table. The base class then adds an empty list for
 * any queried workstation that had no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
  [Serializable]
  public abstract class LogHistoryResult
  {
    private Dictionary<WorkstationId, List<ProductEvent>> m_dataMap;
    private DataTable m_dataTable;
    private List<WorkstationId> m_workstations;
    protected Dictionary<WorkstationId, List<ProductEvent>> Map
    {
      get
      {
        return m_dataMap;
      }
      set
      {
        m_dataMap = value;
      }
    }


    /// <summary>
    /// Implementations must assign Map from the table; if it is left null, DataMap throws a
    /// NullReferenceException when it checks ContainsKey.
    /// </summary>
    protected abstract void InitDataMap( DataTable table );

    public LogHistoryResult( WorkstationId workstationId, DataTable dataTable )
    {
      m_dataTable = dataTable;
      m_workstations = new List<WorkstationId>();
      m_workstations.Add( workstationId );
    }

    public LogHistoryResult( List<WorkstationId> workstationGuids, DataTable dataTable )
    {
      m_dataTable = dataTable;
      // The caller's list is kept by reference, so edits made to it before DataMap is first read
      // change which workstations get empty entries.
      m_workstations = workstationGuids;
    }

    protected DataTable Table
    {
      get
      {
        return m_dataTable;
      }
    }

    protected List<WorkstationId> Workstations
    {
      get
      {
        return m_workstations;
      }
    }

    public Dictionary<WorkstationId, List<ProductEvent>> DataMap
    {
      get
      {
        // The map is built once; after that the cached dictionary is returned without checking the
        // table again.
        if ( m_dataMap == null )
        {
          InitDataMap( m_dataTable );
          foreach ( WorkstationId wksId in m_workstations )
          {
            // Example: if workstations A and B were queried and the table has rows only for A, B
            // is added with an empty list.
            if ( !m_dataMap.ContainsKey( wksId ) )
            {
              m_dataMap[wksId] = new List<ProductEvent>();
            }
          }
        }

        return m_dataMap;
      }
    }
  }
}
