/*
 * Status item ids of the core loadin. Every id is built once, when the type is initialized,
 * through Core, which ties it to ObvilixCoreConstants.CoreLoadinProductId. Callers compare them
 * with Equals, as PersistedStatusProvider does with MachineId.
 */
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Status items of the core loadin. Each item is the column "tbl&lt;core product&gt;_Status_" + id of
    /// the core status table.
    /// </summary>
    public static class StatusItemIdConstants
    {
        public static readonly StatusItemId MachineId = Core("MachineId");
        /// <summary>
        /// The constant is called Name, but its id string is "MachineName". The id string, not the
        /// field name, is what must match the stored item.
        /// </summary>
        public static readonly StatusItemId Name = Core("MachineName");
        public static readonly StatusItemId NetBiosName = Core("NetBiosName");
        public static readonly StatusItemId DomainDns = Core("DomainDns");
        public static readonly StatusItemId WorkgroupNetBios = Core("WorkgroupNetBios");
        public static readonly StatusItemId Ips = Core("IpAddresses");
        public static readonly StatusItemId IpAdapters = Core("IpAdapters");
        public static readonly StatusItemId Macs = Core("MacAddresses");
        public static readonly StatusItemId IsDiscovered = Core("IsDiscovered");
        public static readonly StatusItemId StatusFlags = Core("StatusFlags");
        /// <summary>
        /// Likewise, the stored id here is "LastCoreEvent", not the field name.
        /// </summary>
        public static readonly StatusItemId WksAgentLastEvent = Core("LastCoreEvent");
        public static readonly StatusItemId WksPortNo = Core("WksPortNo");
        public static readonly StatusItemId ServerId = Core("ServerId");
        public static readonly StatusItemId CoreVersion = Core("Version");
        public static readonly StatusItemId Note = Core("Note");

        /// <summary>
        /// Every constant passes true as the third constructor argument.
        /// </summary>
        private static StatusItemId Core(string id)
        {
            return new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, id, true);
        }
    }
}
