/*
 * Exposes a WCF event-receiving service that forwards each incoming XML payload to one of two
 * injected handlers. Log and status-update calls go to the older EventReceiver, while event,
 * status, product-verification and workstation-id calls go to the newer contract implementation.
 * Every forwarding method wraps its call the same way: on any exception it writes a warning trace
 * holding a method name and the received text, then throws a FaultException back to the caller.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using Obvilix.Console.EventReceiver;
using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// One instance serves all clients and calls may run in parallel, so both handlers and the
    /// tracer are used concurrently with no locking in this class.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventReceiverImpl : IEventReceiverContract
    {
        private EventReceiver OldCoreAgentMessageHandler { get; set; }
        private IEventReceiverContract NewCoreAgentMessageHandler { get; set; }

        /// <summary>
        /// Both handlers are stored as given and neither is checked for null, so a null handler
        /// only shows up when a forwarded call throws and is turned into a fault.
        /// </summary>
        public EventReceiverImpl(EventReceiver oldER, IEventReceiverContract newER)
        {
            this.OldCoreAgentMessageHandler = oldER;
            this.NewCoreAgentMessageHandler = newER;
        }

        private EventReceiver m_receiver = new EventReceiver();
      
        private Tracing m_tracer = new Tracing("CoreConsole", "SoapReceiver");
                
		public void AddLogEvent(string eventInfoXml)
		{
			try
			{
                this.OldCoreAgentMessageHandler.AddLogEvent(eventInfoXml);
			}
			catch (Exception ex)
			{
                m_tracer.Warning(this.GetExceptionString(ex, eventInfoXml, "AddLogEvent"), ex);
                throw this.GetFaultException(ex, "AddLogEvent");
			}
		}

        public bool AddStatusUpdate(string statusInfoXml)
        {
            bool bSuccess = false;
            try
            {
                // bSuccess is only returned after this call succeeds, because any exception is
                // rethrown as a fault, so its initial false never reaches the caller.
                bSuccess = this.OldCoreAgentMessageHandler.AddStatusUpdateRaw(statusInfoXml);
            }
            catch (Exception ex)
            {
                m_tracer.Warning(this.GetExceptionString(ex, statusInfoXml, "AddStatusUpdate"), ex);
                throw this.GetFaultException(ex, "AddStatusUpdate");
            }
            
            // Reached only on success, so the trace records the handler's actual result.
            m_tracer.Trace("Leaving AddStatusUpdate(), returning bSuccess = " + bSuccess.ToString());
            return bSuccess;  
        }

        public int ReceiveEvents(string eventInfoXml)
        {
            try
            {
                return this.NewCoreAgentMessageHandler.ReceiveEvents(eventInfoXml);
            }
            catch (Exception ex)
            {
                m_tracer.Warning(this.GetExceptionString(ex, eventInfoXml, "AddLogEvent"), ex);
                throw this.GetFaultException(ex, "AddLogEvent");
            }
        }

        public int ReceiveStatus(string statusInfoXml)
        {
            try
            {
                return this.NewCoreAgentMessageHandler.ReceiveStatus(statusInfoXml);
            }
            catch (Exception ex)
            {
                m_tracer.Warning(this.GetExceptionString(ex, statusInfoXml, "AddStatusUpdate"), ex);
                throw this.GetFaultException(ex, "AddStatusUpdate");
            }
        }

        public int UnitTestControl(int cmd, int param)
        {
            throw new NotSupportedException();
        }

        public bool VerifyInstalledProducts(string productsInfoXml)
        {
            try
            {
                return this.NewCoreAgentMessageHandler.VerifyInstalledProducts(productsInfoXml);
            }
            catch (Exception ex)
            {
                m_tracer.Warning(this.GetExceptionString(ex, productsInfoXml, "VerifyInstalledProducts"), ex);
                throw this.GetFaultException(ex, "VerifyInstalledProducts");
            }
        }

        public bool UpdateWorkstationId(string wksIdInfo)
        {
            try
            {
                return this.NewCoreAgentMessageHandler.UpdateWorkstationId(wksIdInfo);
            }
            catch (Exception ex)
            {
                m_tracer.Warning(this.GetExceptionString(ex, wksIdInfo, "UpdateWorkstationId"), ex);
                throw this.GetFaultException(ex, "UpdateWorkstationId");
            }
        }

        /// <summary>
        /// The caught exception is not attached: the fault has a null detail and uses the method
        /// name as both its reason text and its fault code. The client learns only which operation
        /// failed, and the details stay in the warning trace.
        /// </summary>
        private FaultException<ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception
        {
            string ExceptionMsg = methodName;
            return new FaultException<ExceptionDetail>(null, ExceptionMsg, new FaultCode(methodName));
        }

        /// <summary>
        /// For example, method "AddLogEvent" with payload "&lt;e/&gt;" yields "Exception in
        /// AddLogEvent. \r\nOffending statusInfoXml: &lt;e/&gt;\r\n", so the full raw input lands
        /// in the trace.
        /// </summary>
        private string GetExceptionString(Exception ex, string receivedXML, string methodName)
        {
            return "Exception in " + methodName + ". \r\n" +
                    "Offending statusInfoXml: " + receivedXML + "\r\n";
        }     

    }
}
