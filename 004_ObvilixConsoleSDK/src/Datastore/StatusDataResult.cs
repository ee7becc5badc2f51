/*
 * Abstract status query result that exposes its data both as a raw DataTable and as a
 * WorkstationStatus per workstation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Datastore
{
  [Serializable]
  public abstract class StatusDataResult
  {
    protected abstract void TableToDictionary( DataTable table );
    public abstract DataTable DataTable
    {
      get;
    }

    public abstract Dictionary<WorkstationId, WorkstationStatus> Data
    {
      get;
    }
  }
}
