using System;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Encapsulate releasing all resources belonging to a Platform-related object
	/// </summary>
	public class Disposable : IDisposable
	{
		/// <summary>
		/// Gets a value indicating whether [disposed].
		/// </summary>
		/// <value><c>true</c> if [disposed]; otherwise, <c>false</c>.</value>
		protected bool Disposed { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Disposable"/> class.
		/// </summary>
		protected Disposable()
		{
			Disposed = false;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="Disposable"/> class.
		/// </summary>
		~Disposable()
		{
			UnmanagedDispose();
		}

		/// <summary>
		/// Dispose of all resources.
		/// </summary>
		public void Dispose()
		{
			if (!Disposed)
			{
				ManagedDispose();
				UnmanagedDispose();

				Disposed = true;

				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Dispose of all managed resources only
		/// </summary>
		protected virtual void ManagedDispose()
		{

		}

		/// <summary>
		/// Dispose of all unmanaged resources only
		/// </summary>
		protected virtual void UnmanagedDispose()
		{

		}

	}
}
