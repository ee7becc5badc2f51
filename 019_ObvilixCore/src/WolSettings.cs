using System;

using Obvilix.Console.Common;

namespace Obvilix.Core
{
	public enum WolActionFailureCode
	{
		invalid,
		no_failure,
		failed,
	}

	/// <summary>
	/// Flag values are distinct bits, so techniques can be combined with |. The bit for 1 is
	/// unused.
	/// </summary>
	[Flags] public enum EWolTechnique
	{
		None                = 0,
		Basic_0             = 2, //broadcast to ip 255.255.255.0
		Basic_255           = 4, //use ip 255.255.255.255, broadcast on every machine		
		SendToTargetIP      = 8, //send to the target IP of each adapter
		SendToIPs           = 16, //use the values in "WolIps"'s array to replace the last octet of the destination ip, send to each.		
		UseLocalNetmask     = 32, // use this boxes subnet masks to compute broadcast ips		
		UseTargetNetmask	= 64, // use the target's subnet mask to compute a broadcast ip		
	}
	/// <summary>
	/// The numeric values are summed by WakeupWorkstation, so AllFailed must stay 0 and the success
	/// values must stay positive.
	/// </summary>
	enum EWolSendSuccess
	{
		invalid = -1,
		AllFailed = 0,
		SomeSucceeded = 1,
		AllSucceeded = 2,
	};

	/**
	 * WOL settings; serializable so they can be handed to the machine that sends the packets.
	 */
	[Serializable] public struct SWolConfig
	{
		public EWolTechnique m_WolTechniquesToUse;
		public int m_WolResends;
		public int[] m_WolPorts;
		public int[] m_WolIps;
	};
}
