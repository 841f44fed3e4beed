/*
 * Wraps Windows certificate-store work for the installer: finding certificates by thumbprint in
 * LocalMachine stores, adding and removing them, creating self-signed ones, exporting and
 * importing PFX or public data, and granting a user rights on a private key file. Thumbprint
 * lookups go through the store-specific FindCertificate, which InstallCert and UninstallCert also
 * use to decide whether to act. Granting key access finds the certificate and copies it into My if
 * it was only in another store. It then locates the key file on disk with FindKeyLocation and
 * hands that path to the permissions helper. Subject checks reduce the certificate subject to its
 * CN and match it, wildcards allowed, against host names, and several methods catch and log errors
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CERTENROLLLib;
using Security.Cryptography.X509Certificates;
using SourceCode.Install.Common.Properties;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Common.Classes
{
    public static class Certificates
    {
        /// <summary>
        /// Grants user the given file-system rights on the private key file of the LocalMachine
        /// certificate with this thumbprint. Any failure, including a certificate that cannot be
        /// found, is logged and swallowed, so callers get no signal.
        /// </summary>
        public static void AddAccessToCertificate(string thumbPrint, string user, FileSystemRights rights)
        {
            try
            {
                SC_Trace.Write("Add private key access to cert for user: {0}", user);

                // The key file is taken from the personal store copy, so My is checked first.
                var cert = FindCertificate(thumbPrint, StoreName.My, StoreLocation.LocalMachine);

                if (cert == null)
                {
                    // The fallback searches Root and then My. A certificate found there is added
                    // to My and looked up again, so the rest of the method works on the My copy.
                    cert = FindCertificate(thumbPrint, StoreLocation.LocalMachine);
                    if (cert == null)
                    {
                        throw new Exception("Could not find certificate: " + thumbPrint + " in any store.");
                    }

                    // InstallCert skips the add when the thumbprint is already in My, and
                    // reinstalls when the stored copy lacks a private key.
                    InstallCert(cert, StoreName.My);

                    cert = FindCertificate(thumbPrint, StoreName.My, StoreLocation.LocalMachine);
                }
                SC_Trace.Write("Found key.");

                // CNG and legacy CSP keys expose their file names differently: CNG through the
                // key's UniqueName, CSP through the container's UniqueKeyContainerName. In both
                // cases that name is the file searched for under the crypto key folders.
                if (cert.HasCngKey())
                {
                    SC_Trace.Write("CNG.");

                    var cngKey = cert.GetCngPrivateKey();
                    var pkFilePath = Path.Combine(FindKeyLocation(cngKey.UniqueName), cngKey.UniqueName);

                    SC_Trace.Write("Private key path: {0}", pkFilePath);

                    Permissions.setFilePermissions(user, pkFilePath, rights);
                }
                else
                {
                    SC_Trace.Write("CSP.");
                    // The as-cast yields null for a non-RSA CSP key, and the next dereference then
                    // throws and ends in the catch below.
                    var rsaProvider = cert.PrivateKey as RSACryptoServiceProvider;

                    SC_Trace.Write("Found RSA provider");
                    var pkFilePath = Path.Combine(FindKeyLocation(rsaProvider.CspKeyContainerInfo.UniqueKeyContainerName), rsaProvider.CspKeyContainerInfo.UniqueKeyContainerName);

                    SC_Trace.Write("Private key path: {0}", pkFilePath);

                    Permissions.setFilePermissions(user, pkFilePath, rights);
                }

            }
            catch (Exception ex)
            {
                SC_Trace.WriteError("Could not set key access: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns false when the LocalMachine copy has no private key and also when anything
        /// throws. That includes a thumbprint not in the store: FindCertificate returns null and
        /// reading PrivateKey on it throws.
        /// </summary>
        public static bool CertificatePrivateKeyExists(string thumbPrint, StoreName store)
        {
            var result = true;
            try
            {
                SC_Trace.Write("Check if private key exists for cert: {0}", thumbPrint);

                var cert = FindCertificate(thumbPrint, store, StoreLocation.LocalMachine);

                if (cert.PrivateKey == null)
                {
                    SC_Trace.Write("No private key found");
                    result = false;
                }
                else
                {
                    SC_Trace.Write("Private key found");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.WriteError("Could not set get private: {0}", ex.ToString());
                result = false;
            }

            return result;
        }

        public static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string password, DateTime expiryDate, bool install, string friendlyName)
        {
            X509Certificate2 cert;
            // Server 2012 takes the legacy creation path and installs into both My and Root. Every
            // other OS version uses the private CertEnroll-based overload and installs only into
            // Root, and the password is passed only on that path.
            if (OperatingSystemVersion.Current.OSVersion != OSVersion.Server2012)
            {
                cert = CreateSelfSignedCertificate(subjectName, password, expiryDate, friendlyName);
                if (install)
                    InstallCert(cert, StoreName.Root);

            }
            else
            {
                cert = CertificatesLegacy.Create(subjectName, DateTime.Now, expiryDate, true);
                if (install)
                {
                    InstallCert(cert, StoreName.My);
                    InstallCert(cert, StoreName.Root);
                }
            }
            return cert;
        }

        /// <summary>
        /// Exports certificate and private key as a password-protected PFX and writes it to file.
        /// It returns the same bytes as Base64, the form that ExportEncodedCertToFile and
        /// ImportFromByteData accept.
        /// </summary>
        public static string ExportCertToFile(X509Certificate cert, string password, string file)
        {
            var exportedCert = cert.Export(X509ContentType.Pfx, password);

            System.IO.File.WriteAllBytes(file, exportedCert);
            return Convert.ToBase64String(exportedCert);
        }

        public static void ExportEncodedCertToFile(string encodedCertificate, string file)
        {
            var exportedCert = Convert.FromBase64String(encodedCertificate);

            System.IO.File.WriteAllBytes(file, exportedCert);
        }

        /// <summary>
        /// Exports the public part only, DER-encoded, with no key and no password.
        /// </summary>
        public static string ExportPublicCertToFile(X509Certificate cert, string file)
        {
            var exportedCert = cert.Export(X509ContentType.Cert);

            File.WriteAllBytes(file, exportedCert);
            return Convert.ToBase64String(exportedCert);
        }

        /// <summary>
        /// Searches Root first and then My, so a thumbprint present in both returns the Root copy.
        /// Exceptions, such as a store that cannot be opened, are logged and give null, just like a
        /// miss.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbPrint, StoreLocation location = StoreLocation.LocalMachine)
        {
            SC_Trace.Write("Find certificate: {0}", thumbPrint);
            try
            {
                SC_Trace.Write("Search in root");
                var result = FindCertificate(thumbPrint, StoreName.Root, location);

                if (result == null)
                {
                    SC_Trace.Write("Search in My");
                    result = FindCertificate(thumbPrint, StoreName.My, location);
                }

                return result;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not find cert: {0}", ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Opens the store read-only and returns the first thumbprint match, or null. Find is
        /// called with validOnly false, so expired or untrusted certificates are still returned,
        /// and exceptions from opening the store reach the caller.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbPrint, StoreName storeName, StoreLocation location = StoreLocation.LocalMachine)
        {
            SC_Trace.Write("Find cert start");
            var store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadOnly);

            SC_Trace.Write("Find certificate: {0} in store {1}", thumbPrint, storeName.ToString());

            var col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, false);

            SC_Trace.Write("Found {0} certificates", col.Count);

            if (col.Count == 0)
            {
                store.Close();
                return null;
            }

            var cert = col[0];
            store.Close();
            return cert;
        }

        /// <summary>
        /// Copies every certificate of the given store, Root unless another is named, into a new
        /// list with no filtering.
        /// </summary>
        public static List<X509Certificate2> GetAllPersonalCertificates(StoreLocation location, StoreName storeName = StoreName.Root)
        {
            var store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadOnly);

            var result = new List<X509Certificate2>();
            var enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var cert = enumerator.Current;
                result.Add(cert);
            }

            store.Close();
            return result;
        }

        /// <summary>
        /// Returns the common name from the subject, or an empty string for a null certificate, a
        /// null subject or no CN part. For "CN=web01.corp, O=Org" the parts are "CN=web01.corp" and
        /// "O=Org", so the result is "web01.corp".
        /// </summary>
        public static string GetCertificateSubject(X509Certificate2 cert)
        {
            var result = string.Empty;

            if (cert != null)
            {
                if (cert.Subject != null)
                {
                    var items = cert.Subject.Split(',');
                    foreach (var item in items)
                    {
                        var divider = item.Trim();

                        // ReSharper disable once StringLiteralTypo
                        if (divider.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                        {
                            result = divider.Replace("CN=", string.Empty);
                            break;
                        }
                    }
                }
                else
                {
                    SC_Trace.Write("Could not get certificate subject (subject null)");
                }
            }
            else
            {
                SC_Trace.Write("Could not get certificate subject (cert null)");
            }
            return result;
        }

        public static X509Certificate2 ImportFromByteData(string encodedCertificate, string password)
        {
            var unencodedCert = Convert.FromBase64String(encodedCertificate);

            // MachineKeySet with PersistKeySet keeps the private key in the machine key store
            // after this object is gone, so a copy added to a LocalMachine store still has a
            // usable key. Exportable allows the key to be exported again.
            var loadedCert = new X509Certificate2(unencodedCert, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            return loadedCert;
        }

        /// <summary>
        /// Shortcut that always targets the LocalMachine location.
        /// </summary>
        public static bool InstallCert(X509Certificate2 certificate, StoreName storeName)
        {
            return InstallCert(certificate, storeName, StoreLocation.LocalMachine);
        }

        /// <summary>
        /// Adds the certificate when its thumbprint is missing from the store. If it is present in
        /// My but stored without a private key, the stored copy is removed and this one added, so
        /// My ends up with a key-bearing copy. In any other store an existing entry is left alone,
        /// and the method returns false only when an exception was logged.
        /// </summary>
        public static bool InstallCert(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                SC_Trace.Write("Install Cert");
                SC_Trace.Write("Thumbprint: {0}", certificate.Thumbprint);
                SC_Trace.Write("StoreName: {0}", storeName.ToString());
                SC_Trace.Write("StoreLocation: {0}", storeLocation.ToString());

                if (FindCertificate(certificate.Thumbprint, storeName, storeLocation) == null)
                {
                    SC_Trace.Write("Certificate not found in store, adding.");
                    SC_Trace.Write("Install cert: {0}, to store: {1}, location: {2}", certificate.Thumbprint, storeName.ToString(), storeLocation.ToString());
                    var store = new X509Store(storeName, storeLocation);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificate);
                    store.Close();
                }
                else
                {
                    if(storeName == StoreName.My)
                    {
                        SC_Trace.Write("Personal store detected, ensure that private key exists");
                        if (!CertificatePrivateKeyExists(certificate.Thumbprint, storeName))
                        {
                            SC_Trace.Write("Certificate private key not present, reinstall certifcate");

                            SC_Trace.Write("Remove non-private key certificate from store");
                            UninstallCert(certificate, storeName, storeLocation);

                            var store = new X509Store(storeName, storeLocation);
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(certificate);
                            store.Close();
                            SC_Trace.Write("Reinstalled certificate");
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Certificate already in store, skipping add.");
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.WriteWarning("Failed to install certificate: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks in order that the key is fit for decryption, that the certificate is not
        /// archived, and that now lies inside the validity window. The first failure puts its
        /// reason in msg and the method returns false. Only CryptographicException is caught, so
        /// other errors reach the caller.
        /// </summary>
        public static bool IsValidEncryptionCert(X509Certificate2 cert, out string msg)
        {
            SC_Trace.WriteIndent("Start Check if cert is valid for encryption");

            msg = string.Empty;
            bool valid = true;

            try
            {
                if (cert.HasCngKey())
                {
                    // For CNG keys the Decryption usage bit is required, so a key marked only for
                    // signing fails here.
                    var keyUsage = cert.GetCngPrivateKey().KeyUsage;

                    SC_Trace.Write("Check KeyExchange");
                    SC_Trace.Write("KeyUsage: {0}", keyUsage);

                    if ((keyUsage & CngKeyUsages.Decryption) == 0)
                    {
                        throw new CryptographicException("Certificate is not purposed for encryption");
                    }
                }
                else
                {
                    SC_Trace.Write("Check private key");
                    if (!cert.HasPrivateKey)
                    {
                        throw new CryptographicException("Certificate does not have a private key");
                    }

                    SC_Trace.Write("Check KeyExchange");
                    // For CSP keys an empty KeyExchangeAlgorithm means the key offers no key
                    // exchange, so encryption is refused.
                    if (string.IsNullOrEmpty(cert.PrivateKey.KeyExchangeAlgorithm))
                    {
                        throw new CryptographicException("Certificate is not purposed for encryption");
                    }
                }

                SC_Trace.Write("Check archived");
                var now = DateTime.UtcNow;
                if (cert.Archived)
                {
                    throw new CryptographicException("Certificate is archived");
                }

                SC_Trace.Write("Check Valid");
                // Both bounds are exclusive: a time exactly at NotBefore or NotAfter also fails.
                if (now <= cert.NotBefore || now >= cert.NotAfter)
                {
                    throw new CryptographicException("Certificate is  expired or invalid");
                }
            }
            catch (CryptographicException ex)
            {
                SC_Trace.Write("Cert is not valid for encryption");
                msg = ex.Message;
                valid = false;
            }

            SC_Trace.WriteUnindent("End Check if cert is valid for encryption, valid: {0}", valid);

            return valid;
        }

        /// <summary>
        /// Mirrors InstallCert: the certificate is removed only when its thumbprint is found, and
        /// otherwise nothing happens. Returns false only when an exception was logged.
        /// </summary>
        public static bool UninstallCert(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                SC_Trace.Write("Uninstall Cert");
                SC_Trace.Write("Thumbprint: {0}", certificate.Thumbprint);
                SC_Trace.Write("StoreName: {0}", storeName.ToString());
                SC_Trace.Write("StoreLocation: {0}", storeLocation.ToString());

                if (FindCertificate(certificate.Thumbprint, storeName, storeLocation) != null)
                {
                    SC_Trace.Write("Certificate found in store, removing.");
                    SC_Trace.Write("Remove cert: {0}, from store: {1}, location: {2}", certificate.Thumbprint, storeName.ToString(), storeLocation.ToString());
                    var store = new X509Store(storeName, storeLocation);
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                    store.Close();
                }
                else
                {
                    SC_Trace.Write("Certificate not in store, skipping remove.");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.WriteWarning("Failed to remove certificate: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes when the certificate CN matches any host from the IIS site bindings, the bare
        /// machine name, or the machine name with its domain. A site that does not exist
        /// contributes no bindings, but the two machine-name hosts are still tried.
        /// </summary>
        public static bool ValidateCertificateSubjectMatchesSite(string siteName, X509Certificate2 cert)
        {
            SC_Trace.WriteIndent("Start ValidateCertificateSubjectMatchesSite");
            SC_Trace.Write("Check if site: {0}", siteName);
            SC_Trace.Write("Is valid for: {0}", cert.Subject);

            var urls = new List<string>();
            if (IIS7WebFunctions.SiteNameExists(siteName))
            {
                urls = IIS7WebFunctions.ListSiteURLs(IIS7WebFunctions.GetSiteID(siteName));
            }
            // These URLs are built only so that new Uri(...).Host yields the host name; the scheme
            // plays no part in matching.
            urls.Add("http://" + Environment.MachineName);
            urls.Add("http://" + Environment.MachineName + "." + UserAccounts.FriendlyDomainToLdapDomain(Environment.UserDomainName));

            var trimmedSubject = GetCertificateSubject(cert);
            SC_Trace.Write("Trimmed subject: {0}", trimmedSubject);

            // The pattern is anchored, so it must match the whole host. For example, a
            // subject of "web" does not match "web01.corp".
            var regEx = WildcardToRegex(trimmedSubject);

            var result = false;
            foreach (var url in urls)
            {
                SC_Trace.Write("Checking url: {0}", url);
                if (System.Text.RegularExpressions.Regex.IsMatch(new Uri(url).Host, regEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    SC_Trace.Write("Url matches");
                    result = true;
                    break;
                }
            }

            SC_Trace.WriteUnindent("End ValidateCertificateSubjectMatchesSite, Pass: {0}", result);
            return result;
        }

        /// <summary>
        /// Checks if the cert matches the url provided
        /// </summary>
        public static bool ValidateCertificateSubjectMatchesUrl(string url, X509Certificate2 cert)
        {
            SC_Trace.WriteIndent("Start ValidateCertificateSubjectMatchesUrl");
            SC_Trace.Write("Check if url: {0}", url);
            SC_Trace.Write("Is valid for: {0}", cert.Subject);

            var trimmedSubject = GetCertificateSubject(cert);
            SC_Trace.Write("Trimmed subject: {0}", trimmedSubject);

            var regEx = WildcardToRegex(trimmedSubject);

            var result = false;
            SC_Trace.Write("Checking url: {0}", url);
            if (System.Text.RegularExpressions.Regex.IsMatch(new Uri(url).Host, regEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                SC_Trace.Write("Url matches");
                result = true;
            }

            SC_Trace.WriteUnindent("End ValidateCertificateSubjectMatchesUrl, Pass: {0}", result);
            return result;
        }

        /// <summary>
        /// Builds a 2048-bit RSA key in the machine context and wraps it in a self-signed request
        /// whose subject and issuer are both CN=subjectName. It then installs the signed response
        /// and reads it back as a PFX, so the returned object carries its private key.
        /// </summary>
        private static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string password, System.DateTime expiryDate, string friendlyName)
        {
            var objDN = new CX500DistinguishedNameClass();
            objDN.Encode("CN=" + subjectName, X500NameFlags.XCN_CERT_NAME_STR_NONE);

            var privateKey = new CX509PrivateKeyClass();

            privateKey.ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            privateKey.MachineContext = true;
            privateKey.Length = 2048;
            privateKey.KeySpec = X509KeySpec.XCN_AT_SIGNATURE;
            // Plaintext export is allowed because CreatePFX below has to export the key.
            privateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG;

            privateKey.Create();

            // Use the stronger SHA512 hashing algorithm
            var hashobj = new CObjectIdClass();
            hashobj.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID, ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY, AlgorithmFlags.AlgorithmFlagsNone, "SHA512");

            // Create the self signing request
            var cert = new CX509CertificateRequestCertificateClass();
            cert.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, privateKey, "");
            cert.Subject = objDN;
            cert.Issuer = objDN; // the issuer and the subject are the same
            // Backdated one day so the certificate is already valid even when clocks or time zones
            // differ slightly.
            cert.NotBefore = DateTime.Now.AddDays(-1);
            cert.NotAfter = expiryDate;
            cert.HashAlgorithm = hashobj; // Specify the hashing algorithm
            cert.Encode();

            // Enroll the certificate
            var enrollment = new CX509EnrollmentClass();
            enrollment.InitializeFromRequest(cert);
            enrollment.CertificateFriendlyName = friendlyName; // Optional: add a friendly name
            var csr = enrollment.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64); // Output the request in base64
            // Installing the response binds the certificate to the created key; CreatePFX exports
            // the certificate installed by this call.
            enrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, csr, EncodingType.XCN_CRYPT_STRING_BASE64, password);

            // Output a base64 encoded PKCS#12 so we can import it back to the .Net security classes
            var base64encoded = enrollment.CreatePFX(password, PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64);

            // Instantiate the target class with the PKCS#12 data and the password
            return new X509Certificate2(
                Convert.FromBase64String(base64encoded), password, X509KeyStorageFlags.Exportable
                );
        }

        /// <summary>
        /// Returns the folder holding a key file with this name, with keyFileName used as the
        /// search pattern. It checks the machine RSA key folder, then the machine CNG key folder,
        /// then each subfolder of the current user's roaming RSA folder. If none holds the file, a
        /// message string is returned instead of a folder. A missing folder makes GetFiles or
        /// GetDirectories throw, which AddAccessToCertificate logs.
        /// </summary>
        private static string FindKeyLocation(string keyFileName)
        {
            SC_Trace.Write("Find key location: {0}", keyFileName);

            var dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var cryptoDir = dataDirectory + @"\Microsoft\Crypto\RSA\MachineKeys";

            SC_Trace.Write(@"Folder: {0}", dataDirectory);
            SC_Trace.Write(@"Crypto: {0}", cryptoDir);
            var files = System.IO.Directory.GetFiles(cryptoDir, keyFileName);

            if (files.Length > 0)
            {
                SC_Trace.Write("Found location");
                return cryptoDir;
            }

            var appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            cryptoDir = dataDirectory + @"\Microsoft\Crypto\Keys";

            SC_Trace.Write(@"Folder: {0}", dataDirectory);
            SC_Trace.Write(@"Crypto: {0}", cryptoDir);
            files = System.IO.Directory.GetFiles(cryptoDir, keyFileName);

            if (files.Length > 0)
            {
                SC_Trace.Write("Found location");
                return cryptoDir;
            }

            appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            SC_Trace.Write(@"Folder: {0}", appDataDirectory);
            // Each subfolder is searched in turn, and the first one holding the file wins.
            var directories = System.IO.Directory.GetDirectories(appDataDirectory + @"\Microsoft\Crypto\RSA\");

            if (directories.Length > 0)
            {
                foreach (var directory in directories)
                {
                    SC_Trace.Write("T: {0}", directory);
                    files = System.IO.Directory.GetFiles(directory, keyFileName);

                    if (files.Length > 0)
                    {
                        return directory;
                    }
                }
            }
            return "Private key exists but is not accessible";
        }

        /// <summary>
        /// Turns certificate wildcards into a regex. For example, "*.contoso.com" becomes
        /// "^.*\.contoso\.com$" and "?" matches one character.
        /// </summary>
        private static string WildcardToRegex(string pattern)
        {
            // Escape turns * and ? into \* and \?, so only those escaped forms become regex
            // wildcards, while dots and all other characters stay literal.
            return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).
                Replace(@"\*", ".*").
                Replace(@"\?", ".") + "$";
        }
    }
}
