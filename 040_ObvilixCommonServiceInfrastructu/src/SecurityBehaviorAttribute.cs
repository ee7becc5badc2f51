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
            // The inner behavior is created from the ServiceHost passed to the first
            // IServiceBehavior call; another host type gives InvalidCastException.
        }

        private SecurityBehavior GetSecurityBehavior(ServiceHostBase serviceHostBase)
        {
            if (this.securityBehavior == null)
            {
                this.securityBehavior = new SecurityBehavior((ServiceHost)serviceHostBase);
            }

            return this.securityBehavior;
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostbase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
            this.GetSecurityBehavior(serviceHostbase).AddBindingParameters(description, serviceHostbase, endpoints, parameters);
        }

        void IServiceBehavior.Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            this.GetSecurityBehavior(serviceHostBase).Validate(description, serviceHostBase);
        }

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
