/*
 * Runs the core server as a Windows service. OnStart reads the host and port from ServerConfig,
 * subscribes to config reloads and DataStore changes, then creates the CoreServiceHost on
 * "host:port". The config handlers refresh ServerOnline and the remembered database host and
 * instance. A DataStore change seen while online restarts the whole service through cmd. OnStop
 * and OnShutdown both go through StopService, which shuts the host down and always detaches both
 * handlers.
 */
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using Obvilix.Server.Core;
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace Obvilix.Server
{
    public class CaldeTix : ServiceBase
    {
        private Tracing Tracer { get; set; }

        /// <summary>
        /// Holds the last DataStore host seen by HandleSqlConfigChange. It starts empty and is
        /// compared against the current config to detect that the database has moved.
        /// </summary>
        private string DatabaseHostName { get; set; }
        private string DatabaseInstanceName { get; set; }
        /// <summary>
        /// Holds the online state captured at the end of the previous config event, not a live
        /// status. It stays false until a reload or a DataStore event sets it.
        /// </summary>
        private bool ServerOnline { get; set; }
        private CoreServiceHost m_CoreService;
        private System.ComponentModel.IContainer components;

        public CaldeTix()
        {
            // Must run before ServiceName is set below, because InitializeComponent assigns
            // "Service1", which would otherwise be the final name.
            InitializeComponent();
            Tracer = new Tracing("CoreServer", "CaldeTix");
            ServiceName = "CaldeTix";

            DatabaseHostName = string.Empty;
            DatabaseInstanceName = string.Empty;

            // Enable Shutdown and Stop events traversal to OnShutdown and OnStop overridden functions
            this.CanStop = true;
            this.CanShutdown = true;
            this.CanPauseAndContinue = false;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                base.OnStart(args);
                ChangeStartTypeIfWindows10();
                string hostName = ServerConfig.Instance.HostName;
                int portNumber = ServerConfig.Instance.ServicePortNumber;
                string fullHostName = hostName + ":" + portNumber.ToString();

                // The handlers are attached before the host exists, so they can fire while
                // m_CoreService is still null. Both handlers guard against that.
                ServerConfig.OnReload += HandleServerConfigReload;

                ServerConfig.Subscribe(EWatchableServerProperties.DataStore, HandleSqlConfigChange);

                m_CoreService = new CoreServiceHost(fullHostName, ServiceName);
                Tracer.TraceLogInfo("Started CaldeTix at " + fullHostName, true);
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception while starting CaldeTix", e);
                // Clearing the host means the StopService run triggered by Stop skips the shutdown
                // call but still removes the handlers.
                m_CoreService = null;
                this.Stop();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            StopService();
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            // Stop raises OnStop, which already runs StopService, so the next call finds
            // m_CoreService null and only detaches the handlers again.
            this.Stop();
            StopService();
        }

        private void ChangeStartTypeIfWindows10()
        {
            try
            {
                Version osVersion = Environment.OSVersion.Version;
                Tracer.Trace("In CaldeTix.ChangeStartTypeIfWindows10, osVersion: " + osVersion.ToString());
                if (osVersion.Major >= 10)
                {
                    // OpenSubKey returns null when the service key is missing. SetValue then
                    // throws, and the catch below traces it instead of failing startup.
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(@"System\CurrentControlSet\Services\{0}", ServiceName), true))
                    {
                        key.SetValue("DelayedAutostart", 1, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Could not set delayed start for CaldeTix. Error: " + e.Message);
            }
        }

        private void HandleSqlConfigChange(object sender, PropertyChangedEventArgs args)
        {
            // Uses the state saved by the previous event, so the first event after start only
            // records the database location.
            if (ServerOnline)
            {
                Tracer.Trace("CoreServer is online");

                // Restart the service when the database location has changed.
                SqlConfig dataStore = ServerConfig.Instance.DataStore;
                if (!DatabaseHostName.Equals(dataStore.HostName) || !DatabaseInstanceName.Equals(dataStore.InstanceName))
                {
                    Tracer.TraceLogInfo("Restarting CaldeTix due to DataStore configuration changes.", true);

                    Process app = new Process();
                    app.StartInfo.FileName = "cmd";
                    // The "&" makes cmd run net start even if net stop fails, and cmd keeps
                    // running as a separate process after this service stops.
                    app.StartInfo.Arguments = string.Format("/c net stop \"{0}\" & net start \"{0}\"", ServiceName);
                    app.Start();
                }
            }
            else
            {
                Tracer.Trace("CoreServer is not online");
            }

            // These values are refreshed after the comparison, so the next event compares against
            // what this event saw.
            ServerOnline = m_CoreService != null && m_CoreService.Status.IsOnline;
            DatabaseHostName = ServerConfig.Instance.DataStore.HostName;
            DatabaseInstanceName = ServerConfig.Instance.DataStore.InstanceName;
        }

        private void HandleServerConfigReload()
        {
            ServerOnline = m_CoreService != null && m_CoreService.Status.IsOnline;
        }

        private void StopService()
        {
            try
            {
                if (m_CoreService != null)
                {
                    m_CoreService.ShutdownCoreServiceHost();
                    Tracer.TraceLogInfo("Stopped CaldeTix", true);
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Unhandled exception while stopping CaldeTix", e);
            }
            finally
            {
                // Placed in finally so the handlers are removed even when the host shutdown
                // throws, and a stopped service no longer reacts to config events.
                ServerConfig.Unsubscribe(EWatchableServerProperties.DataStore, HandleSqlConfigChange);
                ServerConfig.OnReload -= HandleServerConfigReload;
                m_CoreService = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
