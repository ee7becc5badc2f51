using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.ServiceModel;


namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// This class defines a certificate in which resides all the information required to 
	/// encrypt and sign data.
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class ObvilixCertificate
	{

		/// <summary>
		/// Gets the certificate data.
		/// </summary>
		/// <value>The certificate data.</value>
		[DataMember]
		byte[] CertificateData
		{
			get; set;
		}

		X509Certificate2 m_RealCertificate;
		/// <summary>
		/// Gets the certificate.
		/// </summary>
		/// <value>The certificate.</value>
		public X509Certificate2 Certificate
		{
			get
			{
				if (m_RealCertificate == null)
				{
					m_RealCertificate = new X509Certificate2(CertificateData);
				}
				return m_RealCertificate;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ObvilixCertificate"/> class.
		/// </summary>
		/// <param name="certificate">The certificate.</param>
		/// <exception cref="System.ArgumentNullException"></exception>
		public ObvilixCertificate(X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			m_RealCertificate = certificate;

			CertificateData = certificate.RawData;
		}

		/// <summary>
		/// Encrypts the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>System.Byte[].</returns>
		public byte[] Encrypt(byte[] data)
		{
			return (Certificate.PublicKey.Key as RSACryptoServiceProvider).Encrypt(data, true);
		}


		/// <summary>
		/// Signs the data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>System.Byte[].</returns>
		/// <exception cref="System.InvalidOperationException">Certificate must have private key to generate signatures</exception>
		public byte[] SignData(byte[] data)
		{
			if (!Certificate.HasPrivateKey)
			{
				throw new InvalidOperationException("Certificate must have private key to generate signatures");
			}

			RSACryptoServiceProvider rsa = Certificate.PrivateKey as RSACryptoServiceProvider;
			var sha1 = new SHA1CryptoServiceProvider();
			return rsa.SignData(data, sha1);
		}

		/// <summary>
		/// Validates the signature.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="signature">The signature.</param>
		/// <returns><c>true</c> if the signature is valid, <c>false</c> otherwise.</returns>
		public bool ValidateSignature(byte[] data, byte[] signature)
		{
			RSACryptoServiceProvider rsa = Certificate.PublicKey.Key as RSACryptoServiceProvider;
			var sha1 = new SHA1CryptoServiceProvider();
			return rsa.VerifyData(data, sha1, signature);
		}
	}
}
