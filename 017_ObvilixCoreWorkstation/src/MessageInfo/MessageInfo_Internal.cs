/*
 * Stamps WCF messages with an IPCSource header naming the sending service, and refuses messages
 * that arrive without one. IPCMessageHeader writes the service name and address as two child
 * elements, and can be rebuilt from a reader positioned on that header. IpcMessageInspector adds
 * the header to outgoing requests and replies and validates it on incoming requests and replies.
 * IpcMessageInspectorBehaviour installs the inspector on the client runtime, and on the dispatch
 * runtime after a ServerMessageDispatchInspector.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace Obvilix.CoreWorkstation.MessageInfo
{
    class IPCMessageHeader : MessageHeader
    {
        static readonly string HeaderName = "IPCSource";

        public IPCServiceContext Context { get; private set; }
        public string ServiceName { get; private set; }
        public string ServiceAddress { get; private set; }

        public override string Name
        {
            get
            {
                return HeaderName;
            }
        }

        public override string Namespace
        {
            get
            {
                return "http://www.obvilix.com";
            }
        }

        /// <summary>
        /// Used when no header was supplied; ServiceAddress and Context are left unset.
        /// </summary>
        internal IPCMessageHeader()
        {
            ServiceName = IPCServiceInfo.Anonymous.Name;
        }

        /// <summary>
        /// Mirrors OnWriteHeaderContents: ReadStartElement steps into the IPCSource element, then
        /// the two ReadElementString calls take ServiceName and ServiceAddress in that order, so
        /// the element order on both sides must stay in step. Context stays null for a header read
        /// from a message.
        /// </summary>
        internal IPCMessageHeader(XmlDictionaryReader reader)
        {
            reader.ReadStartElement();
            ServiceName = reader.ReadElementString();
            ServiceAddress = reader.ReadElementString();
        }

        internal IPCMessageHeader(IPCServiceContext serviceContext)
        {
            Context = serviceContext;
            ServiceName = serviceContext.ServiceInfo.Name;
            ServiceAddress = serviceContext.ServiceInfo.Address.ToString();
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteStartElement("ServiceName");
            writer.WriteString(ServiceName);
            writer.WriteEndElement();

            writer.WriteStartElement("ServiceAddress");
            writer.WriteString(ServiceAddress);
            writer.WriteEndElement();
        }
        /// <summary>
        /// FindHeader yields -1 when no header with this name and namespace is present, and callers
        /// test for that value.
        /// </summary>
        public static int GetIPCSourceHeaderIndex(MessageHeaders headers)
        {
            return headers.FindHeader(HeaderName, "http://www.obvilix.com");
        }
    }
    class IpcMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        /// <summary>
        /// May be null, in which case AddSourceHeader attaches a fresh anonymous header to each
        /// message.
        /// </summary>
        IPCMessageHeader Header { get; set; }

        internal IpcMessageInspector(IPCMessageHeader header)
        {
            Header = header;
        }

        #region IClientMessageInspector Members
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            ValidateSourceHeader(reply);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            AddSourceHeader(request);
            return null;
        }
        #endregion

        #region IDispatchMessageInspector Members
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            ValidateSourceHeader(request);
            return null;
        }

        /// <summary>
        /// Drops the ServerSignatureContext extension from the current operation before the reply
        /// header is added.
        /// </summary>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var extension = OperationContext.Current.Extensions.Find<ServerSignatureContext>();
            OperationContext.Current.Extensions.Remove(extension);

            AddSourceHeader(reply);
        }
        #endregion

        #region IpcMessageInspector Helper Members
        /// <summary>
        /// A null message is ignored and an empty one is refused. The header is only added when
        /// none is present, so a header already on the outgoing message is kept rather than
        /// duplicated, such as the one WcfProvider.Using adds inside its OperationContextScope.
        /// </summary>
        void AddSourceHeader(Message message)
        {
            if (message == null)
            {
                return;
            }
            if (message.IsEmpty)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            if (MessageInfo.IPCMessageHeader.GetIPCSourceHeaderIndex(message.Headers) == -1)
            {
                if (Header == null)
                {
                    var header = new MessageInfo.IPCMessageHeader();
                    message.Headers.Add(header);
                }
                else
                {
                    message.Headers.Add(Header);
                }
            }
        }

        /// <summary>
        /// Passes only when the IPCSource header exists and its ServiceName is non-empty;
        /// ServiceAddress is read but not checked.
        /// </summary>
        void ValidateSourceHeader(Message message)
        {
            if (message == null)
            {
                return;
            }
            if (message.IsEmpty)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            int index = MessageInfo.IPCMessageHeader.GetIPCSourceHeaderIndex(message.Headers);
            if (index == -1)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            var header = new MessageInfo.IPCMessageHeader(message.Headers.GetReaderAtHeader(index));
            if (string.IsNullOrEmpty(header.ServiceName))
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }
        }
        #endregion
    }

    class IpcMessageInspectorBehaviour : IEndpointBehavior
    {
        IPCMessageHeader Header { get; set; }
        /// <summary>
        /// Handed to the ServerMessageDispatchInspector created for each dispatch endpoint.
        /// </summary>
        int MaxBufferSize { get; set; }

        internal IpcMessageInspectorBehaviour(int maxBufferSize)
        {
            MaxBufferSize = maxBufferSize;
        }

        internal IpcMessageInspectorBehaviour(int maxBufferSize, IPCMessageHeader header)
            : this(maxBufferSize)
        {
            Header = header;
        }

        #region IEndpointBehavior Members
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new IpcMessageInspector(Header));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            IDispatchMessageInspector inspector;

            // The buffer-size inspector is added to the collection before the IPC inspector, so it
            // comes first in the dispatch runtime's inspector list.
            inspector = new ServerMessageDispatchInspector(MaxBufferSize);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);

            inspector = new IpcMessageInspector(Header);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion
    }
} // Obvilix.CoreWorkstation.MessageInfo
