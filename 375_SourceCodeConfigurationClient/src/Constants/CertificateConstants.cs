/*
 * Names two certificate subject distinguished names and one certificate store: the local machine's
 * personal store, given as location LocalMachine and name My.
 */
using static System.Security.Cryptography.X509Certificates.StoreLocation;

namespace SourceCode.Configuration.Client.Constants
{
    public static class CertificateConstants
    {
        public const string RegionOwnerSubject = "CN=Region Owner, O=CALRELIO";
        public const string EnvironmentOwnerSubject = "CN=Environment Owner, O=CALRELIO";
        public const System.Security.Cryptography.X509Certificates.StoreLocation Store = LocalMachine;
        public const string StoreName = "My";
    }
}
