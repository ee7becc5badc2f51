using System;
using System.Runtime.InteropServices;

namespace Obvilix.Console.Common
{
	//! According to NETRESOURCE defined in WINNET.H
	/// <summary>
	/// Field order and types must match the native NETRESOURCE, since WNetOpenEnum takes it and
	/// WNetEnumResource fills an array of it. Serializable so that a discovery service can hand it
	/// to its clients.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public class NetResource
	{
		public Scope Scope;
		public TypeFlag Type;
		public DisplayType DisplayType;
		public UsageFlag Usage;
		public string LocalName;
		public string RemoteName;
		public string Comment;
		public string Provider;
	}
}
