using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Reflection;
using System.Threading;

namespace Obvilix.Common.Loadins
{
   /// <summary>
   /// base class Loadin manager that contains source independent implementation of a loadin manager
   /// </summary>
   public class LoadinManagerBase
   {
      #region Members

      protected static Tracing Tracer { get; set; }

      // used for unit test purposes to mock console and server
      protected ICoreServer CoreServer { get; set; }
      protected ICoreConsole CoreConsole { get; set; }

      private static List<string> UnresolvedAssemblies;

      // assemblies like Microsoft.mshtml are typically not referenced in a loadin, so we don't need to check for 
      // them, hoping that will speed up the AssemblyResolve function
      private static readonly string[] excludedAssemblies = { "Microsoft.mshtml" };

      #endregion

      #region Properties

      /// <summary>
      /// prepared info for all relevant loadins
      /// </summary>
      public List<LoadinInfo> LoadinInfo { get; private set; }

      /// <summary>
      /// LoadinIterator to manage loadins. Connects Core and Non Core Loadins
      /// </summary>
      public List<Loadin> Loadins { get; private set; }

      /// <summary>
      /// The core loadin
      /// </summary>
      public Loadin CoreLoadin { get; private set; }

      /// <summary>
      /// Checks if there exist loadins other than the core loadin
      /// </summary>
      public bool HasNonCoreLoadins
      {
         get { return Loadins.Count > 1; }
      }

      #endregion

      #region ctor/dtor

      /// <summary>
      /// static version of constructor to get access to the class static variables.
      /// </summary>
      static LoadinManagerBase()
      {
         Tracer = new Tracing("CoreCommon", "LoadinManager");
         UnresolvedAssemblies = new List<string>();
         AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;
      }

      private static Assembly HandleAssemblyResolve(Object sender, ResolveEventArgs args)
      {
         // skip known assemblies
         foreach (string entry in excludedAssemblies)
         {
            if (args.Name.IndexOf(entry, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
               return null;
            }
         }

         // localized resources typically don't need to be resolved, and have the header: name,Version=0.0.0.0,Culture=string,PublicKeyToken=string.resources
         // this pattern breaks the search due to the helper function below which uses a simple text search to find matches
         // ...300+ exceptions were being thrown, so we'll return null immediately now
         if (args.Name.Contains(".resources"))
            return null;

         // assemblies that have an xml serializer also get tacked on, but the resolver doesn't seem to be able to handle them
         if (args.Name.Contains(".XmlSerializers"))
            return null;

         // if assembly was already loaded, then the binding is still failing...
         // ...it typically means that a host executable was run that did not contain .config file
         // it sometimes also means that the loadin assembly version wasn't updated when the assembly was changed
         foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
         {
            if (args.Name.Contains(assembly.GetName().Name + ","))
            {
               Tracer.Trace("Resolved assembly manually: " + args.Name);
               return assembly;
            }
         }

         if (UnresolvedAssemblies.FirstOrDefault(e => e == args.Name) == null)
         {
            // reporting attempt to reload assembly
            UnresolvedAssemblies.Add(args.Name);
            Tracer.Error("Unable to resolve assembly: " + args.Name);
         }
         return null;
      }

      /// <summary>
      /// constructor 
      /// </summary>
      public LoadinManagerBase(ICoreServer coreServer)
      {
         Tracer.Assert(CoreConsole == null, "LoadinManagerBase 1");

         CoreServer = coreServer;
         LoadinInfo = new List<LoadinInfo>();
         Loadins = new List<Loadin>();
      }

      public LoadinManagerBase(ICoreConsole coreConsole)
      {
         Tracer.Assert(CoreConsole == null, "LoadinManagerBase 2");

         CoreConsole = coreConsole;
         LoadinInfo = new List<LoadinInfo>();
         Loadins = new List<Loadin>();
      }

      /// <summary>
      /// shut down the loadins
      /// </summary>
      /// <param name="maxDelay">maximum time allocated for shutting down a single loadin target</param>
      public void Shutdown(TimeSpan maxDelay)
      {
         // by default, shut down lodins asynchronously
         var thread = new Thread(this.ShutdownLoadinsThread);
         thread.Start(maxDelay);
         thread.Join();
      }

      #endregion

      #region Methods

      /// <summary>
      /// checks to determine if loadin is the core loadin
      /// </summary>
      /// <param name="loadin"> target loadin to test </param>
      /// <returns> true if loadin is the core loadin </returns>
      public bool IsCoreLoadin(Loadin loadin)
      {
         return loadin.ProductInfo.ProductId == this.CoreLoadin.ProductInfo.ProductId;
      }

      /// <summary>
      /// finds matching loadin slot for product
      /// </summary>
      /// <param name="product"> target product </param>
      /// <returns> the target loadin if found </returns>
      public virtual Loadin FindLoadin(ProductId product)
      {
         foreach (Loadin loadin in this.Loadins)
         {
            if (loadin.ProductInfo.ProductId == product)
            {
               return loadin;
            }
         }

         Tracer.Trace("Cannot find loadin for product: " + product);
         return null;
      }

      /// <summary>
      /// finds loadin info for corresponding product
      /// </summary>
      /// <param name="product"> target product </param>
      /// <returns> returns found loadin info </returns>
      public LoadinInfo FindLoadinInfo(ProductId product)
      {
         foreach (LoadinInfo loadinInfo in this.LoadinInfo)
         {
            if (loadinInfo.ProductId == product)
            {
               return loadinInfo;
            }
         }

         Tracer.Trace("Cannot find loadin info for product: " + product);
         return null;
      }

      /// <summary>
      /// check if loadin corresponding to product is in the system
      /// </summary>
      public bool HasLoadin(ProductId product)
      {
         return FindLoadin(product) != null;
      }

      /// <summary>
      /// the main interface for the loadin manager which creates the loadins given inputs
      /// </summary>
      /// <param name="culture"></param>
      public virtual void CreateLoadins(CultureInfo culture, VersionNumber version, bool allowUI, bool bPrepareLoadinInfo = true)
      {
         // create a list to remove the wrong version number loadins 
         List<LoadinInfo> removeList = new List<LoadinInfo>();

         if (true == bPrepareLoadinInfo)
         {
            // find all loadins installed
            PrepareLoadinInfo();
         }
         else
         {
            this.Loadins.Clear();
         }

         foreach (LoadinInfo loadin in this.LoadinInfo)
         {
            try
            {
               Tracer.Assert((this.CoreConsole != null || this.CoreServer != null) &&
                             (this.CoreConsole == null || this.CoreServer == null),
                             "CreateLoadins");

               CreateAndAddLoadin(loadin, culture, allowUI);

               if (loadin.MinimumConsoleVersion != null && VersionNumber.LessThan(version, loadin.MinimumConsoleVersion, true) == true)
               {
                  throw new ConsoleException(String.Format("The current console version ({0}) is less than the minimum required console version ({1}) for product: {2}.", version.ToString(), loadin.MinimumConsoleVersion.ToString(), loadin.DisplayName));
               }

               if (loadin.MaximumConsoleVersion != null && VersionNumber.GreaterThan(version, loadin.MaximumConsoleVersion, true) == true)
               {
                  throw new ConsoleException(String.Format("The current console version ({0}) is greater than the maximum allowed console version ({1}) for product: {2}.", version.ToString(), loadin.MaximumConsoleVersion.ToString(), loadin.DisplayName));
               }

            }
            catch (ConsoleException loadinException)
            {
               Tracer.Error(loadinException);
               // remove failed loadins from list
               removeList.Add(loadin);
            }
            catch (Exception exception)
            {
               // remove failed loadins from list
               if (exception.InnerException == null || exception.InnerException.Message == null)
               {
                  Tracer.Error("Failed to load the loadin in the following dll: " + loadin.LoadinDllPath, exception);
               }
               else
               {
                  Tracer.Error("Failed to load the loadin in the following dll: " + loadin.LoadinDllPath, exception);
               }

               removeList.Add(loadin);
            }
         }

         Tracer.Trace("Finished creating loadins");

         // removing failed loadins
         foreach (LoadinInfo loadin in removeList)
         {
            this.LoadinInfo.Remove(loadin);
            this.Loadins.RemoveAll(created => created.ProductInfo.ProductId == loadin.ProductId);
         }

         // sort the loadins alphabetically so the core loadin goes first
         SortLoadins();
      }

      /// <summary>
      /// prepare loadin information 
      /// </summary>
      protected virtual void PrepareLoadinInfo()
      {
         this.LoadinInfo = LoadinInfoManager.PrepareLoadins(this.CoreConsole, false);
      }

      /// <summary>
      /// sort the loadin collection so the core loadin goes first
      /// </summary>
      private void SortLoadins()
      {
         if (this.LoadinInfo.Count > 0)
         {
            this.LoadinInfo = this.LoadinInfo.OrderBy(loadinInfo => loadinInfo.DisplayName).ToList();
            int coreLoadinLocation = this.LoadinInfo.FindIndex(info => info.IsCoreLoadin);
            if (coreLoadinLocation >= 0)
            {
               LoadinInfo loadinInfo = this.LoadinInfo[coreLoadinLocation];
               this.LoadinInfo.RemoveAt(coreLoadinLocation);
               this.LoadinInfo.Insert(0, loadinInfo);
            }
         }

         if (this.Loadins.Count > 0)
         {
            this.Loadins = Loadins.OrderBy(loadin => loadin.ProductInfo.DisplayName).ToList();
            int coreLoadinLocation = this.Loadins.IndexOf(this.CoreLoadin);
            if (coreLoadinLocation >= 0)
            {
               this.Loadins.RemoveAt(coreLoadinLocation);
               this.Loadins.Insert(0, this.CoreLoadin);
            }
         }
      }

      /// <summary>
      /// called to create a single loadin and add it to the loadin system
      /// </summary>
      /// <param name="loadin"></param>
      /// <param name="culture"></param>
      protected virtual Loadin CreateAndAddLoadin(LoadinInfo loadin, CultureInfo culture, bool allowUI)
      {
         Tracer.Trace(String.Format("Creating instance of Loadin from: {0}", loadin.LoadinDllPath));

         Loadin newLoadin = loadin.CreateLoadinObject(culture, allowUI);

         if (loadin.IsCoreLoadin == true)
         {
            this.CoreLoadin = newLoadin;
         }

         this.Loadins.Add(newLoadin);
         return newLoadin;
      }

      /// <summary>
      /// shut down loadin in the context of the thread
      /// </summary>
      /// <param name="maxDelay">maximum amount of time allowed for shutting down the loadins</param>
      private void ShutdownLoadinsThread(object maxDelay)
      {
         try
         {
            // first check there are loadins to shut down
            if (this.Loadins.Count == 0)
            {
               return;
            }

            var handles = new List<ShutdownHandler>();

            // ask for work handles
            var shutdownWaitHandles = new System.Threading.WaitHandle[this.Loadins.Count];
            var index = 0;

            // start loadins shutting down...
            foreach (Loadin loadin in this.Loadins)
            {
               // start shutting down loadin
               var handle = new ShutdownHandler(Tracer, (TimeSpan)maxDelay, loadin);
               handles.Add(handle);

               // add the signal
               shutdownWaitHandles[index++] = handle.FinishHandle;
            }

            // wait for all of them
            System.Threading.WaitHandle.WaitAll(shutdownWaitHandles);
         }
         catch (ThreadAbortException)
         {
            Tracer.Warning("Thread abort exception received while shutting down loadins");
         }
         catch (Exception exception)
         {
            Tracer.Error("Unhandled exception while shutting down loadins", exception);
            throw;
         }
      }

      #endregion

      #region Support Classes

      // helper class for shutting down loadins
      class ShutdownHandler
      {
         public AutoResetEvent FinishHandle { get; private set; }
         private Thread ShutdownThread { get; set; }
         private Loadin TargetLoadin { get; set; }
         private Tracing Tracer { get; set; }
         private TimeSpan MaxWait { get; set; }
         private Timer AbortShutdownTimer { get; set; }

         private object SyncLock
         {
            get { return Tracer; }
         }

         public ShutdownHandler(Tracing tracer, TimeSpan maxWait, Loadin target)
         {
            Tracer = tracer;
            MaxWait = maxWait;
            TargetLoadin = target;

            // start timer for abort, set both period and due time to the max wait, this will make it a one shot
            AbortShutdownTimer = new Timer(AbortShutdownCallback, null, maxWait, maxWait);

            FinishHandle = new AutoResetEvent(false);

            // create shutdown thread
            ShutdownThread = new Thread(ShutdownLoadinThread);
            ShutdownThread.Start();
         }

         private void AbortShutdownCallback(object state)
         {
            // lock to make sure we update the shutdown thread before the foreground thread does anything with it
            lock (SyncLock)
            {
               AbortShutdownTimer.Dispose();
               AbortShutdownTimer = null;
            }

            if (ShutdownThread != null)
            {
               // abort the shutdown thread if it's still alive
               ShutdownThread.Abort();
            }
         }

         private void ShutdownLoadinThread()
         {
            try
            {
               Tracer.Trace(String.Format("Shutting down {0}", TargetLoadin.ProductInfo.DisplayName));
               TargetLoadin.Shutdown((int)MaxWait.TotalMilliseconds);

               // restore thead to null as a sign we're finished cleaning up
               this.ShutdownThread = null;
            }
            catch (System.Threading.ThreadAbortException)
            {
               Tracer.Warning("Could not finish shutting down " + TargetLoadin.ProductInfo.DisplayName + ", operation timed out after " + MaxWait.ToString());
            }
            catch (Exception exception)
            {
               Tracer.Error("Unhandled exception while shutting down " + TargetLoadin.ProductInfo.DisplayName, exception);
            }
            finally
            {
               // signal finished
               FinishHandle.Set();

               // lock to make sure we update the shutdown thread before the abort thread does anything with it
               lock (SyncLock)
               {
                  if (AbortShutdownTimer != null)
                  {
                     AbortShutdownTimer.Dispose();
                  }
               }
            }
         }

      }
      #endregion 
   }
}
