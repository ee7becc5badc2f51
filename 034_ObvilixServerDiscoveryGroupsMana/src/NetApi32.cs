using System;
using System.Runtime.InteropServices;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    /// <summary>
    /// P/Invoke wrapper for NetServerEnum at info level 101. The buffer it fills is owned by the
    /// caller and must be released with FreeBuffer.
    /// </summary>
    public class NetApi32
    {
        /// <summary>
        /// Masks the low 4 bits of version_major, as in 0x15 &amp; 0x0F giving 5.
        /// </summary>
        public const uint MAJOR_VERSION_MASK = 0x0F;

        #region Enumerations

        [Flags]
        public enum SV_101_TYPE : uint
        {
            /// <summary>/// All workstations, including backup browser or browser configured to run as backup      /// </summary>
            SV_TYPE_WORKSTATION = 0x00000001,
            /// <summary>      /// All computers sharing any resource (this type flag is required to browse Windows NT computers)      /// </summary>
            SV_TYPE_SERVER = 0x00000002,
            /// <summary>      /// All computers running Microsoft SQL Server software      /// </summary>
            SV_TYPE_SQLSERVER = 0x00000004,
            /// <summary>      /// Primary domain controllers      /// </summary>
            SV_TYPE_DOMAIN_CTRL = 0x00000008,
            /// <summary>/// Backup domain controllers /// </summary>
            SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
            /// <summary>/// Computers running Microsoft Windows NT(R) Timesource service/// </summary>
            SV_TYPE_TIME_SOURCE = 0x00000020,
            /// <summary>      /// Computers running Microsoft Windows NT Advanced Server software as AppleTalk server - not supported      /// </summary>
            SV_TYPE_AFP = 0x00000040,
            /// <summary>      /// Computers running Novell Netware server software      /// </summary>
            SV_TYPE_NOVELL = 0x00000080,
            /// <summary>/// Microsoft Windows NT and Windows 2000 domain member servers or Windows Server 2003 member servers that are not domain controllers /// </summary>
            SV_TYPE_DOMAIN_MEMBER = 0x00000100,
            /// <summary>      /// Computers sharing print queue resources      /// </summary>
            SV_TYPE_PRINTQ_SERVER = 0x00000200,
            /// <summary>      /// Computers running dial-in service      /// </summary>
            SV_TYPE_DIALIN_SERVER = 0x00000400,
            /// <summary>      /// Xenix server      /// </summary>
            SV_TYPE_SERVER_UNIX = 0x00000800,
            /// <summary>      /// Windows 2000 Server; Windows Server 2003; Windows Server 2008.      /// </summary>
            SV_TYPE_NT = 0x00001000,
            /// <summary>      /// Windows for Workgroups      /// </summary>
            SV_TYPE_WFW = 0x00002000,
            /// <summary>      /// Microsoft File and Print for NetWare      /// </summary>
            SV_TYPE_SERVER_MFPN = 0x00004000,
            /// <summary>/ Windows NT non-DC server/</summary>
            SV_TYPE_SERVER_NT = 0x00008000,
            /// <summary>/ Server that can run the browser service/</summary>
            SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
            /// <summary>      /// Server running a browser service as backup      /// </summary>
            SV_TYPE_BACKUP_BROWSER = 0x00020000,
            /// <summary>      /// Server running the master browser service      /// </summary>
            SV_TYPE_MASTER_BROWSER = 0x00040000,
            /// <summary>/ Server running the domain master browser/</summary>
            SV_TYPE_DOMAIN_MASTER = 0x00080000,
            /// <summary>      /// OSF server      /// </summary>
            SV_TYPE_SERVER_OSF = 0x00100000,
            /// <summary>      /// VMS server      /// </summary>
            SV_TYPE_SERVER_VMS = 0x00200000,
            /// <summary>      /// Windows 95 or Windows 98      /// </summary>
            SV_TYPE_WINDOWS = 0x00400000,
            /// <summary>/ Root of a DFS tree/</summary>
            SV_TYPE_DFS = 0x00800000,
            /// <summary>/ Cluster server running Cluster Server service (Process Extension); Server Clusters: Windows 2000 Server, Windows Server 2003, Windows Server 2008/</summary>
            SV_TYPE_CLUSTER_NT = 0x01000000,
            /// <summary>/ Terminal Server(Windows Terminal Server and Remote Desktop Session Host (RDSH))/</summary>
            SV_TYPE_TERMINALSERVER = 0x02000000,
            /// <summary>/ Cluster server running Cluster Server service (Virtual Server); Server Clusters: Windows 2000 Server, Windows Server 2003, Windows Server 2008/</summary>
            SV_TYPE_CLUSTER_VS_NT = 0x04000000,
            /// <summary>/ IBM Directory Server/</summary>
            SV_TYPE_DCE = 0x10000000,
            /// <summary>/ Computer that is running Alternate Transport/</summary>
            SV_TYPE_ALTERNATE_XPORT = 0x20000000,
            /// <summary>/// Return list for domain only and not entire Enterprise/</summary>
            SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,
            /// <summary>/ List of domains maintained by the browser/</summary>
            SV_TYPE_DOMAIN_ENUM = 0x80000000,
            /// <summary>
            /// Passing all bits asks NetServerEnum for every server type.
            /// </summary>
            SV_TYPE_ALL = 0xFFFFFFFF
        }

        /// <summary>
        /// Values match the platform_id numbers returned in SERVER_INFO_101.
        /// </summary>
        public enum PLATFORM_ID
        {
            PLATFORM_ID_DOS = 300,
            PLATFORM_ID_OS2 = 400,
            PLATFORM_ID_NT = 500,
            PLATFORM_ID_OSF = 600,
            PLATFORM_ID_VMS = 700
        }

        #endregion

        #region External Methods
        
        [DllImport("netapi32.dll")]
        static extern int NetApiBufferFree(IntPtr buffer);

        [DllImport("netapi32.dll")]
        static extern int NetServerEnum(string sServerName, uint uiLevel, ref IntPtr bufptr, uint uiPrefMaxLength, ref uint uiEntriesRead, ref uint uiTotalEntries, SV_101_TYPE uiServerType, string sDomain, ref uint uiResumeHandle);

        #endregion

        #region Structures

        // SERVER_INFO_101 Structure
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVER_INFO_101
        {
            /// <summary>
            /// Field order and widths must match the native SERVER_INFO_101 layout, because entries
            /// are read from the buffer at StructSize_SERVER_INFO_101 strides.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public PLATFORM_ID platform_id;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string name;

            [MarshalAs(UnmanagedType.U4)]
            public uint version_major;

            [MarshalAs(UnmanagedType.U4)]
            public uint version_minor;

            [MarshalAs(UnmanagedType.U4)]
            public SV_101_TYPE type;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string comment;
        }

        #endregion

        #region Fields and Properties

        public const uint NERR_Success = 0;

        /// <summary>
        /// Returns the correct structure size of SERVER_INFO_101. NetAPI structs must align on 4-byte boundary, so computed struct size may be 4 bytes larger than summ size of all it's members
        /// </summary>
        public static int StructSize_SERVER_INFO_101 => Marshal.SizeOf(typeof(SERVER_INFO_101));

        #endregion

        #region Methods

        /// <summary>
        /// Frees the buffer and always zeroes the caller's pointer, even when freeing fails, so a
        /// second call does not free the same pointer again.
        /// </summary>
        public static void FreeBuffer(ref IntPtr pBuffer)
        {
            int iReturn = NetApiBufferFree(pBuffer);
            pBuffer = IntPtr.Zero;
            if (iReturn != NERR_Success)
            {
                Tracing tracer = new Tracing("CoreConsole", "Network Neighborhood");
                tracer.Error("Unable to free NetAPI buffer");
            }
        }

        /// <summary>
        /// Fills pBuffer with entriesReadCount SERVER_INFO_101 entries for the caller's own domain.
        /// Both arguments are expected to be empty on entry; a non-success return only logs and
        /// yields false.
        /// </summary>
        public static bool EnumerateServers(ref IntPtr pBuffer, ref uint entriesReadCount)
        {
            var success = false;
            Tracing tracer = new Tracing("CoreConsole", "Network Neighborhood");
            tracer.Assert(pBuffer == IntPtr.Zero, "EnumerateServers 1");
            tracer.Assert(entriesReadCount == 0, "EnumerateServers 2");

            pBuffer = IntPtr.Zero;
            entriesReadCount = 0;
            uint totalEntries = 0, resumeHandle = 0;
            // uint.MaxValue as the preferred length asks NetServerEnum to allocate a buffer for
            // all entries, so the resume handle is not used to fetch more.
            var iReturn = NetServerEnum(null, 101, ref pBuffer, uint.MaxValue, ref entriesReadCount, ref totalEntries, SV_101_TYPE.SV_TYPE_ALL, null, ref resumeHandle);
            if (iReturn == NERR_Success)
            {
                success = true;
            }
            else
            {
                tracer.Error("EnumerateServers() received a network error: " + iReturn.ToString());
            }
            return success;
        }

        #endregion
    }
}
