using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
   /// <summary>
   /// loadin manager class implementation used as a loadin server
   /// </summary>
   [ServiceBehavior(UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
   public class LoadinManagerServer : LoadinManagerBase, ILoadinManagerContract
   {
      #region Properties

      /// <summary>
      /// mapping of all action handlers based on their product id
      /// </summary>
      protected Dictionary<ProductId, IActionHandler> ActionHandlerMap { get; set; }

      /// <summary>
      /// collection of action handlers used by the loadin server 
      /// </summary>
      public List<IActionHandler> ActionHandlers { get; set; }

      /// <summary>
      /// handler to the core action handler loaded 
      /// </summary>
      public IActionHandler CoreActionHandler { get; set; }

      #endregion

      #region ctor/dtor

      public LoadinManagerServer(ICoreServer console) : base(console)
      {
         ActionHandlers = new List<IActionHandler>();
         ActionHandlerMap = new Dictionary<ProductId, IActionHandler>();
      }

      #endregion

      #region Methods

      /// <summary>
      /// retrieve the instance of the action handler associated with the loadin
      /// </summary>
      /// <param name="loadin">loadin to get action handler with</param>
      /// <returns>retrieved action handler</returns>
      public IActionHandler GetActionHandler(Loadin loadin)
      {
         IActionHandler handler;
         if (ActionHandlerMap.TryGetValue(loadin.ProductInfo.ProductId, out handler) == false)
         {
            throw new ConsoleException("Cannot find action handler for loadin: " + loadin.ProductInfo.DisplayName);
         }

         return handler;
      }

      /// <summary>
      /// get a listing of loadins that exist currently on the server
      /// </summary>
      /// <returns>list of all the information regarding loadins on a server</returns>
      public List<LoadinDescription> GetInstalledLoadins()
      {
         var loadins = new List<LoadinDescription>();
         foreach (var loadin in this.LoadinInfo)
         {
            loadins.Add(new LoadinInfo(loadin));
         }
         return loadins;
      }

      /// <summary>
      /// retrieve a list of files for a given loadin
      /// </summary>
      /// <param name="loadin">loadin to retreive file information for</param>
      /// <returns>list of files relating to the loadin</returns>
      public List<LoadinFileInfo> GetLoadinFiles(LoadinDescription loadin, String twoLetterLanguage)
      {
         var files = new List<LoadinFileInfo>();

         try
         {
            // retrieve target loadin
            var target = this.FindLoadinInfo(loadin.ProductId);

            // start up using the directory of the main loadin to determine the files
            var directoryInfo = new DirectoryInfo(Path.GetDirectoryName(target.LoadinDllPath));

            // add all files located in the base directory of the loadin (typically this is override path for user configured loadins)
            AddAllFiles(target, directoryInfo, Path.DirectorySeparatorChar.ToString(), files, false);

            // ...we now also add the original directory
            if (target.LoadinDllPath != target.ActionHandlerDllPath)
            {
               directoryInfo = new DirectoryInfo(Path.GetDirectoryName(target.ActionHandlerDllPath));
               AddAllFiles(target, directoryInfo, Path.DirectorySeparatorChar.ToString(), files, true);
            }
         }
         catch (ConsoleException exception)
         {
            Tracer.Error("Error while retrieving list of files for loadin: " + loadin.DisplayName, exception);
            files = null;
         }

         return files;
      }

      /// <summary>
      /// allows download a cached copy of a loadin file 
      /// </summary>
      /// <param name="fileInfo">loadin file to retrieve</param>
      /// <returns>stream object containing the full path and file name that was passed in</returns>
      public Stream DownloadLoadinFile(LoadinFileInfo fileInfo)
      {
         Stream result = null;

         // find target file
         var info = GetFileInfo(fileInfo);
         if (info == null)
         {
            Tracer.Error("Cannot find file: " + fileInfo.FullName + " for loadin: " + fileInfo.Loadin.DisplayName);
         }
         else
         {
            // send file to the client
            result = info.OpenRead();
         }

         return result;
      }

      /// <summary>
      /// initializes loadins that exist and sets their core loadin if needed
      /// </summary>
      /// <param name="loadin"> loadin data to initialize </param>
      protected override Loadin CreateAndAddLoadin(LoadinInfo loadin, CultureInfo culture, bool allowUI)
      {

         Loadin newLoadin = base.CreateAndAddLoadin(loadin, culture, allowUI);

         // only initialize action handler for the server
         Tracer.Trace(String.Format("Creating instance of IActionHandler from: {0}", loadin.ActionHandlerDllPath));

         var actionHandler = GetActionHandler(loadin, newLoadin);

         if (loadin.IsCoreLoadin == true)
         {
            this.CoreActionHandler = actionHandler;
         }

         this.ActionHandlers.Add(actionHandler);
         this.ActionHandlerMap[newLoadin.ProductInfo.ProductId] = actionHandler;

         return newLoadin;
      }

      #region LoadinManager Members

      /// <summary>
      /// calls post loadin load set up function for all loadins
      /// </summary>
      /// <remarks>
      /// provides loadins with network discovery, policy update, and any other set up needed
      /// </remarks>
      public void InitializeLoadins(ICoreServer coreServer)
      {
         foreach (Loadin loadin in this.Loadins)
         {
            Tracer.Trace(String.Format("Initializing Loadin: {0}", loadin.ProductInfo.DisplayName));
            loadin.Initialize(coreServer);
         }
      }

      #endregion

      #endregion

      #region Private

      /// <summary>
      /// Finds best matching file info for target service file
      /// </summary>
      /// <param name="fileInfo">file information for target loadin file</param>
      /// <returns></returns>
      private FileInfo GetFileInfo(LoadinFileInfo fileInfo)
      {
         var loadin = FindLoadinInfo(fileInfo.Loadin.ProductId);

         // prefer the loadin directory, and default to the action handler directory
         FileInfo actualFileInfo = GetFileInfoInDirectory(Path.GetDirectoryName(loadin.LoadinDllPath), fileInfo.FullName);
         if (actualFileInfo == null || actualFileInfo.Exists == false)
         {
            actualFileInfo = GetFileInfoInDirectory(Path.GetDirectoryName(loadin.ActionHandlerDllPath), fileInfo.FullName);

            if (actualFileInfo == null || actualFileInfo.Exists == false)
            {
               Tracer.Trace("Cannot find file: " + fileInfo.FullName + " for loadin: " + loadin.DisplayName);
               actualFileInfo = null;
            }
         }

         return actualFileInfo;
      }

      /// <summary>
      /// builds file info for a relative file name, provided it resolves to a location within the directory
      /// </summary>
      private static FileInfo GetFileInfoInDirectory(string directory, string relativeName)
      {
         var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
         var fullPath = Path.GetFullPath(directory + relativeName);
         return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? new FileInfo(fullPath) : null;
      }

      /// <summary>
      /// recursive method to find and add all files to a file listing
      /// </summary>
      /// <param name="loadin">the loadin that files are being collected for</param>
      /// <param name="directoryInfo">1st step in a recursive listing of all files in a directory tree</param>
      /// <param name="path">intentionally unnecessary for system but provides the ability to localize loadin cache directory in the future</param>
      /// <param name="result">collection that will have all files pushed into it</param>
      private void AddAllFiles(LoadinInfo loadin, DirectoryInfo directoryInfo, String path, List<LoadinFileInfo> result, bool actionHandlerFile)
      {
         // add all the files
         foreach (FileInfo file in directoryInfo.GetFiles())
         {
            // identify if the incoming file is the actual DLL itself
            bool isKeyFile = file.FullName == loadin.ActionHandlerDllPath || file.FullName == loadin.LoadinDllPath;

            result.Add(new LoadinFileInfo(loadin, isKeyFile, actionHandlerFile, path, file));
         }

         // recursively add all the subdirectories and their files
         foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
         {
            AddAllFiles(loadin, subDirectory, path + Path.DirectorySeparatorChar + subDirectory.Name + Path.DirectorySeparatorChar, result, actionHandlerFile);
         }
      }

      /// <summary>
      /// Retrieve the action handler for a loadin
      /// </summary>
      /// <param name="loadin"> loadin object to grant access to </param>
      /// <param name="newLoadin"> new loadin object created </param>
      private IActionHandler GetActionHandler(LoadinInfo loadin, Loadin newLoadin)
      {
         if (loadin.LoadinAlsoImplementsIActionHandler)
         {
            // as per the definition of a simple loadin, its instance also serves as the action handler implementation for that loadin
            return (IActionHandler)newLoadin;
         }
         else
         {
            return loadin.CreateActionHandlerObject();
         }
      }

      #endregion
   }
}
