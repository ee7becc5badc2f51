using System;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Console
{
	/// <summary>
	/// The report an IReportManagerEvents event is about; null when the whole repository changed.
	/// </summary>
	public class ReportManagerEventArgs : EventArgs
	{
		public ReportInfo ReportInfo { get; set; }
	}
}
