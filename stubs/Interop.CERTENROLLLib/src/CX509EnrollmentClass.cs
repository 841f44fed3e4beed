// Stand-in for the creatable CertEnroll class CX509Enrollment: creating it fails where the library is not registered.
using System;

namespace CERTENROLLLib
{
    public class CX509EnrollmentClass : CX509Enrollment
    {
        public CX509EnrollmentClass()
        {
            throw CertEnroll.NotAvailable();
        }

        public void InitializeFromRequest(CX509CertificateRequestCertificate pRequest) { }
        public string CertificateFriendlyName { get; set; }
        public string CreateRequest(EncodingType encoding) { throw CertEnroll.NotAvailable(); }
        public void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword) { }
        public string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding) { throw CertEnroll.NotAvailable(); }
    }
}
