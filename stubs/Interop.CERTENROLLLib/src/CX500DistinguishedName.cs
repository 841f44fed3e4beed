// Stand-in for the CertEnroll object CX500DistinguishedName: the members the installers call.
using System;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport, Guid("708D3F44-7429-4EB5-85BC-FEA38640C5EF"), CoClass(typeof(CX500DistinguishedNameClass))]
    public interface CX500DistinguishedName
    {
        void Encode(string strName, X500NameFlags nameFlags);
    }
}
