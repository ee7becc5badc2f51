using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.SDK
{
	/// <summary>
	/// Parameter, and param storage, for action processor thread.
	/// </summary>
	public abstract class ActionThreadProcInfo
	{
		/// <summary>Workstation to process on.</summary>
		public abstract WorkstationId WorkstationId { get; set; }

		/// <summary>Input parameters</summary>
		public abstract TaskActionParams TaskActionParams { get; set; }

		/// <summary>Connection info.</summary>
		public abstract ConnectionInfo ConnectionInfo { get; set; }

		/// <summary>Secure channel.</summary>
		public abstract IWorkstationChannel SecureChannel { get; set; }

		/// <summary>Unsecured channel.</summary>
		public abstract IWorkstationChannel UnsecureChannel { get; set; }

		/// <summary>If the main program wants the thread to abort, this flag is set to true.</summary>
		public abstract bool abortFlag { get; set; }

		/// <summary>Output result.</summary>
		public abstract TaskActionResult ThreadProcResult { get; set; }

		/// <summary>Event for processor to use on completion.</summary>
		public abstract AutoResetEvent ThreadDoneEvent { get; }

        /// <summary>Helper for a processor to access the DataStore DB.</summary>
        public abstract DataStoreAccessHelper DataStoreAccessHelper { get; }

		/// <summary>needed in UpdateWksLocal</summary>
		public abstract bool IsManagedWks { get; set; }

		/// <summary>
		/// method to call to tell the UI the progress of the task.
		/// </summary>
		/// <param name="entry"></param>
		public abstract void ReportProgress(TaskActionLogEntry entry);

		/// <summary>
		/// Called to signal the processor to complete the action processing.
		/// </summary>
		public abstract void Done(TaskActionResult result);
	}
}
