/*
 * Tests the configuration of the web site that serves Wake-on-LAN and the wake-up API through the
 * IIS administration API. One test builds the site from nothing, checks its binding, applications,
 * physical path and application pool, changes the port, turns off the Wol service, and removes the
 * site again. The other test points the Windows folder at a temporary directory, so the IIS
 * installer cannot find its package manager and reports that.
 */
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using Obvilix.Common.Services;
using Obvilix.Server.Common;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;
using Xunit;

namespace Obvilix.Tests.ServerCommon
{
    public class WebSiteManagerTests
    {
        [Fact]
        public void WolSiteAndWakeupApiAreConfiguredInIis()
        {
            // Deletes the file at ServerManager.ConfigFilePath, so configuration starts with no
            // site.
            File.Delete(ServerManager.ConfigFilePath);
            string siteName = ServerConfig.Instance.WebConsole.SiteName;

            // Both managers are built with port 8085; the wake-up API is added as an application
            // in the same site.
            Assert.Equal(EPackageManagerErrorCodes.SUCCESS, new WolSiteManager(8085).ConfigureWebSite().MgrErrCode);
            Assert.Equal(EPackageManagerErrorCodes.Success, new WakeupApiServiceManager(8085).ConfigureWebService().MgrErrCode);
            // Configuring again adds nothing.
            Assert.Equal(0, new WolSiteManager(9000).ConfigureWebSite().ExeErrCode);

            Site site = new ServerManager().Sites[siteName];
            // Exactly one binding: all addresses, port 8085, no host name.
            Assert.Equal(new[] { "*:8085:" }, site.Bindings.Select(b => b.BindingInformation));
            Assert.Equal(new[] { "/", "/ObvilixCoreWebConsole", "/ObvilixCoreWebConsole/Wol", "/WakeupApi" }, site.Applications.Select(a => a.Path));
            Assert.Equal(ServerConstants.WolDirectoryPhysicalPath, site.Applications["/ObvilixCoreWebConsole/Wol"].VirtualDirectories[0].PhysicalPath);
            Assert.Equal("ObvilixWakeupApiService", site.Applications["/WakeupApi"].ApplicationPoolName);
            // The port now used by the site's binding is reported as not available.
            Assert.False(WolSiteManager.IsPortAvailable(8085));

            // The manager is built with the current port 8085 and moves the binding to 8086.
            Assert.True(new WolSiteManager(8085).SetPortNumber(8086));
            Assert.True(new WolSiteManager(8086).EnableWolService(false));
            // Reads the configuration again through a new ServerManager to see the changes just
            // made.
            site = new ServerManager().Sites[siteName];
            Assert.Equal("*:8086:", site.Bindings[0].BindingInformation);
            // Disabling the Wol service leaves its application with no enabled protocols, while
            // the site keeps running.
            Assert.Equal("", site.Applications["/ObvilixCoreWebConsole/Wol"].EnabledProtocols);
            Assert.True(WolSiteManager.IsSiteStarted(siteName));

            Assert.Equal(0, new WolSiteManager(8086).UnconfigureWebSite().ExeErrCode);
            Assert.False(WolSiteManager.IsWolWebSiteCreated(siteName));
            // Unconfiguring also removes the ObvilixCoreWebConsole application pool.
            Assert.Null(new ServerManager().ApplicationPools["ObvilixCoreWebConsole"]);
        }

        [Fact]
        public void IisInstallerReportsAMissingPackageManager()
        {
            // A Windows folder without the package manager in it.
            System.Environment.SetEnvironmentVariable("systemroot", Path.GetTempPath());
            MgrResultCodes result = new IISManager().ConfigureIIS();
            // The variable is removed from the process environment before the asserts, so a
            // failing assert cannot leave the temporary folder in place.
            System.Environment.SetEnvironmentVariable("systemroot", null);
            // The result carries -1 as its exit code together with ErrExeNotPresent.
            Assert.Equal(-1, result.ExeErrCode);
            Assert.Equal(EPackageManagerErrorCodes.ErrExeNotPresent, result.MgrErrCode);
        }
    }
}
