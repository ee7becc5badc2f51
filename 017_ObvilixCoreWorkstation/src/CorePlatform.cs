using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using Obvilix.Console.Common;


namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class provides a construct that can be the target of an IPC using block
    /// </summary>
    public class CorePlatform
    {

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        static CorePlatform m_Instance;
        CorePlatformFactory m_Platform;
        internal static CorePlatform Instance
        {
            get { return m_Instance; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="CorePlatform"/> class.
        /// </summary>
        /// <param name="platform">The platform.</param>
        /// <param name="managers">The managers.</param>
        CorePlatform(CorePlatformFactory platform, IEnumerable<IPCProvider> managers)
        {
            m_Platform = platform;
            Managers = new List<IPCProvider>();
            foreach (IPCProvider provider in managers)
            {
                Managers.Add(provider);
            }
        }

        /// <summary>
        /// Gets the managers.
        /// </summary>
        /// <value>The managers.</value>
        List<IPCProvider> Managers { get; set; }

        /// <summary>
        /// Initializes the specified factory.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static void Initialize(CorePlatformFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            Shutdown();
            IEnumerable<IPCProvider> providers = factory.CreateProviders();
            m_Instance = new CorePlatform(factory, providers);
        }

        /// <summary>
        /// Shutdowns this instance.
        /// </summary>
        public static void Shutdown()
        {
            if (m_Instance != null)
            {
                foreach (IPCProvider provider in Instance.Managers)
                {
                    provider.Dispose();
                }
                m_Instance = null;
            }
        }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <value>The factory.</value>
        public static CorePlatformFactory Factory { get { return Instance.m_Platform; } }

        /// <summary>
        /// Gets the message information for the current call
        /// </summary>
        /// <returns></returns>
        public static IPCMessageInfo GetMessageInfo()
        {
            if (Instance != null)
            {
                foreach (IPCProvider provider in Instance.Managers)
                {
                    if (provider.HasMessageInfo)
                    {
                        return provider.GetMessageInfo();
                    }
                }
            }

            return new IPCMessageInfo();
        }

        /// <summary>
        /// Uses generic interface to specify an endpoint and interface of an IPCService somewhere within our system, either on the same machine or on another machine. If the service exists
        /// somewhere within the same process, we'll just hook it up by a straight object reference, if it exists in another process on
        /// the same machine, we'll hook it up by a local nettcp endpoint, or if it exists on a remote machine, we'll determine that
        /// there's no local service and create a tcp/ip endpoint socket to the encapsulated IPCService on the remote machine.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lambda">The lambda.</param>
        public static void Using<T>(Action<T> lambda)
        {
            Using<T>(IPCServiceContext.Default, lambda);
        }

        /// <summary>
        /// Using the IPCServiceContext on this side of the conversation, make the call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serviceContext">The service context.</param>
        /// <param name="lambda">The lambda.</param>
        public static void Using<T>(IPCServiceContext serviceContext, Action<T> lambda)
        {
            Uri address = GetAddress<T>();
            Instance.UseService(serviceContext, address, lambda);
        }

        /// <summary>
        /// Usings the specified IPCServiceContext at the specified address to perform some action (i.e. dispatch an event)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serviceContext">The service context.</param>
        /// <param name="address">The address.</param>
        /// <param name="lambda">The lambda.</param>
        public static void Using<T>(IPCServiceContext serviceContext, Uri address, Action<T> lambda)
        {
            Instance.UseService(serviceContext, address, lambda);
        }

        /// <summary>
        /// Creates an IPCService. If the service object is instantiated within this process, then bind to that service, 
        /// otherwise unbound.
        /// </summary>
        /// <param name="service">An instance of the service, or a service type</param>
        /// <returns>IPCService.</returns>
        public static IPCServiceInfo CreateServiceInfo(object service)
        {
            // if this is an instance of a service, use its type when enumerating our providers
            Type t = service.GetType();
            if (service is Type)
            {
                t = (Type)service;
            }

            foreach (IPCProvider provider in Instance.Managers)
            {
                if (provider.CanGenerateAddress(t))
                {
                    return provider.CreateServiceInfo(service);
                }
            }

            throw new InvalidOperationException("No address found for type: " + service.GetType());

        }

        /// <summary>
        /// Registers the service.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns>IPCServiceContext.</returns>
        public static IPCServiceContext RegisterService(object service)
        {
            return RegisterService(CreateServiceInfo(service));
        }


        /// <summary>
        /// Registers the specified service within the specified domain for clients either within this process to use this service, 
        /// within our domain, within our machine, or on the LAN.
        /// </summary>
        /// <param name="serviceInfo">The service information.</param>
        /// <returns>IPCServiceContext.</returns>
        public static IPCServiceContext RegisterService(IPCServiceInfo serviceInfo)
        {
            foreach (IPCProvider provider in Instance.Managers)
            {
                if (provider.CanUseAddress(serviceInfo.Address))
                {
                    return provider.RegisterService(serviceInfo);
                }
            }

            throw new InvalidOperationException("Invalid service information: " + serviceInfo);

        }

        /// <summary>
        /// Unregisters the service in the right domain.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static void UnregisterService(IPCServiceContext service)
        {
            foreach (IPCProvider provider in Instance.Managers)
            {
                if (provider.CanUseAddress(service.ServiceInfo.Address))
                {
                    provider.UnregisterService(service);
                    return;
                }
            }

            throw new InvalidOperationException(string.Format("Attempt to unregister service {0} that is not registered", service.ServiceInfo.Name));
        }

        /// <summary>
        /// Throws an InvalidOperationException if the CorePlatform isn't initialized.
        /// </summary>
        [Conditional("DEBUG")]
        static void EnsureInitialized()
        {
            if (m_Instance == null)
            {
                throw new InvalidOperationException("You must call CorePlatform.Initialize() first");
            }
        }

        /// <summary>
        /// Gets the address for strict services.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <returns>Uri.</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        static Uri GetAddress<T>()
        {
            Type t = typeof(T);
            foreach (IPCProvider provider in Instance.Managers)
            {
                if (provider.CanGenerateAddress(t))
                {
                    return provider.GetAddress(t);
                }
            }

            throw new InvalidOperationException("No address found for type: " + t);
        }


        void UseService<T>(IPCServiceContext context, Uri address, Action<T> lambda)
        {
            foreach (IPCProvider provider in Managers)
            {
                if (provider.CanUseAddress(address))
                {
                    provider.Using(context, address, lambda);
                    return;
                }
            }
        }


    }
}
