namespace Obvilix.Common.ServiceInfrastructure
{
    using System;
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Provide methods for ServiceBehavior Attribute used for Session ANd InstanceManagement
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SecurityBehaviorAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// All IServiceBehavior calls go to this inner behavior; applicationName is kept but not
        /// read here.
        /// </summary>
        private SecurityBehavior securityBehavior;
        private string applicationName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityBehaviorAttribute"/> class.
        /// Constructor
        /// </summary>
        public SecurityBehaviorAttribute()
        {
            // Needs a current OperationContext whose Host is a ServiceHost. Without one, this
            // throws NullReferenceException, and another host type gives InvalidCastException.
            this.securityBehavior = new SecurityBehavior((ServiceHost)OperationContext.Current.Host);
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostbase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
            this.securityBehavior.AddBindingParameters(description, serviceHostbase, endpoints, parameters);
        }

        void IServiceBehavior.Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            this.securityBehavior.Validate(description, serviceHostBase);
        }

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
