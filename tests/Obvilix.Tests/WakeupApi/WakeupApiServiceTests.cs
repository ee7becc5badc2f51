/*
 * Checks that the web service manager and the WakeupApiHost program agree on where the service
 * lives: the manager writes the IIS configuration for port 7758, the host is started under mono,
 * and a duplex net.tcp client calls it at the address the host prints. The IIS configuration file
 * is saved first and, after the host is stopped, restored, or deleted if there was none.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Microsoft.Web.Administration;
using Obvilix.WakeupApi.WakeupApiContract;
using Obvilix.WakeupApiManager;
using Xunit;

namespace Obvilix.Tests.WakeupApi
{
    public class WakeupApiServiceTests
    {
        class Callback : IWakeupApiCallback
        {
            public void OnOpenWolResult(bool succeeded, string statusMessage)
            {
            }
        }

        [Fact]
        public void HostServesTheServiceWhereTheManagerPutsIt()
        {
            // Null records that no configuration file existed, so the finally block deletes the
            // new one instead of restoring it.
            byte[] savedIis = File.Exists(ServerManager.ConfigFilePath) ? File.ReadAllBytes(ServerManager.ConfigFilePath) : null;
            File.Delete(ServerManager.ConfigFilePath);
            Assert.Equal(0, new WakeupApiServiceManager(7758).ConfigureWebService().ExeErrCode);

            var start = new ProcessStartInfo("mono", "WakeupApiHost.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all lets mono match file paths regardless of case and path separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                try
                {
                    string line = host.StandardOutput.ReadLine();
                    string address = line.Substring(line.IndexOf("net.tcp://"));
                    Assert.EndsWith(":7758/WakeupApi/WakeupApiService.svc", address);
                    var factory = new DuplexChannelFactory<IWakeupApi>(new InstanceContext(new Callback()), new NetTcpBinding(SecurityMode.None), address);
                    IWakeupApi client = factory.CreateChannel();
                    // The groups manager always holds its root group.
                    Assert.Contains("Managed Workstations", client.GetWorkstationGroups());
                    // Lookups by name read the data store; with no SQL Server the call fails.
                    Assert.Throws<FaultException>(() => client.GetWorkstations("PC"));
                    factory.Abort();
                }
                finally
                {
                    if (!host.HasExited)
                        host.Kill();
                    // The host must be gone before the saved configuration is written back.
                    host.WaitForExit();
                    if (savedIis == null)
                        File.Delete(ServerManager.ConfigFilePath);
                    else
                        File.WriteAllBytes(ServerManager.ConfigFilePath, savedIis);
                }
            }
        }
    }
}
