// Stand-in for a CertEnroll enumeration: the values the installers use.
namespace CERTENROLLLib
{
    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0,
    }
}
