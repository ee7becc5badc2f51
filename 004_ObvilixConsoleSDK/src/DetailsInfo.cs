/*
 * Serializable holder pairing a display-name identifier with a string value.
 */
using System;
namespace Obvilix.Console.SDK
{
	[Serializable]
	public class DetailsInfo
	{
		public String DisplayNameId { get;set; }
		public String Value { get; set; }

		public DetailsInfo() { }
	}
}
