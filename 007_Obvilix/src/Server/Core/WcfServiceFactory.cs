/*
 * Keeps WCF named-pipe service settings in step with the server configuration. The constructor
 * copies the current values once and then subscribes the same handler to ServerServices changes,
 * so later edits overwrite the factory's throttling, size, timeout and reader-quota settings.
 * Shutdown removes that subscription.
 */
namespace Obvilix.Server.Core
{
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Console.Common;
    using System;
    using Obvilix.Server.Common;

    public class WcfServiceFactory : WcfNamedPipeObjectFactory
    {
        // ctor
        public WcfServiceFactory()
        {
            // The handler ignores both of its arguments, so passing nulls is enough to load the
            // starting values before the subscription can fire.
            this.OnServiceConfigChanged(null, null);
            ServerConfig.Subscribe(EWatchableServerProperties.ServerServices, new PropertyValueChangedHandler(this.OnServiceConfigChanged));
        }

        /// <summary>
        /// WcfServiceHost overrides this to close its services first and then calls this method.
        /// </summary>
        public virtual void Shutdown()
        {
            ServerConfig.Unsubscribe(EWatchableServerProperties.ServerServices, new PropertyValueChangedHandler(this.OnServiceConfigChanged));
        }

        /// <summary>
        /// Reads ServerConfig.Instance on each call rather than using the event args, so it takes
        /// whatever the config holds at that moment.
        /// </summary>
        private void OnServiceConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            this.IncludeExceptionDetailsInFaults = ServerConfig.Instance.ServiceConfig.IncludeExceptionDetailsInFaults;
            this.MaxConcurrentCalls = ServerConfig.Instance.ServiceConfig.MaxConcurrentCalls;
            this.MaxConcurrentInstances = ServerConfig.Instance.ServiceConfig.MaxConcurrentInstances;
            this.MaxConcurrentSessions = ServerConfig.Instance.ServiceConfig.MaxConcurrentSessions;
            this.MaxBufferSize = ServerConfig.Instance.ServiceConfig.MaxBufferSize;
            this.MaxBufferPoolSize = ServerConfig.Instance.ServiceConfig.MaxBufferPoolSize;
            this.MaxReceivedMessageSize = ServerConfig.Instance.ServiceConfig.MaxReceivedMessageSize;
            this.SendTimeout = ServerConfig.Instance.ServiceConfig.SendTimeout;
            this.ReceiveTimeout = ServerConfig.Instance.ServiceConfig.ReceiveTimeout;
            this.MaxItemsInObjectGraph = ServerConfig.Instance.ServiceConfig.MaxItemsInObjectGraph;
            this.ReaderQuotas.MaxArrayLength = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxArrayLength;
            this.ReaderQuotas.MaxBytesPerRead = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxBytesPerRead;
            this.ReaderQuotas.MaxDepth = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxDepth;
            this.ReaderQuotas.MaxNameTableCharCount = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxNameTableCharCount;
            this.ReaderQuotas.MaxStringContentLength = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxStringContentLength;
        }
    }
}
