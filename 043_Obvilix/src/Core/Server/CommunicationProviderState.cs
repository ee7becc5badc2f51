/*
 * Gives the communication provider plugin the server's default certificate and the core object
 * passed in at construction.
 */
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.SDK;
using Obvilix.Core.CommunicationProvider;
using Obvilix.Server.Common;

using Obvilix.Common.CertificateManager;

namespace Obvilix.Core.Server
{
    /// <summary>
    /// A default implementation to allow the use of the communication provider plugin.
    /// </summary>
    internal class CommunicationProviderState : ICommunicationProviderState
    {
        /// <summary>
        /// Reads the certificate name and thumbprint from ServerConfig on every get and looks them
        /// up in the LocalMachine personal (My) store through a new CertificateManager, so nothing
        /// is cached between reads.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                var name = ServerConfig.Instance.DefaultCertificate.CertificateName;
                var thumbPrint = ServerConfig.Instance.DefaultCertificate.CertificateThumbprint;
                var certificateManager = new CertificateManager(name);
                var cert = certificateManager.GetCertificateFromStore(name, thumbPrint, StoreName.My, StoreLocation.LocalMachine);
                return cert;
            }
        }

        public ICoreBase Core
        {
            get;
            private set;
        }

        public CommunicationProviderState(ICoreBase core)
        {
            Core = core;
        }
    }
}
