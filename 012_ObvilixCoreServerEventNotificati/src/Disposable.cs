namespace Obvilix.Core.Server.EventNotification
{
    using System;

    /// <summary>
    /// The Disposable class.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Disposable"/> class.
        /// </summary>
        public Disposable()
        {
            this.disposed = false;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Disposable"/> class.
        /// </summary>
        ~Disposable()
        {
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        public void Dispose()
        {
            // Subclasses supply cleanup only through the two abstract release methods.
            this.DisposeManagedAndUnmanagedResources();
        }

        /// <summary>
        /// Abstract method for releasing the managed resources.
        /// </summary>
        protected abstract void ReleaseManagedResources();

        /// <summary>
        /// Abstract method for releasing the unmanaged resources.
        /// </summary>
        protected abstract void ReleaseUnmanagedResources();

        /// <summary>
        /// Disposes both the manged and unmanaged resources.
        /// </summary>
        private void DisposeManagedAndUnmanagedResources()
        {
            // Makes Dispose idempotent, so a second call does nothing.
            if (!this.disposed)
            {
                try
                {
                    // Managed resources go first; if ReleaseManagedResources throws,
                    // ReleaseUnmanagedResources is not reached and the exception propagates.
                    this.ReleaseManagedResources();
                    this.ReleaseUnmanagedResources();
                }
                finally
                {
                    // Runs even when a release method throws, so the instance is still marked
                    // disposed and later Dispose calls do not retry the release.
                    GC.SuppressFinalize(this);
                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Disposes the unmanaged resources.
        /// </summary>
        private void DisposeUnmanagedResources()
        {
            if (!this.disposed)
            {
                try
                {
                    this.ReleaseUnmanagedResources();
                }
                finally
                {
                    this.disposed = true;
                }
            }
        }
    }
}
