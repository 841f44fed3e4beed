// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum X509KeySpec
    {
        XCN_AT_NONE = 0,
        XCN_AT_KEYEXCHANGE = 1,
        XCN_AT_SIGNATURE = 2,
    }
}
