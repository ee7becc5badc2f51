/*
 * Keeps a static, disk-backed list of loadin descriptions that the console restores at startup and
 * reconciles with the loadins a server reports. The static constructor reads that list from the
 * cache file. The console-side constructor fills LoadinInfo with the core loadin plus each cached
 * entry. UnionLoadinInfo adds loadins the server has and the console lacks, drops loadins the
 * server lacks, and rewrites the cache file. PrepareLoadins, on the manager built from a
 * CoreServiceClient, downloads loadins and can throw LoadinVersionMismatchException listing every
 * cached version that differs from the known one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Common.Services;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Collects version mismatches so they can be reported together; ShouldThrow turns true once at
    /// least one mismatch has been added.
    /// </summary>
    public class LoadinVersionMismatchException : Exception
    {
		// Private members...
        private List<ExceptionData> ErrorList { get; set; }
        
		// Exposed properties...
        public IEnumerable<ExceptionData> Errors { get { return ErrorList; } }
        public bool ShouldThrow { get { return ErrorList.Count > 0; } }
        /// <summary>
        /// True if any entry's Actual is lower than its Expected. ValidateCachedLoadins passes the
        /// cached version as Expected and this manager's version as Actual, so cached 2.1 against
        /// 2.0 gives true here. With several entries, this and ConsoleNeedsUpgrade can both be
        /// true.
        /// </summary>
        public bool ServerNeedsUpgrade
        {
            get
            {
                foreach (var e in Errors)
                {
                    if (e.Actual < e.Expected)
                        return true;
                }
                return false;
            } 
        }
        /// <summary>
        /// The mirror of ServerNeedsUpgrade. Cached 3.0 against 3.1 makes Expected lower than
        /// Actual, so this returns true.
        /// </summary>
        public bool ConsoleNeedsUpgrade
        {
            get
            {
                foreach (var e in Errors)
                {
                    if (e.Expected < e.Actual)
                        return true;
                }
                return false;
            }
        }

		// Inner classes...
        public class ExceptionData
        {
            public LoadinInfo Loadin { get; private set; }
            public VersionNumber Expected {get; private set;}
            public VersionNumber Actual {get; private set; }

            internal ExceptionData(LoadinInfo loadin, VersionNumber expected, VersionNumber actual)
            {
                Loadin = loadin;
                Expected = expected;
                Actual = actual;
            }
        }

		// Public methods...
        public LoadinVersionMismatchException()
        {
            ErrorList = new List<ExceptionData>();
        }

        public void Add(LoadinInfo loadin, VersionNumber expected, VersionNumber actual)
        {
            ErrorList.Add(new ExceptionData(loadin, expected, actual));
        }
    }

    public class LoadinManager : LoadinManagerProxy
    {
		// Private members...
        private CoreServiceClient CoreClient { get; set; }
        /// <summary>
        /// Shared by every LoadinManager in the process and filled once by the static constructor.
        /// The list instance also serves as the lock object for cache edits, so it must not be
        /// replaced.
        /// </summary>
        private static List<CachedLoadinInfo> CachedLoadinInfo { get; set; }

        /// <summary>
        /// A cache file that can't be deserialized is traced and deleted, and the list starts
        /// empty. This keeps a broken file from failing every later start.
        /// </summary>
        static LoadinManager()
        {
            var file = new FileInfo(ConsoleConstants.LoadinCacheFile);
            if (file.Exists)
            {
                try
                {
                    using (var stream = file.OpenRead())
                    {
                        CachedLoadinInfo = (List<CachedLoadinInfo>)new DataContractSerializer(typeof(List<CachedLoadinInfo>)).ReadObject(stream);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Trace("Error trying to restore cached loadins: " + e + ", removing loadin cache.");
                    CachedLoadinInfo = new List<CachedLoadinInfo>();
                    File.Delete(file.FullName);
                }
            }
            else
            {
                CachedLoadinInfo = new List<CachedLoadinInfo>();
            }
        }

        /// <summary>
        /// Writes the whole list and replaces any previous file, because FileInfo.Create truncates
        /// it. The directory is created first because Create needs it to exist. Errors are only
        /// traced, so the in-memory list can differ from the file.
        /// </summary>
        private void UpdateLoadinCache()
        {
            var directory = new DirectoryInfo(ConsoleConstants.LoadinCacheDirectory);
            var file = new FileInfo(ConsoleConstants.LoadinCacheFile);
            try
            {
                if (!directory.Exists)
                    directory.Create();

                // The lock is held across serialization so AddLoadinToCache and
                // RemoveLoadinFromCache cannot change the list while it is being written.
                lock(CachedLoadinInfo)
                using (var stream = file.Create())
                {
                    new DataContractSerializer(CachedLoadinInfo.GetType()).WriteObject(stream, CachedLoadinInfo);
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Error trying to cache loadins: " + e);
            }
        }

        /// <summary>
        /// Empties both the in-memory list and the file. File.Delete does not throw when the file
        /// is absent, so a missing cache is not an error here.
        /// </summary>
        internal void ClearStaticLoadinCache()
        {
            try
            {
                if (CachedLoadinInfo != null)
                {
                    lock (CachedLoadinInfo)
                    {
                        CachedLoadinInfo.Clear();
                    }
                }
                File.Delete(ConsoleConstants.LoadinCacheFile);
            }
            catch (Exception ex)
            {
                Tracer.Trace("Error while trying to delete static list cached loadins: " + ex);
            }
        }

        /// <summary>
        /// Rebuilds LoadinInfo from scratch. The core loadin goes first, then each cached entry is
        /// converted with its stored DLL path, so a console can list loadins before any server
        /// connection.
        /// </summary>
        public LoadinManager(ICoreConsole coreConsole)
            : base(coreConsole)
        {
            // Unload static loadin.
            LoadinInfo.Clear();

            LoadinInfo.Add(GenerateCoreLoadinInfo());

            foreach (var loadin in CachedLoadinInfo)
            {
                LoadinInfo.Add(loadin.ToLoadinInfo(this));
            }
        }

        /// <summary>
        /// Keeps the client that PrepareLoadins uses to reach the server's loadin service.
        /// </summary>
        internal LoadinManager(CoreServiceClient coreClient)
            : base(coreClient)
        {
            CoreClient = coreClient;
        }

        /// <summary>
        /// This instance is the console-side manager and manager holds the server's loadins;
        /// entries are matched only by ProductId. It returns the loadins that were new on the
        /// console, including any whose creation later failed.
        /// </summary>
        public IList<Loadin> UnionLoadinInfo(ICoreConsole console, LoadinManager manager)
        {
            Tracer.Trace("In UnionLoadinInfo");
            var loadinalsoonserver = new List<Loadin>();
            foreach (var inmanager in manager.Loadins)
            {
                if (!ContainsLoadin(inmanager))
                {
                    loadinalsoonserver.Add(inmanager);
                }
            }

            var loadinnotseeninmanager = new List<Loadin>();
            foreach (var loadin in Loadins)
            {
                if (!DoServerHaveLoadin(loadin, manager.Loadins))
                {
                    Tracer.Trace("Server side won't have this loadin " + loadin.ProductInfo.DisplayName);
                    loadinnotseeninmanager.Add(loadin);
                }
                else
                {
                    Tracer.Trace("Server side have this loadin " + loadin.ProductInfo.DisplayName);
                }
            }
            

            // Each new loadin is cached and registered before it is created and initialized. If
            // either step throws, its info is removed from LoadinInfo so the failure does not stay
            // listed.
            foreach (var loadin in loadinalsoonserver)
            {
                LoadinInfo info = manager.FindLoadinInfo(loadin.ProductInfo.ProductId);
                AddLoadinToCache(info);              
                LoadinInfo.Add(info);
              
                try
                {
                    var l = CreateAndAddLoadin(info,ConsoleResourceMgr.CurrCulture,true);
                    InitializeLoadin(l, console);
                }
                catch (Exception e)
                {
                    Tracer.Error("Failed to loadin instance of " + loadin.ProductInfo.DisplayName, e);
                    LoadinInfo.Remove(info);
                }
            }
            // Removal deletes the cached DLL directory and the Loadins entry. A failure is traced
            // and the loop moves on to the next loadin.
            foreach (var loadin in loadinnotseeninmanager)
            {
                try
                {
                    Tracer.Trace("Going to remove loadin " + loadin.ProductInfo.DisplayName + " from Console side.");
                    RemoveLoadinFromCache(loadin);
                    Loadins.Remove(loadin);
                }
                catch (Exception e)
                {
                    Tracer.Trace("Failed to remove loadin " + loadin.ProductInfo.DisplayName + " from Console side.", e);
                }

            }           
            // Persisted only after both passes, so a single write reflects all additions and
            // removals.
            UpdateLoadinCache();

            return loadinalsoonserver;
        }
        /// <summary>
        /// Checks whether the server side loadin list contains a loadin with the same product id.
        /// </summary>
        /// <param name="loadin">The console side loadin.</param>
        /// <param name="serverSideLoadins">The loadins known to the server.</param>
        /// <returns>True if the server has the loadin.</returns>
        private bool DoServerHaveLoadin(Loadin loadin, List<Loadin> serverSideLoadins)
        {
            // Scans the whole list without stopping early; the result is true if any product id
            // matches.
            bool havingloadin = false;
            foreach (Loadin loadininserver in serverSideLoadins)
            {
                if (loadin.ProductInfo.ProductId.Equals(loadininserver.ProductInfo.ProductId))
                {
                    havingloadin = true;
                }
            }
            return havingloadin;
        }
        public void InitializeLoadins(ICoreConsole console)
        {
            foreach (var loadin in Loadins)
            {
                InitializeLoadin(loadin, console);
            }
        }

        /// <summary>
        /// Console-supplied configuration wins. Otherwise an existing configuration keeps its
        /// values but gets this product id, and a loadin with neither is only traced. Multi-server
        /// consoles are passed to the multi-server Initialize overload.
        /// </summary>
        private void InitializeLoadin(Loadin loadin, ICoreConsole console)
        {
            var configuration = console.GetConsoleLoadinConfiguration(loadin.ProductInfo.ProductId);
            if (configuration != null)
            {
                loadin.ConsoleConfiguration = configuration;
            }
            else if (loadin.ConsoleConfiguration == null)
            {
                Tracer.Trace("Loadin has no console side configuration: " + loadin.ProductInfo.ProductId);
            }
            else
            {
                loadin.ConsoleConfiguration.Product = loadin.ProductInfo.ProductId;
            }

            if (console is ICoreConsoleMultiServer)
            {
                Tracer.Trace(string.Format("Initializing Console owned Loadin: {0}", loadin.ProductInfo.DisplayName));
                loadin.Initialize((ICoreConsoleMultiServer)console);
            }
            else
            {
                Tracer.Trace(string.Format("Initializing Loadin: {0}", loadin.ProductInfo.DisplayName));
                loadin.Initialize(console);
            }
        }

        internal string GetLoadinPath(LoadinInfo info)
        {
            return GetLoadinDLLPath(info);
        }
        internal void UpdateLoadinInfo(LoadinInfo info, string path)
        {
            UpdateLoadinDLLPath(info, path);
        }

        /// <summary>
        /// Swaps in a "validating loadins" status message, gets the loadin file list, downloads the
        /// files, then checks versions. Validation is skipped for named pipe binding; if it throws,
        /// the caller gets the mismatch exception.
        /// </summary>
        internal void PrepareLoadins(bool isEnableNamedPipeBinding = false)
        {
            var LoadinManager = new WcfClient<ILoadinManagerContract>(CoreClient, "LoadinManager.svc");

            var oldMessage = CoreClient.ConnectStatus.Message;
            CoreClient.ConnectStatus.Message = ConsoleResourceMgr.GetString("tag_coreServiceClient_validateLoadins");
            var loadinFiles = PrepareLoadins(LoadinManager, CoreClient.ConnectStatus.LoadinStatus);
            DownloadLoadins(loadinFiles, LoadinManager, CoreClient.ConnectStatus.LoadinStatus);
            // validate the loadins.
            //for named pipe, we don't need to make sure we have the right version loadin to connect to the server, just go ahead.
            if (!isEnableNamedPipeBinding)
            {
                ValidateCachedLoadins();
            }

            CoreClient.ConnectStatus.Message = oldMessage;

            if (LoadinManager != null)
                LoadinManager.Dispose();
        }

        private bool ContainsLoadin(Loadin l)
        {
            foreach (var loadin in Loadins)
            {
                if (loadin.ProductInfo.ProductId.Equals(l.ProductInfo.ProductId))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Compares each cached entry with this manager's info for the same product id, skipping
        /// products it does not know. All mismatches are collected before one throw, so the caller
        /// sees every one at once.
        /// </summary>
        private void ValidateCachedLoadins()
        {
            var e = new LoadinVersionMismatchException();
            lock (CachedLoadinInfo)
            {
                foreach (var c in CachedLoadinInfo)
                {
                    var info = FindLoadinInfo(c.ProductId);
                    if(info != null && !c.Version.Equals(info.Version))
                    {
                        e.Add(info, c.Version, info.Version);
                    }
                }
            }
            if (e.ShouldThrow)
                throw e;
        }

        /// <summary>
        /// A product id already in the cache is not added again. The stored DLL path is taken at
        /// this moment so a later removal can delete its directory.
        /// </summary>
        private void AddLoadinToCache(LoadinInfo loadin)
        {
            lock(CachedLoadinInfo)
            {          
                bool toadd = true;
                foreach (var l in CachedLoadinInfo)
                {
                    if (l.ProductId == loadin.ProductId || loadin.IsCoreLoadin)
                    {
                        toadd = false;
                        break;
                    }
                }
                if (toadd)
                {
                    CachedLoadinInfo.Add(new CachedLoadinInfo(loadin, GetLoadinDLLPath(loadin)));
                }
            }
        }
        /// <summary>
        /// Removes the first entry with a matching product id after recursively deleting the
        /// directory that holds its DLL. A failed delete is traced, but the entry is still removed.
        /// </summary>
        private void RemoveLoadinFromCache(Loadin loadin)
        {
            lock(CachedLoadinInfo)
            {
                CachedLoadinInfo toremove = null;
                foreach (var l in CachedLoadinInfo)
                {
                    if(l.ProductId == loadin.ProductInfo.ProductId)
                    {
                        toremove = l;
                        break;
                    }
                }
                if (toremove != null)
                {
                    var loadindllparentpath = Path.GetDirectoryName(toremove.LoadinDllPath);
                    try
                    {
                        if (Directory.Exists(loadindllparentpath))
                        {
                            Directory.Delete(loadindllparentpath, true);
                        }                        
                    }
                    catch (Exception e)
                    {
                        Tracer.Trace("RemoveLoadinFromCache(). Failed to delete loadin directory: " + loadindllparentpath, e);
                    }
                    CachedLoadinInfo.Remove(toremove);
                }                
            }
        }
    }

    /// <summary>
    /// The form of a loadin that is written to the cache file; LoadinDllPath is serialized along
    /// with it.
    /// </summary>
    [DataContract]
    internal class CachedLoadinInfo : LoadinDescription
    {
        /// <summary>
        /// Derived from ProductId rather than stored, so it is always consistent with the restored
        /// id.
        /// </summary>
        public override bool IsCoreLoadin { get { return ObvilixCoreConstants.CoreLoadinProductId.Equals(ProductId); } }

        [DataMember]
        public string LoadinDllPath { get; set; }

        public CachedLoadinInfo() { }

        public CachedLoadinInfo(LoadinInfo info, string path)
        {
            Restore(info, path);
        }

        /// <summary>
        /// Copies the descriptive fields and the DLL path from a live LoadinInfo. The cached
        /// version recorded here is what ValidateCachedLoadins compares later.
        /// </summary>
        public void Restore(LoadinInfo info, string path)
        {
            ProductId = info.ProductId;
            DisplayName = info.DisplayName;
            Version = info.Version;
            MinimumConsoleVersion = info.MinimumConsoleVersion;
            MaximumConsoleVersion = info.MaximumConsoleVersion;
            LoadinDllPath = path;
        }

        /// <summary>
        /// Registers the stored DLL path with the manager so the restored LoadinInfo can locate its
        /// assembly.
        /// </summary>
        public LoadinInfo ToLoadinInfo(LoadinManager manager)
        {
            var info = new LoadinInfo(this);
            manager.UpdateLoadinInfo(info, LoadinDllPath);
            return info;
        }
    }
}
