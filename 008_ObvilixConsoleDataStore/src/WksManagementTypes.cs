using System;

namespace Obvilix.Server.SDK
{
    /// <summary>
    /// State of a workstation's agent as WksManagement reads it from the core status table.
    /// AnyUnmanaged, ReportedAgent and ReportedAndDiscoveredAgent are only used as filters.
    /// </summary>
    public enum AgentState
    {
        UnknownAgent,
        ManagedAgent,
        UnManagedAgent,
        DiscoveredAgent,
        AnyUnmanaged,
        ReportedAgent,
        ReportedAndDiscoveredAgent
    }

    /// <summary>
    /// Flags, so the states of a selection of workstations combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum ManagementState
    {
        UnknownState = 0,
        ManagedState = 1,
        UnManagedState = 2,
        AnyState = ManagedState | UnManagedState
    }

    /// <summary>
    /// Which rows a discovered workstation is matched against.
    /// </summary>
    public enum DiscoveredState
    {
        UnknownDiscovered,
        ReportedAgent,
        DiscoveredAgent,
        ReportedAndDiscoveredAgent
    }

    /// <summary>
    /// Core agent events stored in the core status column LastCoreEvent.
    /// </summary>
    public enum ECoreAgentEvent
    {
        AgentInitialized = 1300,
        AgentUninstalled = 1301
    }

    /// <summary>
    /// Names of the core status table columns, as they appear in the status DataTable.
    /// </summary>
    public static class StatusColumnName
    {
        private const string CoreTable = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_";

        public const string MachineId = "MachineId";
        public const string ServerId = CoreTable + "ServerId";
        public const string Name = CoreTable + "MachineName";
        public const string NetBiosName = CoreTable + "NetBiosName";
        public const string DomainDns = CoreTable + "DomainDns";
        public const string WorkgroupNetBios = CoreTable + "WorkgroupNetBios";
        public const string IpAddresses = CoreTable + "IpAddresses";
        public const string IsDiscovered = CoreTable + "IsDiscovered";
        public const string WksAgentLastEvent = CoreTable + "LastCoreEvent";
    }
}

