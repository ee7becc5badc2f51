/*
 * Installs the IIS and Windows Process Activation features by running PkgMgr.exe with a feature
 * list chosen by the operating system version. ConfigureIIS resolves and checks the executable
 * through PkgMgrPath, builds the "/iu:" argument with GetParam, starts the process hidden and
 * waits for it up to a fixed timeout. Every outcome, including exceptions, is folded into an
 * MgrResultCodes value instead of being thrown to the caller, and only unexpected exceptions are
 * written to the tracer.
 */
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.ComponentModel;

namespace Obvilix.Server.WebConsole
{
    public class IISManager
    {
        /// <summary>
        /// Written to only by the Win32Exception and general Exception handlers in ConfigureIIS.
        /// </summary>
        private Tracing m_Tracer;
        private const string MissingExecutable =
            "The command line executable could not be found.";

        public IISManager()
        {
            m_Tracer = new Tracing("ConsoleSnapin", "IISManager");
        }

        /// <summary>
        /// A new array is built on each read, so a caller that changes the result does not affect
        /// later calls; this list is used only on systems that fail both version checks.
        /// </summary>
        public static string[] Packages
        {
            get
            {
                return new[]
                       {
                           "IIS-WebServerRole",
                           "IIS-WebServer",
                           "IIS-CommonHttpFeatures",
                           "IIS-StaticContent",
                           "IIS-DefaultDocument",
                           "IIS-DirectoryBrowsing",
                           "IIS-HttpErrors",
                           "IIS-ApplicationDevelopment",
                           "IIS-ASPNET",
                           "IIS-ASPNET45",
                           "IIS-NetFxExtensibility",
                           "IIS-NetFxExtensibility45",
                           "IIS-ISAPIExtensions",
                           "IIS-ISAPIFilter",
                           "IIS-HealthAndDiagnostics",
                           "IIS-HttpLogging",
                           "IIS-LoggingLibraries",
                           "IIS-RequestMonitor",
                           "IIS-Security",
                           "IIS-RequestFiltering",
                           "IIS-HttpCompressionStatic",
                           "IIS-WebServerManagementTools",
                           "IIS-ManagementConsole",
                           "WAS-WindowsActivationService",
                           "WAS-ProcessModel",
                           "WAS-NetFxEnvironment",
                           "WAS-ConfigurationAPI"
                       };
            }
        }

        /// <summary>
        /// Differs from Packages by adding NetFx4Extended-ASPNET45 and by listing the NetFx
        /// extensibility entries ahead of the ASP.NET entries.
        /// </summary>
        public static string[] PackagesWindows8Onwards
        {
            get
            {
                return new[]
                       {
                           "IIS-WebServerRole",
                           "IIS-WebServer",
                           "IIS-CommonHttpFeatures",
                           "IIS-StaticContent",
                           "IIS-DefaultDocument",
                           "IIS-DirectoryBrowsing",
                           "IIS-HttpErrors",
                           "IIS-ApplicationDevelopment",
                           "IIS-NetFxExtensibility",
                           "IIS-NetFxExtensibility45",
                           "NetFx4Extended-ASPNET45",
                           "IIS-ASPNET",
                           "IIS-ASPNET45",
                           "IIS-ISAPIExtensions",
                           "IIS-ISAPIFilter",
                           "IIS-HealthAndDiagnostics",
                           "IIS-HttpLogging",
                           "IIS-LoggingLibraries",
                           "IIS-RequestMonitor",
                           "IIS-Security",
                           "IIS-RequestFiltering",
                           "IIS-HttpCompressionStatic",
                           "IIS-WebServerManagementTools",
                           "IIS-ManagementConsole",
                           "WAS-WindowsActivationService",
                           "WAS-ProcessModel",
                           "WAS-NetFxEnvironment",
                           "WAS-ConfigurationAPI"
                       };
            }
        }

        private bool IsOsWindows10Onwards()
        {
            return (Environment.OSVersion.Version.Major >= 10) && (Environment.OSVersion.Version.Minor >= 0);
        }

        private bool IsOsWindows8Onwards()
        {
            // For Windows 10 (version 10.0) the minor number is 0, so this test alone is false
            // there, which is why ConfigureIIS checks IsOsWindows10Onwards first.
            return (Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Version.Minor >= 2);
        }

        private string PkgMgrPath
        {
            get
            {
                // The existence check runs before the permission demand, so a missing file
                // surfaces as FileNotFoundException (ErrExeNotPresent) and a refused demand as
                // SecurityException (ErrExeAccessDenied).
                string pkgMgrPath = PkgMgrFullPath;
                var filePermission = new FileIOPermission(FileIOPermissionAccess.AllAccess, pkgMgrPath);
                if (File.Exists(pkgMgrPath) == false)
                    throw new FileNotFoundException();
                filePermission.Demand();
                return pkgMgrPath;
            }
        }

        private string PkgMgrFullPath
        {
            get
            {
                // On a 64-bit system, Sysnative lets a 32-bit process reach the native System32
                // copy of PkgMgr.exe instead of the redirected SysWOW64 folder.
                if (ConsoleConstants.Is64BitOS)
                    return Environment.ExpandEnvironmentVariables(@"%systemroot%\Sysnative") + @"\PkgMgr.exe";

                return Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\PkgMgr.exe";
            }
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public MgrResultCodes ConfigureIIS()
        {
            Process process = null;

            // Starts as success, and each failure path below overwrites both codes, setting
            // ExeErrCode to -1.
            var returnValue = new MgrResultCodes();
            returnValue.ExeErrCode = 0;
            returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrSuccess;

            try
            {
                string pkgMgrExe = PkgMgrPath;

                string commandParameter = string.Empty;
                // Both newer-OS branches pass the same list; the order matters only so that
                // version 10.0 is not left to the Windows 8 test, which it would fail.
                if (this.IsOsWindows10Onwards() == true)
                {
                    commandParameter = this.GetParam(PackagesWindows8Onwards);
                }
                else if (this.IsOsWindows8Onwards() == true)
                {
                    commandParameter = this.GetParam(PackagesWindows8Onwards);
                }
                else
                {
                    commandParameter = this.GetParam(Packages);
                }

                process = Process.Start(new ProcessStartInfo(pkgMgrExe, commandParameter)

                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false,
                        Verb = "runas"
                    }
                );

                // Timeout = 20min
                process.WaitForExit(1200000);
                if (process.HasExited == false)
                {
                    // Setting process to null after the kill means the finally block skips Close
                    // for a timed-out run.
                    process.Kill();
                    process = null;
                    returnValue.ExeErrCode = -1;
                    returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrExeExceededTimeout;
                }
                else
                {
                    // A nonzero PkgMgr exit code is still reported with ErrSuccess, so callers
                    // must inspect ExeErrCode to know whether the install itself succeeded.
                    returnValue.ExeErrCode = process.ExitCode;
                    returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrSuccess;
                }
            }
            catch (FileNotFoundException e)
            {
                returnValue.ExeErrCode = -1;
                returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrExeNotPresent;
            }
            catch (SecurityException e)
            {
                returnValue.ExeErrCode = -1;
                returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrExeAccessDenied;
            }
            catch (Win32Exception w)
            {
                // If Process.Start itself threw, process is still null here and nothing is killed.
                if (process != null)
                    process.Kill();
                returnValue.ExeErrCode = -1;
                returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrGeneric;
                m_Tracer.Error("Win32Exception", w);
            }
            catch (Exception e)
            {
                if (process != null)
                    process.Kill();
                returnValue.ExeErrCode = -1;
                returnValue.MgrErrCode = EPackageManagerErrorCodes.ErrGeneric;
                m_Tracer.Error("Exception", e);
            }
            finally
            {
                // Releases the process handle on both the normal path and the exception paths.
                if (process != null)
                {
                    process.Close();
                    process = null;
                }
            }

            return returnValue;
        }

        private string GetParam(string[] modules)
        {
            // Because the builder always starts with "/iu:", the length check below is always true
            // and only strips the trailing separator. For example, {"A","B"} becomes "/iu:A;B;"
            // and then "/iu:A;B", while an empty array loses the colon and yields "/iu".
            var sb = new StringBuilder("/iu:", 128);
            foreach (string s in modules)
            {
                sb.AppendFormat("{0};", s);
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.ToString();
        }
    }
}
