using System;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Header the core server adds to the requests it sends to a workstation. It carries the server's
	/// signature over the request's action and body, so the workstation can check that the request
	/// comes from its core.
	/// </summary>
	public class ServerSignatureMessageHeader : MessageHeader
	{
		const string HeaderName = "ServerSignature";
		const string HeaderNamespace = "http://www.obvilix.com";

		/// <summary>
		/// Gets the signed data: the action and the body of the message.
		/// </summary>
		public byte[] MessageData { get; private set; }

		/// <summary>
		/// Gets the signature over MessageData.
		/// </summary>
		public byte[] Signature { get; private set; }

		public override string Name
		{
			get { return HeaderName; }
		}

		public override string Namespace
		{
			get { return HeaderNamespace; }
		}

		/// <summary>
		/// Signs the buffered message with the certificate's private key.
		/// </summary>
		public ServerSignatureMessageHeader(MessageBuffer message, ObvilixCertificate certificate)
		{
			MessageData = GetMessageData(message);
			Signature = certificate.SignData(MessageData);
		}

		/// <summary>
		/// Reads the header of a received message; the reader stands on the header element.
		/// </summary>
		public ServerSignatureMessageHeader(MessageBuffer message, XmlDictionaryReader reader)
		{
			MessageData = GetMessageData(message);
			Signature = Convert.FromBase64String(reader.ReadElementString());
		}

		protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
		{
			writer.WriteString(Convert.ToBase64String(Signature));
		}

		static byte[] GetMessageData(MessageBuffer buffer)
		{
			using (Message message = buffer.CreateMessage())
			using (XmlDictionaryReader body = message.GetReaderAtBodyContents())
			{
				body.MoveToContent();
				return Encoding.UTF8.GetBytes(message.Headers.Action + body.ReadOuterXml());
			}
		}
	}
}
