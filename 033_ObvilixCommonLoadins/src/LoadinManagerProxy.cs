using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
   /// <summary>
   /// provides the capabilities to utilize loadins residing on a server - serves as a proxy to the server
   /// </summary>
   public class LoadinManagerProxy : LoadinManagerBase
   {
      protected LoadinManagerProxy(ICoreConsole coreConsole) : base(coreConsole)
      {
      }

      /// <summary>
      /// prepare loadins residing on a server
      /// </summary>
      /// <param name="client">connection to loadin server</param>
      /// <param name="status">status control</param>
      /// <returns>return dictionary of loadin's mapped to the files required</returns>
      protected Dictionary<LoadinDescription, List<LoadinFileInfo>> PrepareLoadins(WcfClient<ILoadinManagerContract> client, LoadinManagerStatus status)
      {
         var loadinInfo = new Dictionary<LoadinDescription, List<LoadinFileInfo>>();

         client.RemoteCall(service =>
         {
            // clear any installed loadins
            this.LoadinInfo.Clear();

            // add core loadin information
            this.LoadinInfo.Add(LoadinInfoManager.GenerateCoreLoadinInfo());                    

            var remoteInfo = service.GetInstalledLoadins();
            if (remoteInfo == null)
            {
               Tracer.Error("Unable to retrieve loadin information from server");
               return;
            }

            foreach (var remoteLoadin in remoteInfo)
            {
               if (status.Cancelled)
               {
                  return;
               }

               // skip core loadins -- this is a special case where we always load core no matter what
               if (remoteLoadin.IsCoreLoadin == true)
               {
                  continue;
               }

               // increment for handling info
               status.AddWork(1);

               var files = service.GetLoadinFiles(remoteLoadin, "en");
               if (files == null)
               {
                  Tracer.Error(string.Format("Unable to retrieve files for loadin {0}", remoteLoadin.DisplayName));
                  continue;
               }

               ValidateLoadinCache(remoteLoadin, files, status);

               loadinInfo[remoteLoadin] = files;

               foreach (var file in files)
               {
                  status.AddWork(file.Length);
               }
            }
         }).Execute();
         return loadinInfo;
      }

      /// <summary>
      /// download a list of loadins
      /// </summary>
      /// <param name="loadinInfo">mapping of loadin with files required</param>
      /// <param name="client">connection to server</param>
      /// <param name="status">status control for current operation</param>
      protected void DownloadLoadins(Dictionary<LoadinDescription, List<LoadinFileInfo>> loadinInfo, WcfClient<ILoadinManagerContract> client, LoadinManagerStatus status)
      {
         try
         {
            foreach (var pair in loadinInfo)
            {
               var files = pair.Value;

               foreach (var file in files)
               {
                  if (status.Cancelled)
                  {
                     break;
                  }

                  // localize the message -- note the strings up lookup here will typically overwrite the incoming message
                  var loadin = pair.Key;
                  var text = ConsoleResourceMgr.GetString("tag_loadinManager_downloading");

                  status.Message = string.Format(text, loadin.DisplayName, loadin.Version.Major, loadin.Version.Minor);

                  DownloadFile(client, file, status);
               }

               // mark work finished
               status.CompleteWork(1);
            }
         }
         catch (Exception exception)
         {
            Tracer.Error("Stopped downloading loadin files due to error", exception);
         }
      }

      /// <summary>
      /// generate core loadin information
      /// </summary>
      /// <returns>returns a new instance of core loadin information</returns>
      protected LoadinInfo GenerateCoreLoadinInfo()
      {
         return LoadinInfoManager.GenerateCoreLoadinInfo();
      }

      /// <summary>
      /// retrieves loadin path
      /// </summary>
      /// <param name="info">loadin to retrieve path for</param>
      /// <returns>returns full path of location to retrieve loadin from</returns>
      protected string GetLoadinDLLPath(LoadinInfo info)
      {
         return info.LoadinDllPath;
      }

      /// <summary>
      /// updates loadin path for target loadin
      /// </summary>
      /// <param name="info">target loadin</param>
      /// <param name="filePath">path of loadin</param>
      protected void UpdateLoadinDLLPath(LoadinInfo info, string filePath)
      {
         info.LoadinDllPath = filePath;
      }

      /// <summary>
      /// prepares loadin information for target loadins on a server
      /// </summary>
      protected override void PrepareLoadinInfo()
      {
         foreach (var info in this.LoadinInfo)
         {
            info.ExtractLoadinInfoFromDll();
         }
      }

      #region Private

      /// <summary>
      /// builds display name with version information appended for guaranteed uniqueness on the filesystem
      /// </summary>
      /// <param name="loadin"></param>
      /// <returns></returns>
      private string GetFileSystemProductName(LoadinDescription loadin)
      {
         return loadin.DisplayName.Replace(" ", "") + "-" + loadin.Version;
      }

      /// <summary>
      /// helper function to build local loadin file paths
      /// </summary>
      /// <param name="file"></param>
      /// <returns></returns>
      private string GetLocalFilePath(LoadinFileInfo file)
      {
         var filesystemLoadinName = GetFileSystemProductName(file.Loadin);
         var loadinDirectory = ConsoleConstants.LoadinCacheDirectory + filesystemLoadinName;
         var localFilePath = loadinDirectory + file.FullName;

         var basePath = Path.GetFullPath(loadinDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
         if (!Path.GetFullPath(localFilePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
         {
            throw new InvalidDataException("Loadin file path is outside of the loadin cache directory: " + file.FullName);
         }

         return localFilePath;
      }

      /// <summary>
      /// Determines which files need to be downloaded from a server to a local resource
      /// </summary>
      /// <param name="loadin">loadin to determine files to download for</param>
      /// <param name="loadinFiles">list of all files available, files already cached are removed from it</param>
      /// <param name="status">used to control the operation</param>
      private void ValidateLoadinCache(LoadinDescription loadin, List<LoadinFileInfo> loadinFiles, LoadinManagerStatus status)
      {
         var excluded = new List<LoadinFileInfo>();

         foreach (var file in loadinFiles)
         {
            var localFileName = GetLocalFilePath(file);
            var localDirectory = Path.GetDirectoryName(localFileName);

            if (status.Cancelled)
            {
               break;
            }

            // create loadin cache directory to place loadin in
            if (!Directory.Exists(localDirectory))
            {
               Directory.CreateDirectory(localDirectory);
            }

            // if is key file then load it, no need to check it for expirey
            if (file.IsKeyFile)
            {
               var info = new LoadinInfo(file.Loadin);
               this.UpdateLoadinDLLPath(info, localFileName);
               this.LoadinInfo.Add(info);
            }

            // check locally to determine files that exist in the current filesystem
            // ...we check here rather than in the LensN constuction because its better to deal with
            // ...real file objects after the these latest files are available on the filesystem
            if (File.Exists(localFileName))
            {
               Tracer.Trace("Already have file: " + file.FullName);

               var cachedFileInfo = new FileInfo(localFileName);
               if (cachedFileInfo.Length != file.Length)
               {
                  Tracer.Trace(file.FullName + ": size changed (existing file:" + cachedFileInfo.Length + ", server file:" + file.Length + ").");
               }
               else
               {
                  excluded.Add(file);
               }
            }
         }

         // remove common files so we don't download those again
         foreach (var file in excluded)
         {
            loadinFiles.Remove(file);
         }
      }

      /// <summary>
      /// download a single file for a loadin
      /// </summary>
      /// <param name="client">connection to server</param>
      /// <param name="file">file info object for the source/target file</param>
      /// <param name="status">status of the operation</param>
      private void DownloadFile(WcfClient<ILoadinManagerContract> client, LoadinFileInfo file, LoadinManagerStatus status)
      {
         var localFileName = GetLocalFilePath(file);


         // this try block is necessary to detect an issue where a locked file isn't relevant to a download
         // ... for instance we allow hyperlock (which needs service to be running in order to run) to download its files
         // ...even when hyperlock is running because it isn't necessary to replace these files to upgrade
         try
         {
            // buffer size of 65k is somewhat arbitrary, but need something useful and maybe fit to a network packet plus some header size
            // consider there are variables we should be taking into account such as maximum packet size, tcp configuration, etc...
            var buffer = new Byte[65536];


            Tracer.Trace(String.Format("Saving file: {0} for {1} ({2} bytes)", file.FullName, file.Loadin.DisplayName, file.Length));

            // write Lens file to disk
            using (var fs = File.Create(localFileName))
            {
               using (var serverStream = client.RemoteCall(lm => lm.DownloadLoadinFile(file)).Throws<Exception>().Execute())
               {
                  // read from file/network and write to disk
                  var count = serverStream.Read(buffer, 0, 65536);
                  while (count > 0 && !status.Cancelled)
                  {
                     status.CompleteWork(count);
                     fs.Write(buffer, 0, count);
                     count = serverStream.Read(buffer, 0, 65536);
                  }
               }
            }

            // exiting inner using statement to flush output before testing for the cancel operation
            if (status.Cancelled)
            {
               Tracer.Trace(String.Format("Cancelled download while saving file: {0} for {1}", file.FullName, file.Loadin.DisplayName));
            }
            else
            {
               var info = new FileInfo(localFileName);
               info.LastAccessTime = file.LastAccessed;
               info.CreationTime = file.CreationTime;
               info.LastWriteTime = file.LastWriteTime;
               Tracer.Trace(String.Format("Done saving file: {0} for {1}", file.FullName, file.Loadin.DisplayName));
            }
         }
         catch (IOException exception)
         {
            // the file is probably locked, so we assume everything is copasetic and continue
            // at the end of the transfer, because the file failed to download we make sure its presented so we can try again
            if (IsFileLocked(exception))
               return;

            // don't care, it wasn't a file lock, so we pass the exception back to the caller to log the error
            throw;
         }

      }

      /// <summary>
      /// used to qualify is an IOException is a lock exception
      /// </summary>
      /// <see cref="http://social.msdn.microsoft.com/Forums/en-US/netfxbcl/thread/6be8ccc1-a90b-46e0-9c72-90bf37556d08" />
      /// <param name="exception">exception to qualify</param>
      /// <returns>true if i/o exception is a lock exception</returns>
      private static bool IsFileLocked(IOException exception)
      {
         int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
         return errorCode == 32 || errorCode == 33;
      }

      #endregion

   }
}
