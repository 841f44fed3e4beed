// Stand-in for the creatable CertEnroll class CX500DistinguishedName: creating it fails where the library is not registered.
using System;

namespace CERTENROLLLib
{
    public class CX500DistinguishedNameClass : CX500DistinguishedName
    {
        public CX500DistinguishedNameClass()
        {
            throw CertEnroll.NotAvailable();
        }

        public void Encode(string strName, X500NameFlags nameFlags) { }
    }
}
