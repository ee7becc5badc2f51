/*
 * Holds one X509Certificate2 in the Certificate property, which the constructors set by looking it
 * up by simple name in the local machine's personal store, by name plus thumbprint there, by
 * loading a file, or by taking one directly. The name, thumbprint and private-key properties and
 * the export and add-to-store methods all work on that one certificate. File exports go through
 * ProcessFilePath, which checks the target folder and forces the extension.
 * GetCertificateFromStore and RemoveCertificate work on any store and on certificates passed in,
 * without reading or changing Certificate.
 */
#region

using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.Common;

#endregion

// ReSharper disable once CheckNamespace
namespace Obvilix.Common.CertificateManager
{
    public class CertificateManager
    {
        /// <summary>
        /// Logs errors before the constructors rethrow, and in place of throwing in
        /// RemoveCertificate.
        /// </summary>
        private readonly Tracing m_tracer = new Tracing("Common", "CertificateManager");

        public CertificateManager(string certificateName)
        {
            // Starts from an empty certificate, so if no store entry matches, Certificate is not
            // null but holds no certificate data.
            Certificate = new X509Certificate2();
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 cert = enumerator.Current;
                // The simple name must match exactly under the current culture. The loop breaks on
                // the first match, so with duplicate names the store's enumeration order decides
                // which certificate is kept.
                if (cert.GetNameInfo(X509NameType.SimpleName, false).Equals(certificateName, StringComparison.CurrentCulture))
                {
                    Certificate = cert;
                    break;
                }
            }
            store.Close();
        }

        public CertificateManager(string certificateName, string thumbPrint)
        {
            Certificate = new X509Certificate2();
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // A null or empty thumbprint ends the search at once and keeps the empty placeholder,
            // even if a certificate with that name exists.
            if (string.IsNullOrEmpty(thumbPrint))
            {
                store.Close();
                return;
            }

            // Strips spaces and upper-cases the thumbprint, so "ab cd 12" becomes "ABCD12" and
            // matches the store thumbprint after the same treatment.
            string normalizedThumbprint = thumbPrint.Replace( " ", "" ).ToUpperInvariant();

            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 cert = enumerator.Current;
                string _name = cert.GetNameInfo(X509NameType.SimpleName, false);
                // Both the thumbprint and the simple name must match, so a certificate whose name
                // differs is skipped even if its thumbprint is right.
                if (cert.Thumbprint.Replace(" ", "").ToUpperInvariant().Equals(normalizedThumbprint, StringComparison.CurrentCulture) && _name.Equals(certificateName, StringComparison.CurrentCulture))
                {
                    Certificate = cert;
                    break;
                }
            }
            store.Close();
        }

        public CertificateManager(string filePath, string password, bool testForKey)
        {
            try
            {
                // A missing file throws nothing and leaves Certificate null, unlike the store
                // constructors, which leave an empty placeholder.
                if (File.Exists(filePath))
                {
                    X509Certificate2 certificate;
                    if (!string.IsNullOrEmpty(password))
                    {
                        // The key goes into the machine key set and is marked exportable and
                        // persisted, which lets ExportPrivateKey write it out as PFX later.
                        certificate = new X509Certificate2(filePath, password,
                                                           X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                    }
                    else
                    {
                        // Without a password the file loads with default key flags.
                        certificate = new X509Certificate2(filePath);
                    }

                    // With testForKey, a certificate without a private key is refused. The generic
                    // catch below logs that exception and rethrows it.
                    if (testForKey && !HasPublicPrivateKey(certificate))
                        throw new Exception("The provided file doesn't contain a public/private key pair.");

                    Certificate = certificate;
                }
            }
            catch (CryptographicException ex)
            {
                // Both handlers log the same message and rethrow with the original stack intact.
                m_tracer.Error("Can't create a certificate", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_tracer.Error("Can't create a certificate", ex);
                throw;
            }
        }

        public CertificateManager(X509Certificate2 cert, bool testForKey)
        {
            try
            {
                // The exception thrown here goes through the catch below, which logs it and
                // rethrows it.
                if (testForKey && !HasPublicPrivateKey(cert))
                    throw new Exception("Certificate doesn't contain a public/private key pair.");

                Certificate = cert;
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got exception in CertificateManager", ex);
                throw;
            }
        }

        public X509Certificate2 Certificate { get; private set; }

        public string CertificateName
        {
            get
            {
                return Certificate.GetNameInfo(X509NameType.SimpleName, false);
            }
        }

        public string CertificateThumbPrint
        {
            get
            {
                return Certificate.Thumbprint;
            }
        }

        public bool HasPublicPrivateKey(X509Certificate2 cert)
        {
            // Only the private key is checked, because a certificate always carries its public
            // key.
            return cert.HasPrivateKey;
        }

        //Returns the private key associated with a certificate.
        public AsymmetricAlgorithm CertificatePrivateKey
        {
            get
            {
                return Certificate.PrivateKey;
            }
        }

        public void StoreCertificate(StoreName storeName, StoreLocation location)
        {
            var store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
            store.Close();
        }

        public string ExportPublicKey()
        {
            // Returns null when the certificate has no raw bytes. Otherwise it writes PEM-style
            // text with the whole base64 body on a single line.
            if (Certificate.RawData != null && Certificate.RawData.Length > 0)
            {
                string s1 = Convert.ToBase64String(Certificate.RawData);
                var sw = new StringWriter();
                sw.WriteLine("-----BEGIN CERTIFICATE-----");
                sw.WriteLine(s1);
                sw.WriteLine("-----END CERTIFICATE-----");
                sw.Close();
                return sw.ToString();
            }
            return null;
        }

        public void ExportPublicKey(string destFilePath)
        {
            // The extension is replaced, not appended, so "out/key.txt" becomes "out/key.cer"
            // under the full directory path.
            string destFullPath = ProcessFilePath(destFilePath, "cer");
            // Unlike the string overload, this one does not check RawData before encoding.
            string s1 = Convert.ToBase64String(Certificate.RawData);
            using (StreamWriter sw = File.CreateText(destFullPath))
            {
                sw.WriteLine("-----BEGIN CERTIFICATE-----");
                sw.WriteLine(s1);
                sw.WriteLine("-----END CERTIFICATE-----");
                sw.Close();
            }
        }

        public void ExportPrivateKey(string destFilePath, string password)
        {
            string filePath = ProcessFilePath(destFilePath, "pfx");
            // The PFX bundles the certificate with its private key, protected by the given
            // password.
            var bytes = Certificate.Export(X509ContentType.Pfx, password);
            File.WriteAllBytes(filePath, bytes);
        }

        public X509Certificate2 GetCertificateFromStore(string certName, string thumbPrint, StoreName storeName, StoreLocation location)
        {
            var certificateStore = new X509Store(storeName, location);
            certificateStore.Open(OpenFlags.ReadWrite);
            // The collection is taken before the store is closed, and the search then runs over
            // that collection.
            X509Certificate2Collection certificateContainer = certificateStore.Certificates;
            certificateStore.Close();

            X509Certificate2Enumerator en = certificateContainer.GetEnumerator();
            while (en.MoveNext())
            {
                X509Certificate2 cert = en.Current;
                // Here the name is compared ordinally with ==, while the constructors compare it
                // under the current culture.
                bool bname = cert.GetNameInfo(X509NameType.SimpleName, false) == certName;
                bool bthm;
                if (thumbPrint == null)
                {
                    // A null thumbprint matches any thumbprint, so the first certificate whose
                    // name matches is returned.
                    bthm = true;
                }
                else
                {
                    string certificateThumbPrint = cert.Thumbprint.Replace( " ", "" ).ToUpperInvariant();
                    string normalizedThumbprint = thumbPrint.Replace(" ", "").ToUpperInvariant();
                    bthm = certificateThumbPrint.Equals(normalizedThumbprint, StringComparison.CurrentCulture);
                }
                if (bname && bthm)
                    return cert;
            }
            return null;
        }

        public void RemoveCertificate(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller gets no sign that the certificate was
                // not removed.
                m_tracer.Error("In RemoveCertificate()", ex);
            }
        }

        private string ProcessFilePath(string filePath, string fileExtension)
        {
            // Both export methods pass a non-empty extension, so this assertion holds for every
            // call made in this class.
            m_tracer.Assert( !string.IsNullOrEmpty( fileExtension ), "!string.IsNullOrEmpty( fileExtension )");

            if (string.IsNullOrEmpty(filePath))
            {
                m_tracer.Error("Destination file path is not provided.");
                throw new Exception("Destination file path is not provided.");
            }

            // A relative path is resolved against the current working directory before its folder
            // is checked.
            string dirPath = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(dirPath))
                throw new Exception("Invalid destination folder.");

            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // A path that ends in a separator, such as "certs/", has no file name and is rejected
            // here.
            if (string.IsNullOrEmpty(fileName))
            {
                m_tracer.Error("Destination file path doesn't contain a file name.");
                throw new Exception("Invalid destination file path.");
            }
            fileName = fileName + "." + fileExtension;
            return Path.Combine(dirPath, fileName);
        }
    }
}
