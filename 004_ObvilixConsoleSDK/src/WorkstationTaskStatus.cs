/*
 * Records one workstation's state within a task, plus an optional TaskActionResult. Both
 * constructors copy the WorkstationInfo, and the copy constructor also clones the action result,
 * so copies are independent. Reset sets a new state and clears the result.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
  [Serializable]
  public class WorkstationTaskStatus
  {
    private WorkstationInfo m_wksInfo;
    private EWksState m_wksState;
    private TaskActionResult m_actionResult;

    public WorkstationTaskStatus( WorkstationInfo wksInfo, EWksState state )
    {
      // Copies the info so the task does not share it with the caller; a null wksInfo throws
      // NullReferenceException.
      m_wksInfo = new WorkstationInfo( wksInfo );
      m_wksState = state;
      m_actionResult = null;
    }

    public WorkstationTaskStatus( WorkstationTaskStatus src )
    {
      m_wksInfo = new WorkstationInfo( src.m_wksInfo );
      m_wksState = src.m_wksState;

      if ( src.m_actionResult != null )
      {
        // Clones the result so that later changes to the copy's result leave the source untouched.
        m_actionResult = src.m_actionResult.Clone();
      }
      else
      {
        m_actionResult = null;
      }
    }

    public EWksState WksState
    {
      get
      {
        return m_wksState;
      }
      set
      {
        m_wksState = value;
      }
    }

    public string WorkstationDisplayName
    {
      get
      {
        return m_wksInfo.DisplayName;
      }
    }

    public WorkstationId WorkstationId
    {
      get
      {
        return m_wksInfo.Id;
      }
    }

    /// <summary>
    /// Unlike the WksState setter, this also clears any action result, so a re-run does not show a
    /// stale result.
    /// </summary>
    public void Reset( EWksState state )
    {
      m_wksState = state;
      m_actionResult = null;
    }

    public TaskActionResult ActionResult
    {
      get
      {
        return m_actionResult;
      }
      set
      {
        m_actionResult = value;
      }
    }

    private static Tracing m_tracer = new Tracing( "CoreConsole", "CoreLoadin" );
  }
}
