// Stand-in for the Obvilix workstation agent, another program that is not part of this code.
// It hosts, on 127.0.0.1, the agent endpoints the core server calls, with the bindings of the
// server's own communication factories: the open status endpoint, the session-key negotiation
// (RouterSecurity) and the secure and unsecure routers that carry the agent contracts. Like the
// agent, it obeys only requests signed by its core server, whose public certificate it is given.
// Contracts are added by listing them in IAgentServices and implementing them in AgentServices.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Obvilix.Console.Common;
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.MessageHeaders;
using Obvilix.CoreCommon.WindowsServices;
using Obvilix.CoreWorkstation;
using Obvilix.CoreWorkstation.Hosting;
using Obvilix.CoreWorkstation.MessageInfo;

namespace Obvilix.Stubs.AgentHost
{
	/// <summary>
	/// The agent's endpoints on 127.0.0.1:port, served by one AgentServices instance.
	/// </summary>
	public class AgentHost : IDisposable
	{
		ServiceHost m_Host;
		IPCServiceContext m_Security;

		public int Port { get; private set; }
		public ObvilixCertificate CoreCertificate { get; private set; }
		public AgentServices Services { get; private set; }

		public AgentHost(int port, X509Certificate2 coreCertificate)
		{
			Port = port;
			CoreCertificate = new ObvilixCertificate(new X509Certificate2(coreCertificate.RawData));
		}

		public void Start()
		{
			// The agent's own services (here only the security service holding the core's key)
			// live on the workstation platform.
			CorePlatform.Initialize(new AgentPlatformFactory());
			m_Security = CorePlatform.RegisterService(new SecurityService(CoreCertificate));

			var settings = new CommunicationFactorySettings();
			Services = new AgentServices(settings);
			m_Host = new ServiceHost(Services);
			AddEndpoint(new OpenEndpointCommunicationFactory(), typeof(IWorkstationStatus), WorkstationClientFactory.StatusServiceName, null);
			AddEndpoint(new NegotiateCommunicationFactory(settings), typeof(IRouterSecurityContract), WorkstationClientFactory.RouterSecurityServiceName, new CoreSignatureBehaviour(settings.MaxReceivedMessageSize));
			AddEndpoint(new SecureCommunicationFactory(settings, Services.GetSessionKey), typeof(IAgentServices), WorkstationClientFactory.RouterServiceName, new CoreSignatureBehaviour(settings.MaxReceivedMessageSize));
			AddEndpoint(new UnsecureCommunicationFactory(settings), typeof(IAgentServices), WorkstationClientFactory.RouterServiceName, new ActionSignatureMessageInspectorBehaviour(CoreCertificate));
			m_Host.Open();
		}

		void AddEndpoint(CommunicationFactory factory, Type contract, string serviceName, IEndpointBehavior signatureCheck)
		{
			Binding binding = factory.CreateBinding();
			string address = factory.GetEndpointAddress(binding, "127.0.0.1", Port, serviceName);
			ServiceEndpoint endpoint = m_Host.AddServiceEndpoint(contract, binding, address);
			if (signatureCheck != null)
			{
				endpoint.Behaviors.Add(signatureCheck);
			}
		}

		public void Dispose()
		{
			if (m_Host != null)
			{
				m_Host.Close();
				m_Host = null;
				CorePlatform.UnregisterService(m_Security);
				CorePlatform.Shutdown();
			}
		}

		static void Main(string[] args)
		{
			if (args.Length != 2)
			{
				System.Console.WriteLine("usage: AgentHost <port> <core server certificate file>");
				return;
			}
			using (var host = new AgentHost(int.Parse(args[0]), new X509Certificate2(args[1])))
			{
				host.Start();
				System.Console.WriteLine("Agent stand-in listening on 127.0.0.1:{0}; press Enter to stop", host.Port);
				System.Console.ReadLine();
			}
		}
	}

	/// <summary>
	/// Checks the core's signature on each request: ServerMessageDispatchInspector captures the
	/// ServerSignature header, and the request is refused unless the platform finds it signed by the core.
	/// </summary>
	class CoreSignatureBehaviour : IEndpointBehavior, IDispatchMessageInspector
	{
		int m_MaxMessageSize;

		public CoreSignatureBehaviour(int maxMessageSize)
		{
			m_MaxMessageSize = maxMessageSize;
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ServerMessageDispatchInspector(m_MaxMessageSize));
			endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
		}

		public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
		{
			if (!CorePlatform.GetMessageInfo().HasCoreServerOrigin())
			{
				throw new System.Security.SecurityException("Request is not signed by the core server");
			}
			return null;
		}

		public void BeforeSendReply(ref Message reply, object correlationState)
		{
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}

	/// <summary>
	/// What the agent program hands the workstation platform: tracers and the local service settings.
	/// </summary>
	class AgentPlatformFactory : CorePlatformFactory
	{
		public override CoreTracer CreateTracer(string name)
		{
			return new Tracing("AgentHost", name);
		}

		public override CoreTracer CreateTracer(string module, string name)
		{
			return new Tracing(module, name);
		}

		public override WcfServiceConfig CreateServiceConfiguration()
		{
			return new WcfServiceConfig();
		}
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	class SecurityService : ISecurityService
	{
		public ObvilixCertificate CorePublicKey { get; private set; }

		public SecurityService(ObvilixCertificate corePublicKey)
		{
			CorePublicKey = corePublicKey;
		}
	}
}
