// Stand-in for the CertEnroll object CX509CertificateRequestCertificate: the members the installers call.
using System;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport, Guid("608EC7F3-6EC1-4075-BD01-3688AEE1C2BE"), CoClass(typeof(CX509CertificateRequestCertificateClass))]
    public interface CX509CertificateRequestCertificate
    {
        void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, CX509PrivateKey pPrivateKey, string strTemplateName);
        CX500DistinguishedName Subject { get; set; }
        CX500DistinguishedName Issuer { get; set; }
        DateTime NotBefore { get; set; }
        DateTime NotAfter { get; set; }
        CObjectId HashAlgorithm { get; set; }
        void Encode();
    }
}
