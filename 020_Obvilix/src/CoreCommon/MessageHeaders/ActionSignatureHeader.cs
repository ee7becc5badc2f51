/*
 * Carries a signature over a SOAP action and a UTC timestamp inside a message header. One
 * constructor signs the action and timestamp with a certificate for sending, and the other
 * rebuilds the header from the XML of a received message. Validate signs the same text again and
 * checks it against a certificate. GetHeaderReader finds the header in a message, and the
 * inspector passes its reader to the reading constructor.
 */
using Obvilix.CoreWorkstation;
using System;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace Obvilix.CoreCommon.MessageHeaders
{
    internal class ActionSignatureHeader : MessageHeader
    {
        private static readonly string SignatureElementName = "ActionSignature";
        private readonly string TimeStampAttribute = "timestamp";

        public DateTime TimeStamp { get; private set; }
        public Byte[] Signature { get; private set; }

        public override string Name
        {
            get { return SignatureElementName; }
        }

        public override string Namespace
        {
            get { return "http://schemas.example"; }
        }

        /// <summary>
        /// Expects a reader placed on the header element by GetHeaderReader; a missing timestamp
        /// attribute or a non-base64 body makes the parse calls throw.
        /// </summary>
        public ActionSignatureHeader(String action, XmlDictionaryReader reader)
        {
            Action = action;

            // Moves from the header element onto the inner ActionSignature element written by
            // OnWriteHeaderContents.
            reader.Read();

            // The ticks are read back exactly, so the text rebuilt in Validate matches what was
            // signed even though the DateTime kind is not restored.
            TimeStamp = new DateTime(long.Parse(reader[TimeStampAttribute]));
            Signature = Convert.FromBase64String(reader.ReadElementString());
        }

        public ActionSignatureHeader(String action, ObvilixCertificate certificate)
        {
            Action = action;
            TimeStamp = DateTime.Now.ToUniversalTime();

            // Signs the UTF-8 bytes of the action with the decimal tick count appended; action
            // "Do" at 100 ticks gives the text "Do100".
            Byte[] dataToSign = Encoding.UTF8.GetBytes(action + TimeStampString);
            Signature = certificate.SignData(dataToSign);
        }

        private string TimeStampString
        {
            // The tick count is both the attribute value on the wire and part of the signed text,
            // so both sides produce the same string.
            get { return TimeStamp.Ticks.ToString(); }
        }

        private string Action { get; set; }

        public void Validate(ObvilixCertificate certificate)
        {
            Byte[] dataToSign = Encoding.UTF8.GetBytes(Action + TimeStampString);
            if (!certificate.ValidateSignature(dataToSign, Signature))
            {
                throw new System.Security.SecurityException("Invalid signature");
            }
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer,
                                                      MessageVersion messageVersion)
        {
            writer.WriteStartElement(SignatureElementName);
            writer.WriteAttributeString(TimeStampAttribute, TimeStampString);
            // The body is the base64 text of the signature bytes, which the reading constructor
            // decodes.
            writer.WriteString(Convert.ToBase64String(Signature));
            writer.WriteEndElement();
        }

        public static XmlDictionaryReader GetHeaderReader(System.ServiceModel.Channels.MessageHeaders headers)
        {
            XmlDictionaryReader result = null;
            // Returns null when the message carries no such header.
            int headerIndex = headers.FindHeader(SignatureElementName, "http://schemas.example");
            if (headerIndex != -1)
            {
                result = headers.GetReaderAtHeader(headerIndex);
            }

            return result;
        }
    }
}
