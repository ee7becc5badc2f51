/*
 * Abstract base for data-store access that adds tracing, disposal and exception wrapping on top of
 * DataStoreAccessHelper, while subclasses supply the status and switch stamps and the product
 * loadin check. Dispose and the finalizer both go through a virtual Dispose(bool), and a flag lets
 * the public path run only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilix.Common.console;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.Deploy.DAL;
using Obvilix.Console.Internals;
using Obvilix.Console.Policy.Engine;

namespace Obvilix.Console.SDK.Datastore
{
    /// <summary>
    /// Class defines all API functions of DataStoreAccess
    /// Local and Remote implementations are responsible
    /// for implementation
    /// </summary>
    public abstract class DataStoreAccessBase : DataStoreAccessHelper
    {
        protected internal abstract byte[] StatusTimeStamp { get; set; }
        protected internal abstract byte[] SwitchesTimeStamp { get; set; }
        public abstract bool CheckProductLoadin(Obvilix.Console.SDK.ProductInfo prodInf, IEnumerable<StatusItemInfo> columns);
        protected Tracing m_tracer;

        protected DataStoreAccessBase()
        {
            m_tracer = new Tracing("CoreConsole", "DataStoreAccess");
            m_IsDisposed = false;
        }

        /// <summary>
        /// Passes false so overrides can skip cleanup of managed objects during finalization.
        /// </summary>
        ~DataStoreAccessBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sealed so subclasses hook in through Dispose(bool); the flag makes repeat calls do
        /// nothing, and SuppressFinalize stops the finalizer from running a second cleanup.
        /// </summary>
        public sealed override void Dispose()
        {
            if (!m_IsDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                m_IsDisposed = true;
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // nothing to do
        }

        protected internal virtual void NotifySubscribers(object sender, ChangeEventArgs args)
        {
            // nothing to do
        }

        protected static DataStoreException CreateDataStoreException(Exception ex)
        {
            return CreateDataStoreException("", ex);
        }

        /// <summary>
        /// Reads ex.Message, so ex must not be null; the inner message is copied to
        /// ORIGINALDESCRIPTION, and the one-argument overload passes an empty message.
        /// </summary>
        protected static DataStoreException CreateDataStoreException(string message, Exception ex)
        {
            DataStoreException dataStoreException = new DataStoreException(message, ex);
            dataStoreException.ORIGINALDESCRIPTION = ex.Message;
            return dataStoreException;
        }

        private bool m_IsDisposed;
    }
}
