/*
 * An abstract generic base for WCF clients that reach a SOAP endpoint over plain HTTP with a
 * BasicHttpBinding. The constructor checks the arguments and builds the endpoint URI. The channel
 * factory and then the channel are created lazily on first use of SoapMethods. The channel's
 * Opened and Closed events update ChannelOpened. Derived classes implement the execute methods on
 * top of SoapMethods and may hook factory creation and disposal. Dispose closes the channel and
 * then the factory, while the finalizer only aborts the channel.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.Common.Server.Security;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.WorkstationCommunication;

namespace Obvilix.Server.SoapComm
{
    public abstract class SoapHttpClient<I_ChannelType> : IDisposable
    {
        /// <summary>
        /// This lock is created in the constructor and is taken only in CloseContract.
        /// </summary>
        Object m_ClientObjectLock = null;
        /// <summary>
        /// This stays false until the channel raises Opened. Creating the channel in SoapMethods
        /// does not open it, so ChannelOpened reflects the actual WCF state and not whether a
        /// channel exists.
        /// </summary>
        private bool m_isOpened = false;
        
        // Property - Disposed
        private bool Disposed
        {
            get;
			set;
        }

        public Boolean ChannelOpened
        {
            get
            {
                return m_isOpened;
            }
        }

        #region Properties

		[Obsolete("This method is dangerous, as it exposes all secure functions in unencrypted format. This has been replaced with ExecuteUnencryptedSoapFunction, which exposes a limited subset of features. ")]
		protected abstract EmbeddedSoapMethodResponse ExecuteSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription);

		protected abstract UnencryptedSoapMethodResponse ExecuteUnencryptedSoapFunction(UnencryptedSoapMethod unencryptedSoapMethodFunctionDescription);

		protected abstract EmbeddedSoapMethodResponse ExecuteEncryptedSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription, SessionState sessionState);

		protected ChannelFactory<I_ChannelType> SoapChannelFactory
        {
            get
            {
                // The factory is built once through the overridable CreateChannelFactory and
                // reused for every channel this client creates.
                if (m_soapClientChannelFactory == null)
                {
                    m_soapClientChannelFactory = CreateChannelFactory();
                }
                return m_soapClientChannelFactory;
            }
        }
        
        // Property - Main Soap Methods Interface
        protected I_ChannelType SoapMethods
        {
            get
            {
                // Handlers are attached only when the channel is created, so each channel gets
                // exactly one subscription. Disposal detaches them before clearing this field.
                if (m_SoapMethods == null)
                {
                    m_SoapMethods = SoapChannelFactory.CreateChannel();
                    (m_SoapMethods as ICommunicationObject).Opened += new EventHandler(SoapHttpClient_Opened);
                    (m_SoapMethods as ICommunicationObject).Closed += new EventHandler(SoapHttpClient_Closed);
					m_Tracer.Trace("SoapHttpClient.Ctor():Subscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");

                }
                return m_SoapMethods;
            }
        }

        // Property - Tracer
        protected Tracing Tracer
        {
            get
            {
                return m_Tracer;
            }
        }

        // Property - Uri to send Soap Messages to.
        protected string UriSoapServiceReceiver
        {
            get
            {
                return m_uriSoapServiceReceiver;
            }
        }

        // Property - Basic Http Binding for SOAP communications.
        protected BasicHttpBinding Binding
        {
            get
            {
                return m_binding;
            }
        }
        #endregion Properties

        #region NonPublic Data
		ChannelFactory<I_ChannelType> m_soapClientChannelFactory = null;
        I_ChannelType m_SoapMethods = default(I_ChannelType);
        BasicHttpBinding m_binding = null;
        string m_uriSoapServiceReceiver = null;
        Tracing m_Tracer;
        string m_ClientObjectName = null;
        #endregion NonPublic Data

        #region Public Methods
		// Constructor
		public SoapHttpClient(String address, Int32 port, String soapObject, Tracing parentTracer)
		{
			Disposed = false;
            m_ClientObjectLock = new Object();
			// This name uses the runtime type, so a derived client appears in traces like
			// "Namespace.Derived<Namespace.IService>".
			m_ClientObjectName = this.GetType().ToString() + "<" + typeof(I_ChannelType).ToString() + ">";
			m_Tracer = parentTracer;
			// Tracing runs before argument checks, so a construction that is rejected below still
			// leaves a trace line.
			String statement = "SoapHttpClient -- Constructing: " + m_ClientObjectName;
			Tracer.Trace(statement);
            // The port is checked before the address, so a bad port wins when both arguments are
            // invalid.
            if ((port < 0) || (port > 65535 ))
            {
                throw new ArgumentOutOfRangeException("Port number must be between 0 and 65535 inclusive. ");
            }
            if (address == null)
            {
                throw new ArgumentNullException("Address cannot be null.");
            }
            // An address made only of whitespace is rejected, but the untrimmed address is what
            // goes into the URI.
            if (address.Trim().Equals(String.Empty))
            {
                throw new ArgumentException("Address cannot be empty.");
            }
            if (soapObject == null)
            {
                throw new ArgumentNullException("soapObject cannot be null.");
            }
            
            m_binding = new BasicHttpBinding();
			m_uriSoapServiceReceiver = String.Format("http://{0}:{1}/{2}", address, port, soapObject);
		}

        // Occurs when the channel closes.
        void SoapHttpClient_Closed(object sender, EventArgs e)
        {
            m_Tracer.Trace("SoapHttpClient.SoapHttpClient_Closed() event handler: SoapHttpClient channel closed");
            m_isOpened = false;
        }


        // Occurs when the Channel opens and is ready for communication.
        void SoapHttpClient_Opened(object sender, EventArgs e)
        {
            m_Tracer.Trace("SoapHttpClient.SoapHttpClient_Opened() event handler: SoapHttpClient channel opened");
            m_isOpened = true;
        }
        #endregion Public Methods

        #region NonPublic Methods
        // Virtual Interface for creating channels.  
        // May be overriden to add behaviors to the channel creation process.
        // ex:  Credentials for authentication, Message signing for security.
        protected virtual ChannelFactory<I_ChannelType> CreateChannelFactory()
        {
            ChannelFactory<I_ChannelType> cf = new ChannelFactory<I_ChannelType>(Binding, UriSoapServiceReceiver);
            return cf;
        }
        #endregion NonPublic Methods

        #region Destructor / Dispose()
        ~SoapHttpClient()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool isExplicitlyDisposing)
        {
            // Once the flag is set, repeated Dispose calls and a later finalizer run do nothing.
            if (Disposed)
            {
                return;
            }
			Tracer.Trace("Disposing: " + m_ClientObjectName);
            // The flag is set before the subclass hooks run, so a Dispose call made from inside a
            // hook returns at once.
            Disposed = true;
            // Both hooks run before any teardown, so overrides can still reach the channel and
            // factory.
            if (isExplicitlyDisposing)
            {
                Disposing();
            }
            else
            {
                GCDisposing();
            }
            if (isExplicitlyDisposing)
            {
                // The channel is closed while the handlers are still attached, so its Closed event
                // resets m_isOpened to false before they are removed.
                CloseContract();
				(SoapMethods as ICommunicationObject).Opened -= new EventHandler(SoapHttpClient_Opened);
				(SoapMethods as ICommunicationObject).Closed -= new EventHandler(SoapHttpClient_Closed);
				m_Tracer.Trace("SoapHttpClient.Dispose():Explicit: Unsubscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");
                m_SoapMethods = default(I_ChannelType);
                
                m_Tracer.Trace(m_ClientObjectName + ": Closing object factory");
                // The factory is closed only after its channel, matching the order in which they
                // were created.
                CloseCommunicationObject(SoapChannelFactory);
            }
            else
            {
                // The finalizer path only aborts and never tries a graceful Close. Any exception
                // is traced and swallowed, because an exception escaping a finalizer would end the
                // process.
                try
                {
                    if (null != SoapMethods)
                    {
                        ICommunicationObject objectToAbort = this.SoapMethods as ICommunicationObject;
                        objectToAbort.Abort();
						(m_SoapMethods as ICommunicationObject).Opened -= new EventHandler(SoapHttpClient_Opened);
						(m_SoapMethods as ICommunicationObject).Closed -= new EventHandler(SoapHttpClient_Closed);
						m_Tracer.Trace("SoapHttpClient.Dispose():GC: Unsubscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");
                        m_SoapMethods = default(I_ChannelType);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Trace("Error aborting channel for " + m_ClientObjectName + ": " + e.Message);
                }
            }
            // Both paths reach this point, so after an explicit Dispose the finalizer no longer
            // runs.
            GC.SuppressFinalize(this);
        }

        protected virtual void CloseContract()
        {
            lock (m_ClientObjectLock)
            {
                if (this.SoapMethods != null)
                {
					ICommunicationObject objectToClose = this.SoapMethods as ICommunicationObject;
					CloseCommunicationObject(objectToClose);
                }
            }
        }
        #endregion Destructor / Dispose()
        #region Dispose Handlers
        /// <summary>
        /// Both hooks are empty by default. Overrides release their own resources: Disposing for
        /// explicit disposal, GCDisposing for finalization.
        /// </summary>
        protected virtual void Disposing()
        { }

        protected virtual void GCDisposing()
        { }
        #endregion Dispose Handlers

        private void CloseCommunicationObject(ICommunicationObject commObj)
        {
            if (commObj == null)
                return;

            try
            {

                // A faulted WCF object cannot be closed gracefully, so it is aborted instead.
                if(commObj.State != CommunicationState.Faulted)
                    commObj.Close();
                else
                    commObj.Abort();
            }
            catch(TimeoutException te)
            {
                Tracer.Trace(m_ClientObjectName + " timed out while closing: " + te.Message);
                commObj.Abort();
            }
            catch(CommunicationException ce)
            {
                Tracer.Trace(m_ClientObjectName + " faulted while closing: " + ce.Message);
                commObj.Abort();
            }
            catch (Exception e)
            {
                Tracer.Error("Error while closing " + m_ClientObjectName, e);
                commObj.Abort();
            }
        }
    }
}
