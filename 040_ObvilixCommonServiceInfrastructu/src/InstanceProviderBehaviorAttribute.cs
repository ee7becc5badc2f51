/*
 * Installs an EventInstanceProvider on every endpoint of a host, so service objects come from the
 * host and get event wiring. Its constructor takes a WcfObjectFactory, which is not a valid
 * attribute argument type, so it can only be created in code and added to a host's behaviors.
 * Validation and binding parameters are left untouched.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;

namespace Obvilix.Common.ServiceInfrastructure {
   public class InstanceProviderBehaviorAttribute : Attribute, IServiceBehavior {
      private WcfObjectFactory _Factory;

      public InstanceProviderBehaviorAttribute(WcfObjectFactory factory) {
         _Factory = factory;
      }

      #region IServiceBehavior Members
      public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {
         foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers) {
            // The cast assumes each dispatcher is a ChannelDispatcher; any other
            // ChannelDispatcherBase throws InvalidCastException here.
            ChannelDispatcher cd = (ChannelDispatcher)cdb;
            foreach (EndpointDispatcher ep in cd.Endpoints) {
               // Each endpoint gets its own singleton InstanceContext and provider, both built
               // over the same host and factory.
               ep.DispatchRuntime.SingletonInstanceContext = new InstanceContext(serviceHostBase);
               ep.DispatchRuntime.InstanceProvider = new EventInstanceProvider(_Factory);
            }
         }
      }
      public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) {
      }
      public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) {
      }
      #endregion
   }
}
