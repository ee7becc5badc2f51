// Stand-in for the workstation agent (see AgentHost.cs): the agent operations it answers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using Obvilix.CoreCommon;
using Obvilix.CoreWorkstation;

namespace Obvilix.Stubs.AgentHost
{
	/// <summary>
	/// The agent contracts served on the routers; add a contract here and its operations to AgentServices.
	/// </summary>
	[ServiceContract(Name = "AgentServices", Namespace = "http://www.obvilix.com")]
	public partial interface IAgentServices : IProcessLauncherService
	{
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public partial class AgentServices : IWorkstationStatus, IRouterSecurityContract, IAgentServices
	{
		readonly object m_Lock = new object();
		readonly Dictionary<SecuritySessionId, SecuritySessionInfo> m_Sessions = new Dictionary<SecuritySessionId, SecuritySessionInfo>();
		readonly Dictionary<SecuritySessionId, ObvilixSymmetricKey> m_Keys = new Dictionary<SecuritySessionId, ObvilixSymmetricKey>();
		ObvilixSymmetricKey m_CurrentKey;

		CommunicationFactorySettings Settings { get; set; }

		public AgentServices(CommunicationFactorySettings settings)
		{
			Settings = settings;
		}

		/// <summary>
		/// The key of the last negotiated session, which the secure router encrypts with.
		/// </summary>
		public ObvilixSymmetricKey GetSessionKey()
		{
			return m_CurrentKey;
		}

		#region IWorkstationStatus
		public CommunicationFactorySettings GetSecureBindingParameters()
		{
			return Settings;
		}

		public CommunicationFactorySettings GetUnsecureBindingParameters()
		{
			return Settings;
		}
		#endregion

		#region IRouterSecurityContract
		public SecuritySessionId GenerateSessionKey(SecuritySessionInfo sessionInfo)
		{
			var session = new SecuritySessionId();
			var key = new ObvilixSymmetricKey();
			lock (m_Lock)
			{
				m_Sessions[session] = sessionInfo;
				m_Keys[session] = key;
				m_CurrentKey = key;
			}
			return session;
		}

		/// <summary>
		/// Hands out the session key encrypted with the core's public key, so only the core can read it.
		/// </summary>
		public ObvilixSymmetricKey RetrieveSessionKey(SecuritySessionId session)
		{
			ObvilixSymmetricKey key;
			lock (m_Lock)
			{
				if (!m_Keys.TryGetValue(session, out key))
				{
					throw new FaultException("Unknown security session");
				}
			}
			var encrypted = new ObvilixSymmetricKey(key);
			encrypted.Encrypt(SecurityServiceKey());
			return encrypted;
		}

		public bool IsValid(SecuritySessionId session)
		{
			SecuritySessionInfo info;
			lock (m_Lock)
			{
				return m_Sessions.TryGetValue(session, out info) && !info.TimeExpired;
			}
		}

		static ObvilixCertificate SecurityServiceKey()
		{
			ObvilixCertificate key = null;
			CorePlatform.Using<ISecurityService>(security => key = security.CorePublicKey);
			return key;
		}
		#endregion

		#region IProcessLauncherService
		// The stand-in starts the file as the user it runs under; the credentials are not checked.
		public int CreateProcessAsync(string userName, string userPassword, string filePath, string commandLineOptions)
		{
			return Launch(filePath, commandLineOptions, false);
		}

		public int CreateProcessSync(string userName, string userPassword, string filePath, string commandLineOptions)
		{
			return Launch(filePath, commandLineOptions, true);
		}

		static int Launch(string filePath, string commandLineOptions, bool wait)
		{
			try
			{
				using (Process process = Process.Start(new ProcessStartInfo(filePath, commandLineOptions ?? string.Empty) { UseShellExecute = false }))
				{
					if (wait)
					{
						process.WaitForExit();
					}
				}
				return (int)ELaunchProcessResult.Success;
			}
			catch (Win32Exception)
			{
				return (int)ELaunchProcessResult.CreateProcessError;
			}
		}
		#endregion
	}
}
