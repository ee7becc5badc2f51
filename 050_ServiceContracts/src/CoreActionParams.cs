using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Parameters of the core loadin's wake-up action (CoreLoadinConstants.wakeupActionId).
    /// </summary>
    [Serializable]
    public class WakeupActionParams : TaskActionParams
    {
        /// <summary>
        /// How long the action waits for a woken workstation, and whether it pings it to know.
        /// </summary>
        public int MaxWaitTimeForWorkstationWakeup { get; set; }
        public bool WaitsForPing { get; set; }

        public WakeupActionParams()
            : base(CoreLoadinConstants.wakeupActionId)
        {
        }

        protected WakeupActionParams(WakeupActionParams src)
            : base(src)
        {
            MaxWaitTimeForWorkstationWakeup = src.MaxWaitTimeForWorkstationWakeup;
            WaitsForPing = src.WaitsForPing;
        }

        public override TaskActionParams Clone()
        {
            return new WakeupActionParams(this);
        }
    }

    /// <summary>
    /// Parameters of the core loadin's remote launch action (CoreLoadinConstants.remoteLaunchActionId):
    /// the file, kept by the server's file manager, that the workstations download and launch.
    /// </summary>
    [Serializable]
    public class RemoteLaunchActionParams : TaskActionParams
    {
        public FileId FileId { get; set; }

        public RemoteLaunchActionParams(FileId fileId)
            : base(CoreLoadinConstants.remoteLaunchActionId)
        {
            FileId = fileId;
        }

        protected RemoteLaunchActionParams(RemoteLaunchActionParams src)
            : base(src)
        {
            FileId = src.FileId;
        }

        public override TaskActionParams Clone()
        {
            return new RemoteLaunchActionParams(this);
        }
    }
}
