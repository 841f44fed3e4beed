using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Creates self-signed certificates without the certificate enrollment objects, for the systems
    /// where those are not used.
    /// </summary>
    public static class CertificatesLegacy
    {
        /// <summary>
        /// A certificate for "CN=" plus the subject name, valid from start to end, with a 2048-bit RSA
        /// key in the machine's key store that can be exported when exportable is set.
        /// </summary>
        public static X509Certificate2 Create(string subjectName, DateTime startTime, DateTime endTime, bool exportable)
        {
            using (RSA key = RSA.Create())
            {
                key.KeySize = 2048;
                var request = new CertificateRequest("CN=" + subjectName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = request.CreateSelfSigned(startTime, endTime))
                {
                    var flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet;
                    if (exportable)
                        flags |= X509KeyStorageFlags.Exportable;

                    return new X509Certificate2(certificate.Export(X509ContentType.Pfx), (string)null, flags);
                }
            }
        }
    }
}
