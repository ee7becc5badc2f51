using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Start-up step the core service is on, shown in its status.
    /// </summary>
    [DataContract]
    public enum ECurrentTaskStatus
    {
        [EnumMember] Idle,
        [EnumMember] entStarting,
        [EnumMember] entStartingServers,
        [EnumMember] entStartingServersFailed,
        [EnumMember] entStartingWorkstationGroupManager,
        [EnumMember] entStartingEventFilterSubscriptionManager,
        [EnumMember] entStartingLoadins,
        [EnumMember] entStartingAlertManager,
        [EnumMember] entEnablingTaskProcessor,
        [EnumMember] entRunning,
    }
}
