using System;

namespace Obvilix.Console.Common
{
	//! According to NETRESOURCE::dwDisplayType defined in WINNET.H
	public enum DisplayType : uint
	{
		/// <summary>
		/// Values must match the native constants for marshalling.
		/// </summary>
		GENERIC = 0x00000000,
		DOMAIN = 0x00000001,
		SERVER = 0x00000002,
		SHARE = 0x00000003,
		FILE = 0x00000004,
		GROUP = 0x00000005,
		NETWORK = 0x00000006,
		ROOT = 0x00000007,
		SHAREADMIN = 0x00000008,
		DIRECTORY = 0x00000009,
		TREE = 0x0000000a,
		NDSCONTAINER = 0x0000000b,

		// Other names callers give the values above.
		Server = SERVER,
		Root = ROOT,
	};

	//! According to NETRESOURCE::dwScope defined in WINNET.H
	public enum Scope : uint
	{
		CONNECTED = 0x00000001,
		GLOBALNET = 0x00000002,
		REMEMBERED = 0x00000003,
		RECENT = 0x00000004,
		CONTEXT = 0x00000005,

		// Other names callers give the values above.
		GlobalNet = GLOBALNET
	};

	/// <summary>
	/// Treated as flags, but ANY is zero, so HasFlag(ANY) is always true.
	/// </summary>
	[Flags]
	//! According to NETRESOURCE::dwType defined in WINNET.H
	public enum TypeFlag : uint
	{
		ANY = 0x00000000,/* enumerate resources   */
		DISK = 0x00000001,
		PRINT = 0x00000002,
		RESERVED = 0x00000008,
		/// <summary>
		/// All bits set, so it tests as containing every other flag.
		/// </summary>
		UNKNOWN = 0xFFFFFFFF,

		// Other names callers give the values above.
		Disk = DISK
	};

	[Flags]
	//! According to NETRESOURCE::dwUsage defined in WINNET.H
	public enum UsageFlag : uint
	{
		CONNECTABLE = 0x00000001,
		CONTAINER = 0x00000002,
		NOLOCALDEVICE = 0x00000004,
		SIBLING = 0x00000008,
		ATTACHED = 0x00000010,
		/// <summary>
		/// ALL leaves out NOLOCALDEVICE and SIBLING.
		/// </summary>
		ALL = (CONNECTABLE | CONTAINER | ATTACHED),
		RESERVED = 0x80000000,

		// Other names callers give the values above.
		Connectable = CONNECTABLE,
		ContainerOnly = CONTAINER
	};

	//! Indicates the type of access we should perform when trying to retrieve resource
	public enum ConnectionType
	{
		invalid,
		useLocalWorkstationAccount,
		useDomainAccount,
		useAnonymousSoapConnection,
		/// <summary>
		/// No type chosen yet (ConsoleConfig's saved push-agent credentials start and reset to it).
		/// </summary>
		Default
	}
}
