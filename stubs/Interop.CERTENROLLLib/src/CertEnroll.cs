// Stand-in for the CertEnroll COM library: its objects exist only where Windows registers the library.
using System;

namespace CERTENROLLLib
{
    static class CertEnroll
    {
        internal static PlatformNotSupportedException NotAvailable()
        {
            return new PlatformNotSupportedException("The certificate enrollment library (CertEnroll) is not available on this machine.");
        }
    }
}
