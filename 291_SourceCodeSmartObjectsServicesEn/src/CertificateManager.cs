/*
 * Defines four service configuration entries that say where to find an X.509 certificate, then
 * uses them to find that certificate in a certificate store. The store location, store name and
 * search method are read as enum names and fall back to CurrentUser, My and FindBySubjectName when
 * the stored text does not parse. AddX509CertificateConfigurationSettings creates the entries with
 * those same defaults and an empty search value, so nothing is looked up until a search value is
 * supplied.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    using global::SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
    using global::SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using System.Security.Cryptography.X509Certificates;

    internal static class CertificateManager
    {
        #region Fields

        private const string FailedToFindValidX509 = "Failed to find a valid certificate at the location specified.";
        private const string FoundMoreThanOneX509 = "Found more than one valid certificate.  Try narrowing your search parameters.";

        private const string CertificateStoreName = "Certificate Store Name";
        private const string CertificateStoreLocation = "Certificate Store Location";

        /// <summary>
        /// Public, unlike the other keys, so code outside this class can refer to the search value
        /// by the same key.
        /// </summary>
        public const string CertificateSearchValue = "Certificate Search Value";
        private const string CertificateSearchMethod = "Certificate Search Method";

        #endregion

        #region Methods

        private static StoreLocation GetX509StoreLocation(ServiceConfiguration serviceConfiguration)
        {
            // A missing or non-string value becomes null and fails to parse, as does an unknown
            // name such as "Nowhere", so the default is used instead of an error.
            if (!System.Enum.TryParse(serviceConfiguration[CertificateStoreLocation] as string, out StoreLocation storeLocation))
                storeLocation = StoreLocation.CurrentUser;

            return storeLocation;
        }

        private static StoreName GetX509StoreName(ServiceConfiguration serviceConfiguration)
        {
            if (!System.Enum.TryParse(serviceConfiguration[CertificateStoreName] as string, out StoreName storeName))
                storeName = StoreName.My;

            return storeName;
        }

        private static X509FindType GetX509FindType(ServiceConfiguration serviceConfiguration)
        {
            if (!System.Enum.TryParse(serviceConfiguration[CertificateSearchMethod] as string, out X509FindType findType))
                findType = X509FindType.FindBySubjectName;

            return findType;
        }

        private static string GetX509FindValue(ServiceConfiguration serviceConfiguration)
        {
            return serviceConfiguration[CertificateSearchValue] as string;
        }

        #endregion

        #region Internal Methods

        internal static void AddX509CertificateConfigurationSettings(ServiceConfiguration serviceConfiguration)
        {
            // Defaults here match the fallbacks in the parsing helpers, so an untouched entry and
            // an unparsable one lead to the same store and search method.
            serviceConfiguration.Add(CertificateStoreLocation, false, StoreLocation.CurrentUser.ToString());
            serviceConfiguration.Add(CertificateStoreName, false, StoreName.My.ToString());
            serviceConfiguration.Add(CertificateSearchMethod, false, X509FindType.FindBySubjectName.ToString());
            serviceConfiguration.Add(CertificateSearchValue, false, string.Empty);
        }

        internal static bool IsConfigured(ServiceConfiguration serviceConfiguration)
        {
            return !string.IsNullOrWhiteSpace(GetX509FindValue(serviceConfiguration));
        }

        internal static X509Certificate2 GetX509Certificate(ServiceConfiguration serviceConfiguration)
        {
            var x509Find = GetX509FindValue(serviceConfiguration);
            if (string.IsNullOrEmpty(x509Find))
                return null;

            X509Store store = new X509Store(GetX509StoreName(serviceConfiguration), GetX509StoreLocation(serviceConfiguration));
            // OpenExistingOnly makes Open throw for a store that does not exist rather than
            // creating it.
            store.Open(OpenFlags.OpenExistingOnly);

            try
            {
                // Passing true returns only certificates that pass validation, so an expired or
                // untrusted match counts as not found.
                X509Certificate2Collection collection = store.Certificates.Find(GetX509FindType(serviceConfiguration), x509Find, true);
                // Exactly one match is required: two or more means the search value is ambiguous,
                // and zero means not found.
                if (collection.Count == 1)
                {
                    return collection[0];
                }
                else
                {
                    if (collection.Count > 1)
                        throw new ServiceConfigurationException(FoundMoreThanOneX509, null);
                    else
                        throw new ServiceConfigurationException(FailedToFindValidX509, null);
                }
            }
            finally
            {
                // Runs on every path, so the store is closed after the return as well as after
                // either exception.
                store.Close();
            }
        }

        #endregion
    }
}
