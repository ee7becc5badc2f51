/*
 * Abstract view of a group: its member workstations and the FilterMatchReason reported for any one
 * workstation.
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK.Groups
{
  [DataContract]
  public abstract class GroupContents
  {
    public abstract FilterMatchReason GetMatchReason( WorkstationId workstation );

    public abstract List<WorkstationId> Workstations
    {
      get;
    }
  }
}
