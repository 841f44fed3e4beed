/*
 * Declares installing a certificate by name, removing one passed as object, and fetching a signing
 * certificate as bytes or as a thumbprint.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public interface IUserCertificateService
    {
        void InstallCertificate(string certificateName);
        void RemoveCertificate(object userCertificate);
        byte[] GetK2SigningCertificate();
        string GetK2SigningCertificateThumbprint();
    }
}
