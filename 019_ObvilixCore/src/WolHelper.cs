/*
 * Sends Wake-on-LAN magic packets over UDP and reads the local IPv4 adapter table through the
 * Windows IP Helper API. WakeupWorkstation builds one magic packet per target adapter from its MAC
 * address. For each technique flag set in the SWolConfig, it picks destination addresses and hands
 * them to the repeating SendWolPackets, which calls the single-pass overload once per resend. Each
 * outcome is added to a running tally that decides the final code. GetTargetIpsFromAdapterInfo and
 * GetLocalNetworkAddressesFromAdapterInfo walk the same native adapter list to derive broadcast or
 * network addresses of local Ethernet adapters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Obvilix.Console.Common;

namespace Obvilix.Core
{
	public class WolHelper
	{
		/// <summary>
		/// GetAdaptersInfo writes a linked list of IP_ADAPTER_INFO records into the caller's
		/// buffer. pBufOutLen goes in as the buffer size and comes back as the required size when
		/// the buffer is too small.
		/// </summary>
		[DllImport("iphlpapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "GetAdaptersInfo")]
		public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);

		const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
		/// <summary>
		/// This return code triggers the single buffer resize and retry in both adapter walks.
		/// </summary>
		const int ERROR_BUFFER_OVERFLOW = 111;
		const int MAX_ADAPTER_NAME_LENGTH = 256;
		const int MAX_ADAPTER_ADDRESS_LENGTH = 8;

		/// <summary>
		/// Of these adapter type codes, only MIB_IF_TYPE_ETHERNET is compared against
		/// IP_ADAPTER_INFO.Type, so adapters of every other type are skipped.
		/// </summary>
		const int MIB_IF_TYPE_OTHER = 1;
		const int MIB_IF_TYPE_ETHERNET = 6;
		const int MIB_IF_TYPE_TOKENRING = 9;
		const int MIB_IF_TYPE_FDDI = 15;
		const int MIB_IF_TYPE_PPP = 23;
		const int MIB_IF_TYPE_LOOPBACK = 24;
		const int MIB_IF_TYPE_SLIP = 28;

		/// <summary>
		/// Managed mirror of the native adapter record, read with Marshal.PtrToStructure. Fields
		/// are laid out sequentially, so their order and fixed sizes must stay as they are for the
		/// offsets to line up. Next points to the following record, or is zero at the end of the
		/// list.
		/// </summary>
		public struct IP_ADAPTER_INFO
		{
			public IntPtr Next;
			public int ComboIndex;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
			public string AdapterName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
			public string AdapterDescription;
			public uint AddressLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
			public byte[] Address;
			public int Index;
			public uint Type;
			public uint DhcpEnabled;
			public IntPtr CurrentIpAddress;
			public IP_ADDR_STRING IpAddressList;
			public IP_ADDR_STRING GatewayList;
			public IP_ADDR_STRING DhcpServer;
			public bool HaveWins;
			public IP_ADDR_STRING PrimaryWinsServer;
			public IP_ADDR_STRING SecondaryWinsServer;
			public int LeaseObtained;
			public int LeaseExpires;
		};

		/// <summary>
		/// One node of a native address list, holding an address and its mask as dotted strings.
		/// Next links to the following node, or is zero after the last.
		/// </summary>
		public struct IP_ADDR_STRING
		{
			public IntPtr Next;
			public IP_ADDRESS_STRING IpAddress;
			public IP_ADDRESS_STRING Mask;
			public int Context;
		};

		public struct IP_ADDRESS_STRING
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string Address;
		};

		/// <summary>
		/// Builds the 102-byte Wake-on-LAN payload: six 0xFF bytes followed by the MAC repeated 16
		/// times. Only the first six MacBytes are copied, so the address must hold at least six
		/// bytes.
		/// </summary>
		private static byte[] CreateMagicPacket(MACAddress address)
		{
			byte[] mac = address.MacBytes;
			byte[] datagram = new byte[102];

			for (int i = 0; i < 6; i++)
				datagram[i] = 255;

			// Repetition i starts at byte i*6, so i=1 fills bytes 6..11 and i=16 fills bytes
			// 96..101, the last index of the array.
			for (int i = 1; i <= 16; ++i)
				for (int j = 0; j < 6; ++j)
					datagram[i * 6 + j] = mac[j];

			return datagram;
		}
		
		/// <summary>
		/// Sends numRepeats rounds and folds their results. The first round's result is kept, and
		/// later rounds that match it leave it unchanged. Any mismatch or partial round turns the
		/// aggregate into SomeSucceeded; for example, AllSucceeded followed by AllFailed yields
		/// SomeSucceeded. With numRepeats of zero or less, the loop never runs and invalid (-1) is
		/// returned.
		/// </summary>
		private static EWolSendSuccess SendWolPackets(byte[] magicPacket, IPAddress targetIp, int[] portNumbers, int numRepeats)
		{
			EWolSendSuccess wolSendResult = EWolSendSuccess.invalid;

			for (int iLoop = 0; iLoop < numRepeats; ++iLoop)
			{
				EWolSendSuccess result = SendWolPackets(magicPacket, targetIp, portNumbers);

				// An invalid round is logged and counted as AllFailed so it can still be merged.
				if (result == EWolSendSuccess.invalid)
				{
					new Obvilix.Console.Common.Tracing("CoreConsole", "CoreLoadin").Error("In SendWolPackets() got 'invalid' success code calling SendWolPackets");

					result = EWolSendSuccess.AllFailed;
				}

				if (iLoop == 0)
					wolSendResult = result;
				else
				{
					switch (result)
					{
						case EWolSendSuccess.SomeSucceeded:
							wolSendResult = EWolSendSuccess.SomeSucceeded;
							break;

						case EWolSendSuccess.AllSucceeded:
							// Inside the switch, continue moves to the next round of the for loop
							// and leaves the aggregate unchanged.
							if (wolSendResult == EWolSendSuccess.AllSucceeded)
								continue;

							wolSendResult = EWolSendSuccess.SomeSucceeded;
							break;

						case EWolSendSuccess.AllFailed:
							if (wolSendResult == EWolSendSuccess.AllFailed)
								continue;

							wolSendResult = EWolSendSuccess.SomeSucceeded;
							break;

						default:
							new Obvilix.Console.Common.Tracing("CoreConsole", "CoreLoadin").Error("In SendWolPackets() got enexpected EWolSendSuccess value: " + result.ToString());
							break;
					}
				}
			}

			return wolSendResult;
		}

		/// <summary>
		/// Sends the packet once to every port through a single broadcast-enabled UdpClient. A
		/// short send or any exception counts as a failure. The failure count then maps to
		/// AllSucceeded (zero failures), SomeSucceeded (fewer failures than ports) or AllFailed. An
		/// empty port array gives zero failures and therefore AllSucceeded.
		/// </summary>
		private static EWolSendSuccess SendWolPackets(byte[] magicPacket, IPAddress targetIp, int[] portNumbers)
		{
			int packetsFailed = 0;

			EWolSendSuccess wolSendResult = EWolSendSuccess.invalid;

			UdpClient client = new UdpClient();
			client.EnableBroadcast = true;
			
			foreach (int port in portNumbers)
			{
				try
				{
					// Connect on a UdpClient only sets the default destination for Send, so
					// reconnecting per port redirects the same socket.
					client.Connect(targetIp, port);

					int sendResult = client.Send(magicPacket, magicPacket.Length);

					if (sendResult != magicPacket.Length)
						++packetsFailed;
				}
				catch(Exception)
				{
					++packetsFailed;					
				}
			}

			if (packetsFailed == 0)
				wolSendResult = EWolSendSuccess.AllSucceeded;
			else
			{
				if (packetsFailed < portNumbers.Length)
					wolSendResult = EWolSendSuccess.SomeSucceeded;
				else
					wolSendResult = EWolSendSuccess.AllFailed;
			}

			return wolSendResult;
		}

		/// <summary>
		/// Tries every technique flag set in m_WolTechniquesToUse for every target adapter, adding
		/// each EWolSendSuccess value (0, 1 or 2) to wolFailureCount, so the counter sums
		/// successes. A total of zero gives failed; this covers every send failing, an empty target
		/// list and no flags set. Any exception also gives failed.
		/// </summary>
		public static WolActionFailureCode WakeupWorkstation(List<IpAdapter> targetWksAddresses, SWolConfig wolConfigParams, Obvilix.Console.Common.Tracing tracer)
		{
			WolActionFailureCode result = WolActionFailureCode.invalid;
			int wolFailureCount = 0;

			//BASIC_0 = 255.255.255.0 Broadcast * NIC card count
			//BASIC_255 = 255.255.255.255 Broadcast * NIC card count
			try
			{
				//Loop over each target IP
				foreach (IpAdapter targetIpAddr in targetWksAddresses)
				{
					// Compute magic packet
					byte[] magicPacket = CreateMagicPacket(targetIpAddr.MACAddress);

					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.Basic_0) == EWolTechnique.Basic_0))
					{
						IPAddress targetIp = IPAddress.Parse("255.255.255.0");

						EWolSendSuccess success = SendWolPackets(magicPacket, targetIp, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

						if (tracer != null)
							tracer.Trace(string.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = BASIC_0)", targetIp.ToString(), success.ToString()));

						wolFailureCount += (int)success;						
					}

					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.Basic_255) == EWolTechnique.Basic_255))
					{
						IPAddress targetIp = IPAddress.Parse("255.255.255.255");

						EWolSendSuccess success = SendWolPackets(magicPacket, targetIp, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

						if (tracer != null)
							tracer.Trace(string.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = BASIC_255)", targetIp.ToString(), success.ToString()));

						wolFailureCount += (int)success;							
					}

					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.SendToTargetIP) == EWolTechnique.SendToTargetIP))
					{
						EWolSendSuccess success = SendWolPackets(magicPacket, targetIpAddr.IPAddress, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

						//No need to log this, in this case the dest IP is the same for every packet sent
						wolFailureCount += (int)success;							
					}
					
					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.SendToIPs) == EWolTechnique.SendToIPs))
					{
						string[] targetIpAddressParts = targetIpAddr.IPAddress.ToString().Split('.');

						foreach (int replaceIp in wolConfigParams.m_WolIps)
						{
							targetIpAddressParts[3] = replaceIp.ToString();

							IPAddress targetIp = IPAddress.Parse(targetIpAddressParts[0] + "." + targetIpAddressParts[1] + "." + targetIpAddressParts[2] + "." + targetIpAddressParts[3]);

							EWolSendSuccess success = SendWolPackets(magicPacket, targetIp, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

							if (tracer != null)
								tracer.Trace(string.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = SPECIFIED IPs)", targetIp.ToString(), success.ToString()));

							wolFailureCount += (int)success;							
						}
					}

					//Try the broadcast IP of EACH network adapter on the local machine
					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.UseLocalNetmask) == EWolTechnique.UseLocalNetmask))
					{
						// The local adapter table is re-read once for every target adapter.
						List<IPAddress> addrList = GetTargetIpsFromAdapterInfo();

						foreach (IPAddress targetIp in addrList)
						{
							EWolSendSuccess success = SendWolPackets(magicPacket, targetIp, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

							if (tracer != null)
								tracer.Trace(string.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = LOCAL NETMASK)", targetIp.ToString(), success.ToString()));

							wolFailureCount += (int)success;
						}
					}
					
					if (((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.UseTargetNetmask) == EWolTechnique.UseTargetNetmask))
					{
						long ip = targetIpAddr.IPAddress.Address;
						ulong subnet = (ulong)targetIpAddr.IPMask.Address;

						long subnetIp = ip & (long)subnet;

						ulong targetMask = ~subnet;
						targetMask &= 0xFFFFFFFFUL;

						IPAddress targetIp = new IPAddress(subnetIp | (long)targetMask);

						EWolSendSuccess success = SendWolPackets(magicPacket, targetIp, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

						if (tracer != null)
							tracer.Trace(string.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = TARGET'S NETMASK)", targetIp.ToString(), success.ToString()));

						wolFailureCount += (int)success;							
					}					
				}

				if (wolFailureCount == 0)
					result = WolActionFailureCode.failed;
				else
					result = WolActionFailureCode.no_failure;
			}
			catch (Exception)
			{
				// Any exception discards the tally gathered so far.
				result = WolActionFailureCode.failed;
			}

			return result;
		}

		/// <summary>
		/// Returns one directed-broadcast address per IPv4 address on each local Ethernet adapter.
		/// The buffer starts at one record's size, grows once to the size GetAdaptersInfo reports,
		/// and is freed in finally. An exception or a non-zero error code returns whatever was
		/// collected, which may be an empty list.
		/// </summary>
		public static List<IPAddress> GetTargetIpsFromAdapterInfo()
		{
			List<IPAddress> addrList = new List<IPAddress>();

			long size = Marshal.SizeOf(typeof(WolHelper.IP_ADAPTER_INFO));

			IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(size));

			try
			{
				int error = GetAdaptersInfo(pArray, ref size);

				if (error == ERROR_BUFFER_OVERFLOW) // ERROR_BUFFER_OVERFLOW == 111
				{
					// Need more memory
					pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(size));

					// Get the adapter list again
					error = GetAdaptersInfo(pArray, ref size);
				}
				if (error == 0)
				{
					// Call Succeeded
					// Marshal the returned array as an IP_ADAPTER_INFO structure
					IntPtr pEntry = pArray;
					// Walks the adapter records by their Next pointers. Each record's address list
					// is walked the same way, and its first node is embedded in the record itself.
					do 
					{
						WolHelper.IP_ADAPTER_INFO ai = (WolHelper.IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(WolHelper.IP_ADAPTER_INFO));
						// If this is an Ethernet card
						if (ai.Type == MIB_IF_TYPE_ETHERNET)
						{
							// Get the list of all IP addresses on this card
							WolHelper.IP_ADDR_STRING adrInfo = ai.IpAddressList;
							bool hasNext;

							do 
							{
								WolHelper.IP_ADDRESS_STRING sAdd = adrInfo.IpAddress;
								WolHelper.IP_ADDRESS_STRING sMask = adrInfo.Mask;

								IPAddress ipAdd = IPAddress.Parse(sAdd.Address);
								IPAddress ipMask = IPAddress.Parse(sMask.Address);

								ulong intMask = (ulong)ipMask.Address;
								long intIP = ipAdd.Address;
								ulong ipSubnet = (ulong)~intMask;

								long intSubBroad = (intIP & (long)intMask) | (long)ipSubnet;

								intSubBroad &= 0xFFFFFFFFL;

								IPAddress ipSubnetIP = new IPAddress(intSubBroad);

								addrList.Add(ipSubnetIP);

								hasNext = adrInfo.Next != IntPtr.Zero;

								if (hasNext)
								{
									adrInfo = (WolHelper.IP_ADDR_STRING)Marshal.PtrToStructure(adrInfo.Next, typeof(WolHelper.IP_ADDR_STRING));
								}

							} while (hasNext);
						}
						pEntry = ai.Next;
					} while (pEntry != IntPtr.Zero);
				}
			}
			catch (System.Exception e)
			{
				// The message is kept only in a local, and the exception is not rethrown.
				string strError = e.Message;
			}
			finally
			{
				Marshal.FreeHGlobal(pArray);
			}

			return addrList;
		}

		/// <summary>
		/// Performs the same adapter walk as GetTargetIpsFromAdapterInfo, but collects each
		/// Ethernet address's network address (address AND mask), computed byte by byte, instead of
		/// its broadcast.
		/// </summary>
		public static List<IPAddress> GetLocalNetworkAddressesFromAdapterInfo()
		{
			List<IPAddress> addrList = new List<IPAddress>();

			long size = Marshal.SizeOf(typeof(WolHelper.IP_ADAPTER_INFO));

			IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(size));

			try
			{
				int error = GetAdaptersInfo(pArray, ref size);

				if (error == ERROR_BUFFER_OVERFLOW) // ERROR_BUFFER_OVERFLOW == 111
				{
					// Need more memory
					pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(size));

					// Get the adapter list again
					error = GetAdaptersInfo(pArray, ref size);
				}
				if (error == 0)
				{
					// Call Succeeded
					// Marshal the returned array as an IP_ADAPTER_INFO structure
					IntPtr pEntry = pArray;
					do 
					{
						WolHelper.IP_ADAPTER_INFO ai = (WolHelper.IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(WolHelper.IP_ADAPTER_INFO));
						// If this is an Ethernet card
						if (ai.Type == MIB_IF_TYPE_ETHERNET)
						{
							// Get the list of all IP addresses on this card

							WolHelper.IP_ADDR_STRING adrInfo = ai.IpAddressList;

							bool notAllZeros = false;
							bool hasNext;

							do 
							{
								WolHelper.IP_ADDRESS_STRING sAdd = adrInfo.IpAddress;
								WolHelper.IP_ADDRESS_STRING sMask = adrInfo.Mask;									   	

								IPAddress ipAdd = IPAddress.Parse(sAdd.Address);
								IPAddress ipMask = IPAddress.Parse(sMask.Address);

								byte[] maskBytes = ipMask.GetAddressBytes();
								byte[] ipBytes = ipAdd.GetAddressBytes();

								for(int i=0;i<maskBytes.Length;i++)
								{
									ipBytes[i] = (byte)(ipBytes[i] & maskBytes[i]);  //IP and Mask => NetworkInfo

									if (ipBytes[i] > 0)
										notAllZeros = true;
								}

								IPAddress ipSubnetIP = new IPAddress(ipBytes);

								if (notAllZeros)
									addrList.Add(ipSubnetIP);									

								hasNext = adrInfo.Next != IntPtr.Zero;

								if (hasNext)
								{
									adrInfo = (WolHelper.IP_ADDR_STRING)Marshal.PtrToStructure(adrInfo.Next, typeof(WolHelper.IP_ADDR_STRING));
								}

							} while (hasNext);
							
						}
						pEntry = ai.Next;
					} while (pEntry != IntPtr.Zero);
				}
			}
			catch (System.Exception e)
			{
				string strError = e.Message;
			}
			finally
			{
				Marshal.FreeHGlobal(pArray);
			}

			return addrList;
		}
	}
}
