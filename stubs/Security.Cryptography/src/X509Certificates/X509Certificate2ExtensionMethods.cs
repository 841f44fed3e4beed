// Stand-in for the CLR Security library's certificate extensions: whether a certificate's private key is held by CNG,
// and that key.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Security.Cryptography.X509Certificates
{
    public static class X509Certificate2ExtensionMethods
    {
        public static bool HasCngKey(this X509Certificate2 certificate)
        {
            return certificate.HasPrivateKey && GetCngPrivateKey(certificate) != null;
        }

        /// <summary>
        /// The CNG key holding the certificate's private key; null when the key is not held by CNG.
        /// </summary>
        public static CngKey GetCngPrivateKey(this X509Certificate2 certificate)
        {
            var rsa = certificate.GetRSAPrivateKey() as RSACng;
            if (rsa != null)
            {
                return rsa.Key;
            }
            return (certificate.GetECDsaPrivateKey() as ECDsaCng)?.Key;
        }
    }
}
