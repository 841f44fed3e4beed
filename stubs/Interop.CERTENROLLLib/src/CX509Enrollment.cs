// Stand-in for the CertEnroll object CX509Enrollment: the members the installers call.
using System;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport, Guid("6567E86B-53B9-4ACA-83AB-6CC16C47881F"), CoClass(typeof(CX509EnrollmentClass))]
    public interface CX509Enrollment
    {
        void InitializeFromRequest(CX509CertificateRequestCertificate pRequest);
        string CertificateFriendlyName { get; set; }
        string CreateRequest(EncodingType encoding);
        void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword);
        string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding);
    }
}
