/*
 * Base classes for action processors, each built with a network communication object exposed to
 * subclasses. ActionProcessor2 seals the thread entry point so that it casts its argument, runs
 * the subclass's Execute, and passes the returned log entry to the info object's Done.
 */
using System;

namespace Obvilix.Console.SDK
{
	public abstract class ActionProcessor
	{
		// ---------------- data ----------------

		INetworkCommunication m_netComm;

		// ---------------- methods ----------------

		private ActionProcessor()
		{
		}

		public ActionProcessor(INetworkCommunication netComm)
		{
			m_netComm = netComm;
		}

		protected INetworkCommunication NetComm { get { return m_netComm; } }

		public abstract ActionId ActionId { get; }

		/// <summary>
		/// The base throws NotImplementedException, so a processor must override this or derive
		/// from ActionProcessor2.
		/// </summary>
		public virtual void ProcessActionThreadProc(object actionThreadProcInfo)
		{
			throw new NotImplementedException();
		}

	}

	public abstract class ActionProcessor2 : ActionProcessor
	{ 
		protected ActionProcessor2(INetworkCommunication netComm) : base(netComm) {}

		public abstract TaskActionLogEntry Execute(ActionThreadProcInfo threadInfo);
		public sealed override void ProcessActionThreadProc(object actionThreadProcInfo)
		{
			// Throws InvalidCastException if the thread argument is not an ActionThreadProcInfo.
			// If Execute throws, Done is never called.
			ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfo;
			TaskActionLogEntry Result = Execute(info);
			info.Done(Result);
		}

        /// <summary>
        /// Returns null by default; overriding processors may return an entry instead.
        /// </summary>
        public virtual TaskActionLogEntry CheckPreconditions(TaskActionData data, WorkstationStatus workstation)
        {
            return null;
        }
	}
}
