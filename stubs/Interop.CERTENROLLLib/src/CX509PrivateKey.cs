// Stand-in for the CertEnroll object CX509PrivateKey: the members the installers call.
using System;
using System.Runtime.InteropServices;

namespace CERTENROLLLib
{
    [ComImport, Guid("F8BA9BC1-2517-415F-B35E-740BC8B2E125"), CoClass(typeof(CX509PrivateKeyClass))]
    public interface CX509PrivateKey
    {
        string ProviderName { get; set; }
        bool MachineContext { get; set; }
        int Length { get; set; }
        X509KeySpec KeySpec { get; set; }
        X509PrivateKeyExportFlags ExportPolicy { get; set; }
        void Create();
    }
}
