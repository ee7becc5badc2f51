using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// This class is a repository which is responsible for storing/retrieving configuration of
    /// loadins. Configurations are stored separately in two files - superconfig which contains a 
    /// map of productid and type without the actual configuration and a different file for each
    /// type/product containing the configuration.
    /// </summary>
    public class LoadinConfigurationRepository<T> : IDisposable  where T : LoadinConfiguration
    {
        private static Tracing Tracer { get; set; }

        private string MasterDataFile { get; set; }

        private string RepoLocation { get; set; }

        private Dictionary<ProductId, T> Configurations { get; set; }

        private Dictionary<string, ProductId> ConfigurationFiles { get; set; }

        private object ConfigLock
        {
            get { return this.Configurations; }
        }

        private LoadinManagerBase LoadinManager { get; set; }

        private FileSystemWatcher FileWatcher { get; set; }

        private bool Disposed { get; set; }

        private object ConfigurationEventLock { get; set; }

        public delegate void ConfigurationChangedHandler(ProductId product, T configuration);
        private ConfigurationChangedHandler m_ConfigurationChanged;
        /// <summary>
        /// This is an event which must be fired whenever changes to the configuration are committed.
        /// </summary>
        public event ConfigurationChangedHandler OnConfigurationChanged
        {
            add
            {
                lock (this.ConfigurationEventLock)
                {
                    m_ConfigurationChanged -= value;
                    m_ConfigurationChanged += value;
                }
            }
            remove
            {
                lock (this.ConfigurationEventLock)
                {
                    m_ConfigurationChanged -= value;
                }
            }
        }

        static LoadinConfigurationRepository()
        {
            Tracer = new Tracing("CoreCommon", "LoadinConfigRepository");
        }

        public bool RemoveProductConfigFile(ProductId productId, bool deleteBackupConfigFile = false)
        {
            bool isSuccess = false;
            var loadin = this.LoadinManager.FindLoadin(productId);
            if (loadin == null)
            {
                return false;
            }
            var configFileName = loadin.ProductInfo.DisplayName.Replace(" ", string.Empty) + ".xml";
            var filePath = this.RepoLocation + configFileName;

            isSuccess = this.TryToDeleteFile(filePath);

            if (deleteBackupConfigFile)
            {
                var backupFile = this.RepoLocation + "LK" + configFileName;
                isSuccess &= this.TryToDeleteFile(backupFile);
            }

            return isSuccess;
        }

        private bool TryToDeleteFile(string filePath)
        {
            bool isSuccess = false;
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    isSuccess = true;
                    Tracer.Warning("Deleted configuration file. Now new configuration file will be created with default values. Path: " + filePath);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning("ERROR: Failed to delete configuration file. " + filePath, ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// This constructor creates a local instance of the repository which has no active
        /// thread maintaining a synchronized version of the configuration files. The directory
        /// specified should already exist and should be readable by the process That is asking
        /// for this instance. DO NOT init another instance in a static initializer pointing to
        /// the same directory as this can cause recursive loading of this class.
        /// </summary>
        public LoadinConfigurationRepository(string directory, LoadinManagerBase loadinManager)
        {
            this.Disposed = false;
            this.Configurations = new Dictionary<ProductId, T>();
            this.ConfigurationFiles = new Dictionary<string, ProductId>();

            this.RepoLocation = directory;
            this.MasterDataFile = "loadinConfig.bin";
            this.LoadinManager = loadinManager;

            if (typeof(T).Equals(typeof(ServerLoadinConfiguration)) || typeof(T).Equals(typeof(ConsoleLoadinConfiguration)))
            {
                this.EnsureConfigPathExists();

                this.ConfigurationEventLock = new Object();
                var dir = new DirectoryInfo(this.RepoLocation);
                // Initialize the File system watcher and the changed event
                this.FileWatcher = new FileSystemWatcher(dir.FullName, "*.xml");
                this.FileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                this.FileWatcher.Changed += this.OnFileChangedHandler;
                this.FileWatcher.EnableRaisingEvents = true;

                this.Restore();
            }
            else
            {
                LoadinConfigurationRepository<T>.Tracer.Error("LoadinConfigurationRepository: Invalid repository type " + typeof(T).Name);
            }
        }

        /// <summary>
        /// (Description): Finalizer Default Implementation 
        /// </summary>
        ~LoadinConfigurationRepository()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// (Description): Default Implementation 
        /// </summary>
        public void Dispose()
        {
            if (false == this.Disposed)
            {
                GC.SuppressFinalize(this);
                this.Disposed = true;
                this.Dispose(true);
            }
        }

        private void Dispose(bool isDisposing)
        {
            if (this.FileWatcher == null)
            {
                return;
            }
            this.FileWatcher.Changed -= this.OnFileChangedHandler;
            this.FileWatcher.Dispose();
        }

        /// <summary>
        /// This method is called by loadin manager when asked by console to flush out pending
        /// changes in the configuration to permanent storage (files).
        /// </summary>
        public bool Commit()
        {
            return this.SaveLoadinConfiguration();
        }

        /// <summary>
        /// This method is called by loadin manager when asked by console to reload
        /// changes for the configuration from permanent storage (file).
        /// </summary>
        public void Restore()
        {
            this.LoadLoadinConfiguration();
        }

        /// <summary>
        /// This method stores changes in the configuration for specified key and 
        /// notifies the OnConfigurationChanged delegates. Make sure to call Commit
        /// to save changes to the persistent storage, otherwise the changes would 
        /// be lost when the service is restarted next.
        /// </summary>
        public bool Commit(ProductId key, T configuration)
        {
            // If the configuration is the same as the one in the cache, do a 
            // forced check against the file system to determine of it is indeed
            // the same configuration and if it is, do not save it. If not, 
            // replace the local cache configuration with the real one from 
            // the file system.
            if (this.Configurations.TryGetValue(key, out T localConfiguration))
            {
                // Do a local reload if they are the same
                if ((object)localConfiguration == (object)configuration)
                {
                    localConfiguration = this.LoadLoadinConfiguration(key, localConfiguration.GetType());
                }

                // Again, Case if equal for efficient processing and skip the file saving
                if (localConfiguration != null && localConfiguration.Equals(configuration))
                {
                    return true;
                }
            }

            bool isSuccess = this.SaveLoadinConfiguration(key, configuration);
            isSuccess = this.SaveConfigurationMap() && isSuccess;
            // The configuration has changed, raise the changed event
            if (isSuccess)
            {
                this.FireConfigurationChanged(key, configuration);
            }
            return isSuccess;
        }

        /// <summary>
        /// This method returns the configuration for the specified key from the
        /// local cache or loads it from the file if it is not currently cached.
        /// </summary>
        public T Retrieve(ProductId key)
        {
            if (!this.Configurations.TryGetValue(key, out var configuration))
            {
                configuration = this.LoadLoadinConfiguration(key, this.GetLoadinConfigType(key));
                if (configuration != null)
                {
                    this.Configurations[key] = configuration;
                }
            }

            return configuration as T;
        }

        private bool IsFileEmpty(string filePath)
        {
            bool isEmpty = false;
            if (File.Exists(filePath))
            {
                var info = new FileInfo(filePath);
                isEmpty = info.Length == 0;
            }
            return isEmpty;
        }

        public ServerLoadinConfiguration RestoreConfigFromBackupFileIfPossible(ProductId productId)
        {
            var loadin = this.LoadinManager.FindLoadin(productId);
            if (loadin == null)
            {
                return null;
            }
            ServerLoadinConfiguration loadinConfig = null;
            var configFileName = loadin.ProductInfo.DisplayName.Replace(" ", string.Empty) + ".xml";
            var backupFile = this.RepoLocation + "LK" + configFileName;
            Stream stream = null;
            Type type = null;
            try
            {
                if (File.Exists(backupFile) && !this.IsFileEmpty(backupFile))
                {
                    type = loadin.ServerConfiguration.GetType();
                    if (type != null)
                    {
                        using (stream = File.OpenRead(backupFile))
                        {
                            var serializer = new XmlSerializer(type);
                            loadinConfig  = (ServerLoadinConfiguration)serializer.Deserialize(stream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace("Got exception while trying to load Loadin's Configuration from backup file : " + backupFile, ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }

            return loadinConfig;
        }

        private void OnFileChangedHandler(object sender, FileSystemEventArgs args)
        {
            try
            {
                if (this.ConfigurationFiles.TryGetValue(args.FullPath, out var product))
                {
                    // Get the current configuration
                    var configuration = this.LoadLoadinConfiguration(product, this.GetLoadinConfigType(product));
                    if (configuration != null && configuration.Equals(this.Configurations[product]) == false)
                    {
                        this.Configurations[product] = configuration;
                        FireConfigurationChanged(product, configuration);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Loadin configuration reload thread is being aborted");
            }
        }

        protected void FireConfigurationChanged(ProductId product, T configuration)
        {
            m_ConfigurationChanged?.Invoke(product, configuration);
        }

        private Type GetLoadinConfigType(ProductId product)
        {
            if (this.Configurations.TryGetValue(product, out var type))
            {
                return type.GetType();
            }
            // A configuration not cached yet is of the type of the loadin's own configuration.
            var loadin = this.LoadinManager.FindLoadin(product);
            var loadinConfiguration = (object)loadin?.ServerConfiguration as T ?? (object)loadin?.ConsoleConfiguration as T;
            if (loadinConfiguration != null)
            {
                return loadinConfiguration.GetType();
            }
            Tracer.Trace("No configuration type for product: " + product);
            return null;
        }

        private void EnsureConfigPathExists()
        {
            var dir = new DirectoryInfo(this.RepoLocation);
            if (!dir.Exists)
            {
                dir.Create();
            }
        }

        private bool SaveLoadinConfiguration(ProductId product, T configuration)
        {           
            var loadin = this.LoadinManager.FindLoadinInfo(product);
            if (loadin == null)
            {
                Tracer.Error("Cannot save configuration for loadin with product id: " + product);
                return false;
            }

            var destFileName = loadin.DisplayName.Replace(" ", string.Empty) + ".xml";

            try
            {
                // Code that accesses resources that are protected by this lock.
                lock (this.ConfigLock)
                {
                    // Create a stream to the XML serialized file.
                    using (Stream stream = File.Create(this.RepoLocation + destFileName))
                    {
                        var serializer = new XmlSerializer(configuration.GetType());
                        serializer.Serialize(stream, configuration);
                        this.Configurations[product] = configuration;
                    }

                    this.BackupLoadinConfiguration(destFileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Error saving configuration for " + loadin.DisplayName, ex);
                return false;
            }

            return true;
        }

        private bool SaveLoadinConfiguration()
        {
            lock (this.ConfigLock)
            {
                var isSuccess = this.SaveConfigurationMap();
                foreach (KeyValuePair<ProductId, T> kvp in new Dictionary<ProductId, T>(this.Configurations))
                {
                    isSuccess = this.SaveLoadinConfiguration(kvp.Key, kvp.Value) && isSuccess;
                }
                return isSuccess;
            }
        }

        private bool SaveConfigurationMap()
        {
            var lockedTaken = false;
            try
            { // Code that accesses resources that are protected by this lock.
                Monitor.Enter(this.ConfigLock, ref lockedTaken);

                Dictionary<ProductId, string> typeMap = new Dictionary<ProductId, string>();
                foreach (KeyValuePair<ProductId, T> kvp in this.Configurations)
                {
                    typeMap[kvp.Key] = kvp.Value.GetType().AssemblyQualifiedName;
                }

                
                using (Stream stream = File.Create(this.RepoLocation + this.MasterDataFile))
                {
                    var serializer = new BinaryFormatter();
                    serializer.Serialize(stream, typeMap);
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error("Error saving loadin configuration map", ex);
                return false;
            }
            finally
            {
                if (lockedTaken)
                {
                    Monitor.Exit(this.ConfigLock);
                }
            }
        }

        private void BackupLoadinConfiguration(string loadinConfigFileName)
        {
            try
            {
                // Fine original xml file
                string sourceConfigXmlFile = this.RepoLocation + loadinConfigFileName;

                if (this.IsFileEmpty(sourceConfigXmlFile))
                {
                    Tracer.Trace("Skipped backup of empty loadin config. Original file path: " + sourceConfigXmlFile);
                    return;
                }

                if (File.Exists(sourceConfigXmlFile))
                {  // Fine target backup file
                    string targetConfigXmlFile = this.RepoLocation + "LK" + loadinConfigFileName;
                    
                    // Create a copy to backup file
                    File.Copy(sourceConfigXmlFile, targetConfigXmlFile, true);
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace("Got exception while taking backup of loadin config. FileName: "+ loadinConfigFileName, ex);
            }
        }

        private void LoadLoadinConfiguration()
        {
            lock (this.ConfigLock)
            {
                Dictionary<ProductId, Type> typeMap;
                try
                {
                    if (File.Exists(this.RepoLocation + this.MasterDataFile))
                    {
                        using (Stream stream = File.OpenRead(this.RepoLocation + this.MasterDataFile))
                        {
                            BinaryFormatter deserializer = new BinaryFormatter();
                            var typeStringMap = (Dictionary<ProductId, string>)deserializer.Deserialize(stream);
                            typeMap = this.RestoreTypes(typeStringMap);
                        }
                    }

                    else
                    {
                        Tracer.Trace("Ignoring configuration restore because the file doesn't exist");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error restoring loadin configuration map", ex);
                    return;
                }

                this.Configurations.Clear();
                foreach (KeyValuePair<ProductId, Type> kvp in typeMap)
                {
                    if (this.LoadLoadinConfiguration(kvp.Key, typeMap[kvp.Key]) is LoadinConfiguration configuration)
                    {
                        configuration.Product = kvp.Key;
                        this.Configurations[kvp.Key] = (T) configuration;
                    }
                }
            }
        }

        private T LoadLoadinConfiguration(ProductId product, Type configType)
        {
            if (configType == null)
            {
                return default(T);
            }

            var config = default(T);
            var loadin = this.LoadinManager.FindLoadinInfo(product);
            if (loadin != null)
            {
                var sFile = loadin.DisplayName.Replace(" ", string.Empty) + ".xml";
                if (!File.Exists(this.RepoLocation + sFile))
                {
                    Tracer.Trace("Cannot restore configuration for " + loadin.DisplayName + " because no configuration file exists");
                    return config;
                }

                try
                {
                    config = this.LoadConfigurationFromFile(product, configType, this.RepoLocation + sFile);
                }
                catch (Exception ex)
                {
                    Tracer.Error("Error restoring configuration for " + loadin.DisplayName, ex);
                    config = default(T);
                }
            }
            return config;
        }

        private T LoadConfigurationFromFile(ProductId product, Type configType, string filePath)
        {
            var config = default(T);
            try
            {
                // Code that accesses resources that are protected by this lock.
                lock (this.ConfigLock)
                {
                    if (this.IsFileEmpty(filePath))
                    {
                        return default(T);
                    }

                    using (Stream stream = File.OpenRead(filePath))
                    {
                        var serializer = new XmlSerializer(configType);
                        config = (T)serializer.Deserialize(stream);
                        config.Product = product;
                    }
                    this.ConfigurationFiles[filePath] = product;
                }
            }
            catch (Exception ex)
            {
                Tracer.Error("Error reading configuration file " + filePath, ex);
                throw;
            }

            return config;
        }

        private Dictionary<ProductId, Type> RestoreTypes(Dictionary<ProductId, string> typeMap)
        {
            var restoredTypeMap = new Dictionary<ProductId, Type>();
            foreach (KeyValuePair<ProductId, string> kvp in typeMap)
            {
                try
                {
                    var type = kvp.Value;
                    restoredTypeMap[kvp.Key] = Type.GetType(type, true);
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    Tracer.Warning("Exception while restoring loadin configuration for " + kvp.Key + ". This may be due to loadin uninstall.", ex);
                }
                //caused by Type.GetType - The config bin file may refer to the time of a loadin which is uninstalled.  We'll ignore it. 
                catch (TypeLoadException ex)
                {
                    Tracer.Warning("Exception while restoring loadin configuration type " + kvp.Value + ". This may be due to loadin uninstall.", ex);
                }
                //caused by Type.GetType - loadin DLL missing or loadin requires higher version of supporting framework
                catch (FileNotFoundException ex)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + kvp.Value + ". This may be due to loadin uninstall.", ex);
                }
                //caused by Type.GetType - we have no permissions to access the loadin
                catch (FileLoadException ex)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + kvp.Value + ". This may be due to loadin uninstall.", ex);
                }
                //caused by Type.GetType, loadin DLL is invalid(corrupted?) 
                catch (BadImageFormatException ex)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + kvp.Value + ". This may be due to loadin uninstall.", ex);
                }
            }

            return restoredTypeMap;
        }
    }
}
