using System;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Marks the current thread as being inside a call, made on behalf of a service, to a service in
	/// another process, for the length of a using block.
	/// </summary>
	internal sealed class LocalUsingScope : IDisposable
	{
		[ThreadStatic]
		static LocalUsingScope m_Current;

		LocalUsingScope m_Previous;

		/// <summary>
		/// Gets the innermost scope of the current thread, or null outside any such call.
		/// </summary>
		public static LocalUsingScope Current
		{
			get { return m_Current; }
		}

		/// <summary>
		/// Gets the context of the service the call is made for.
		/// </summary>
		public IPCServiceContext Service { get; private set; }

		public LocalUsingScope(IPCServiceContext service)
		{
			Service = service;
			m_Previous = m_Current;
			m_Current = this;
		}

		public void Dispose()
		{
			m_Current = m_Previous;
		}
	}
}
