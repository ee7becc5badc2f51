using System;

namespace Obvilix.Console.Common
{
	//---------------------------------------------------------------
	// Tracing
	//---------------------------------------------------------------
	/// <summary>
	/// The tracer every module creates with its product and module tag; it writes through
	/// DebugViewTracer (debug output and the event log) when tracing is enabled.
	/// </summary>
	public class Tracing : DebugViewTracer
	{
		private readonly string m_ModuleTag;

		public Tracing(string productTag, string moduleTag)
			: base(productTag, moduleTag)
		{
			m_ModuleTag = moduleTag;
		}

		public string ModuleTag
		{
			get { return m_ModuleTag; }
		}

		public void Error(Exception ex)
		{
			Error(ex, ex.Message);
		}

		public void Trace(string message, Exception ex)
		{
			Trace(ex, message);
		}

		public void Warning(string message, Exception ex)
		{
			Warning(ex, message);
		}

		public void Error(string message, Exception ex)
		{
			Error(ex, message);
		}

		public void Assert(bool condition)
		{
			Assert(condition, "Assertion failed");
		}

		/// <summary>
		/// Writes an information entry to the event log; with force it goes to debug output too.
		/// </summary>
		public void TraceLogInfo(string message, bool force)
		{
			if (force)
			{
				System.Diagnostics.Trace.WriteLine(message);
			}
			ForceLog(message);
		}
	}
}
