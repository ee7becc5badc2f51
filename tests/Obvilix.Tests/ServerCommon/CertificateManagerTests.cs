/*
 * Tests the certificate manager against a self-signed certificate made with the openssl
 * command-line tool. The test packs the certificate and its key into a password-protected PFX,
 * loads it, and checks that a certificate file without its key is refused. It then stores the
 * certificate in the local machine's personal store, finds it by subject name and by thumbprint,
 * and removes it again. The PFX's folder and the stored certificate are removed in the finally
 * block even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Common.CertificateManager;
using Xunit;

namespace Obvilix.Tests.ServerCommon
{
    public class CertificateManagerTests
    {
        static void OpenSsl(string arguments)
        {
            // The openssl program must be found on the PATH; standard error is redirected so its
            // output stays out of the test log.
            using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Standard error is read to the end before waiting, so the process cannot block on
                // a full pipe and hang the wait.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void LoadsAPfxStoresItAndFindsItByName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "certmgr-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A unique subject name, so the lookups by name match only this run's certificate.
            string name = "ObvilixTest-" + Guid.NewGuid().ToString("N");
            string key = Path.Combine(dir, "key.pem"), cer = Path.Combine(dir, "server.cer"), pfx = Path.Combine(dir, "server.pfx");
            // Makes a two-day RSA certificate with its key left unencrypted, so the next step can
            // read the key without a passphrase.
            OpenSsl(string.Format("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN={0} -keyout \"{1}\" -out \"{2}\"", name, key, cer));
            // Packs key and certificate under the password "pw", using SHA1 and 3DES for
            // encryption and the MAC rather than the tool's defaults.
            OpenSsl(string.Format("pkcs12 -export -inkey \"{0}\" -in \"{1}\" -out \"{2}\" -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", key, cer, pfx));

            var loaded = new CertificateManager(pfx, "pw", true);
            // The name read from the PFX is the CN given to openssl.
            Assert.Equal(name, loaded.CertificateName);
            // A certificate file without its key is refused when a key is required.
            Assert.ThrowsAny<Exception>(() => new CertificateManager(cer, null, true));

            loaded.StoreCertificate(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                var found = new CertificateManager(name);
                Assert.Equal(loaded.CertificateThumbPrint, found.CertificateThumbPrint);
                // The thumbprint is passed in lower case and still matches the stored one.
                Assert.Equal(loaded.CertificateThumbPrint, new CertificateManager(name, loaded.CertificateThumbPrint.ToLowerInvariant()).CertificateThumbPrint);
                // A thumbprint that fits no certificate gives null instead of throwing.
                Assert.Null(new CertificateManager(name).GetCertificateFromStore(name, "00", StoreName.My, StoreLocation.LocalMachine));
            }
            finally
            {
                loaded.RemoveCertificate(loaded.Certificate, StoreName.My, StoreLocation.LocalMachine);
                Directory.Delete(dir, true);
            }
            // After removal, a lookup by name with no thumbprint finds nothing.
            Assert.Null(loaded.GetCertificateFromStore(name, null, StoreName.My, StoreLocation.LocalMachine));
        }
    }
}
