/*
 * Hosts and calls IPC services through WCF. WcfProvider.RegisterService opens a ServiceHost for a
 * WcfServiceInfo, keeps it in LocalServices keyed by its IPCServiceContext, and calls OnStart when
 * the contract implements IServiceControl; UnregisterService closes the host and calls OnStop.
 * Using sends a call either straight to a locally registered instance inside a LocalServiceScope,
 * or through a cached ChannelFactory whose channel carries an IPCSource header and is closed by
 * SafeUseService. WcfMessageInfo then tells the receiving code who called, from that scope or from
 * the incoming header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using Obvilix.ConsoleSDK;
using Obvilix.Core.SDK.Server;

namespace Obvilix.CoreWorkstation
{
    class WcfMessageInfo : IPCMessageInfo
    {
        /// <summary>
        /// True only inside a LocalServiceScope, which Using opens when the target address belongs
        /// to a service registered in this process.
        /// </summary>
        public override bool IsLocal
        {
            get { return (LocalServiceScope.Current != null); }
        }
        /// <summary>
        /// Source is resolved in rising priority: anonymous by default, then the IPCSource header
        /// of the current WCF operation, then the caller of an active LocalServiceScope, which wins
        /// when both are present.
        /// </summary>
        internal WcfMessageInfo()
        {
            Source = IPCServiceInfo.Anonymous;
            if (OperationContext.Current != null)
            {
                Source = GetOperationSource();
            }
            if (LocalServiceScope.Current != null)
            {
                Source = LocalServiceScope.Current.Caller.ServiceInfo;
            }
        }
        /// <summary>
        /// False unless GetServerSignatureContext finds exactly one ServerSignatureContext and that
        /// context reports it is signed.
        /// </summary>
        public override bool HasCoreServerOrigin()
        {
            bool result = false;
            MessageInfo.ServerSignatureContext signature = GetServerSignatureContext();
            if (signature != null)
            {
                result = signature.IsSigned();
            }
            return result;
        }
        IPCServiceInfo GetOperationSource()
        {
            var headers = OperationContext.Current.IncomingMessageHeaders;
            if (headers == null)
            {
                return IPCServiceInfo.Anonymous;
            }
            // A present header is rebuilt from the message; its ServiceAddress must parse as an
            // absolute Uri, or the Uri constructor throws.
            int sourceIndex = MessageInfo.IPCMessageHeader.GetIPCSourceHeaderIndex(headers);
            if (sourceIndex != -1)
            {
                var header = new MessageInfo.IPCMessageHeader(headers.GetReaderAtHeader(sourceIndex));
                var address = new Uri(header.ServiceAddress);
                return WcfServiceInfo.Create(header.ServiceName, address);
            }
            return IPCServiceInfo.Anonymous;
        }
        MessageInfo.ServerSignatureContext GetServerSignatureContext()
        {
            MessageInfo.ServerSignatureContext result = null;
            if (OperationContext.Current != null)
            {
                // Zero or several ServerSignatureContext extensions both give null, so an
                // ambiguous signature never counts as signed.
                if (OperationContext.Current.Extensions.Count(item => (item is MessageInfo.ServerSignatureContext)) == 1)
                {
                    result = OperationContext.Current.Extensions.Find<MessageInfo.ServerSignatureContext>();
                }
            }
            return result;
        }
    }
}
namespace Obvilix.CoreWorkstation
{
    internal class WcfServiceInfo : IPCServiceInfo
    {
        public System.Type ContractType { get; private set; }
        public System.Type InstanceType { get; private set; }
        public object Instance { get; private set; }
        System.Reflection.ConstructorInfo m_Constructor;
        /// <summary>
        /// Looked up lazily on first use and cached; only a public parameterless constructor is
        /// sought.
        /// </summary>
        System.Reflection.ConstructorInfo Constructor
        {
            get
            {
                if (m_Constructor == null)
                {
                    m_Constructor = InstanceType.GetConstructor(Type.EmptyTypes);
                }
                return m_Constructor;
            }
        }
        protected WcfServiceInfo(string name, System.Uri address)
            : base(name, address)
        {
        }
        internal static WcfServiceInfo Create(string name, System.Uri address)
        {
            return new WcfServiceInfo(name, address);
        }
        /// <summary>
        /// service may be either a Type or an object. For a Type, the Type itself becomes
        /// InstanceType; otherwise its runtime type does. Instance keeps the argument as given, and
        /// GetInstance later uses it to decide whether to construct a new object. The contract,
        /// name and address are all derived from the instance type.
        /// </summary>
        internal static WcfServiceInfo Create(object service, Hosting.WcfFactory factory)
        {
            var instanceType = (service is Type) ? (Type)service : service.GetType();
            var contractType = GetServiceContract(instanceType);
            string serviceName = GetServiceName(contractType);
            var serviceAddress = GenerateAddress(instanceType, factory);

            return new WcfServiceInfo(serviceName, serviceAddress)
            {
                ContractType = contractType,
                InstanceType = instanceType,
                Instance = service
            };
        }
        /// <summary>
        /// Address precedence: an ObvilixServiceAttribute on the concrete type, then one on its
        /// contract interface, then the factory's address for the contract's service name.
        /// </summary>
        internal static System.Uri GenerateAddress(Type serviceType, Hosting.WcfFactory factory)
        {
            var service = GetServiceContract(serviceType);
            var serviceName = GetServiceName(service);

            System.Uri address;
            if (TryGetAddressFromType(factory, serviceType, out address))
            {
                return address;
            }
            if (TryGetAddressFromType(factory, service, out address))
            {
                return address;
            }

            return factory.GetServiceAddress(serviceName).Uri;
        }

        /// <summary>
        /// Only exactly one ObvilixServiceAttribute counts; none or several return false, so the
        /// caller falls back to the next source. A single attribute with a scheme other than wcf
        /// throws, and the message shows a sample address the factory builds for the name
        /// TestService.
        /// </summary>
        static bool TryGetAddressFromType(Hosting.WcfFactory factory, Type serviceType, out System.Uri address)
        {
            object[] obvilixAttributes = serviceType.GetCustomAttributes(typeof(ObvilixServiceAttribute), true);
            if (obvilixAttributes.Length == 1)
            {
                var attribute = (ObvilixServiceAttribute)obvilixAttributes[0];
                if (attribute.Address.Scheme != WcfProvider.AddressScheme)
                {
                    var defaultAddress = factory.GetServiceAddress("TestService").ToString();
                    var message = string.Format("Address for WCF service must use the WCF address scheme (ex. '{0}'). Please check the {1} attribute on type {2}", defaultAddress, typeof(ObvilixServiceAttribute), serviceType);
                    throw new InvalidOperationException(message);
                }

                address = attribute.Address;
                return true;
            }

            address = null;
            return false;
        }

        // Checks whether the service contract implements IServiceControl
        public bool HasServiceController()
        {
            // ContractType is assigned only by Create(object, WcfFactory); instances built by
            // Create(string, Uri), as for an incoming caller, leave it null.
            if (ContractType.GetInterfaces().Contains(typeof(IServiceControl)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // Creates a new instance for a service type, otherwise just returns the existing instance for
        // a service of type object.
        public object GetInstance()
        {
            // A service registered by Type gets a new object on every call through the cached
            // constructor; one registered as an object is shared by all callers.
            if (Instance is Type)
            {
                return SpawnInstance();
            }
            return Instance;
        }

        object SpawnInstance()
        {
            return Constructor.Invoke(null);
        }

        /// <summary>
        /// The first interface from GetInterfaces that carries ServiceContractAttribute is chosen;
        /// GetInterfaces does not guarantee an order, so a type with several contracts may resolve
        /// to any of them. When baseType is itself an attributed interface, it overrides that
        /// choice. With no match, an InvalidOperationException is thrown.
        /// </summary>
        static Type GetServiceContract(Type baseType)
        {
            Type contractType = null;

            // look to see if the type has a ServiceContract attribute
            foreach (Type serviceContractInterface in baseType.GetInterfaces())
            {
                object[] serviceContractAttributes = serviceContractInterface.GetCustomAttributes(typeof(ServiceContractAttribute), true);
                if ((serviceContractAttributes != null) && (serviceContractAttributes.Length >= 1))
                {
                    contractType = serviceContractInterface;
                    break;
                }
            }

            if (baseType.IsInterface)
            {
                object[] serviceContractAttributes = baseType.GetCustomAttributes(typeof(ServiceContractAttribute), true);
                if ((serviceContractAttributes != null) && (serviceContractAttributes.Length >= 1))
                {
                    contractType = baseType;
                }
            }

            if (contractType == null)
            {
                throw new InvalidOperationException(String.Format("Type {0} does not implement the ServiceContractAttribute", baseType));
            }

            return contractType;
        }

        /// <summary>
        /// Uses the first non-empty Name among the ServiceContractAttributes and otherwise the
        /// type's short name: an interface IBar marked ServiceContract(Name = "Foo") gives Foo, and
        /// without Name it gives IBar.
        /// </summary>
        static string GetServiceName(Type serviceContract)
        {
            // Get the service ContractType
            object[] attributes = serviceContract.GetCustomAttributes(typeof(ServiceContractAttribute), true);
            foreach (ServiceContractAttribute attribute in attributes)
            {
                if (!String.IsNullOrEmpty(attribute.Name))
                {
                    return attribute.Name;
                }
            }

            return serviceContract.Name;  // Default service name to the type name.
        }
    }
    /// <summary>
    /// WCF implmentation of IPCProvider.  Provides access to publish and use IPCServices in the managed 
    /// space via the WCF stack.  WCF is an extensible service framework originally introduced with .NET 
    /// Framework 3.0.  This class in conjunction with Obvilix.CoreWorkstation.Hosting
    /// provides for much simpler use of WCF.
    /// </summary>
    public class WcfProvider : IPCProvider
    {
        /// <summary>
        /// Service types must be decorated with a ObvilixServiceAttribute that has an address
        /// scheme of "wcf://".  This readonly property allows that scheme to be referenced from 
        /// other classes.
        /// </summary>
        public static string AddressScheme
        {
            get { return "wcf"; }
        }
        CoreTracer Tracer { get; set; }

        /// <summary>
        /// One entry per registered service; RegisterService rejects a second context that the
        /// dictionary already treats as equal.
        /// </summary>
        Dictionary<IPCServiceContext, ServiceHost> LocalServices { get; set; }
        /// <summary>
        /// Channel factories keyed by address text plus '#' plus the contract's short type name,
        /// built by GetServiceProxy and closed in ManagedDispose.
        /// </summary>
        Dictionary<string, ChannelFactory> RemoteServices { get; set; }
        Hosting.WcfFactory WcfFactory { get; set; }

        public WcfProvider(CorePlatformFactory factory, Hosting.WcfServiceConfig configuration)
        {
            Tracer = factory.CreateTracer("WcfIpcProvider");
            LocalServices = new Dictionary<IPCServiceContext, ServiceHost>();
            RemoteServices = new Dictionary<string, ChannelFactory>();
            WcfFactory = new Hosting.WcfFactory(configuration);
        }

        protected override void ManagedDispose()
        {
            // Iterates a copy of the keys because UnregisterService removes entries, and changing
            // a Dictionary during enumeration throws.
            foreach (IPCServiceContext context in LocalServices.Keys.ToList())
            {
                UnregisterService(context);
            }
            LocalServices.Clear();
            foreach (ChannelFactory proxy in RemoteServices.Values)
            {
                proxy.SafeClose(Tracer);
            }
            RemoteServices.Clear();
            base.ManagedDispose();
        }

        public override bool HasMessageInfo
        {
            // Mirrors the two sources WcfMessageInfo reads the caller from.
            get { return ((OperationContext.Current != null) || (LocalServiceScope.Current != null)); }
        }

        public override IPCMessageInfo GetMessageInfo()
        {
            return new WcfMessageInfo();
        }

        public override IPCServiceInfo CreateServiceInfo(object service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            return WcfServiceInfo.Create(service, WcfFactory);
        }

        public override bool CanGenerateAddress(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // GetInterfaces on an interface does not list that interface itself, so it is added
            // explicitly; a class matches only through the interfaces it implements.
            var allTypes = serviceType.GetInterfaces().ToList();
            if (serviceType.IsInterface)
            {
                allTypes.Add(serviceType);
            }
            foreach (var type in allTypes)
            {
                if (type.Equals(typeof(IObvilixProduct)) || type.Equals(typeof(IObvilixWorkstationService)) || type.Equals(typeof(IServiceControl)))
                {
                    return true;
                }
            }

            return false;
        }

        public override Uri GetAddress(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            return WcfServiceInfo.GenerateAddress(serviceType, WcfFactory);
        }

        public override bool CanUseAddress(Uri address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // Only the scheme is compared, so any wcf address is accepted regardless of host or
            // path.
            return (address.Scheme == AddressScheme);
        }

        public override void Using<TService>(IPCServiceContext context, Uri address, Action<TService> lambda)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            if (lambda == null)
            {
                throw new ArgumentNullException("lambda");
            }

            // FindService matches the address against registered services with Uri equality; a hit
            // means the call can bypass WCF.
            IPCServiceContext localContext = FindService(address);
            if (localContext == null)
            {
                TService proxy = GetServiceProxy<TService>(address);

                // Ensure there is an Operation Context to put our custom headers into                
                using (new OperationContextScope((IContextChannel)proxy))
                {
                    // Add the IPC Message Source header to indicate the source service instance
                    var sourceHeader = new MessageInfo.IPCMessageHeader(context);
                    // Placed in the scope's outgoing headers so that
                    // IpcMessageInspector.AddSourceHeader finds an IPCSource header already
                    // present and does not add its own.
                    OperationContext.Current.OutgoingMessageHeaders.Add(sourceHeader);
                    using (new LocalUsingScope(context))
                    {
                        SafeUseService<TService>(proxy, lambda);
                    }
                }
            }
            else
            {
                // The local path calls the instance directly: no channel, no IPCSource header and
                // no exception translation. The scope lets WcfMessageInfo report context as the
                // caller.
                using (new LocalServiceScope(localContext, context))
                {
                    var service = (TService)((WcfServiceInfo)localContext.ServiceInfo).GetInstance();
                    lambda.Invoke(service);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:ModifyExceptionCatchToHandleChecked", Justification = "WCF nested exceptions")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Service Proxy is cleaned up in SafeUseService")]
        public override IPCServiceContext RegisterService(IPCServiceInfo serviceInfo)
        {
            if (serviceInfo == null)
            {
                throw new ArgumentNullException("serviceInfo");
            }
            if (!(serviceInfo is WcfServiceInfo))
            {
                throw new InvalidOperationException("IPCServiceInfo is wrong type, expected WcfServiceInfo, actually got " + serviceInfo.GetType());
            }
            if (serviceInfo.Address.Scheme != AddressScheme)
            {
                throw new InvalidOperationException(String.Format("Invalid address scheme {0}, expected {1}", serviceInfo.Address.Scheme, AddressScheme));
            }

            var context = new IPCServiceContext(serviceInfo);
            if (LocalServices.ContainsKey(context))
            {
                throw new InvalidOperationException(String.Format("A service with the same name ({0}) is already registered", serviceInfo.Name));
            }

            // If CreateServiceHost throws, nothing has been stored yet, so a failed registration
            // leaves LocalServices unchanged.
            var serviceHost = WcfFactory.CreateServiceHost((WcfServiceInfo)serviceInfo, context);

            // Stored before InitializeService, so the service is already listed, and reachable by
            // FindService, when OnStart is invoked through CorePlatform.Using.
            LocalServices[context] = serviceHost;
            InitializeService((WcfServiceInfo)serviceInfo);

            return context;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:ModifyExceptionCatchToHandleChecked", Justification = "WCF nested exceptions")]
        public override bool UnregisterService(IPCServiceContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (!(context.ServiceInfo is WcfServiceInfo))
            {
                throw new InvalidOperationException("context must be a WCF Service context");
            }

            ServiceHost serviceHost;
            // An unknown context returns false. A known one has its host closed, then OnStop
            // called, then its entry removed.
            if (LocalServices.TryGetValue(context, out serviceHost))
            {
                serviceHost.SafeClose(Tracer);
                ShutdownService((WcfServiceInfo)context.ServiceInfo);
                LocalServices.Remove(context);
                return true;
            }

            return false;
        }

        /// <summary>
        /// IServiceControl is reached by address with the default context, so OnStart and OnStop go
        /// through CorePlatform.Using like any other call.
        /// </summary>
        void InitializeService(WcfServiceInfo service)
        {
            if (service.HasServiceController())
            {
                CorePlatform.Using<IServiceControl>(IPCServiceContext.Default, service.Address, (control) =>
                {
                    control.OnStart();
                });
            }
        }

        void ShutdownService(WcfServiceInfo service)
        {
            if (service.HasServiceController())
            {
                CorePlatform.Using<IServiceControl>(IPCServiceContext.Default, service.Address, (control) =>
                {
                    control.OnStop();
                });
            }
        }

        IPCServiceContext FindService(Uri address)
        {
            foreach (var context in LocalServices.Keys)
            {
                if (context.ServiceInfo.Address == address)
                {
                    return context;
                }
            }

            return null;
        }

        /// <summary>
        /// One ChannelFactory is cached per address and contract name and reused, while each call
        /// gets a new channel. For T named IFoo, the key is the address text followed by #IFoo.
        /// </summary>
        T GetServiceProxy<T>(Uri address)
        {
            string serviceName = typeof(T).Name;

            string cacheKey = address + "#" + serviceName;

            ChannelFactory<T> factory;

            ChannelFactory proxy;
            if (RemoteServices.TryGetValue(cacheKey, out proxy))
            {
                factory = (ChannelFactory<T>)proxy;
            }
            else
            {
                factory = WcfFactory.CreateChannelFactory<T>(address);
                RemoteServices[cacheKey] = factory;
            }

            return factory.CreateChannel();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:ModifyExceptionCatchToHandleChecked", Justification = "Single top-level operation wrapper for WCF service, convert to CoreException")]
        private void SafeUseService<T>(T service, Action<T> lambda)
        {
            // Clause order matters: FaultException<IPCServiceContextRequiredException> derives
            // from CommunicationException and must be caught before it, and TimeoutException is
            // handled separately. Timeouts and other communication errors become
            // IPCCommunicationException, while a context-required fault is rethrown as its detail
            // type. The finally block closes the channel whether the call succeeded or failed.
            try
            {
                lambda(service);
            }
            catch (TimeoutException ex)
            {
                // turn into CoreException
                throw new IPCCommunicationException("Timeout error during IPC", ex);
            }
            catch (FaultException<IPCServiceContextRequiredException> fault)
            {
                // The fault detail's message is kept, and the fault becomes the inner exception.
                throw new IPCServiceContextRequiredException(fault.Detail.Message, fault);
            }
            catch (CommunicationException ex)
            {
                // turn into CoreException
                throw new IPCCommunicationException("Communication error during IPC", ex);
            }
            finally
            {
                object serviceAsObject = (Object)service;
                ((ICommunicationObject)serviceAsObject).SafeClose(Tracer);
            }
        }
    }
} // Obvilix.CoreWorkstation
