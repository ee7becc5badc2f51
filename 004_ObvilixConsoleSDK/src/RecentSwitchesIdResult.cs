/*
 * Abstract serializable result whose subclasses supply a DataTable and a dictionary mapping each
 * WorkstationId to a list of WorkstationIds.
 */
using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public abstract class RecentSwitchesIdResult
    {
        public abstract System.Data.DataTable DataTable { get; }
        public abstract System.Collections.Generic.Dictionary<WorkstationId, System.Collections.Generic.List<WorkstationId>> Data { get; }
    }
}
