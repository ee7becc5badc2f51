namespace Obvilix.Core.WorkstationCommunication.Shared.Common
{
    /// <summary>
    /// Result codes of a workstation action as the task tables store them; 0 is success, as in
    /// TaskActionLogEntry.
    /// </summary>
    public enum ActionResultCode
    {
        OK = 0
    }
}

namespace Obvilix.Core.Datastore
{
}
