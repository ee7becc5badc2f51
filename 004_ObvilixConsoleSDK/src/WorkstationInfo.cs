/*
 * Pairs a workstation id with a display name and exposes both only through getters, so they cannot
 * be changed after construction.
 */
using System;

namespace Obvilix.Console.SDK
{
  [Serializable]
  public sealed class WorkstationInfo
  {
    private Obvilix.Console.Common.WorkstationId m_workstationId;
    private string m_DisplayName;

    public WorkstationInfo( Obvilix.Console.Common.WorkstationId id, string displayName )
    {
      m_workstationId = id;
      m_DisplayName = displayName;
    }

    public WorkstationInfo( WorkstationInfo src )
    {
      // Builds a new WorkstationId from the source's, so copies such as those made by
      // WorkstationTaskStatus do not share the id object.
      m_workstationId = new Obvilix.Console.Common.WorkstationId( src.m_workstationId );
      m_DisplayName = src.m_DisplayName;
    }

    public Obvilix.Console.Common.WorkstationId Id
    {
      get
      {
        return m_workstationId;
      }
    }

    public string DisplayName
    {
      get
      {
        return m_DisplayName;
      }
    }

  }
}
