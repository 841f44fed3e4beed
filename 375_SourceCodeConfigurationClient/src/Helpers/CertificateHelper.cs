using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Configuration.Client.Helpers
{
    /// <summary>
    /// Manages certificates for the client.
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// Reads the environment owner certificate from the machine store. Only works if you own the certificate files.
        /// </summary>
        /// <returns>Environment Owner Certificate</returns>
        public static X509Certificate2 GetLocalEnvironmentOwnerCertificate()
        {
            // The LocalMachine "My" store usually needs elevated rights to reach private keys;
            // without them the client certificate cannot authenticate.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            // OpenExistingOnly throws rather than creating the store if it is missing.
            store.Open(OpenFlags.OpenExistingOnly);

            // Only certificates that pass validity checks are kept, because validOnly is true.
            // First() throws InvalidOperationException if none match, and takes an arbitrary match
            // if several do.
            return store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, @"CN=Environment Owner, O=CALRELIO", true).OfType<X509Certificate2>().First();
        }

        /// <summary>
        /// Reads an X509 certificate from a file.
        /// </summary>
        /// <param name="file">Fully qualified file name</param>
        /// <param name="password">Password of the certificate file.</param>
        public static X509Certificate2 LoadCertificateFromFile(string file, string password) => new X509Certificate2(file, password, X509KeyStorageFlags.UserKeySet);
    }
}
