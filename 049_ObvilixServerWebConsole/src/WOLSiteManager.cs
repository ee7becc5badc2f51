/*
 * Manages an IIS web site, its application pool, applications, virtual directories and bindings
 * through Microsoft.Web.Administration, with a few helpers around it. ConfigureWebSite runs
 * CreateNewWebSite, which finds or creates each piece with CreateApp, CreateVirtDir and
 * CreateBinding and saves them in one CommitChanges; UnconfigureWebSite removes the same pieces.
 * Each operation opens its own ServerManager, so its edits exist only in that instance until its
 * CommitChanges, and the site name always comes from ServerConfig.Instance.WebConsole.SiteName.
 * Port helpers collect ports from site bindings and active TCP and UDP listeners to pick or check
 * a port. Static helpers start, stop or query a site, write appSettings keys, copy a folder tree
 * and test whether the administration assembly loads, turning failures into booleans, result codes
 * or ApplicationException.
 */
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Web.Administration;
using Obvilix.Server.Common;
using System.Configuration;
using System.Web.Configuration;
using System.Security.Permissions;
using Obvilix.Console.Common.Core;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Obvilix.Server.WebConsole
{
    /// <summary>
    /// Instance members share one tracer and the port given at construction, while static members
    /// that log build their own Tracing in their catch block because they cannot reach m_Tracer.
    /// </summary>
    public class WolSiteManager
    {
        private Tracing m_Tracer;
        /// <summary>
        /// Port for the site's first http binding; it is read only by CreateNewWebSite, and only
        /// when the site has no binding yet, so an existing site keeps its current port.
        /// </summary>
        private readonly int m_PortNumber;
        
        /// <summary>
        /// Only stores the port; nothing in IIS is touched until a configure call.
        /// </summary>
        public WolSiteManager(int portNumber)
        {
            m_PortNumber = portNumber;
            m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
        }

        /// <summary>
        /// Uninstall the Wol WebSite
        /// </summary>
        /// <returns>MgrResultCodes</returns>
        public MgrResultCodes UnconfigureWebSite()
        {
            // Starts as success, so when no site has the configured name the method returns
            // SUCCESS without changing anything.
            MgrResultCodes resultCodes = new MgrResultCodes();
            resultCodes.ExeErrCode = 0;
            resultCodes.MgrErrCode = EPackageManagerErrorCodes.SUCCESS;
            try
            {
                ServerManager manager = new ServerManager();

                m_Tracer.Trace("Unconfiguring website");

                Site siteFound = null;

                // The name match is exact and case-sensitive.
                foreach (Site site in manager.Sites)
                {
                    if (site.Name.Equals(ServerConfig.Instance.WebConsole.SiteName))
                    {
                        siteFound = site;
                        break;
                    }
                }
                if (siteFound != null)
                {
                    m_Tracer.Trace("Stopping site");

                    // Stop is only called on a site that isn't already stopped; the removals that
                    // follow are staged on this manager and saved together by the single
                    // CommitChanges below.
                    if (siteFound.State != ObjectState.Stopped)
                        siteFound.Stop();
                    m_Tracer.Trace("Clearing bindings and applications");

                    siteFound.Bindings.Clear();
                    
                    // Each application's virtual directories are emptied before the application
                    // collection itself is cleared.
                    foreach (Application app in siteFound.Applications)
                    {
                        app.VirtualDirectories.Clear();
                    }

                    siteFound.Applications.Clear();

                    m_Tracer.Trace("Stopping application pool");

                    // The pool is looked up three times by its fixed name; if that lookup or the
                    // stop throws, CommitChanges is never reached, so none of the staged removals
                    // are saved and the catch returns WS_UNINSTALLER_FAILED.
                    if (manager.ApplicationPools["ObvilixCoreWebConsole"].State != ObjectState.Stopped)
                        manager.ApplicationPools["ObvilixCoreWebConsole"].Stop();
                    manager.ApplicationPools.Remove(manager.ApplicationPools["ObvilixCoreWebConsole"]);

                    manager.Sites.Remove(siteFound);
                    m_Tracer.Trace("Commiting changes");

                    // One commit writes the cleared bindings and applications and the removed pool
                    // and site at once.
                    manager.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Error("in UnconfigureWebSite()", ex);
                // The pair -1 and WS_UNINSTALLER_FAILED marks failure; the exception detail goes
                // only to the trace.
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = EPackageManagerErrorCodes.WS_UNINSTALLER_FAILED;
            }
            return resultCodes;
        }
        /// <summary>
        /// Create the Wol WebSite
        /// </summary>
        /// <returns>MgrResultCodes</returns>
        public MgrResultCodes ConfigureWebSite()
        {
            MgrResultCodes resultCodes = new MgrResultCodes();
            // Codes start as failure and become SUCCESS only after CreateNewWebSite returns; both
            // catch blocks set the same pair, so the caller sees one failure code whatever the
            // exception type.
            resultCodes.ExeErrCode = -1;
            resultCodes.MgrErrCode = EPackageManagerErrorCodes.WS_UNINSTALLER_FAILED;
            try
            {
                // CreateNewWebSite wraps every error in ApplicationException, so the first catch
                // is the usual failure path.
                CreateNewWebSite();
                resultCodes.ExeErrCode = 0;
                resultCodes.MgrErrCode = EPackageManagerErrorCodes.SUCCESS;
            }
            catch (ApplicationException applicationException)
            {
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = EPackageManagerErrorCodes.WS_UNINSTALLER_FAILED;
                m_Tracer.Error("In ConfigureWebSite()", applicationException);
            }
            catch (Exception exception)
            {
                resultCodes.ExeErrCode = -1;
                resultCodes.MgrErrCode = EPackageManagerErrorCodes.WS_UNINSTALLER_FAILED;
                m_Tracer.Error("In ConfigureWebSite()", exception);
            }
            return resultCodes;
        }

        //************************************************************************************/
        public int GetFreePort()
        {
            // Returns all used ports (TCP, UDP, Http)
            List<string> usedPorts = GetUsedPorts();
           
            // Ports 81 through 1023 are tried in order and the first one missing from the used
            // list is returned; with 81 and 82 in use and 83 free, the result is 83. Port 80 is
            // never offered.
            for (int port = 81; port <= 1023; port++)
            {
                //  Finds the first unused port
                if (!usedPorts.Exists(delegate(string tmpPort) {return string.Compare(tmpPort, port.ToString(), true) == 0;} ))
                {
                    // We found a free port
                    return port;
                }
            }
            // Reached only when all 943 ports from 81 to 1023 are in use; the exception goes to
            // the caller.
            m_Tracer.Error("No port is available.");
            throw new ApplicationException("No port is available.");
        }

        //************************************************************************************/
        public bool SetPortNumber(int portNumber)
        {
            try
            {
                ServerManager manager = new ServerManager();

                // If the site is missing or has no binding, the following lines throw and the
                // catch returns false.
                Site mySite = manager.Sites[ServerConfig.Instance.WebConsole.SiteName];

                // Only the first binding is replaced; any further bindings stay on the site
                // unchanged.
                Binding removeBinding = mySite.Bindings[0];

                if (mySite.State != ObjectState.Stopped)
                {
                    mySite.Stop();
                }

                // The old binding is removed before the new one is added, both are saved by one
                // commit, and the site is started again afterwards if it isn't running.
                mySite.Bindings.Remove(removeBinding);

                // For port 8080 this stages an http binding "*:8080:", meaning all addresses and
                // no host name.
                CreateBinding(mySite, "http", "*", portNumber.ToString(), "");

                manager.CommitChanges();

                if (mySite.State != ObjectState.Started)
                {
                    mySite.Start();
                }
                return true;
            }
            catch (Exception e)
            {
                m_Tracer.Error("in SetPortNumber", e);
                // Callers get only false; the exception detail is in the trace.
                return false;
            }

        }

        //************************************************************************************//

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void CreateNewWebSite()
        {
            try
            {

                // Each piece below is looked up before it is created, so running this again on an
                // existing setup adds nothing twice; all edits are saved by the one CommitChanges
                // at the end.
                ServerManager manager = new ServerManager();

                Site mySite;

                //Create the site if it doesn't exist yet
                if (!IsWolWebSiteCreated(ServerConfig.Instance.WebConsole.SiteName))
                {
                    // A new site gets the first free ID from 100 upward, auto-start, and its name
                    // set as a raw attribute; the check above uses a separate ServerManager, while
                    // the site is taken from this one.
                    mySite = manager.Sites.CreateElement();
                    mySite.Id = GetFreeWebSiteID();
                    mySite.SetAttributeValue("name", ServerConfig.Instance.WebConsole.SiteName);
                    mySite.ServerAutoStart = true;
                    manager.Sites.Add(mySite);
                }
                else
                    mySite = manager.Sites[ServerConfig.Instance.WebConsole.SiteName];

                // If App Pool for management console doesnt exists, create it
                bool poolExist = false;
                // The pool search is exact and case-sensitive on the fixed pool name.
                foreach (ApplicationPool poolNow in manager.ApplicationPools)
                {
                    if (poolNow.Name.Equals("ObvilixCoreWebConsole"))
                    {
                        poolExist = true;
                        break;
                    }
                }

                if (!poolExist)
                {
                    manager.ApplicationPools.Add("ObvilixCoreWebConsole");
                }
                // These settings are applied on every call, so an existing pool with this name is
                // reset to the integrated pipeline, 32-bit enabled, LocalSystem identity and
                // runtime v4.0.
                ApplicationPool myPool = manager.ApplicationPools["ObvilixCoreWebConsole"];
                myPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                myPool.Enable32BitAppOnWin64 = true;
                myPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                myPool.ManagedRuntimeVersion = "v4.0";

                // The root application is recognised by the physical path of its first virtual
                // directory, not by its path; when none matches, a "/" application on the pool is
                // added with a "/" virtual directory for that path.
                Application defaultApp = GetApplication(mySite);
                if (defaultApp == null)
                {
                    defaultApp = mySite.Applications.CreateElement();
                    defaultApp.SetAttributeValue("path", "/");
                    defaultApp.SetAttributeValue("applicationPool", "ObvilixCoreWebConsole");
                    mySite.Applications.Add(defaultApp);
                    CreateVirtDir(defaultApp, "", ServerConstants.WebSitePhysicalPath);
                }
                // Both child applications use the same pool, and each gets one virtual directory
                // at "/" pointing to its own physical folder.
                Application farWebConsoleApp = CreateApp(mySite, "ObvilixCoreWebConsole", "ObvilixCoreWebConsole");
                CreateVirtDir(farWebConsoleApp, "", ServerConstants.FarWebConsoleDirectoryPhysicalPath);

                Application wolApp = CreateApp(mySite, "ObvilixCoreWebConsole/Wol", "ObvilixCoreWebConsole");
                CreateVirtDir(wolApp, "", ServerConstants.WolDirectoryPhysicalPath);

                // A binding is added only when the site has none, on m_PortNumber; an existing
                // binding keeps its port, and SetPortNumber is the way to change it.
                if (mySite.Bindings.Count == 0)
                    CreateBinding(mySite, "http", "*", m_PortNumber.ToString(), "");

                manager.CommitChanges();
            }
            catch (Exception e)
            {
                m_Tracer.Error(e);
                // Every failure is logged and rethrown as ApplicationException with the original
                // message appended, which ConfigureWebSite catches.
                throw new ApplicationException("The new Web Site can't be created. " + e.Message);
            }
        }

        /// <summary>
        /// Get the root Application of a Web Site
        /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        private Application GetApplication(Site site)
        {
            // Reads VirtualDirectories[0] of every application, so an application with no virtual
            // directory throws here; inside CreateNewWebSite that becomes ApplicationException.
            // The path comparison is ordinal and case-sensitive.
            foreach (Application app in site.Applications)
            {
                if (app.VirtualDirectories[0].PhysicalPath.Equals(ServerConstants.WebSitePhysicalPath))
                    return app;   
            }
            return null;
        }
        /// <summary>
        /// Create a virtual Application
        /// </summary>
        /// <param name="mySite"></param>
        /// <param name="appAlias"></param>
        /// <param name="appPool"></param>
        /// <returns></returns>
        protected Application CreateApp(Site mySite, string appAlias, string appPool)
        {
            Application myApplication = null;
            bool found = false;

            foreach (Application app in mySite.Applications)
            {
                // Matching is case sensitive against "/" + alias. The alias
                // "ObvilixCoreWebConsole/Wol" gives "/ObvilixCoreWebConsole/Wol".
                if (app.Path.Equals("/" + appAlias))
                {
                    found = true;
                    myApplication = app;
                    break;
                }
            }

            // An existing application is returned as it is, so its pool isn't changed to appPool;
            // only a newly created one gets appPool.
            if (!found)
            {
                myApplication = mySite.Applications.CreateElement();
                myApplication.SetAttributeValue("path", "/" + appAlias);
                myApplication.SetAttributeValue("applicationPool", appPool);
                mySite.Applications.Add(myApplication);
            }

            return myApplication;
        }

        /// <summary>
        /// Create a Virtual Directory for an Application
        /// </summary>
        /// <param name="app"></param>
        /// <param name="directoryAlias"></param>
        /// <param name="directoryPhysicalPath"></param>
        /// <returns></returns>
        protected VirtualDirectory CreateVirtDir(Application app, string directoryAlias, string directoryPhysicalPath)
        {
            VirtualDirectory myVD = null;
            bool found = false;

            // Matching is by physical path only, ignoring directoryAlias, so a directory already
            // pointing to the same folder is reused even under another alias.
            foreach (VirtualDirectory vd in app.VirtualDirectories)
            {
                if (vd.PhysicalPath.Equals(directoryPhysicalPath))
                {
                    found = true;
                    myVD = vd;
                    break;
                }
            }

            if (!found)
            {
                myVD = app.VirtualDirectories.CreateElement();
                // An empty alias gives the path "/", the application's root directory, which is
                // what CreateNewWebSite passes each time.
                myVD.SetAttributeValue("path", "/" + directoryAlias);
                myVD.SetAttributeValue("physicalPath", directoryPhysicalPath);
                app.VirtualDirectories.Add(myVD);
            }
            return myVD;
        }
        /// <summary>
        /// Create a protocol binding
        /// </summary>
        /// <param name="mySite"></param>
        /// <param name="bindingProtocol"></param>
        /// <param name="bindingIPAddr"></param>
        /// <param name="bindingPortNumber"></param>
        /// <param name="hostName"></param>
        /// <returns></returns>
        protected Binding CreateBinding(Site mySite, string bindingProtocol, string bindingIPAddr, string bindingPortNumber, string hostName)
        {
            // Builds IIS bindingInformation as address:port:host, so "*", "81" and "" give
            // "*:81:". The binding is only staged; the caller's CommitChanges saves it.
            string bindingInfo = bindingIPAddr + ":" + bindingPortNumber + ":" + hostName;
            Binding myBinding = mySite.Bindings.CreateElement();
            myBinding.SetAttributeValue("protocol", bindingProtocol);
            myBinding.SetAttributeValue("bindingInformation", bindingInfo);
            mySite.Bindings.Add(myBinding);
            return myBinding;
        }
        /// <summary>
        /// Retrieve the Web site name, protocol and port number of the Default website
        /// </summary>
        protected void GetDefaultWebSiteNameProtocolPort(out string defaultWebSite, out string defaultProtocol, out string defaultPortNumber)
        {
            // All three outputs stay null when no site is named exactly "Default Web Site", and
            // the protocol and port stay null when that site has no http binding.
            defaultWebSite = null;
            defaultPortNumber = null;
            defaultProtocol = null;

            // Reads the raw sites section of the applicationHost configuration instead of going
            // through Site objects.
            Microsoft.Web.Administration.ConfigurationSection siteDefaults = new ServerManager().GetApplicationHostConfiguration().GetSection("system.applicationHost/sites"); ;
            Microsoft.Web.Administration.ConfigurationElementCollection siteDefaultCollection = siteDefaults.GetCollection();

            foreach (Microsoft.Web.Administration.ConfigurationElement element in siteDefaultCollection)
            {

                string sitename = element.GetAttributeValue("name").ToString();

                if (sitename == "Default Web Site")
                {
                    defaultWebSite = sitename;
                    Microsoft.Web.Administration.ConfigurationElementCollection bindingCollection = element.GetCollection("bindings");

                    foreach (Microsoft.Web.Administration.ConfigurationElement bindingElement in bindingCollection)
                    {
                        string protocol = bindingElement.GetAttributeValue("protocol").ToString();

                        if (protocol.Equals("http", StringComparison.CurrentCultureIgnoreCase))
                        {
                            defaultProtocol = protocol;
                            // defaultPortNumber receives the whole bindingInformation, such as
                            // "*:80:", not the bare port. The protocol test ignores case, so
                            // "HTTP" matches and is returned with its own casing.
                            defaultPortNumber = bindingElement.GetAttributeValue("bindingInformation").ToString();
                            // We can exit the loop after finding the httpBinding
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Remove the web site and application pool from IIS
        /// </summary>
        /// <param name="webSiteName"></param>
        /// <param name="appPoolName"></param>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void RemoveObjectFromIIS(string webSiteName, string appPoolName)
        {
            try
            {
                ServerManager iisManager = new ServerManager();
                if (iisManager == null)
                {
                    throw new Exception("Can't create instance of ServerManager.");
                }
                // A null name skips removal of the site, and a null pool name skips removal of the
                // pool. Removals are committed before returning.
                Site webSite = (webSiteName == null) ? null : iisManager.Sites[webSiteName];
                if (webSite != null)
                    iisManager.Sites.Remove(webSite);

                if (appPoolName == null)
                {
                    iisManager.CommitChanges();
                    return;
                }

                // The site and pool removals are saved together by the commit below, so if the
                // pool step throws, the site removal is not saved either.
                ApplicationPool applicationPool = iisManager.ApplicationPools[appPoolName];
                if (applicationPool != null)
                    iisManager.ApplicationPools.Remove(applicationPool);
                iisManager.CommitChanges();
            }
            catch (Exception e)// if the site or app is not in IIS, nothing to remove
            {
                // Errors are only logged; the caller gets no sign that nothing was removed.
                string errMsg = string.Format("The web site {0} and/or application pool {1} can not be removed from IIS.", webSiteName, appPoolName);
                m_Tracer.Error(errMsg, e);
            }
        }
        /// <summary>
        /// Retrieve an un used web site ID (to avoid conflicts with new web site)
        /// </summary>
        /// <returns>a web site ID</returns>
        protected long GetFreeWebSiteID()
        {
            // Returns all used ID
            List<long> usedIDs = new List<long>();
            // IDs come from a separate ServerManager; CreateNewWebSite calls this before adding
            // its new site, so the new site can't be among them.
            ServerManager manager = new ServerManager();

            foreach (Site site in manager.Sites)
                usedIDs.Add(site.Id);

            // Searches 100 through 10000 in order; with IDs 1, 100 and 101 in use the result is
            // 102. IDs below 100 are never handed out.
            for (long id = 100L; id <= 10000L; id++)
            {
                //  Finds the first unused ID, and return it
                if (!usedIDs.Exists(delegate(long ID) { return ID == id; }))
                    return id;

            }
            // Reached only when all 9901 IDs from 100 to 10000 are taken.
            m_Tracer.Error("No web site ID is available.");
            throw new ApplicationException("No web site ID is available.");

        }

        /// <summary>
        /// Copy the whole directory content to another destination
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <returns></returns>
        public static bool CopyWebSite(string sourcePath, string destinationPath)
        {
            try
            {
                // A missing source raises ArgumentException, which the catch below turns into
                // false.
                if (!Directory.Exists(sourcePath))
                {
                    throw new ArgumentException();
                }
                // we do not want the highest level folder in the destination
                int lastIndexOfSourcePath = sourcePath.IndexOf("\\" + ServerConfig.Instance.WebConsole.SiteName);

                // A stack walk visits the tree depth-first without recursion; 20 is only the
                // initial capacity.
                Stack<string> dirs = new Stack<string>(20);
                dirs.Push(sourcePath);

                while (dirs.Count > 0)
                {
                    string currentDir = dirs.Pop();

                    // we don't want the highest level folder in the deestination, so we remove it
                    string destinationDir = destinationPath + currentDir.Remove(0, lastIndexOfSourcePath);

                    // copy directory structure
                    Directory.CreateDirectory(destinationDir);

                    // copy files
                    foreach (string file in Directory.GetFiles(currentDir))
                    {
                        FileInfo srcFileInfo = new FileInfo(file);
                        // File.Copy is called without overwrite, so an existing target file
                        // throws, stops the walk with part of the tree copied, and the method
                        // returns false.
                        File.Copy(srcFileInfo.FullName, destinationDir + @"\" + srcFileInfo.Name);
                    }

                    // get directories
                    foreach (string subDir in Directory.GetDirectories(currentDir))
                    {
                        dirs.Push(subDir);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // A local tracer is created because this static method can't reach the instance
                // field.
                Tracing m_Tracer;
                m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In CopyWebSite()", e);
                return false;
            }
        }

        /// <summary>
        /// Verify if the Site Wol is created into IIS
        /// </summary>
        /// <param name="webSiteName"></param>
        /// <returns></returns>
        public static bool IsWolWebSiteCreated(string webSiteName)
        {
            try
            {
                // True when the site exists. A FileNotFoundException is rethrown as a new one
                // carrying only the message, and any other error becomes ApplicationException,
                // which CreateNewWebSite wraps again.
                if (new ServerManager().Sites[webSiteName] == null)
                    return false;
                else
                    return true;
            }
            catch (FileNotFoundException e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In IsWolWebSiteCreated()", e);
                throw new FileNotFoundException(e.Message);
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In IsWolWebSiteCreated()", e);
                throw new ApplicationException(e.Message);
            }
        }

        public static bool IsPortAvailable(int portNumber)
        {
            List<string> usedPorts = GetUsedPorts();
            // Ports are compared as decimal strings; a port bound by any IIS site or held by an
            // active TCP or UDP listener counts as used. If GetUsedPorts fails part way, ports it
            // hadn't yet collected are reported as available.
            if (!usedPorts.Exists(delegate(string tmpPort) { return ( string.Compare(tmpPort, portNumber.ToString(), true) == 0); } ))
            {
                return true;
            }
            return false;
        }

        public static bool StartWebSite(string webSiteName)
        {
            try
            {
                // A missing site counts as success; only an exception gives false.
                Site siteNow = new ServerManager().Sites[webSiteName];

                if (siteNow != null)
                {
                    if (siteNow.State != ObjectState.Started)
                    {
                        siteNow.Start();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In StartWebSite", e);
                return false;
            }
        }

        public static bool StopWebSite(string webSiteName)
        {
            try
            {
                // As in StartWebSite, a missing site returns true and only an exception gives
                // false.
                Site siteNow = new ServerManager().Sites[webSiteName];

                if (siteNow != null)
                {
                    if (siteNow.State != ObjectState.Stopped)
                    {
                        siteNow.Stop();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In StopWebSite", e);
                return false;
            }
        }

        public static bool IsSiteStarted(string webSiteName)
        {
            // False covers a missing site, any state other than Started, and any error, so callers
            // can't tell these apart.
            bool returnValue = false;
            try
            {
                Site siteNow = new ServerManager().Sites[webSiteName];

                if (siteNow != null)
                {
                    if (siteNow.State == ObjectState.Started)
                    {
                        returnValue = true;
                    }
                }
                return returnValue;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Set Appsettings tags in web config (Obvilix custom tags, database connection (encrypted), and service location)
        /// </summary>
        public static bool SetFaronicTags(EWebAppFlags elementName, string value)
        {
            // The enum member's name is used as the appSettings key.
            string ElementName = elementName.ToString();
            try
            {
                // Opens the web configuration at that virtual path within the configured site.
                var oConfig = WebConfigurationManager.OpenWebConfiguration("\\ObvilixCoreWebConsole\\Wol",
                    ServerConfig.Instance.WebConsole.SiteName);

                var appSettingsSection = (AppSettingsSection)oConfig.GetSection("appSettings");
                var allElements = appSettingsSection.Settings;

                // Key existence is checked ignoring case; a missing key is added and an existing
                // one overwritten, then Save writes the configuration.
                if (allElements.Count == 0 || !allElements.AllKeys.Contains(ElementName, StringComparer.OrdinalIgnoreCase))
                    appSettingsSection.Settings.Add(ElementName, value);
                else
                    appSettingsSection.Settings[ElementName].Value = value;

                oConfig.Save();
                return true;
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In SetFaronicTags", e);
                return false;
            }
        }

        public static bool IISAssemblyIsLoaded()
        {
            if (!IsAssemblyInstalled("Microsoft.Web.Administration, Version=7.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"))
                return false;
            return true;
        }

        /// <summary>
        /// This method returns all used port numbers (TCP, UDP, HTTP) on the computer
        /// </summary>
        private static List<string> GetUsedPorts()
        {
            // List to contain the used ports numbers
            List<string> usedPorts = new List<string>();

            try
            {
                // Ports are gathered from every IIS site binding, then from active TCP listeners
                // and active UDP listeners; duplicates are kept, which doesn't affect the Exists
                // checks callers make.
                foreach (Site site in new ServerManager().Sites)
                {
                    foreach (Binding binding in site.Bindings)
                    {
                        string bindingNow = binding.BindingInformation;
                        // Expects address:port:host with no colon in the address or host, so
                        // "*:8080:" yields "8080"; a bracketed IPv6 address contains colons,
                        // doesn't match, and its port isn't collected.
                        Regex regexHttpPortNumber = new Regex(@"^[^:]*:(\d+):[^:]*$");
                        foreach (Match match in regexHttpPortNumber.Matches(bindingNow))
                        {
                            string port = match.Groups[1].Value;
                            usedPorts.Add(port);
                        }
                    }
                }

                IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

                // Get the port for active tcp connection
                IPEndPoint[] tcpConnections = ipProperties.GetActiveTcpListeners();
                // Only listening TCP endpoints are counted, not the local ports of outgoing
                // connections.
                for (int i = 0; i < tcpConnections.Length; i++)
                {
                    usedPorts.Add(tcpConnections[i].Port.ToString());
                }

                // Get the port for active udp connection
                IPEndPoint[] udpConnections = ipProperties.GetActiveUdpListeners();
                for (int i = 0; i < udpConnections.Length; i++)
                {
                    usedPorts.Add(udpConnections[i].Port.ToString());
                }

                return usedPorts;
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                tracer.Error("In GetUsedPorts()", e);
                // On any exception the ports collected so far are returned, so a failure yields a
                // partial list rather than an error.
                return usedPorts;
            }
        }

        /// <summary>
        /// Configure an authentication mode
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        private static bool SetAuthentication(System.Web.Configuration.AuthenticationMode mode)
        {
            try
            {
                ServerManager manager = new ServerManager();
                // Sets the mode in system.web/authentication of the site's root web configuration;
                // CommitChanges saves it.
                Microsoft.Web.Administration.Configuration config = manager.GetWebConfiguration(ServerConfig.Instance.WebConsole.SiteName);
                Microsoft.Web.Administration.ConfigurationSection section = config.GetSection("system.web/authentication");
                section.GetAttribute("mode").Value = mode;
                manager.CommitChanges();
                return true;
            }
            catch (Exception e)
            {
                Tracing tracer = new Tracing("CoreConsole", "WOL");
                // Failures are written with Trace under a different tracer category than the rest
                // of the class, and the method returns false.
                tracer.Trace("Exception in SetAuthentication: " + e.Message);
                return false;
            }
        }

        private static bool IsAssemblyInstalled(string assemblyString)
        {
            AppDomain domain = null;
            try
            {
                // The temporary domain is unloaded in finally whether the load succeeded or not;
                // any failure, including domain creation, returns false.
                domain = AppDomain.CreateDomain("TestDomain");
                domain.Load(assemblyString);
                return true;
            }
            catch (Exception) { return false; }
            finally
            { if (domain != null) AppDomain.Unload(domain); }
        }

        /// <summary>
        /// Enable or Disable the Web service connexions
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public bool EnableWolService(bool enable)
        {
            try
            {
                // Returns true only when both the site and the application are found and the
                // change is committed; a missing site or application falls through to false, the
                // missing site without any trace.
                ServerManager iisManager = new ServerManager();
                Site mySite = iisManager.Sites[ServerConfig.Instance.WebConsole.SiteName];
                if (mySite != null)
                {
                    Application wolApp = null;
                    wolApp = mySite.Applications["/ObvilixCoreWebConsole/Wol"];
                    if (wolApp != null)
                    {
                        if (!enable)
                        {
                            m_Tracer.Trace("Disabling http protocol for Wol Service");
                            // An empty EnabledProtocols leaves the application with no protocol
                            // enabled; setting "http" restores it.
                            wolApp.EnabledProtocols = String.Empty;
                        }
                        else
                        {
                            m_Tracer.Trace("Enabling http protocol for Wol Service");
                            wolApp.EnabledProtocols = "http";
                        }
                        m_Tracer.Trace("Commiting changes");
                        iisManager.CommitChanges();
                        return true;
                    }
                    else
                        m_Tracer.Trace("Failed to get application 'Wol'");
                }
            }
            catch (Exception e)
            {
                m_Tracer.Trace("Exception in EnableWolService. Details: " + e.Message);
                // Errors from the lookup or the commit end here; only their message is traced.
                return false;
            }
            return false;
        }
    }
}
