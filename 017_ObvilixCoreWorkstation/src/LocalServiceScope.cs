using System;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Marks the current thread as being inside a direct, in-process call from one service (the caller)
	/// into a service registered in this process (the callee), for the length of a using block.
	/// </summary>
	internal sealed class LocalServiceScope : IDisposable
	{
		[ThreadStatic]
		static LocalServiceScope m_Current;

		LocalServiceScope m_Previous;

		/// <summary>
		/// Gets the innermost scope of the current thread, or null outside any local call.
		/// </summary>
		public static LocalServiceScope Current
		{
			get { return m_Current; }
		}

		/// <summary>
		/// Gets the context of the service being called.
		/// </summary>
		public IPCServiceContext Callee { get; private set; }

		/// <summary>
		/// Gets the context of the calling service.
		/// </summary>
		public IPCServiceContext Caller { get; private set; }

		public LocalServiceScope(IPCServiceContext callee, IPCServiceContext caller)
		{
			Callee = callee;
			Caller = caller;
			m_Previous = m_Current;
			m_Current = this;
		}

		public void Dispose()
		{
			m_Current = m_Previous;
		}
	}
}
