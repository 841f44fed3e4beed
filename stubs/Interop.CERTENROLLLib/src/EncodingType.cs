// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1,
    }
}
