namespace Obvilix.Server.Common
{
    /// <summary>
    /// The certificate the server's services use, found in LocalMachine\My by name and thumbprint.
    /// </summary>
    public class CertificateConfig : ServerConfigXmlBase
    {
        public CertificateConfig()
        {
            CertificateName = string.Empty;
            CertificateThumbprint = string.Empty;
        }

        public string CertificateName { get; set; }
        public string CertificateThumbprint { get; set; }

        public bool Configured
        {
            get { return !string.IsNullOrEmpty(CertificateName) && !string.IsNullOrEmpty(CertificateThumbprint); }
        }
    }
}
