/*
 * Extends ProductEvent with a log event id, the workstation and a server-side log time, all set
 * once in the constructor.
 */
using System;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
  public class WorkstationProductEvent : ProductEvent
  {
    /// <summary>
    /// The base constructor receives xmlExtraData.InnerXml, so a null document throws
    /// NullReferenceException before this body runs.
    /// </summary>
    public WorkstationProductEvent( long logEventId, WorkstationId workstation, ProductEventId productEventId, DateTime wksLogTime, DateTime serverLogTime, XmlDocument xmlExtraData )
      : base( productEventId, wksLogTime, xmlExtraData.InnerXml )
    {
      LogEventId = logEventId;
      Workstation = workstation;
      ServerLogTime = serverLogTime;
    }

    public long LogEventId
    {
      get;
      private set;
    }

    public WorkstationId Workstation
    {
      get;
      private set;
    }

    public DateTime ServerLogTime
    {
      get;
      private set;
    }
  }
}
