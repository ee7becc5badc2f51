using System;

namespace Obvilix.Core.Console
{
	/// <summary>
	/// Events of the report repository; ReportManager raises them with a ReportManagerEventArgs.
	/// </summary>
	public interface IReportManagerEvents
	{
		event EventHandler ReportNodeUpdated;

		event EventHandler RepositoryUpdated;
	}
}
