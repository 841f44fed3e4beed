// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum X509CertificateEnrollmentContext
    {
        ContextUser = 1,
        ContextMachine = 2,
    }
}
