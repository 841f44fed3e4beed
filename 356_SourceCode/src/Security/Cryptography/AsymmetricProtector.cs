using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Security.Cryptography
{
    /// <summary>
    /// Asymmetric encryption with the RSA key of a certificate from a certificate store.
    /// </summary>
    public static class AsymmetricProtector
    {
        /// <summary>
        /// A decryptor over the certificate with this thumbprint; decrypting needs the certificate's private key.
        /// </summary>
        public static IAsymmetricDecryptor CreateDecryptor(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                if (found.Count == 0)
                {
                    throw new CryptographicException($"No certificate with thumbprint {thumbprint} in {storeLocation}\\{storeName}.");
                }
                return new CertificateDecryptor(found[0]);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// An encryptor over the certificate with this thumbprint; encrypting needs its public key only.
        /// </summary>
        public static IAsymmetricEncryptor CreateEncryptor(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            return CreateDecryptor(thumbprint, storeName, storeLocation);
        }

        private sealed class CertificateDecryptor : IAsymmetricDecryptor
        {
            private readonly X509Certificate2 _certificate;

            public CertificateDecryptor(X509Certificate2 certificate)
            {
                _certificate = certificate;
            }

            public byte[] Encrypt(byte[] plaintext)
            {
                using (var rsa = _certificate.GetRSAPublicKey())
                {
                    return rsa.Encrypt(plaintext, RSAEncryptionPadding.OaepSHA1);
                }
            }

            public byte[] Decrypt(byte[] ciphertext)
            {
                using (var rsa = _certificate.GetRSAPrivateKey())
                {
                    return rsa.Decrypt(ciphertext, RSAEncryptionPadding.OaepSHA1);
                }
            }

            public void Dispose()
            {
                _certificate.Reset();
            }
        }
    }
}
