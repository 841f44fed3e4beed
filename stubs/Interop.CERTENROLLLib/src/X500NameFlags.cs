// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0,
    }
}
