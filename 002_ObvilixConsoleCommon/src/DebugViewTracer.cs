using Microsoft.Win32;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Obvilix.CoreWorkstation;

namespace Obvilix.Console.Common
{
	//---------------------------------------------------------------
	// DebugViewTracer
	//---------------------------------------------------------------
	public class DebugViewTracer : CoreTracer
	{
		#region "Class data members"
		//Registry key for global tracing control.
		private const string ObvilixRegistryKey = @"SOFTWARE\Obvilix\Core Console";
		private const string ObvilixTracingEnabled = "true";

		//Child classes can set this value to be false if it is not required
		//to log the tracing information anywhere.
		//One valid example is when UI is not using tracing.
		//Exposing a property so that derived classes like coresdk can use it.
		private bool m_Enabled;

		private string m_ProductTag;
		private string m_ModuleTag;
		#endregion

		//---------------------------------------------------------------
		// Enabled
		//---------------------------------------------------------------
		protected override bool Enabled
		{
			get { return m_Enabled; }
		}

		//---------------------------------------------------------------
		// DebugViewTracer
		//---------------------------------------------------------------
		public DebugViewTracer(string productTag, string moduleTag)
		{
			// Tags are fixed to exactly 8 characters so trace lines line up: "UI" becomes "UI
			// " and "Scheduler" becomes "Schedule". A null moduleTag throws here, before the try
			// block, so construction fails.
			if (moduleTag.Length < 8)
			{
				m_ModuleTag = moduleTag.PadRight(8, ' ');
			}
			else
			{
				m_ModuleTag = moduleTag.Substring(0, 8);
			}
			// Only the event log source falls back to this name. The registry path below still
			// uses the raw productTag, so a null or empty tag reads settings straight under the
			// Tracing key.
			m_ProductTag = string.IsNullOrEmpty(productTag) ? "UnkownProduct" : productTag;

			// The core tracing settings are per module $<productname>\<modulename>.
			string core_console_key = @"SOFTWARE\Obvilix\Core Console\Tracing\" + productTag;
			RegistryKey my_regkey = null;
			m_Enabled = false;
			bool tracer_enabled = false;
			bool tracing_flag = false;

			try
			{
				RegistryKey cu = Registry.CurrentUser;
				// Creates the console key for the current user on every construction, even when
				// tracing turns out to be off.
				cu.CreateSubKey(ObvilixRegistryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				//Read the global log flag.
				tracer_enabled = GetGlobalTracingFlag(out tracing_flag);

				if (tracer_enabled)
				{
					// Opened writable because a missing module value gets a default written back
					// below.
					my_regkey = Registry.CurrentUser.OpenSubKey(core_console_key, true);
					if (null == my_regkey)
					{
						//Registry entry doesn't exist, first-time case, create the entry...
						my_regkey = Registry.CurrentUser.CreateSubKey(core_console_key, RegistryKeyPermissionCheck.ReadWriteSubTree);
					}

				}
				if (tracer_enabled && my_regkey != null)
				{
					//Get the local tracing flag.
					string tracing = my_regkey.GetValue(moduleTag) as string;
					if (null != tracing)
					{
						//The key exists
						m_Enabled = tracing.ToLower() == ObvilixTracingEnabled.ToLower();
					}
					else
					{
						// Only Yes or No can come out of this expression. The module value is
						// always written as "true" or "false" from TracingDefault, so the next
						// start reads that stored value rather than the default.
						switch (tracing_flag ? DialogResult.Yes : DialogResult.No)
						{
							case DialogResult.Yes:
								//If the Enable tracing flag is true then set Enable = true.
								my_regkey.SetValue(moduleTag, ObvilixTracingEnabled);
								m_Enabled = true;
								break;
							case DialogResult.No:
								//If the Enable tracing flag is false then set Enable = false.
								my_regkey.SetValue(moduleTag, "false");
								m_Enabled = false;
								break;
							case DialogResult.Cancel:
								//Set tracing flag to true by default
								m_Enabled = true;
								break;
							default:
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any registry failure, such as access denied, leaves tracing disabled. The
				// constructor never throws from this block.
				var s = e.Message;
			}
			// A module flag of "true" has no effect unless the global flag is also on.
			m_Enabled = tracer_enabled && m_Enabled;
		}

		//---------------------------------------------------------------
		// LogMessage
		//---------------------------------------------------------------
		protected override string LogMessage(MessageType type, string message, Exception ex)
		{
			string msg = string.Empty;
			try
			{
				// Generate and write the message according to its type
				switch (type)
				{
					case MessageType.Assert:
						{
							msg = GenerateAssertMessage(message);
							EventLogMessage(msg, EventLogEntryType.Error);
						}
						break;
					case MessageType.Error:
						{
							msg = GenerateMessage("ERROR", message, ex);
							EventLogMessage(msg, EventLogEntryType.Error);
						}
						break;
					case MessageType.Warning:
						{
							msg = GenerateMessage("WARNING", message, ex);
							EventLogMessage(msg, EventLogEntryType.Warning);
						}
						break;
					case MessageType.Trace:
						{
							msg = GenerateMessage("TRACE", message, ex);
							System.Diagnostics.Trace.WriteLine(msg);
						}
						break;
					default:
						throw new ArgumentException(string.Format("LogMessage does not handle message type {0} but probably should.", type));
				}
			}
			catch (Exception e)
			{
				e.GetType();
			}
			return msg;
		}

		//---------------------------------------------------------------
		// ForceLog
		//---------------------------------------------------------------
		/// <summary>
		/// Writes a trace message to the event log as information
		/// when tracing is enabled.
		/// </summary>
		/// <param name="message">The message to write to the log</param>
		internal void ForceLog(string message)
		{
			if (Enabled)
			{
				string msg = GenerateMessage("TRACE", message, null);
				EventLogMessage(msg, EventLogEntryType.Information);
			}
		}

		//---------------------------------------------------------------
		// LogMessage (old version)
		//---------------------------------------------------------------
		protected override string LogMessage(MessageType type, string message)
		{
			return LogMessage(type, message, null);
		}

		//---------------------------------------------------------------
		// EventLogMessage
		//---------------------------------------------------------------
		private void EventLogMessage(string message, EventLogEntryType type)
		{
			// The product tag is used as the event source name. Writing under a source that is not
			// yet registered can need rights the user may lack, and that failure lands in the
			// catch below.
			using (EventLogTraceListener listener = new EventLogTraceListener(m_ProductTag))
			{
				try
				{
					// Written to debug output first, so the line is still seen if the event log
					// write fails.
					System.Diagnostics.Trace.WriteLine(message);
					listener.EventLog.WriteEntry(message, type);
				}
				catch (Exception ex)
				{
					try
					{
						System.Diagnostics.Trace.WriteLine("FATAL ERROR: Cannot write entry to event log. Reason: " + ex.Message);
					}
					catch (Exception)
					{
						// Failed to log to event log or debug view, can't do much about it
					}
				}
			}
		}

		//---------------------------------------------------------------
		// GenerateMessage
		//---------------------------------------------------------------
		private string GenerateMessage(string prefix, string message, Exception ex)
		{
			// Produces a line like "[UI      ] ERROR: message", followed by the exception details
			// when there are any.
			string msg = string.Format("[{1}] {2}: {0}", message, m_ModuleTag, prefix);
			if (null != ex)
			{
				msg += GenerateExceptionMessage(ex);
			}
			return msg;
		}

		//---------------------------------------------------------------
		// GenerateAssertMessage
		//---------------------------------------------------------------
		private string GenerateAssertMessage(string message)
		{
			// Skipping 1 frame drops this method; frames of the tracer classes are then skipped,
			// so the frame used is the code that asserted. File and line are only present when
			// symbols are available; otherwise GetFileName is null and the line is 0.
			StackTrace stackTrace = new StackTrace(1, true);
			StackFrame frame = stackTrace.GetFrame(0);
			for (int i = 0; i < stackTrace.FrameCount; i++)
			{
				var method = stackTrace.GetFrame(i).GetMethod();
				if (null == method || null == method.DeclaringType || !typeof(CoreTracer).IsAssignableFrom(method.DeclaringType))
				{
					frame = stackTrace.GetFrame(i);
					break;
				}
			}
			string fileName = Path.GetFileName(frame.GetFileName());

			string msg = string.Empty;
			if (string.IsNullOrEmpty(message))
			{
				msg = string.Format("[{3}] ASSERT FAILED: {0} (line {1} of '{2}')",
					false.ToString(), frame.GetFileLineNumber(), fileName, m_ModuleTag);
			}
			else
			{
				msg = string.Format("[{4}] ASSERT FAILED: ({0}) - {1} - (line {2} of '{3}')",
					false.ToString(), message, frame.GetFileLineNumber(), fileName, m_ModuleTag);
			}
			return msg;
		}

		//---------------------------------------------------------------
		// GenerateExceptionMessage
		//---------------------------------------------------------------
		private string GenerateExceptionMessage(Exception ex)
		{
			StringBuilder msg = new StringBuilder();

			if (!string.IsNullOrEmpty(ex.Message))
			{
				// If exception is not empty, add to message
				msg.Append("\r\nEXCEPTION MESSAGE: " + ex.Message);
			}

			if (!string.IsNullOrEmpty(ex.GetType().ToString()))
			{
				// If exception is not empty, add to message
				msg.Append("\r\nEXCEPTION TYPE: " + ex.GetType().ToString());
			}

			if (ex.GetType().Equals(typeof(COMException)))
			{
				// Only an exact COMException matches; derived types are skipped. The error code is
				// shown in hex, so -2147467259 prints as 0x80004005.
				msg.AppendFormat("COMException ERROR CODE: 0x{0:x}", ((COMException)ex).ErrorCode);
			}

			// An exact type match again, so subclasses of DataStoreException get no extra fields.
			if (ex.GetType().Equals(typeof(DataStoreException)))
			{
				DataStoreException dex = (DataStoreException)ex;

				if (!string.IsNullOrEmpty(dex.DESCRIPTION))
				{
					msg.AppendFormat("\r\nDataStoreException.DESCRIPTION: {0}", dex.DESCRIPTION);
				}
				if (!string.IsNullOrEmpty(dex.FILENAME))
				{
					msg.AppendFormat("\r\nDataStoreException.FILENAME: {0}", dex.FILENAME);
				}
				if (!string.IsNullOrEmpty(dex.FUNCTION))
				{
					msg.AppendFormat("\r\nDataStoreException.FUNCTION: {0}", dex.FUNCTION);
				}
				if (!string.IsNullOrEmpty(dex.ORIGINALDESCRIPTION))
				{
					msg.AppendFormat("\r\nDataStoreException.ORIGINALDESCRIPTION: {0}", dex.ORIGINALDESCRIPTION);
				}
				if (!string.IsNullOrEmpty(dex.ORIGINALEXCEPTIONCLASS))
				{
					msg.AppendFormat("\r\nDataStoreException.ORIGINALEXCEPTIONCLASS: {0}", dex.ORIGINALEXCEPTIONCLASS);
				}
			}

			if (!string.IsNullOrEmpty(ex.StackTrace))
			{
				msg.AppendFormat("\r\nSTACKTRACE: {0}", ex.StackTrace);
			}
			else
			{
				msg.Append("\r\nSTACKTRACE: <null>");
			}

			if (null != ex.InnerException)
			{
				// Levels count from 1 for the first inner exception, and the loop follows the
				// whole chain down to its end.
				int innerExceptionLevel = 1;
				Exception innerException = ex.InnerException;

				while (null != innerException)
				{
					if (!string.IsNullOrEmpty(innerException.GetType().ToString()))
					{
						msg.AppendFormat("\r\nINNER EXCEPTION TYPE[{0}]: {1}", innerExceptionLevel, innerException.GetType().ToString());
					}
					if (!string.IsNullOrEmpty(innerException.Message))
					{
						msg.AppendFormat("\r\nINNER EXCEPTION MESSAGE[{0}]: {1}", innerExceptionLevel, innerException.Message);
					}
					if (!string.IsNullOrEmpty(innerException.StackTrace))
					{
						msg.AppendFormat("\r\nINNER EXCEPTION STACKTRACE[{0}]: {1}",
							innerExceptionLevel, innerException.StackTrace);
					}
					innerException = innerException.InnerException;
					innerExceptionLevel++;
				}
			}

			return msg.ToString();
		}

		/// <summary>
		/// Returns the global EnableTracing flag. The out value is TracingDefault, used for modules
		/// that have no value yet. A missing TracingDefault is written back as "false", and any
		/// registry error gives false for both.
		/// </summary>
		private bool GetGlobalTracingFlag(out bool defaultModuleTracingFlag)
		{
			bool tracing = false;
			defaultModuleTracingFlag = false;

			try
			{
				// Opened writable only so a missing TracingDefault can be stored. If the Tracing
				// key itself is missing, nothing is created and tracing stays off.
				var tracingRegKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Obvilix\Core Console\Tracing", true);

				if (null != tracingRegKey)
				{
					var tracingFlag = tracingRegKey.GetValue("EnableTracing") as string;
					if (null != tracingFlag)
					{
						tracing = tracingFlag.ToLower().Equals(ObvilixTracingEnabled.ToLower());
					}

					var tracingDefault = tracingRegKey.GetValue("TracingDefault") as string;
					if (null != tracingDefault)
					{
						defaultModuleTracingFlag = tracingDefault.ToLower().Equals(ObvilixTracingEnabled.ToLower());
					}
					else
					{
						tracingRegKey.SetValue("TracingDefault", "false");
					}

				}
			}
			catch (Exception)
			{
			}

			return tracing;
		}
	}
}
