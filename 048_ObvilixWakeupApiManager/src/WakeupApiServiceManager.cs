/*
 * Sets up and tears down the IIS hosting of the Wakeup API web service through
 * Microsoft.Web.Administration's ServerManager. It creates or reuses the configured site, the
 * "ObvilixWakeupApiService" application pool, a root application and a "/WakeupApi" application
 * with their virtual directories, and it can remove them again, move the site to another port, or
 * switch the application's enabled protocols. Each instance operation opens its own ServerManager,
 * edits the in-memory configuration and saves it with one CommitChanges call, so an exception
 * thrown before that call leaves the saved configuration unchanged. Static helpers check whether
 * the site exists, find ports already taken by IIS bindings or active TCP/UDP listeners, probe
 * whether the administration assembly loads, and copy the service files to a destination folder.
 */
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using Microsoft.Web.Administration;

namespace Obvilix.WakeupApiManager
{
    public class WakeupApiServiceManager
    {
        #region Private Fields

        /// <summary>
        /// Read only by CreateNewWebService, and only when it has to add a binding to a site it
        /// just created; SetPortNumber uses its own argument and leaves this field unchanged.
        /// </summary>
        private readonly int m_PortNumber;
        /// <summary>
        /// Used by the instance methods; the static methods create their own Tracing objects
        /// because they cannot reach this field.
        /// </summary>
        private Tracing m_Tracer;

        #endregion Private Fields

        #region Public Constructors

        public WakeupApiServiceManager(int portNumber)
        {
            m_PortNumber = portNumber;
            m_Tracer = new Tracing("ConsoleSnapin", "WOLWebServiceManager");
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns Success when no site has the configured name, because there is nothing to
        /// remove. Any exception turns into ExeErrCode -1 with GenericError, and because
        /// CommitChanges is the last step, a failure leaves the saved configuration as it was.
        /// </summary>
        public MgrResultCodes UnconfigureWebService()
        {
            MgrResultCodes result = new MgrResultCodes
            {
                ExeErrCode = 0,
                MgrErrCode = EPackageManagerErrorCodes.Success
            };

            try
            {
                ServerManager webServerMgr = new ServerManager();

                m_Tracer.Trace("Unconfiguring WebService");

                Site site = null;
                // Names are compared with string.Equals, which is case-sensitive, so the
                // configured site name must match exactly.
                foreach (Site site1 in webServerMgr.Sites)
                {
                    if (site1.Name.Equals(ServerConfig.Instance.WebConsole.SiteName))
                    {
                        site = site1;
                        break;
                    }
                }

                if (site != null)
                {
                    Application wolApp = null;
                    string rootApplicationPoolName = string.Empty;

                    // The root application is found by its path "/", but the service application
                    // is found by its pool name and not by its path; if several non-root
                    // applications use that pool, the last one listed is the one removed.
                    foreach (Application appForSite in site.Applications)
                    {
                        if (appForSite.Path.Equals("/"))
                        {
                            rootApplicationPoolName = appForSite.ApplicationPoolName;
                        }
                        else if (appForSite.ApplicationPoolName.Equals("ObvilixWakeupApiService"))
                        {
                            wolApp = appForSite;
                        }
                    }

                    // wolApp stays null when the site has no application in the
                    // ObvilixWakeupApiService pool; the NullReferenceException that follows is
                    // caught below and reported as GenericError.
                    wolApp.VirtualDirectories.Clear();
                    site.Applications.Remove(wolApp);

                    // The pool is looked up by name again at each use; it is stopped before it may
                    // be removed from the configuration.
                    if (webServerMgr.ApplicationPools["ObvilixWakeupApiService"].State != ObjectState.Stopped)
                    {
                        webServerMgr.ApplicationPools["ObvilixWakeupApiService"].Stop();
                    }

                    // The pool is kept while the root application still uses it.
                    // CreateNewWebService assigns this pool to any root application it creates, so
                    // in that case only the service application is removed.
                    if (!rootApplicationPoolName.Equals(wolApp.ApplicationPoolName))
                    {
                        m_Tracer.Trace("Stopping webservice application pool");
                        webServerMgr.ApplicationPools.Remove(webServerMgr.ApplicationPools["ObvilixWakeupApiService"]);
                    }
                    m_Tracer.Trace("Commiting changes");
                    // The single commit saves the removal of the application and, if it happened,
                    // of the pool together.
                    webServerMgr.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Error("in UnconfigureWebSite()", ex);
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.GenericError;
            }
            return result;
        }

        /// <summary>
        /// The result starts as a failure and becomes Success only once CreateNewWebService returns
        /// without throwing. CreateNewWebService wraps its own errors in ApplicationException, so
        /// the first catch normally handles them; both branches set the same codes and log the
        /// error.
        /// </summary>
        public MgrResultCodes ConfigureWebService()
        {
            MgrResultCodes result = new MgrResultCodes
            {
                ExeErrCode = -1,
                MgrErrCode = EPackageManagerErrorCodes.GenericError
            };
            try
            {
                CreateNewWebService();
                result.ExeErrCode = 0;
                result.MgrErrCode = EPackageManagerErrorCodes.Success;
            }
            catch (ApplicationException ex)
            {
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.GenericError;
                m_Tracer.Error("In ConfigureWebService()", ex);
            }
            catch (Exception ex)
            {
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.GenericError;
                m_Tracer.Error("In ConfigureWebService()", ex);
            }
            return result;
        }

        /// <summary>
        /// Replaces only the site's first binding (index 0) with an http binding on all addresses,
        /// e.g. 8080 becomes "*:8080:", and leaves any other bindings as they are. A missing site
        /// or a site with no bindings causes an exception, which is logged and returned as false.
        /// </summary>
        public bool SetPortNumber(int portNumber)
        {
            try
            {
                ServerManager webServerMgr = new ServerManager();
                Site webSite = webServerMgr.Sites[ServerConfig.Instance.WebConsole.SiteName];
                Binding binding = webSite.Bindings[0];

                if (webSite.State != ObjectState.Stopped)
                {
                    // The site is stopped before its binding changes and started again after the
                    // commit, so it comes back up listening on the new port.
                    webSite.Stop();
                }
                webSite.Bindings.Remove(binding);
                CreateBinding(webSite, "http", "*", portNumber.ToString(), "");
                webServerMgr.CommitChanges();
                if (webSite.State != ObjectState.Started)
                {
                    webSite.Start();
                }
                return true;

            }
            catch (Exception ex)
            {
                m_Tracer.Error("in SetPortNumber", ex);
                return false;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns the first application whose first virtual directory points at
        /// ServerConstants.WebSitePhysicalPath, or null when none does. CreateNewWebService uses it
        /// to find the root application by its folder rather than by its path.
        /// </summary>
        private Application GetApplication(Site site)
        {
            foreach (Application app in site.Applications)
            {
                if (app.VirtualDirectories[0].PhysicalPath.Equals(ServerConstants.WebSitePhysicalPath))
                {
                    return app;
                }
            }
            return null;
        }

        /// <summary>
        /// Can be run again on a configuration that already has parts of the setup: it reuses the
        /// site, pool, applications and virtual directories that exist and adds only what is
        /// missing. The pool settings are applied again on every run. Any failure is logged and
        /// rethrown as ApplicationException with a fixed prefix, and no commit happens.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void CreateNewWebService()
        {
            try
            {
                ServerManager webServerMgr = new ServerManager();
                Site site = null;

                bool siteAlreadyExists = true;
                // IsWolWebSiteCreated opens its own ServerManager, so this check sees only
                // committed sites, not elements added to webServerMgr.
                if (!IsWolWebSiteCreated(ServerConfig.Instance.WebConsole.SiteName))
                {
                    site = webServerMgr.Sites.CreateElement();
                    // The ID is picked before the site is added to the collection, so
                    // GetFreeWebSiteID's separate ServerManager sees the same committed set of
                    // sites.
                    site.Id = GetFreeWebSiteID();
                    site.SetAttributeValue("name", ServerConfig.Instance.WebConsole.SiteName);
                    site.ServerAutoStart = true;
                    webServerMgr.Sites.Add(site);
                    siteAlreadyExists = false;
                }
                else
                {
                    site = webServerMgr.Sites[ServerConfig.Instance.WebConsole.SiteName];
                }

                bool appPoolAlreadyExists = false;
                foreach (ApplicationPool appPool in webServerMgr.ApplicationPools)
                {
                    if (appPool.Name.Equals("ObvilixWakeupApiService"))
                    {
                        appPoolAlreadyExists = true;
                        break;
                    }
                }

                if (!appPoolAlreadyExists)
                {
                    webServerMgr.ApplicationPools.Add("ObvilixWakeupApiService");
                }

                // Integrated pipeline, 32-bit worker on 64-bit Windows and the LocalSystem
                // identity are forced every time, even on a pool that already existed.
                ApplicationPool wolApplicationPool = webServerMgr.ApplicationPools["ObvilixWakeupApiService"];
                wolApplicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                wolApplicationPool.Enable32BitAppOnWin64 = true;
                wolApplicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;

                Application rootApp = GetApplication(site);
                if (rootApp == null)
                {
                    // A root application created here runs in the service pool;
                    // UnconfigureWebService checks for this before deleting that pool.
                    rootApp = site.Applications.CreateElement();
                    rootApp.SetAttributeValue("path", "/");
                    rootApp.SetAttributeValue("applicationPool", "ObvilixWakeupApiService");

                    site.Applications.Add(rootApp);
                    CreateVirtDir(rootApp, "", ServerConstants.WebSitePhysicalPath);
                }

                // CreateApp returns the existing "/WakeupApi" application if there is one, so
                // running this again adds no duplicate.
                Application webService = CreateApp(site, "WakeupApi", "ObvilixWakeupApiService");
                CreateVirtDir(webService, "", ServerConstants.FarWebWOLServiceDirectoryPhysicalPath);

                // A binding is added only to a new site, so a site that already existed keeps its
                // current port.
                if (!siteAlreadyExists)
                {
                    CreateBinding(site, "http", "*", this.m_PortNumber.ToString(), "");
                }
                webServerMgr.CommitChanges();
            }
            catch (Exception ex)
            {
                m_Tracer.Error(ex);
                throw new ApplicationException("The new Web Site can't be created. " + ex.Message);
            }
        }

        /// <summary>
        /// Finds an application whose path is "/" plus the alias (case-sensitive) and otherwise
        /// creates one in the given pool. An application that already exists is returned with its
        /// current pool, even if that differs from appPool.
        /// </summary>
        protected Application CreateApp(Site mySite, string appAlias, string appPool)
        {
            Application app = null;
            bool appExists = false;
            foreach (Application appForSite in mySite.Applications)
            {
                if (appForSite.Path.Equals("/" + appAlias))
                {
                    appExists = true;
                    app = appForSite;
                    break;
                }
            }
            if (!appExists)
            {
                app = mySite.Applications.CreateElement();
                app.SetAttributeValue("path", "/" + appAlias);
                app.SetAttributeValue("applicationPool", appPool);
                mySite.Applications.Add(app);
            }
            return app;
        }

        /// <summary>
        /// Existing virtual directories are matched by physical path, not by virtual path. A new
        /// one gets the path "/" plus the alias, so an empty alias gives "/", the application's
        /// root directory.
        /// </summary>
        protected VirtualDirectory CreateVirtDir(Application app, string directoryAlias, string directoryPhysicalPath)
        {
            VirtualDirectory vDir = null;
            bool virtDirExists = false;

            foreach (VirtualDirectory virtDir in app.VirtualDirectories)
            {
                if (virtDir.PhysicalPath.Equals(directoryPhysicalPath))
                {
                    virtDirExists = true;
                    vDir = virtDir;
                    break;
                }
            }

            if (!virtDirExists)
            {
                vDir = app.VirtualDirectories.CreateElement();
                vDir.SetAttributeValue("path", "/" + directoryAlias);
                vDir.SetAttributeValue("physicalPath", directoryPhysicalPath);
                app.VirtualDirectories.Add(vDir);
            }
            return vDir;
        }

        /// <summary>
        /// Builds the "address:port:host" string IIS expects, e.g. "*", "8080", "" gives "*:8080:".
        /// The binding is always added, without checking for an equal one already on the site.
        /// </summary>
        protected Binding CreateBinding(Site mySite, string bindingProtocol, string bindingIPAddr, string bindingPortNumber, string hostName)
        {
            string bindingInfo = bindingIPAddr + ":" + bindingPortNumber + ":" + hostName;
            Binding bind = mySite.Bindings.CreateElement();
            bind.SetAttributeValue("protocol", bindingProtocol);
            bind.SetAttributeValue("bindingInformation", bindingInfo);
            mySite.Bindings.Add(bind);
            return bind;
        }

        /// <summary>
        /// Reads the raw system.applicationHost/sites section. All three outputs stay null when
        /// there is no "Default Web Site" or it has no http binding. defaultPortNumber receives the
        /// whole bindingInformation string, such as "*:80:", not just the port.
        /// </summary>
        protected void GetDefaultWebSiteNameProtocolPort(out string defaultWebSite, out string defaultProtocol, out string defaultPortNumber)
        {
            defaultWebSite = null;
            defaultPortNumber = null;
            defaultProtocol = null;

            ServerManager iisManager = new ServerManager();
            Configuration appHost = iisManager.GetApplicationHostConfiguration();

            ConfigurationSection siteSection = appHost.GetSection("system.applicationHost/sites");
            ConfigurationElementCollection siteCollection = siteSection.GetCollection();

            foreach (ConfigurationElement siteConfigElem in siteCollection)
            {
                string siteName = siteConfigElem.GetAttributeValue("name").ToString();
                if (siteName == "Default Web Site")
                {
                    defaultWebSite = siteName;
                    ConfigurationElementCollection siteConfigElemColl = siteConfigElem.GetCollection("bindings");
                    foreach (ConfigurationElement siteBindingElem in siteConfigElemColl)
                    {
                        string protocol = siteBindingElem.GetAttributeValue("protocol").ToString();
                        if (protocol.Equals("http", StringComparison.CurrentCultureIgnoreCase))
                        {
                            defaultProtocol = protocol;
                            defaultPortNumber = siteBindingElem.GetAttributeValue("bindingInformation").ToString();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lowest ID from 100 through 10000 (minSiteID * 100) that no site uses, e.g.
        /// with sites 1, 100 and 101 it returns 102. It throws ApplicationException when every ID
        /// in that range is taken.
        /// </summary>
        protected long GetFreeWebSiteID()
        {
            long minSiteID = 100;
            List<long> usedSiteID = new List<long>();

            ServerManager webServerMgr = new ServerManager();

            foreach (Site site in webServerMgr.Sites)
            {
                usedSiteID.Add(site.Id);
            }

            for (long i = minSiteID; i <= (minSiteID * 100); i++)
            {
                if (!usedSiteID.Exists(id => id == i))
                {
                    return i;
                }
            }
            m_Tracer.Error("No web site ID is available.");
            throw new ApplicationException("No web site ID is available.");
        }

        /// <summary>
        /// The name indexer yields null for an unknown site, which gives false. Errors are logged
        /// and rethrown as a new FileNotFoundException or ApplicationException that carries only
        /// the original message.
        /// </summary>
        public static bool IsWolWebSiteCreated(string webSiteName)
        {
            try
            {
                ServerManager webServerMgr = new ServerManager();
                Site webSite = webServerMgr.Sites[webSiteName];
                return !(webSite == null);
            }
            catch (FileNotFoundException ex)
            {
                Tracing m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In IsWolWebSiteCreated()", ex);
                throw new FileNotFoundException(ex.Message);
            }
            catch (Exception ex)
            {
                Tracing m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In IsWolWebSiteCreated()", ex);
                throw new ApplicationException(ex.Message);
            }
        }

        /// <summary>
        /// Copies the directory tree depth-first, using an explicit stack instead of recursion.
        /// Each directory's path, with everything before "\WakeupApi" removed, is appended to
        /// destinationPath: with source "C:\pkg\WakeupApi" the offset is 6, so
        /// "C:\pkg\WakeupApi\bin" is copied to destinationPath + "\WakeupApi\bin". Returns false on
        /// any exception, including a missing source.
        /// </summary>
        public static bool CopyWebService(string sourcePath, string destinationPath)
        {
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    throw new ArgumentException();
                }

                int cropOffLength = sourcePath.IndexOf("\\WakeupApi");
                Stack<string> dirs = new Stack<string>(20);
                dirs.Push(sourcePath);
                while (dirs.Count > 0)
                {
                    string currentDir = dirs.Pop();
                    string remDestinationDir = destinationPath + currentDir.Remove(0, cropOffLength);
                    Directory.CreateDirectory(remDestinationDir);
                    foreach (string file in Directory.GetFiles(currentDir))
                    {
                        FileInfo info = new FileInfo(file);
                        // File.Copy is called without overwrite, so a file that already exists at
                        // the destination throws and the method returns false.
                        File.Copy(info.FullName, remDestinationDir + "\\" + info.Name);
                    }
                    foreach (string dir in Directory.GetDirectories(currentDir))
                    {
                        dirs.Push(dir);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracing m_Tracer = new Tracing("ConsoleSnapin", "OpenWolServiceManager");
                m_Tracer.Error("In CopyWebService()", ex);
                return false;
            }
        }

        /// <summary>
        /// A port counts as used if any IIS binding on any site, running or not, or any active TCP
        /// or UDP listener has it. The ports are compared as text, so the number must be written
        /// the same way in both places.
        /// </summary>
        public static bool IsPortAvailable(int portNumber)
        {
            List<string> usedPorts = GetUsedPorts();
            if (!(usedPorts.Exists(port => String.Compare(port, portNumber.ToString(), true) == 0)))
            {
                return true;
            }
            return false;
        }

        public static bool IISAssemblyIsLoaded()
        {
            if (!IsAssemblyInstalled("Microsoft.Web.Administration, Version=7.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to load the assembly into a temporary AppDomain; any load failure means false. The
        /// finally block unloads that domain whether or not the load succeeded.
        /// </summary>
        private static bool IsAssemblyInstalled(string assemblyString)
        {
            AppDomain newDomain = null;
            try
            {
                newDomain = AppDomain.CreateDomain("TestDomain");
                newDomain.Load(assemblyString);
                return true;
            }
            catch (Exception) // Expected when the assembly cannot be loaded
            {
                return false;
            }
            finally
            {
                if (newDomain != null)
                {
                    AppDomain.Unload(newDomain);
                }
            }
        }

        /// <summary>
        /// Collects port numbers as strings, and duplicates are allowed. If an error occurs, the
        /// ports found up to that point are returned rather than an exception.
        /// </summary>
        private static List<string> GetUsedPorts()
        {
            List<string> portUsed = new List<string>();
            try
            {
                ServerManager iisManager = new ServerManager();
                foreach (Site site in iisManager.Sites)
                {
                    foreach (Binding binding in site.Bindings)
                    {
                        string bindingInformation = binding.BindingInformation;
                        // The pattern requires exactly two colons, taking the digits between them,
                        // e.g. "*:80:" gives "80"; binding strings with more colons add no port.
                        Regex regEx = new Regex("^[^:]*:(\\d+):[^:]*$");
                        foreach (Match match in regEx.Matches(bindingInformation))
                        {
                            string port = match.Groups[1].Value;
                            portUsed.Add(port);
                        }
                    }
                }

                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

                // TCPv4 listeners
                foreach (IPEndPoint tcpEndpoint in ipGlobalProperties.GetActiveTcpListeners())
                {
                    portUsed.Add(tcpEndpoint.Port.ToString());
                }

                foreach (IPEndPoint udpEndpoint in ipGlobalProperties.GetActiveUdpListeners())
                {
                    portUsed.Add(udpEndpoint.Port.ToString());
                }

                return portUsed;
            }
            catch (Exception ex)
            {
                Tracing m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In GetUsedPorts()", ex);
                return portUsed;
            }
        }

        /// <summary>
        /// Enables or disables the http protocol of the Wakeup API web application.
        /// </summary>
        public bool EnableWakeupApiService(bool enable)
        {
            // Returns true only after a successful commit. A missing site, a missing "/WakeupApi"
            // application or any exception gives false, and the exception is traced rather than
            // logged as an error.
            try
            {
                ServerManager m_ServerManager = new ServerManager();
                Site webSite = m_ServerManager.Sites[ServerConfig.Instance.WebConsole.SiteName];

                if (webSite != null)
                {
                    Application wolApp = null;
                    // Looked up by the path "/WakeupApi" that CreateNewWebService creates, unlike
                    // UnconfigureWebService, which finds the application by its pool.
                    wolApp = webSite.Applications["/WakeupApi"];

                    if (wolApp != null)
                    {
                        if (!enable)
                        {
                            m_Tracer.Trace("Disabling http protocol for WakeupApiService");
                            // An empty EnabledProtocols value leaves the application with no
                            // enabled protocol; setting it back to "http" turns it on again.
                            wolApp.EnabledProtocols = "";
                        }
                        else
                        {
                            m_Tracer.Trace("Enabling http protocol for WakeupApiService");
                            wolApp.EnabledProtocols = "http";
                        }

                        m_Tracer.Trace("Going to commit changes");
                        m_ServerManager.CommitChanges();
                        return true;
                    }

                    m_Tracer.Trace("Failed to get application 'WakeupApiService'");
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Exception in EnableWakeupApiService. Details: " + ex.Message);
                return false;
            }
            return false;
        }

        #endregion Private Methods
    }
}
