// Stand-in for the creatable CertEnroll class CX509PrivateKey: creating it fails where the library is not registered.
using System;

namespace CERTENROLLLib
{
    public class CX509PrivateKeyClass : CX509PrivateKey
    {
        public CX509PrivateKeyClass()
        {
            throw CertEnroll.NotAvailable();
        }

        public string ProviderName { get; set; }
        public bool MachineContext { get; set; }
        public int Length { get; set; }
        public X509KeySpec KeySpec { get; set; }
        public X509PrivateKeyExportFlags ExportPolicy { get; set; }
        public void Create() { }
    }
}
