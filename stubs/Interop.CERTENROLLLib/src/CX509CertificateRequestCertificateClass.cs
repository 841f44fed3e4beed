// Stand-in for the creatable CertEnroll class CX509CertificateRequestCertificate: creating it fails where the library is not registered.
using System;

namespace CERTENROLLLib
{
    public class CX509CertificateRequestCertificateClass : CX509CertificateRequestCertificate
    {
        public CX509CertificateRequestCertificateClass()
        {
            throw CertEnroll.NotAvailable();
        }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, CX509PrivateKey pPrivateKey, string strTemplateName) { }
        public CX500DistinguishedName Subject { get; set; }
        public CX500DistinguishedName Issuer { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public CObjectId HashAlgorithm { get; set; }
        public void Encode() { }
    }
}
