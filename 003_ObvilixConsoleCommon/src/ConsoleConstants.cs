using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.SDK;
using Obvilix.Core;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Paths, periods and ids shared by the console, the server and the loadins.
    /// </summary>
    public static class ConsoleConstants
    {
        #region Versions

        public static string AssemblyVersion
        {
            get { return ConsoleConfig.AssemblyVersion; }
        }

        /// <summary>
        /// A console connects only to a server of at least its own version.
        /// </summary>
        public static VersionNumber MinimumServerVersion
        {
            get { return new VersionNumber(AssemblyVersion); }
        }

        #endregion

        #region Paths

        /// <summary>
        /// The folder of the product's assemblies (where this one was loaded from), with a
        /// trailing separator.
        /// </summary>
        public static string SnapinDllExecutionDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The folder of the running program, without a trailing separator.
        /// </summary>
        public static string CurrentExecutionDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// The loadin descriptor files (*.xml) that name each loadin's dlls.
        /// </summary>
        public static string LoadinXmlDir
        {
            get { return SnapinDllExecutionDir() + "Loadins" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The console's per-user copy of the loadins downloaded from a server, one folder each.
        /// Built with the platform's separator, since the loadin file names appended to it are.
        /// </summary>
        public static string LoadinCacheDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obvilix", "Obvilix Core 3", "Console", "LoadinCache") + Path.DirectorySeparatorChar; }
        }

        public static string LoadinCacheFile
        {
            get { return LoadinCacheDirectory + "LoadinCache.xml"; }
        }

        public const string ReportZipFileSuffix = ".zip";

        public static bool Is64BitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        #endregion

        #region Periods

        /// <summary>
        /// Well inside the server's lock keep-alive period (2 minutes by default).
        /// </summary>
        public static readonly TimeSpan LockKeepAliveInterval = new TimeSpan(0, 0, 30);

        public static readonly TimeSpan MaxLoadinShutdownDelay = new TimeSpan(0, 0, 30);

        public static readonly TimeSpan ResyncWinSchedulerPeriod = new TimeSpan(1, 0, 0);

        public static readonly TimeSpan TasksCleanupTimeOfDay = new TimeSpan(1, 0, 0);

        public static readonly TimeSpan LogCleanupTimeOfDay = new TimeSpan(2, 0, 0);

        public static readonly TimeSpan SendCoreAnalyticsTimeOfDay = new TimeSpan(3, 0, 0);

        #endregion

        #region Action behaviour

        public const bool EnableActiveTime = true;

        public static int ActionBehaviour_MinMinutes
        {
            get { return ObvilixCoreConstants.ActionBehaviour_MinMinutes; }
        }

        public const int ActionBehaviour_MaxMinutes = 24 * 60;
        public const int ActionBehaviour_MinHours = 1;
        public const int ActionBehaviour_MaxHours = 7 * 24;
        public const int ActionBehaviour_MinDays = 1;
        public const int ActionBehaviour_MaxDays = 365;

        #endregion

        #region Wake-on-LAN defaults

        public const int DefaultMaxLocalSubnetsUpdateFreqMin = 60;
        public const int DefaultWolRelayCacheStaleTimeoutMin = 30;
        public const EWolTechnique DefaultWolTechniquesToUse = EWolTechnique.Basic_255 | EWolTechnique.UseTargetNetmask;
        public static readonly int[] DefaultWolPorts = new int[] { 7, 9 };
        public static readonly int[] DefaultWolIPs = new int[] { 255 };
        public const int DefaultWolResends = 3;

        #endregion

        #region Ids

        public static readonly Guid ManagedWorkstationsGroupId = new Guid("{6B6F3715-2CF1-4718-B47B-035B94511B27}");
        public static readonly Guid CustomWorkstationsGroupId = new Guid("{5B51DF65-1EC6-4A8F-B329-C01A27F88076}");

        public static ProductId AEE_ProductId = new ProductId(new Guid("{064abc97-e328-46c6-aae1-55cd191408b0}"));
        public static ProductId DFE_ProductId = new ProductId(new Guid("{24638aae-78e1-4e8f-97a2-e3d81a8768aa}"));
        public static ProductId WSE_ProductId = new ProductId(new Guid("{77f82ee4-c4aa-4015-a452-d7fa667f5e40}"));
        public static ProductId PSE_ProductId = new ProductId(new Guid("{93B64489-596E-4822-9C53-C072BECB3085}"));
        public static ProductId SPE_ProductId = new ProductId(new Guid("{C8137E98-9F8D-43DC-BB3C-C0970C9E6CA5}"));
        public static ProductId AVE_ProductId = new ProductId(new Guid("{C020CDAE-E72D-4374-95DD-7172821C48DC}"));
        public static ProductId AVE4_ProductId = new ProductId(new Guid("{F3D38310-86C9-42F7-9767-7F24C93ECD21}"));

        /// <summary>
        /// The server's SSL certificate: found by thumbprint in the machine's personal store.
        /// </summary>
        public static class Certificate
        {
            public const StoreLocation StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;
            public const StoreName StoreName = System.Security.Cryptography.X509Certificates.StoreName.My;
            public const X509FindType X509FindType = System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint;
        }

        #endregion
    }
}
