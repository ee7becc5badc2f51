/*
 * Loads one test certificate from an embedded PKCS#12 blob, either with its private key or reduced
 * to its public part. The private-key form is given to whichever side signs or decrypts, and the
 * public form to the side that verifies or encrypts.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Tests.Agent
{
    /// <summary>
    /// A self-signed test certificate (RSA 1024, with private key, empty password) for the core server.
    /// </summary>
    static class TestCertificate
    {
        /// <summary>
        /// Base64 of the PFX file; WithPrivateKey decodes it and reads it with an empty password.
        /// </summary>
        const string Pfx = "MIIGEQIBAzCCBdcGCSqGSIb3DQEHAaCCBcgEggXEMIIFwDCCAr8GCSqGSIb3DQEHBqCCArAwggKsAgEAMIICpQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIaxLEvvNDJEUCAggAgIICeBgm2HPfBr2kGNY0P55nzgThh0Kngye/+Lh7n5O57FM/FGzeQMxuhaIk6cBkyHgr3eZcxVfuZvmzMyzp+a8SYshWGZCOT58VcsaFsKGEBLxKW7fzi9/bcN38gBtOMB5inQmgacCKapo+cBldd43MAeRrURBjdJvbeberH4HvDsrkBXsRfuTG/osrIihKJpQPuG3kVmYaXk4DhxdNWff9UNNVmF4rvxZ2Mo8pSA/lpPrED+4qtDFwJWDjxNTJcFiPW6azlu+vbkTtjG2VGGNY/jtxyjtS0J6xTwRe92NLLH5E4rHs3dbI/DPZmMpP1xT/k3ccRLYreAma2R8EmfE4ombZWQDbwL2Rj+vEzlyQyOPjj4ggc6VACEE24My7MBNBg81YxkbzX2pXSVlQiywplNczJdtKFH6Y7/jMGKo8g/8ZY70xlIGn+ri0F4R6uo8UlKSo5wJmV2W9aectr/PE8K+PG7MOOu1zqUbXniySxNlODPgvHYWcrspr/WGTV5D4jPKY8nD319Q8eiTRtscCjot/x7uI7xMuPxzg5KkasrTrXMI3dg9Z7iElgGY0TzqgsUGMDzBb5h8P+wCCjK2OK+piuPaG9S0BvayTAceR9rxSvi+pRe8FjaxxnZWA0I5SzKjLBhOit6U5DIwJHKaGIJba8z+fuDyDI7LEuuahYsywePIJQRMeF+DkHeZuJm8z1v5ZjpSo2wBnz85fwuYHb2eelcUb1lHPJy0h6Yeumji2QXJGDiKpigVaAB842y09Dc9EpBzZmKxdW0uY3iX0kMAr6eG5Dre+3zQ0Yymr5Zx+KcggtyHtw2Xu5VCccp8F9kgVF5+HQ0ELMIIC+QYJKoZIhvcNAQcBoIIC6gSCAuYwggLiMIIC3gYLKoZIhvcNAQwKAQKgggKmMIICojAcBgoqhkiG9w0BDAEDMA4ECBvVKxiZ/KLUAgIIAASCAoA8G6hlD8x1MtrdDx57bHICDXUYrPgwcOwEmfnLKfevHmQt13jR830B0tpme+vJAaM3fyFykNCJh83/R30kRtS2eDv86lBq5/saXlW6tizaN6YvykGLZJFvl2An3Q3kLSh2+ZAFiqgmlWg+KN/Rg4X2HZ6OwlhnLzXlzJi/MsH087EOuhm6MjbpHZqItILN0ZmztC44S0HHMFy2mnJEKHURNsOpgyNswrs6DkY6xrD5HHYTvQs28g0tJz4m+qZwB4K/e9B2wXOsMX7bdqtxTyxoRHgJpHXbLLM5dtjCwY70QyK52uKsJQADFnoV465M6k6WiWqQ6g6Yw5+GZr8M2I2vUU6wNQ0JAeKLOd4bmfuAXUwxQyYtVjqDnrYLcFaMr5vROvQ4SgQjYI+fDkMKheulxhZ+nY91l++HUVokThPdbPpBgWRDDyoXxYPj+Hep0CUemwiS+rQ5yt/ti816Ju/FIJ7AX5FigJ+cmAGERD57549zUC4fm8L6gdSSVXVnJTXjTel4qlLIwAITUZ3kj1nSXISDp/MmB/2s66gm0pLU/afSCDQcF+L9l46ccZ/wpkeXg3GXwW/v97wIY6y+zCiUk+wExVcn26Z2ZiMKr7QRzrOKnMskNZrB01zYD05sfPHiBxZ83riLXMFCrmb1b4QAsrvUBAjxQX7ln8RnhCgWhhVjf9hAbUdHh4l6P7xluV8f073NFfp1pM4T2Ng/efVqAAdyOawj88U1+DMtlM9jT56X0V/GDCrVp2B8l8cKjymAXPpEcleTMLKWzcWqDNGkteu5R/bpy6ie64my+JbLPq7m1ZY/4KngB0DtkUZVz+2awII1L6N4NkSNCoRO+apvMSUwIwYJKoZIhvcNAQkVMRYEFAyvqSQCfa5QmvCCmOYuww+NVwTNMDEwITAJBgUrDgMCGgUABBTUzT5jKiPuX/naJusSvk8RoqraswQI8C6ZDDC1RxwCAggA";

        public static X509Certificate2 WithPrivateKey()
        {
            // Each call creates a new certificate object; Exportable marks the private key as
            // exportable.
            return new X509Certificate2(Convert.FromBase64String(Pfx), "", X509KeyStorageFlags.Exportable);
        }

        public static X509Certificate2 PublicOnly()
        {
            // RawData holds only the encoded certificate, so the copy built from it has the public
            // key and no private key.
            return new X509Certificate2(WithPrivateKey().RawData);
        }
    }
}
