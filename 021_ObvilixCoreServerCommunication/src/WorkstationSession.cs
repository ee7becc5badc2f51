/*
 * Holds one server-side connection to a workstation and routes service calls over its candidate
 * addresses. ValidateSession runs first: it fetches the secure and unsecure binding settings over
 * an open endpoint if either is missing. It then negotiates a session key through the router when
 * there is no session or the session has expired. Calls go through ForEachAddress, which tries
 * addresses in order until one succeeds and records that address as the best one. Results are
 * written back as the workstation's online/offline status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Obvilix.CoreCommon;
using Obvilix.CoreCommon.WindowsServices;
using Obvilix.CoreWorkstation;
using Obvilix.Console.Common;
using Obvilix.Core;
using Obvilix.Server.Common;
using Obvilix.Server.SoapComm;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Core.SDK.Workstation;

namespace Obvilix.CoreServer.Communication
{
	internal class WorkstationSession : Disposable
	{
		static Tracing _Tracer = new Tracing ("CoreServer", "Communication");

		private Tracing Tracer { get { return _Tracer; } }

		private ICoreBase Core { get; set; }
		private WorkstationId Workstation { get; set; }
		private ConnectionInfo ConnectionInfo { get; set; }
		SecuritySessionInfo Info { get; set; }
		ObvilixSymmetricKey Key { get; set; }
		WorkstationClientFactory ChannelFactory { get; set; }
		BestAddressColumnManager AddressColumn { get; set; }
		/// <summary>
		/// Null means there is no negotiated session; NegotiateSession sets it and clears it on
		/// failure, and ValidateSession checks it before every channel use.
		/// </summary>
		public SecuritySessionId SecureSessionId { get; private set; }
		/// <summary>
		/// Both settings are filled by RetrieveCommunicationSettings and reset to null together on
		/// failure, which makes ValidateSession fetch them again.
		/// </summary>
		public CommunicationFactorySettings SecureSettings { get; private set; }
		public CommunicationFactorySettings UnsecureSettings { get; private set; }
		public WorkstationSession(ObvilixCertificate certificate, WorkstationId workstation, ConnectionInfo connectionInfo, ICoreBase core)
		{
			Info = new SecuritySessionInfo();
			Workstation = workstation;
			ConnectionInfo = connectionInfo;
			Core = core;
			AddressColumn = new BestAddressColumnManager(core);
			ChannelFactory = new WorkstationClientFactory(certificate, workstation, connectionInfo);
		}

		protected override void ManagedDispose()
		{
			ChannelFactory.Dispose();
			base.ManagedDispose();
		}

		/// <summary>
		/// Drops IPv6 addresses from both lists, then reports a change only when some new address
		/// is not in the current list. Example: current {A,B,C} and new {B,C} give an intersection
		/// of 2, equal to the count of 2, so the result is false; new {B,D} gives 1 against 2, so
		/// true.
		/// </summary>
		public bool HasAddressChanged(ConnectionInfo info)
		{
			var currentAddressList = FilterIpv6Addresses(ConnectionInfo.IPs.Select(ip => ip.ToString()));
			var newAddressList = FilterIpv6Addresses(info.IPs.Select(ip => ip.ToString()));

			// if our address list is a superset of this new list, we haven't changed (avoid making unnessrary discovery calls)
			return currentAddressList.Intersect(newAddressList).Count() != newAddressList.Count();
		}

		/// <summary>
		/// The key is passed as the GetSymmetricKey delegate, so the factory reads whatever key is
		/// current when it uses it. The later UseChannel call validates again, which does nothing
		/// more once settings and session are present.
		/// </summary>
		public void UseSecureChannel<TService>(Action<CommunicationFactory, string, TService> action)
		{
			try
			{
				ValidateSession();
			}
			catch (EndpointNotFoundException)
			{
				// Update status to offline if EndpointNotFound when using the workstationCrypto endpoint when we attempt to negotiate a session key to validate the session.
				UpdateWorkstation(Workstation, StatusColumnValues.Offline);
				throw;
			}
			var factory = new SecureCommunicationFactory(SecureSettings, GetSymmetricKey);
			UseChannel<TService>(factory, (address, channel) => action(factory, address, channel));
		}

		/// <summary>
		/// Any CommunicationException marks the workstation offline before it is rethrown. This
		/// includes the EndpointNotFoundException that ForEachAddress throws when every address
		/// fails. Other exceptions propagate without a status change.
		/// </summary>
		public void UseChannel<TService>(CommunicationFactory factory, Action<string, TService> action)
		{
			try
			{
				ValidateSession();

				ForEachAddress(address =>
					{
						UseChannel<TService>(factory, address, channel => action(address, channel));
					});
			}
			catch (CommunicationException)
			{
				UpdateWorkstation(Workstation, StatusColumnValues.Offline);
				throw;
			}

			// Online is written only after an address succeeded, and only when the last online
			// update is older than the configured timeout.
			TryUpdateWorkstation(Workstation, StatusColumnValues.Online);
		}

		/// <summary>
		/// Each negotiation starts with a fresh SecuritySessionInfo whose expiry is now plus the
		/// configured default session expiry.
		/// </summary>
		public void NegotiateSession(string address)
		{
			Info = new SecuritySessionInfo();
			Info.Expiry = DateTime.Now + ServerConfig.Instance.WorkstationCommunication.DefaultSessionExpiry;
			var factory = new NegotiateCommunicationFactory(SecureSettings);
			UseChannel<IRouterSecurityContract>(factory, address, (router) =>
			{
				try
				{
					SecureSessionId = router.GenerateSessionKey(Info);
					Key = router.RetrieveSessionKey(SecureSessionId);
					DecryptKey(Key);
				}
				catch
				{
					// Clearing both on any failure stops a half-negotiated id or an undecrypted
					// key from being reused, and makes the next ValidateSession negotiate again.
					SecureSessionId = null;
					Key = null;
					throw;
				}
			});
		}

		/// <summary>
		/// Decrypts the stored Key in place with the client factory's certificate, turning a
		/// CryptographicException into an AgentCommunicationException that carries the
		/// cannot-retrieve-symmetric-key security result.
		/// </summary>
		void DecryptKey(ObvilixSymmetricKey key)
		{
			try
			{
				Key.Decrypt(ChannelFactory.Certificate);
			}
			catch (CryptographicException)
			{
				throw new AgentCommunicationException(TaskActionResult.CreateTaskCommunicationResult(new SecurityCommunicationResult(ESecureCommunicationError.SECURE_COMMUNICATION_CANNOT_RETRIEVE_SYMMETRIC_KEY)));
			}
		}

		void NegotiateSession()
		{
			// Negotiation stops at the first address that succeeds; if none do, ForEachAddress
			// throws EndpointNotFoundException, which ValidateSession counts as a failed attempt.
			ForEachAddress(address =>
				{
					// Create a new security session info
					Tracer.Trace("In WorkstationSession.NegotiateSession(), WksName: " + ConnectionInfo.WorkstationName + ", WksId: " + Workstation + ", Address: " + address);
					NegotiateSession(address);
				});
		}

		public void RetrieveCommunicationSettings()
		{
			// use a basic http channel to connect to the workstation
			// a basic http channel doesn't require the certificate (and can't get one if it needed it)
			var factory = new OpenEndpointCommunicationFactory();

			ForEachAddress(address =>
				{
					UseChannel<IWorkstationStatus>(factory, address, channel =>
					                                                 	{
					                                                 		try
					                                                 		{
																				SecureSettings = channel.GetSecureBindingParameters();
																				UnsecureSettings = channel.GetUnsecureBindingParameters();
					                                                 			// A missing ReaderQuotas is replaced with a new
					                                                 			// XmlQuotas, so neither settings object is kept with
					                                                 			// null quotas.
					                                                 			if (SecureSettings.ReaderQuotas == null)
					                                                 			{
					                                                 				SecureSettings.ReaderQuotas = new Obvilix.CoreWorkstation.Hosting.XmlQuotas();
					                                                 			}
					                                                 			if (UnsecureSettings.ReaderQuotas == null)
					                                                 			{
					                                                 				UnsecureSettings.ReaderQuotas = new Obvilix.CoreWorkstation.Hosting.XmlQuotas();
					                                                 			}
					                                                 		}
					                                                 		catch
					                                                 		{
					                                                 			SecureSettings = null;
					                                                 			UnsecureSettings = null;
					                                                 			throw;
					                                                 		}
					                                                 	});
				});
		}

		public void UseChannel<TService>(CommunicationFactory factory, string address, Action<TService> action)
		{
			var channel = ChannelFactory.CreateClient<TService>(factory, address, ConnectionInfo.WksPortNo);

			try
			{
				Tracer.Trace(string.Format("Connecting to workstation {0} on address {1}:{2}", Workstation, address, ConnectionInfo.WksPortNo));
				action(channel);

				// Reached only if the action returned normally, so only an address that worked
				// becomes the best address that GetWorkstationAddresses puts first.
				AddressColumn.Update(Workstation, address);
			}
			finally
			{
				SafeClose(channel as ICommunicationObject);
			}
		}

		/// <summary>
		/// Returns after the first address whose action completes. An EndpointNotFoundException, or
		/// a fault whose code name contains the bad-target marker, moves on to the next address;
		/// any other exception propagates at once. An exhausted or empty list ends in
		/// EndpointNotFoundException.
		/// </summary>
		void ForEachAddress(Action<string> action)
		{
			foreach (var address in GetWorkstationAddresses(ConnectionInfo, Workstation))
			{
				try
				{
					action(address);
					// we succeeded so no need to keep trying
					return;
				}
				// don't fail the entire process if we can't view/manage a particular address
				catch (EndpointNotFoundException)
				{
					Tracer.Trace (string.Format ("Handled endpoint not found for workstation {0} on address {1}:{2}", Workstation, address, ConnectionInfo.WksPortNo));
				}
				catch (FaultException ex)
				{
					// catch and ignore any fault exceptions that are caused by an incorrect target
					// if we tried to connect to the wrong workstation we won't be able to do anything else for this address
					if (ex.Code.Name.Contains("Header.Obvilix.BadTarget"))
					{
						var message = string.Format("Caught a fault exception for workstation {0} on address {1}, will try another address", Workstation, address);
						Tracer.Trace(message, ex);
					}
					else
					{
						Tracer.Trace("Got FaultException in WorkstationSession.ForEachAddress.", ex);
						throw;
					}
				}
			}
			throw new EndpointNotFoundException(string.Format("Workstation {0} is not responding to any addresses", Workstation));
		}

		void SafeClose(ICommunicationObject communicationObject)
		{
			if (communicationObject != null)
			{
				try
				{
					// A faulted communication object cannot be closed gracefully in WCF, so it is
					// aborted. If Close itself throws, Abort is the fallback so the object is
					// still torn down.
					if (communicationObject.State != CommunicationState.Faulted)
					{
						communicationObject.Close();
					}
					else
					{
						communicationObject.Abort();
					}
				}
				catch (Exception)
				{
					communicationObject.Abort();
				}
			}
		}

		/// <summary>
		/// There are 15 attempts, with a 3-second pause after each failed attempt but the last. A
		/// workstation that never answers therefore blocks the caller for about 42 seconds of sleep
		/// plus the attempts themselves. Only CommunicationException, which includes
		/// EndpointNotFoundException, is retried.
		/// </summary>
		void ValidateSession()
		{
			if (SecureSettings == null || UnsecureSettings == null)
			{
				RetrieveCommunicationSettings();
			}

			if (SecureSessionId == null || Info.TimeExpired)
			{
				SecureSessionId = null;
				var retryAttempts = 15;
				var timeBetweenAttempts = 3000; // 3 seconds
				var attempts = 0;
				do
				{
					try
					{
						++attempts;
						NegotiateSession();
						break;
					}
					catch (CommunicationException ex)
					{
						Tracer.Warning("***### CommunicationException in WorkstationSession.ValidateSession() while NegotiateSession, WksName: " + ConnectionInfo.WorkstationName + ", WksId: " + Workstation + ", Attempt: " + attempts, ex);
						if (attempts >= retryAttempts)
							throw;

						// Wait some time before retrying
						Thread.Sleep(timeBetweenAttempts);
					}
				} while (attempts < retryAttempts);
			}
		}

		public IEnumerable<string> GetWorkstationAddresses(ConnectionInfo connectionInfo, WorkstationId workstation)
		{
			var addresses = new List<string>();

			// The recorded best address, if any, goes first, and Distinct below keeps the first
			// occurrence of each address, so the best address stays at the front.
			var temp = AddressColumn.Get(new List<WorkstationId>() { workstation }).FirstOrDefault();
			if (!string.IsNullOrEmpty(temp))
			{
				addresses.Add(temp);
			}

			// store the agent name so we can use it when discovering the computer
			string name = !String.IsNullOrEmpty(connectionInfo.WorkstationName) ? connectionInfo.WorkstationName : "<no name in connectionInfo>";

			// if we are using hosts as the resolve mode put the name first
			if (ServerConfig.Instance.AddressMode == Obvilix.Common.Services.EAddressMode.Hostname)
			{
				addresses.Add(name);
				addresses.AddRange(connectionInfo.IPs.Select(ip => ip.ToString()));
			}
			else
			{
				// Example: best address A, IPs A and B, and name N give A, B, N after duplicates
				// are removed; in Hostname mode the same input gives A, N, B.
				addresses.AddRange(connectionInfo.IPs.Select(ip => ip.ToString()));
				addresses.Add(name);
			}

			// remove dups and unsupported addresses, transform back to a list to avoid reevaluating multiple time
			addresses = FilterIpv6Addresses(addresses).Distinct().ToList();

			return addresses;
		}
		/// <summary>
		/// Only strings that parse as IPv6 literals are dropped, each with a trace; host names and
		/// IPv4 addresses pass through in their original order.
		/// </summary>
		IEnumerable<string> FilterIpv6Addresses(IEnumerable<string> addresses)
		{
			var filtered = new List<string>();
			foreach (var address in addresses)
			{
				IPAddress ip;
				if (IPAddress.TryParse(address, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
				{
					Tracer.Trace(String.Format("Removing unsupported IPv6 address {0}", address));
					continue;
				}

				filtered.Add(address);
			}
			return filtered;
		}

		ObvilixSymmetricKey GetSymmetricKey()
		{
			if (Key == null)
			{
				return null;
			}
			return Key;
		}

		private void TryUpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
		{
			var statusItemId = WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime;

			// A workstation with no recorded time gets DateTime.MinValue, so its first successful
			// call always triggers the update. Example: with a 5-minute timeout and a last update
			// 3 minutes ago, nothing is written.
			var lastUpdateTime = Core.AdvancedWorkstationStatus.GetStatus(new[] { workstation }, new[] { statusItemId }).SafeGet(workstation, statusItemId, DateTime.MinValue);

			var now = DateTime.Now;

			var updateOnlineTimeout = ServerConfig.Instance.TaskProcessor.UpdateWorkstationOnlineTimeout;

			if ((now - lastUpdateTime) > updateOnlineTimeout)
			{
				UpdateWorkstation(workstation, value);
			}
		}

		private void UpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
		{
			var itemId = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;

			var currentStatus = Core.AdvancedWorkstationStatus.GetStatus(new[] { workstation }, new []{itemId}).SafeGet(workstation, itemId, default(StatusColumnValues));

			// No write happens when the stored online/offline value is missing or equals the enum
			// default, since the lookup then returns the default.
			if (currentStatus == default(StatusColumnValues))
				return;

			var statusItem = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Enumeration, (int)value);
			var statusItem2 = new StatusItem(WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime, StatusItemType.DateTime, DateTime.Now);
			// Status and timestamp are written together, and this timestamp is the one that
			// TryUpdateWorkstation compares against its timeout.
			var workstationStatus = new WorkstationStatus(workstation, new List<StatusItem>() { statusItem, statusItem2 });
			Core.AdvancedWorkstationStatus.Update(new[] { workstationStatus });
		}
	}
}
