using System;
using System.Collections.Generic;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Encapsulates Windows specfic OsInfo fields.
    /// </summary>
    public class WindowsOsInfo : OsInfo
    {
        private const int VER_NT_WORKSTATION = 1;
        private const int VER_NT_DOMAIN_CONTROLLER = 2;
        private const int VER_NT_SERVER = 3;

        /// <summary>
        /// Gets the Suite value, as a bit mask, identifying the product suites available on the system.
        /// </summary>
        public int SuiteMask { get; internal set; }

        /// <summary>
        /// Gets the System.Int32 value identifying the system type.
        /// </summary>
        public int ProductType { get; internal set; }

        /// <summary>
        /// Gets the System.Int32 value identifying the platform id.
        /// </summary>
        public int PlatformId { get; internal set; }

        /// <summary>
        /// Gets the System.Int32 value identifying the major version number of the latest Service Pack installed on the system.
        /// </summary>
        public int ServicePackMajor { get; internal set; }

        /// <summary>
        /// Gets the System.Int32 value identifying the minor version number of the latest Service Pack installed on the system.
        /// </summary>
        public int ServicePackMinor { get; internal set; }

        /// <summary>
        /// Gets the latest Service Pack installed on the system.
        /// </summary>
        public string ServicePack { get; private set; }

        /// <summary>
        /// Gets true if the operating system is a server edition
        /// </summary>
        public bool IsServerEdition { get; private set; }

        /// <summary>
        /// Resets all the OS specific properties.
        /// </summary>
        protected override void ResetOsInfo()
        {
            // -1 marks numeric fields as not yet parsed, since 0 can be a real value.
            SuiteMask = -1;
            ProductType = -1;
            PlatformId = -1;
            ServicePackMajor = -1;
            ServicePackMinor = -1;
            IsServerEdition = false;
            ServicePack = string.Empty;
            base.ResetOsInfo();
        }

        /// <summary>
        /// Parses the OsInfo.
        /// </summary>
        /// <param name="osInfoItems"></param>
        /// <param name="index"></param>
        /// <param name="errorMessage"></param>
        /// <returns>If parsing is successful it returns true.</returns>
        protected override bool ParseOsInfo(string[] osInfoItems, int index, out string errorMessage)
        {
            errorMessage = string.Empty;
            int lIndex = index;
            // Windows layout from index: major, minor, build, platform id, SP major, SP minor,
            // suite mask, product type, OS bits. Missing items throw IndexOutOfRange, which
            // GetOsInfo catches.
            Major = osInfoItems[lIndex++];
            Minor = osInfoItems[lIndex++];
            Build = osInfoItems[lIndex++];
            int nComponent = 0;

            // A field that fails to parse becomes 0, not an error.
            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            PlatformId = nComponent;

            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            ServicePackMajor = nComponent;

            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            ServicePackMinor = nComponent;

            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            SuiteMask = nComponent;

            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            ProductType = nComponent;

            Int32.TryParse(osInfoItems[lIndex++], out nComponent);
            OsBits = nComponent;

            // Example: SP major 3, minor 0 gives "3"; major 2, minor 1 gives "2.1".
            ServicePack = ServicePackMajor.ToString();
            if (ServicePackMinor > 0)
            {
                ServicePack += "." + ServicePackMinor.ToString();
            }


            // Populate the Os name using the os information here.
            bool bValidOsVersion = false;
            // Unknown major versions leave bValidOsVersion false and produce the invalid version
            // error.
            switch (Major)
            {
                case "5":
                    bValidOsVersion = HandleOsEarlierToVista();
                    break;
                case "6":
                    bValidOsVersion = HandleVistaOnwardsOS();
                    break;
                case "10":
                    bValidOsVersion = HandleWin10OnwardsOS();
                    break;
            }

            if (!bValidOsVersion)
            {
                errorMessage = GetString("tag_cl_InvalidOsVersionInfoError");
            }
            else
            {
                // The bits suffix is only added for 32 or 64; other values leave the name
                // unchanged.
                if (OsBits == 32)
                {
                    OsName = OsName + " " + GetString("tag_cl_OsBits32");
                }
                else if (OsBits == 64)
                {
                    OsName = OsName + " " + GetString("tag_cl_OsBits64");
                }
                // Time zone and country code are read only when exactly 14 items are present, at
                // fixed positions 12 and 13, which matches the v2/v3 layout where parsing starts
                // at index 3.
                if (osInfoItems.Length == 14)
                {
                    TimeZoneInfo = osInfoItems[12];
                    LocaleCountryCode = osInfoItems[13];
                }
            }
            return bValidOsVersion;
        }


        private bool HandleOsEarlierToVista()
        {
            bool bValidOsVersion = false;

            switch (Minor)
            {
                case "0":
                    OS = OperatingSystem.Windows2000;
                    OsName = GetString("tag_cl_OsTypeWin2K");
                    bValidOsVersion = true;
                    break;
                case "1":
                    OS = OperatingSystem.WindowsXP;
                    OsName = GetString("tag_cl_OsTypeWinXp");
                    bValidOsVersion = true;
                    break;
                case "2":
                    // Minor 2 is treated as a server edition unless it is 64-bit with a
                    // workstation product type.
                    if (OsBits == 64)
                    {
                        if (ProductType == VER_NT_WORKSTATION)
                        {
                            OS = OperatingSystem.WindowsXP64;
                            OsName = GetString("tag_cl_OsTypeWinXp");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OS = OperatingSystem.Windows2003;
                            IsServerEdition = true;
                            OsName = GetString("tag_cl_OsTypeServer2003");
                            bValidOsVersion = true;
                        }
                    }
                    else
                    {
                        OS = OperatingSystem.Windows2003;
                        IsServerEdition = true;
                        OsName = GetString("tag_cl_OsTypeServer2003");
                        bValidOsVersion = true;
                    }
                    break;
            }

            return bValidOsVersion;
        }

        private bool HandleWin10OnwardsOS()
        {
            bool bValidOsVersion = false;
            switch (Minor)
            {
                case "0":
                    if (ProductType == VER_NT_WORKSTATION) //Windows 10 or Windows 11
                    {
                        // Int32.Parse throws on a non-numeric build; GetOsInfo catches it and
                        // returns null. Builds 22000 and above are reported as Windows 11.
                        if (Int32.Parse(Build) >= 22000)
                        {
                            OS = OperatingSystem.Windows11;
                            OsName = GetString("tag_cl_OsTypeWin11");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OS = OperatingSystem.Windows10;
                            OsName = GetString("tag_cl_OsTypeWin10");
                            bValidOsVersion = true;
                        }
                    }
                    else
                    {
                        // Server builds are matched exactly; any other build falls back to the
                        // generic server name but is still valid.
                        if (Build.Equals("14393"))
                        {
                            OS = OperatingSystem.WindowsServer2016;
                            OsName = GetString("tag_cl_OsTypeWinServer2016");
                            bValidOsVersion = true;
                        }
                        else if (Build.Equals("17763"))
                        {
                            OS = OperatingSystem.WindowsServer2019;
                            OsName = GetString("tag_cl_OsTypeWinServer2019");
                            bValidOsVersion = true;
                        }
                        else if (Build.Equals("20348"))
                        {
                            OS = OperatingSystem.WindowsServer2022;
                            OsName = GetString("tag_cl_OsTypeWinServer2022");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OS = OperatingSystem.WindowsServer;
                            OsName = GetString("tag_cl_OsTypeWinServer");
                            bValidOsVersion = true;
                        }
                    }
                    break;
            }
            return bValidOsVersion;
        }

        private bool HandleVistaOnwardsOS()
        {
            bool bValidOsVersion = false;
            switch (Minor)
            {
                case "0":
                    if (ProductType == VER_NT_WORKSTATION) //Vista
                    {
                        OS = OperatingSystem.WindowsVista;
                        OsName = GetString("tag_cl_OsTypeVista");
                        bValidOsVersion = true;
                    }
                    else
                    {
                        //Server 2008
                        OS = OperatingSystem.Windows2008;
                        IsServerEdition = true;
                        OsName = GetString("tag_cl_OsTypeServer2008");
                        bValidOsVersion = true;
                    }
                    break;
                case "1":
                    if (ProductType == VER_NT_WORKSTATION)
                    {
                        //Win7
                        OS = OperatingSystem.Windows7;

                        // Build 7100 gets its own display name; all other Windows 7 builds share
                        // one.
                        if (Build.Equals("7100"))
                        {
                            OsName = GetString("tag_cl_OsTypeWin7RC1");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OsName = GetString("tag_cl_OsTypeWin7");
                            bValidOsVersion = true;
                        }
                    }
                    else
                    {
                        //Server 2008 R2
                        OS = OperatingSystem.Windows2008;
                        IsServerEdition = true;
                        OsName = GetString("tag_cl_OsTypeServer2008R2");
                        bValidOsVersion = true;
                    }
                    break;
                case "2":
                    if (ProductType == VER_NT_WORKSTATION)
                    {
                        OS = OperatingSystem.Windows8;
                        if (Build.Equals("8400"))
                        {
                            OsName = GetString("tag_cl_OsTypeWin8RP");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OsName = GetString("tag_cl_OsTypeWin8");
                            bValidOsVersion = true;
                        }
                    }
                    else
                    {
                        OS = OperatingSystem.Windows2012;
                        if (Build.Equals("8400"))
                        {
                            OsName = GetString("tag_cl_OsTypeWinServer2012RP");
                            bValidOsVersion = true;
                        }
                        else
                        {
                            OsName = GetString("tag_cl_OsTypeWinServer2012");
                            bValidOsVersion = true;
                        }
                    }
                    break;
                case "3":
                    // For minor 3 only build 9600 is valid; OS is set even when the build fails
                    // and the method returns false.
                    if (ProductType == VER_NT_WORKSTATION)
                    {
                        OS = OperatingSystem.Windows8_1;
                        if (Build.Equals("9600"))
                        {
                            OsName = GetString("tag_cl_OsTypeWin8_1");
                            bValidOsVersion = true;
                        }
                    }
                    else
                    {
                        OS = OperatingSystem.Windows2012R2;
                        if (Build.Equals("9600"))
                        {
                            OsName = GetString("tag_cl_OsTypeWinServer2012R2");
                            bValidOsVersion = true;
                        }
                    }
                    break;
            }
            return bValidOsVersion;
        }
    }

    /// <summary>
    /// Encapsulates Mac specific OsInfo fields.
    /// </summary>
    public class MacOsInfo : OsInfo
    {
        /// <summary>
        /// Gets the revision.
        /// </summary>
        public string Revision { get; internal set; }

        /// <summary>
        /// Resets all the OS specific properties.
        /// </summary>
        protected override void ResetOsInfo()
        {
            Revision = string.Empty;
            base.ResetOsInfo();
        }

        /// <summary>
        /// Parses the OsInfo.
        /// </summary>
        /// <param name="osInfoItems"></param>
        /// <param name="index"></param>
        /// <param name="errorMessage"></param>
        /// <returns>If parsing is successful it returns true.</returns>
        protected override bool ParseOsInfo(string[] osInfoItems, int index, out string errorMessage)
        {
            errorMessage = string.Empty;

            // At least four items are needed from index: major, minor, revision and kernel
            // version.
            if (osInfoItems.Length < index + 4)
            {
                return false;
            }
            string majorVersion = osInfoItems[index];
            string minorVersion = osInfoItems[index + 1];
            string revisionVersion = osInfoItems[index + 2];
            string kernelVersion = osInfoItems[index + 3];

            string operatingSystemName = "";

            // Int32.Parse throws on a non-numeric major; the exception is caught in GetOsInfo.
            if (Int32.Parse(majorVersion) == 10)
            {
                OS = OperatingSystem.MacOSX;
                operatingSystemName = GetString("tag_cl_MacOsXName");
            }
            else
            {
                OS = OperatingSystem.MacOS;
                operatingSystemName = GetString("tag_cl_MacOs_NotX_Name");
            }

            Major = majorVersion;
            Minor = minorVersion;
            Revision = revisionVersion;
            Build = kernelVersion;
            // Example: name "X", items 10, 15, 7, 22 give "X 10.15.7 (22)".
            OsName = string.Format("{0} {1}.{2}.{3} ({4})", operatingSystemName, majorVersion, minorVersion, revisionVersion, kernelVersion);

            return true;
        }
    }

    /// <summary>
    /// Contains specific information about the products installed on a workstation.
    /// </summary>
    public abstract class OsInfo
    {
        private static ResourceMgr m_resourceMgr = null;
        protected static Tracing m_tracer = new Tracing("CoreServer", "OsInfo");

        /// <summary>
        /// Populates the OS specific properties.
        /// </summary>
        /// <param name="osInfoItems"></param>
        /// <param name="index"></param>
        /// <param name="errorMessage"></param>
        /// <returns>If parsing is successful it returns true.</returns>
        protected abstract bool ParseOsInfo(string[] osInfoItems, int index, out string errorMessage);

        /// <summary>
        /// Gets the raw OsInfo string.
        /// </summary>
        protected string RawOsInfo { get; set; }

        /// <summary>
        /// Initializes the ResourceMgr
        /// </summary>
        protected static bool InitResourceManager()
        {
            // Lazy, unsynchronized initialization; a failed load is retried on the next call
            // because the field stays null.
            if (m_resourceMgr == null)
            {
                m_tracer.Trace("Going to initialize ResourceManager for OsInfo...");

                const string resourceFileName = "Obvilix.Console.Common.CoreResources";

                Assembly commonAssembly = null;

                try
                {
                    commonAssembly = Assembly.Load(new AssemblyName("ConsoleCommon"));
                }
                catch (Exception)
                {
                    commonAssembly = null;
                }

                // The repeated null check keeps an instance created meanwhile from being replaced.
                if (commonAssembly != null && m_resourceMgr == null)
                {
                    m_resourceMgr = new ResourceMgr(resourceFileName, commonAssembly, m_tracer);
                    m_tracer.Trace("ResourceManager initialized for OsInfo...");
                }
            }
            return m_resourceMgr != null;
        }

        /// <summary>
        /// Gets the message string corresponding to a given key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns> The requested message string, or "*** ResourceManager not initialized ***" if the ResourceMgr hasn't been initialized.</returns>
        protected static string GetString(string key)
        {
            // This placeholder is returned when the resource assembly cannot be loaded.
            string val = "*** ResourceManager not initialized ***";
            if (m_resourceMgr == null)
            {
                if (InitResourceManager())
                {
                    val = m_resourceMgr.GetString(key);
                }
            }
            else
            {
                val = m_resourceMgr.GetString(key);
            }
            return val;
        }

        /// <summary>
        /// Resets all the OS specific properties.
        /// </summary>
        protected virtual void ResetOsInfo()
        {
            Major = string.Empty;
            Minor = string.Empty;
            Build = string.Empty;
            CoreVersionId = string.Empty;
            OS = OperatingSystem.InvalidOS;
            OsName = string.Empty;
            TimeZoneInfo = string.Empty;
            LocaleCountryCode = string.Empty;
        }

        /// <summary>
        /// Gets the System.String value containing the major version number.
        /// </summary>
        public string Major { get; internal set; }

        /// <summary>
        /// Gets the System.String value containing the minor version number.
        /// </summary>
        public string Minor { get; internal set; }

        /// <summary>
        /// Gets the System.String value indicating the build number.
        /// </summary>
        public string Build { get; internal set; }

        /// <summary>
        /// Gets the Core version identifier.
        /// </summary>
        public string CoreVersionId { get; internal set; }

        /// <summary>
        /// Gets an <see cref="OperatingSystem"/> value corresponding to the operating system.
        /// </summary>
        public OperatingSystem OS { get; protected set; }

        /// <summary>
        /// Gets the System.Int32 value containing the OS bits
        /// </summary>
        public int OsBits { get; protected set; }

        /// <summary>
        /// Gets the System.String value containing the OS name
        /// </summary>
        public string OsName { get; protected set; }

        /// <summary>
        /// Gets the System.String value containing the OS Timezone information
        /// </summary>
        public string TimeZoneInfo { get; protected set; }

        /// <summary>
        /// Gets the ISO 3166 two character country code extracted from the OS for which it is localized
        /// </summary>
        public string LocaleCountryCode { get; protected set; }

        /// <summary>
        /// Gets an instance of the  <see cref="OsInfo"/> class corresponding to the operating system.
        /// </summary>
        /// <param name="wksId"></param>
        /// <param name="dataStoreAccessHelper">The DataStoreAccessHelper to use to retrieve the OsInfo</param>
        /// <param name="errorMessage"></param>
        /// <returns>An instance of the <see cref="OsInfo"/> class corresponding to the operating system.</returns>
        public static OsInfo GetOsInfo(Common.WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, out string errorMessage)
        {
            errorMessage = string.Empty;
            string osInfoString = string.Empty;
            OsInfo osInfo = null;

            // Returns null with an empty error when the status item exists but holds an empty
            // string.
            if (GetOsInfoString(wksId, dataStoreAccessHelper, out osInfoString, out errorMessage))
            {
                if (!string.IsNullOrEmpty(osInfoString))
                {
                    osInfo = GetOsInfo(osInfoString, out errorMessage);
                }
            }

            return osInfo;
        }

        /// <summary>
        /// Gets an instance of the  <see cref="OsInfo"/> class using the supplied OsInfo string.
        /// </summary>
        /// <param name="osInfoString"></param>
        /// <param name="errorMessage"></param>
        /// <returns>An instance of the <see cref="OsInfo"/> class corresponding to the operating system.</returns>
        public static OsInfo GetOsInfo(string osInfoString, out string errorMessage)
        {
            errorMessage = string.Empty;
            OsInfo osInfo = null;
            bool bSuccess = false;

            // Null, empty or whitespace-only input is rejected before any parsing.
            if (string.IsNullOrEmpty(osInfoString) || osInfoString.Trim().Length == 0)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                return null;
            }

            try
            {
                bSuccess = ParseOsInfoString(osInfoString, out osInfo, out errorMessage);
            }
            catch (Exception ex)
            {
                bSuccess = false;
                m_tracer.Error("An exception occured while trying to extract OsInfo from string " + osInfoString, ex);
            }
            finally
            {
                // Any parse failure or exception yields null, so callers never get a partly filled
                // object.
                if (!bSuccess)
                {
                    osInfo = null;
                }
            }

            return osInfo;
        }

        private static bool GetOsInfoString(Common.WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, out string osInfoString, out string errorMessage)
        {
            bool bSuccess = false;
            osInfoString = string.Empty;
            errorMessage = string.Empty;


            if (dataStoreAccessHelper == null || wksId == null)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                return false;
            }

            string statusItemName = "OsInfo";
            // OS info is read from the status data of this fixed product id.
            ProductId prodId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));

            try
            {
                StatusDataResult result = dataStoreAccessHelper.GetStatusData(prodId, new List<WorkstationId> { wksId });

                WorkstationStatus wksStatus = new WorkstationStatus(wksId);

                // TryGetValue overwrites the placeholder and leaves null when the workstation has
                // no data.
                result.Data.TryGetValue(wksId, out wksStatus);

                if (wksStatus != null)
                {
                    foreach (StatusItem statusItem in wksStatus.StatusItems)
                    {
                        // The first matching item with a non-null value wins.
                        if (statusItem.StatusItemId.ToString().Equals(statusItemName) && statusItem.Value != null)
                        {
                            bSuccess = true;
                            osInfoString = statusItem.Value.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Failed to get OsInfo string for workstation id " + wksId.ToString(), ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Parses the OsInfo string to instantiate the appropriate <see cref="WindowsOsInfo"/> or <see cref="MacOsInfo"/> object.
        /// </summary>
        /// <param name="osInfoString"></param>
        /// <param name="osInfo"></param>
        /// <param name="errorMessage"></param>
        /// <returns>True if successful; False otherwise.</returns>
        private static bool ParseOsInfoString(string osInfoString, out OsInfo osInfo, out string errorMessage)
        {
            errorMessage = string.Empty;
            osInfo = null;

            string[] osInfoItems;
            // Format is "version-T-..." split on '-'; the second item must be "T" (any case),
            // otherwise the workstation reported a failure.
            osInfoItems = osInfoString.Split('-');
            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
            }
            else if (string.Compare(osInfoItems[1], "T", true) != 0)
            {
                errorMessage = GetString("tag_cl_GetOsInfoFailedOnWksError");
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                return false;
            }

            bool bSuccess = false;
            // v1 carries Windows fields from index 2; v2 and v3 insert an OS family item at index
            // 2, so fields start at index 3.
            int index = 2;
            switch (osInfoItems[0])
            {
                case "v1":
                    osInfo = new WindowsOsInfo();
                    break;
                case "v2":
                case "v3":
                    index = 3;
                    if (osInfoItems.Length < 3)
                    {
                        errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                        break;
                    }

                    if (string.Compare(osInfoItems[2], "Win", true) == 0)
                    {
                        osInfo = new WindowsOsInfo();
                    }
                    else if (string.Compare(osInfoItems[2], "Mac", true) == 0)
                    {
                        osInfo = new MacOsInfo();
                    }
                    // An unknown family leaves osInfo null and returns false with an empty error
                    // message.
                    break;
                default:
                    errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                    break;
            }

            if (osInfo != null)
            {
                // Reset runs before parsing so fields the parser does not set hold their defaults
                // rather than stale values.
                osInfo.ResetOsInfo();
                osInfo.CoreVersionId = osInfoItems[0];
                bSuccess = osInfo.ParseOsInfo(osInfoItems, index, out errorMessage);
            }

            // Success requires both the parser's result and an empty error message.
            return bSuccess && string.IsNullOrEmpty(errorMessage);
        }
    }
}
