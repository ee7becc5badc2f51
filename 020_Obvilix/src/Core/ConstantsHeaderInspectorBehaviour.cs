/*
 * Defines a custom SOAP header that carries a workstation GUID and a discovered flag, and a client
 * endpoint behaviour that puts that one header instance on every outgoing request. The behaviour
 * installs a message inspector in ApplyClientBehavior. The inspector adds the header in
 * BeforeSendRequest and ignores replies. On the receiving side, GetHeaderReader locates the header
 * in a message, and its reader goes to the XML constructor to rebuild the values.
 */
using System;
using System.Xml;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Obvilix.Console.Common;

namespace Obvilix.Core
{
    public class ObvilixMessageHeader : MessageHeader
    {
        private const string HeaderName = "Obvilix";
        private const string HeaderNamespace = "www.obvilix.com";
        private const string Version = "1.0";

        public WorkstationId WorkstationId { get; private set; }
        public bool IsDiscovered { get; private set; }

        public ObvilixMessageHeader(WorkstationId workstation, ConnectionInfo info)
        {
            // A connection whose info has no core agent version counts as discovered. Only then is
            // the isDiscovered attribute written; otherwise it is left out entirely.
            IsDiscovered = info.CoreAgentVersion == null;
            WorkstationId = workstation;
        }

        public ObvilixMessageHeader(XmlDictionaryReader reader)
        {
            // The reader starts at the header element. The first Read moves to TargetWorkstation,
            // whose isDiscovered attribute is parsed, and a missing or unparseable attribute
            // yields false. The second Read moves to the text node that holds the GUID.
            reader.Read();
            bool bTmp;
            bool.TryParse(reader["isDiscovered"], out bTmp);
            IsDiscovered = bTmp;
            reader.Read();
            WorkstationId = new WorkstationId(reader.Value);
        }

        public static XmlDictionaryReader GetHeaderReader(MessageHeaders headers)
        {
            XmlDictionaryReader reader = null;
            // FindHeader gives -1 when no header has this name and namespace, and the method then
            // returns null.
            var headerIndex = headers.FindHeader(HeaderName, HeaderNamespace);
            if (headerIndex != -1)
            {
                reader = headers.GetReaderAtHeader(headerIndex);
            }
            return reader;
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteAttributeString("version", Version);
            writer.WriteStartElement("TargetWorkstation");

            if (IsDiscovered)
            {
                writer.WriteAttributeString("isDiscovered", "true");
            }

            // Writes the GUID in braced format with its hex digits upper-cased.
            writer.WriteString(WorkstationId.guid.ToString("B").ToUpperInvariant());
            writer.WriteEndElement();
        }

        public override string Name
        {
            get { return HeaderName; }
        }

        public override string Namespace
        {
            get { return HeaderNamespace; }
        }

    }

    internal class ConstantsHeaderMessageInspector : IClientMessageInspector
    {
        private MessageHeader Header { get; set; }

        internal ConstantsHeaderMessageInspector(MessageHeader header)
        {
            Header = header;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Adds the single header object built at construction to each request. Returning null
            // means no correlation state reaches AfterReceiveReply.
            request.Headers.Add(Header);
            return null;
        }
    }

    public class ConstantsHeaderInspectorBehaviour : IEndpointBehavior
    {
        private MessageHeader Header { get; set; }

        public ConstantsHeaderInspectorBehaviour(MessageHeader header)
        {
            Header = header;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime gets a new inspector, and all of them share this behaviour's
            // header.
            var messageInspector = new ConstantsHeaderMessageInspector(Header);
            clientRuntime.MessageInspectors.Add(messageInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

        }

        public void Validate(ServiceEndpoint endpoint)
        {

        }

        #endregion
    }
}
