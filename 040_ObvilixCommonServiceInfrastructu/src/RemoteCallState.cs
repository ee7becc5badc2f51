/*
 * Manages client channels for one named service. A ChannelFactory is built lazily from the
 * WcfObjectFactory under a lock and reused, each GetChannel creates a fresh channel from it, and
 * CloseChannel shuts a channel down with a two-second graceful close that falls back to Abort.
 * Disposing closes the factory through the same path.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
   public class RemoteCallState<I> : IRemoteCallState<I>, IDisposable {

      private ChannelFactory<I> Factory { get; set; }
      public WcfObjectFactory ServiceFactory { get; private set; }
      public Tracing Tracer { get; private set; }
      public string ServiceName { get; private set; }
      protected object _SyncObject;

      public RemoteCallState(WcfObjectFactory wcfServiceFactory, string serviceName) {
         Tracer = new Tracing("CoreClient", serviceName);
         _SyncObject = new Object();
         ServiceFactory = wcfServiceFactory;
         ServiceName = serviceName;
      }
      /// <summary>
      /// Shares the source's lock object but not its factory, so the new state builds its own
      /// factory on first use.
      /// </summary>
      protected RemoteCallState(RemoteCallState<I> state) {
         _SyncObject = state._SyncObject;
         Tracer = state.Tracer;
         ServiceFactory = state.ServiceFactory;
         ServiceName = state.ServiceName;
      }
      ~RemoteCallState() {
         Dispose(false);
      }
      public void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      /// <summary>
      /// On the finalizer path, with isDisposing false, only the trace runs and the factory is left
      /// alone.
      /// </summary>
      private void Dispose(bool isDisposing) {
         Tracer.Trace("Disposing: " + ServiceName);
         if (isDisposing && Factory != null) {
            Tracer.Trace(ServiceName + ": Shutting down object factory");
            CloseChannel(Factory);
            Factory = null;
         }
      }

      protected virtual ChannelFactory<I> MakeChannelFactory() {
         return ServiceFactory.GetOneWayClientFactory<I>(ServiceName);
      }
      private ChannelFactory<I> GetChannelFactory() {
         lock (_SyncObject) {
            // The lock prevents two threads from each building a factory; channels are then
            // created outside it.
            if (Factory == null) {
               Factory = MakeChannelFactory();
            }
         }
         return Factory;
      }

      public virtual I GetChannel() {
         ChannelFactory<I> factory = GetChannelFactory();
         return factory.CreateChannel();
      }

      public virtual void CloseChannel(ICommunicationObject communicationObject) {
         if (communicationObject == null) {
            return;
         }
         try {
            // A faulted object can't be closed, so it is aborted directly.
            if (communicationObject.State != CommunicationState.Faulted) {
               communicationObject.Close(TimeSpan.FromSeconds(2));
            }
            else {
               communicationObject.Abort();
            }
         }
         catch (TimeoutException e) {
            Tracer.Trace(string.Format(
               "{0} timed out while closing {1}",
               ServiceName,
               e.Message
            ));
            communicationObject.Abort();
         }
         catch (CommunicationException e) {
            Tracer.Trace(string.Format(
               "{0} faulted while closing {1}",
               ServiceName,
               e.Message
            ));
            communicationObject.Abort();
         }
         catch (Exception e) {
            Tracer.Error(
               string.Format("Error while closing {0}", ServiceName),
               e
            );
            communicationObject.Abort();
         }
      }
   }
}
