/*
 * Finds certificates in Windows certificate stores. The static constructor reads the default store
 * location and name from app settings and falls back to LocalMachine and My when a value is
 * missing or does not parse. Thumbprint and serial number searches normalise the input and compare
 * it case-insensitively. Other searches use X509Certificate2Collection.Find and require exactly
 * one match.
 */
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Security.Cryptography
{
    public class X509Certificates
    {
        static X509Certificates()
        {
            StoreLocation defaultStoreLocation = StoreLocation.LocalMachine;
            string storeLocation = ConfigurationManager.AppSettings["SourceCode.Security.Cryptography.X509Certificates.DefaultStoreLocation"] ?? "LocalMachine";
            // Enum.TryParse is case-sensitive here, so "CurrentUser" is used while "currentuser"
            // falls back to LocalMachine.
            if (String.IsNullOrEmpty(storeLocation) || !Enum.TryParse(storeLocation, out defaultStoreLocation))
                defaultStoreLocation = StoreLocation.LocalMachine;
            DefaultStoreLocation = defaultStoreLocation;

            StoreName defaultStoreName = StoreName.My;
            string name = ConfigurationManager.AppSettings["SourceCode.Security.Cryptography.X509Certificates.DefaultStoreName"] ?? "My";
            if (String.IsNullOrEmpty(name) || !Enum.TryParse(name, out defaultStoreName))
                defaultStoreName = StoreName.My;
            DefaultStoreName = defaultStoreName;
        }

        /// <summary>
        /// Settable at run time. The two shorter overloads read it on each call.
        /// </summary>
        public static StoreLocation DefaultStoreLocation { get; set; }

        public static StoreName DefaultStoreName { get; set; }

        public static X509Certificate2 GetCertificateFromStore(StoreLocation location, StoreName name,
            X509FindType findType, object value)
        {
            var store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);

                // Example: " ab 12 CD " becomes "ab12CD" and matches a certificate with thumbprint
                // "AB12CD".
                if (findType == X509FindType.FindByThumbprint)
                {
                    var thumbprint = value.ToString();
                    //to ensure no space and invisible characters from GUI or end user, trim it at the start
                    thumbprint = thumbprint.Trim();
                    //remove embedded spaces
                    thumbprint = thumbprint.Replace(" ", "");

                    foreach (var cert in store.Certificates)
                    {
                        if (String.Equals(cert.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase) ||
                            String.Equals(cert.Thumbprint, thumbprint, StringComparison.InvariantCultureIgnoreCase))
                            return cert;
                    }
                }

                if (findType == X509FindType.FindBySerialNumber)
                {
                    var serialnumber = value.ToString();
                    //to ensure no space and invisible characters from GUI or end user, trim it at the start
                    serialnumber = serialnumber.Trim();
                    //remove embedded spaces
                    serialnumber = serialnumber.Replace(" ", "");


                    foreach (var cert in store.Certificates)
                    {
                        if (String.Equals(cert.SerialNumber, serialnumber, StringComparison.OrdinalIgnoreCase) ||
                            String.Equals(cert.SerialNumber, serialnumber, StringComparison.InvariantCultureIgnoreCase))
                            return cert;
                    }
                }

                // Reached for other find types, or when the manual loop found nothing. Find then
                // runs with the original untrimmed value and includes invalid or expired
                // certificates.
                X509Certificate2Collection certificates = store.Certificates.Find(findType, value, false);

                // Both zero matches and several matches throw, so callers never get an ambiguous
                // certificate.
                if (certificates.Count != 1)
                {
                    throw new InvalidOperationException(string.Format("Certificate not found: {0}", value));
                }
                var certificate = certificates[0];
                return certificate;
            }
            finally
            {
                // Runs whether a certificate was returned or an exception was thrown.
                store.Close();
            }
        }

        /// <summary>
        /// Searches the configured default location and store.
        /// </summary>
        public static X509Certificate2 GetCertificateFromStore(X509FindType findType, object value)
        {
            return GetCertificateFromStore(DefaultStoreLocation, DefaultStoreName, findType, value);
        }

        /// <summary>
        /// Matches on the full subject distinguished name in the default store.
        /// </summary>
        public static X509Certificate2 GetCertificateFromStore(string subjectDistinguishedName)
        {
            return GetCertificateFromStore(DefaultStoreLocation, DefaultStoreName, X509FindType.FindBySubjectDistinguishedName, subjectDistinguishedName);
        }
    }
}
