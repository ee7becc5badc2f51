/*
 * Supplies WCF service objects from a WcfServiceHost and connects each one that publishes events
 * to the factory's event handler. GetInstance reuses the host's singleton when it has one and
 * otherwise asks the host to build a new object. ReleaseInstance removes that subscription and
 * then disposes the object if it is disposable.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
namespace Obvilix.Common.ServiceInfrastructure {
   public class EventInstanceProvider : IInstanceProvider {
      private WcfObjectFactory _Factory;
      public EventInstanceProvider(WcfObjectFactory factory) {
         _Factory = factory;
      }

      #region IInstanceProvider Members
      public object GetInstance(InstanceContext instanceContext, Message message) {
         return GetInstance(instanceContext);
      }

      public object GetInstance(InstanceContext instanceContext) {
         // Any other host type is rejected with InvalidOperationException, because only
         // WcfServiceHost offers Singleton and MakeInstance.
         WcfServiceHost host = instanceContext.Host as WcfServiceHost;
         if (host == null) {
            throw new InvalidOperationException("Unkown service host type: " + instanceContext.Host.GetType());
         }
         object instance;
         if (host.Singleton != null) {
            instance = host.Singleton;
         }
         else {
            instance = host.MakeInstance();
         }
         if (instance is IEventPublisher) {
            ((IEventPublisher)instance).OnEvent += new Action<object, PublishedEventArgs>(_Factory.HandleServiceEvent);
         }
         return instance;
      }

      public void ReleaseInstance(InstanceContext instanceContext, object instance) {
         // Detaching first means a released object no longer raises events into the factory.
         if (instance is IEventPublisher) {
            ((IEventPublisher)instance).OnEvent -= _Factory.HandleServiceEvent;
         }
         if (instance is IDisposable) {
            ((IDisposable)instance).Dispose();
         }
      }
      #endregion
   }
}
