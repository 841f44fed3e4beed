/*
 * Finds, installs, removes, creates and inspects X.509 certificates in the Windows certificate
 * stores for an installer, logging each step through Log. Most lookups funnel into the
 * three-argument FindCertificate, which opens one store read-only and matches by thumbprint. The
 * wider searches walk store names and locations in a fixed order around that lookup. InstallCert
 * and UninstallCert call it first, so adding or removing is skipped when the store already
 * matches. AddAccessToCertificate relies on InstallCert to bring a certificate into
 * LocalMachine\My before it looks for the private key file on disk, and self-signed creation goes
 * through the CertEnroll COM objects, returning the result re-imported from a password-protected
 * PFX.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;
using CERTENROLLLib;
using Security.Cryptography.X509Certificates;

namespace SourceCode.Install.Security
{
    public static class Certificates
    {
        /// <summary>
        /// Grants user the given rights on the private key file of the certificate with this
        /// thumbprint. Any failure, including a certificate found in no store, is logged and
        /// swallowed, so callers get no exception or return value to check.
        /// </summary>
        public static void AddAccessToCertificate(string thumbPrint, string user, FileSystemRights rights)
        {
            try
            {
                Log.Write("Add private key access to cert for user: {0}", user);

                // LocalMachine\My is tried first, and the key lookup below works on the copy in
                // that store.
                var foundCert = FindCertificate(thumbPrint, StoreName.My, StoreLocation.LocalMachine);

                if (foundCert == null)
                {
                    // The fallback searches Root then My of LocalMachine, then the same two stores
                    // of CurrentUser.
                    foundCert = FindCertificate(thumbPrint);

                    if (foundCert == null)
                    {
                        throw new Exception("Could not find certificate: " + thumbPrint + " in any store.");
                    }
                    //Need to install cert to my for key to be created in right location

                    InstallCert(foundCert, StoreName.My, StoreLocation.LocalMachine);

                    // The certificate is read again from LocalMachine\My so the rest of the method
                    // works on the installed copy rather than on the one found elsewhere.
                    foundCert = FindCertificate(thumbPrint, StoreName.My, StoreLocation.LocalMachine);
                }

                Log.Write("Found key.");

                // HasCngKey comes from the Security.Cryptography extension library. A CNG key is
                // named by UniqueName and a CSP key by its container's UniqueKeyContainerName, and
                // either name is the file name searched for on disk.
                if (foundCert.HasCngKey())
                {
                    Log.Write("CNG.");
                    CngKey cngKey = foundCert.GetCngPrivateKey();

                    // The folder that holds a file of that name is joined with the name to form
                    // the full key file path.
                    var privateKeyPath = Path.Combine(FindKeyLocation(cngKey.UniqueName), cngKey.UniqueName);

                    Log.Write("Private key path: {0}", privateKeyPath);

                    // Give full access to the uniqueFile
                    Permissions.SetFolderPermissions(user, privateKeyPath, rights);
                }
                else
                {
                    Log.Write("CSP.");

                    var rsa = foundCert.PrivateKey as RSACryptoServiceProvider;


                    Log.Write("Found RSA provider");

                    var privateKeyPath = Path.Combine(FindKeyLocation(rsa?.CspKeyContainerInfo.UniqueKeyContainerName), rsa?.CspKeyContainerInfo.UniqueKeyContainerName);

                    Log.Write("Private key path: {0}", privateKeyPath);

                    // Give full access to the uniqueFile
                    Permissions.SetFolderPermissions(user, privateKeyPath, rights);
                
                }

                
            }
            catch (Exception findException)
            {
                Log.WriteError("Could not set key access: {0}", findException.ToString());
            }
        }

        /// <summary>
        /// Reports whether the LocalMachine copy in the given store exposes a private key. A
        /// thumbprint absent from the store makes foundCert null, and the property access then
        /// throws; the catch turns that into false, as it does for any other failure.
        /// </summary>
        public static bool CertificatePrivateKeyExists(string thumbPrint, StoreName store)
        {
            var result = true;

            try
            {
                Log.Write("Check if private key exists for cert: {0}", thumbPrint);

                var foundCert = FindCertificate(thumbPrint, store, StoreLocation.LocalMachine);

                // Check that the certificate has a private key.
                if (foundCert.PrivateKey == null)
                {
                    Log.Write("No private key found");
                    result = false;
                }
                else
                {
                    Log.Write("Private key found");
                }
            }
            catch (Exception findException)
            {
                Log.WriteError("Could not set get private: {0}", findException.ToString());
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates the certificate and, when install is true, adds it to LocalMachine\My and
        /// LocalMachine\Root, which places the self-signed certificate among the machine's trusted
        /// roots. InstallCert's return values are not checked, so the certificate is returned even
        /// if an install fails.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string password,
            DateTime expiryDate, bool install, string friendlyName)
        {
            var cert = CreateSelfSignedCertificate(subjectName, password, expiryDate, friendlyName);

            if (install)
            {
                InstallCert(cert, StoreName.My, StoreLocation.LocalMachine);
                InstallCert(cert, StoreName.Root, StoreLocation.LocalMachine);
            }
            return cert;
        }

        /// <summary>
        /// Walks every StoreLocation value in enum order (CurrentUser, then LocalMachine) and,
        /// within each, every StoreName, returning the first match along with where it was found.
        /// With no match the out values are set to LocalMachine and My and null is returned, so
        /// callers must test the certificate rather than the out values.
        /// </summary>
        public static X509Certificate2 FindCertificateInAnyStore(string thumbprint, out StoreLocation outLocation, out StoreName outStore)
        {
            foreach (var location in (StoreLocation[])Enum.GetValues(typeof(StoreLocation)))
            {
                Log.Write($"Searching in {location} location.");

                // Exceptions from opening a store are caught neither here nor in the per-location
                // search, so a store that throws ends the whole search.
                var cert = FindCertifcateInAnyStore(thumbprint, location, out outStore);
                if (cert != null)
                {
                    outLocation = location;
                    return cert;
                }
            }
            outLocation = StoreLocation.LocalMachine;
            outStore = StoreName.My;
            return null;
        }

        /// <summary>
        /// Tries every StoreName value of one location in enum order and returns the first
        /// certificate found; outStore falls back to My when nothing matches.
        /// </summary>
        public static X509Certificate2 FindCertifcateInAnyStore(string thumbprint, StoreLocation location, out StoreName outStore)
        {
            foreach (var storeName in (StoreName[])Enum.GetValues(typeof(StoreName)))
            {
                Log.Write($"Searching in {storeName} store.");

                var cert = FindCertificate(thumbprint, storeName, location);
                if (cert != null)
                {
                    outStore = storeName;
                    return cert;
                }
            }
            outStore = StoreName.My;
            return null;
        }

        /// <summary>
        /// The search order is LocalMachine Root, LocalMachine My, CurrentUser Root, CurrentUser
        /// My, and only those two store names are looked at.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbPrint)
        {
            return FindCertificate(thumbPrint, StoreLocation.LocalMachine) ??
                   FindCertificate(thumbPrint, StoreLocation.CurrentUser);
        }

        /// <summary>
        /// Root is checked before My, so a certificate present in both comes back from Root.
        /// Exceptions while opening or reading either store are logged and turned into null, so
        /// null means either not found or not searchable.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbPrint, StoreLocation location)
        {
            Log.Write($"Find certificate: {thumbPrint} in {location}");

            try
            {
                Log.Write("Search in root");
                var cert = FindCertificate(thumbPrint, StoreName.Root, location);

                if (cert == null)
                {
                    Log.Write("Search in My");
                    return FindCertificate(thumbPrint, StoreName.My, location);
                }
                else
                {
                    return cert;
                }
            }
            catch (Exception findException)
            {
                Log.Write("Could not find cert: {0}", findException.ToString());
            }
            return null;
        }

        /// <summary>
        /// Every other search here is built on this lookup. The store's Find runs with validOnly
        /// false, so expired or untrusted certificates are still returned, and the first match is
        /// taken.
        /// </summary>
        public static X509Certificate2 FindCertificate(string thumbPrint, StoreName storeName, StoreLocation location = StoreLocation.LocalMachine)
        {
            Log.Write("Find cert start");
            X509Store store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadOnly);

            Log.Write("Find certificate: {0} in store {1}", thumbPrint, storeName.ToString());

            X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, false);

            Log.Write("Found {0} certificates", col.Count);

            // An empty result closes the store and returns null, which is the signal every caller
            // tests for.
            if (col.Count == 0)
            {
                store.Close();
                return null;
            }
            X509Certificate2 cert = col[0];
            store.Close();
            return cert;
        }

        /// <summary>
        /// Returns the folder that holds a key file with this name. It tries the machine CSP key
        /// folder (MachineKeys), then the machine CNG folder (Crypto\Keys), then each subfolder of
        /// the current user's roaming Crypto\RSA folder. keyFileName is passed to
        /// Directory.GetFiles as a search pattern.
        /// </summary>
        private static string FindKeyLocation(string keyFileName)
        {
            Log.Write("Find key location: {0}", keyFileName);

            var folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var machineFolder = folder + "\\Microsoft\\Crypto\\RSA\\MachineKeys";

            Log.Write("Folder: {0}", folder);
            Log.Write("Crypto: {0}", machineFolder);

            var files = Directory.GetFiles(machineFolder, keyFileName);

            if (files.Length > 0)
            {
                Log.Write("Found location");
                return machineFolder;
            }

            folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            machineFolder = folder + "\\Microsoft\\Crypto\\Keys";

            Log.Write("Folder: {0}", folder);
            Log.Write("Crypto: {0}", machineFolder);

            files = Directory.GetFiles(machineFolder, keyFileName);

            if (files.Length > 0)
            {
                Log.Write("Found location");
                return machineFolder;
            }

            // ApplicationData is the roaming profile of the account running the code.
            // Directory.GetDirectories throws when its Crypto\RSA folder does not exist, and in
            // AddAccessToCertificate that exception lands in the catch and is logged.
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            Log.Write("Folder: {0}", userProfile);

            var dirs = Directory.GetDirectories(userProfile + "\\Microsoft\\Crypto\\RSA\\");

            if (dirs.Length > 0)
            {
                foreach (var t in dirs)
                {
                    Log.Write("T: {0}", t);

                    files = Directory.GetFiles(t, keyFileName);

                    if (files.Length > 0)
                    {
                        return t;
                    }
                }
            }

            return "Private key exists but is not accessible";
        }

        /// <summary>
        /// Adds the certificate to the store when it is absent. When the certificate is already in
        /// My and that copy lacks a private key, it is removed and added again; otherwise nothing
        /// changes. Returns false only when an exception is thrown along the way.
        /// </summary>
        public static bool InstallCert(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            try
            {


                Log.Write("Install Cert");
                Log.Write("Thumbprint: {0}", certificate.Thumbprint);
                Log.Write("StoreName: {0}", storeName.ToString());
                Log.Write("StoreLocation: {0}", storeLocation.ToString());

                if (FindCertificate(certificate.Thumbprint, storeName, storeLocation) == null)
                {
                    Log.Write("Certificate not found in store, adding.");
                    Log.Write($"Install cert: {certificate.Thumbprint}, to store: {storeName}, location: {storeLocation}");
                    using (var store = new X509Store(storeName, storeLocation))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Add(certificate);
                        store.Close();
                    }
                }
                else if (storeName == StoreName.My)
                {
                    Log.Write("Personal store detected, ensure that private key exists");

                    // CertificatePrivateKeyExists checks the LocalMachine copy of this store name,
                    // whatever storeLocation was passed.
                    if (!CertificatePrivateKeyExists(certificate.Thumbprint, storeName))
                    {
                        Log.Write("Certificate private key not present, reinstall certifcate");

                        Log.Write("Remove non-private key certificate from store");

                        // The copy without a key is removed before the passed certificate, which
                        // carries the key, is added back.
                        UninstallCert(certificate, storeName, storeLocation);

                        using (var store = new X509Store(storeName, storeLocation))
                        {
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(certificate);
                            store.Close();
                        }

                        Log.Write("Reinstalled certificate");
                    }
                }
                else
                {
                    Log.Write("Certificate already in store, skipping add.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Failed to install certificate: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first certificate of the store whose subject name holds the given text; null when none does.
        /// </summary>
        public static X509Certificate2 FindCertificateBySubject(string subject, StoreName storeName, StoreLocation location)
        {
            using (var store = new X509Store(storeName, location))
            {
                store.Open(OpenFlags.ReadOnly);
                // With validOnly false, expired and untrusted certificates also match. The using
                // block disposes the store after the first match is taken.
                var found = store.Certificates.Find(X509FindType.FindBySubjectName, subject, false);
                Log.Write("Found {0} certificates for subject {1} in {2}\\{3}", found.Count, subject, location, storeName);
                return found.Count == 0 ? null : found[0];
            }
        }

        /// <summary>
        /// The certificates of every store, of the machine and of the user, whose subject is the given distinguished
        /// name; a store that cannot be opened is skipped.
        /// </summary>
        public static X509Certificate2Collection FindBySubjectDistinguishedName(string subject)
        {
            // Matches are appended store by store with no de-duplication, so a certificate held in
            // several stores appears once for each store.
            var result = new X509Certificate2Collection();
            foreach (StoreLocation location in Enum.GetValues(typeof(StoreLocation)))
            {
                foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
                {
                    try
                    {
                        using (var store = new X509Store(storeName, location))
                        {
                            store.Open(OpenFlags.ReadOnly);
                            // This search compares the whole distinguished name, unlike the
                            // subject-name search in FindCertificateBySubject.
                            result.AddRange(store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subject, false));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Could not search {0}\\{1}: {2}", location, storeName, ex.Message);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the certificate with the thumbprint from every store, of the machine and of the user, that holds
        /// it.
        /// </summary>
        public static void DeleteCertificateFromAllStores(string thumbprint)
        {
            foreach (StoreLocation location in Enum.GetValues(typeof(StoreLocation)))
            {
                foreach (StoreName storeName in Enum.GetValues(typeof(StoreName)))
                {
                    try
                    {
                        // Each store is looked up and, when it holds the thumbprint, the
                        // certificate is removed through UninstallCert. That call's boolean result
                        // is ignored, and a failure in one store is logged without stopping the
                        // others.
                        var certificate = FindCertificate(thumbprint, storeName, location);
                        if (certificate != null)
                        {
                            UninstallCert(certificate, storeName, location);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Could not search {0}\\{1}: {2}", location, storeName, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the certificate when the store holds its thumbprint and otherwise leaves the
        /// store untouched. Returns false only if an exception is thrown, so a certificate that was
        /// never in the store still gives true.
        /// </summary>
        public static bool UninstallCert(X509Certificate2 certificate, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {


                Log.Write("Uninstall Cert");
                Log.Write("Thumbprint: {0}", certificate.Thumbprint);
                Log.Write("StoreName: {0}", storeName.ToString());
                Log.Write("StoreLocation: {0}", storeLocation.ToString());

                if (FindCertificate(certificate.Thumbprint, storeName, storeLocation) != null)
                {
                    Log.Write("Certificate found in store, removing.");
                    Log.Write($"Remove cert: {certificate.Thumbprint}, from store: {storeName}, location: {storeLocation}");
                    using (var store = new X509Store(storeName, storeLocation))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(certificate);
                        store.Close();
                    }
                }
                else
                {
                    Log.Write("Certificate not in store, skipping remove.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning("Failed to remove certificate: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a self-signed certificate with the CertEnroll COM API. Subject and issuer are the
        /// same CN=subjectName name, the 2048-bit RSA key is created in the machine context with
        /// plaintext export allowed, and the signature hash is SHA512. The certificate is then
        /// exported as a password-protected PFX and loaded back as an X509Certificate2.
        /// </summary>
        private static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string password,
            DateTime expiryDate, string friendlyName)
        {
            var dn = new CX500DistinguishedName();
            dn.Encode("CN=" + subjectName, X500NameFlags.XCN_CERT_NAME_STR_NONE);

            var privateKey = new CX509PrivateKey
            {
                ProviderName = "Microsoft Enhanced RSA and AES Cryptographic Provider",
                MachineContext = true,
                Length = 2048,
                KeySpec = X509KeySpec.XCN_AT_SIGNATURE,
                ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG
            };

            privateKey.Create();

            var serverauthoid = new CObjectId();
            // This object identifies the SHA512 hash algorithm, which is assigned to HashAlgorithm
            // below to sign the certificate.
            serverauthoid.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY,
                AlgorithmFlags.AlgorithmFlagsNone, "SHA512");

            var cert = new CX509CertificateRequestCertificate();
            cert.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, privateKey, "");
            cert.Subject = dn;
            cert.Issuer = dn;
            // NotBefore is set one day before the current local time, so the certificate is
            // already valid when it is created; NotAfter is the caller's expiryDate unchanged.
            cert.NotBefore = DateTime.Now.AddDays(-1);
            cert.NotAfter = expiryDate;
            cert.HashAlgorithm = serverauthoid;
            cert.Encode();

            var enrollment = new CX509EnrollmentClass();
            enrollment.InitializeFromRequest(cert);
            enrollment.CertificateFriendlyName = friendlyName;

            // InstallResponse installs the Base64 certificate data from CreateRequest in the
            // machine context, and AllowUntrustedCertificate lets this self-issued certificate be
            // accepted.
            var certData = enrollment.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            enrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, certData,
                EncodingType.XCN_CRYPT_STRING_BASE64, password);

            // PFXExportChainWithRoot includes the chain up to the root, which for a self-signed
            // certificate is the certificate itself.
            var pfx = enrollment.CreatePFX(password, PFXExportOptions.PFXExportChainWithRoot,
                EncodingType.XCN_CRYPT_STRING_BASE64);

            // The Exportable flag lets the returned object's key be exported again, as
            // ExportCertToString and ExportCertToFile do.
            return new X509Certificate2(Convert.FromBase64String(pfx), password, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Exports the certificate and its private key as a PFX protected by password and returns
        /// it Base64-encoded, the form ImportFromByteData reads. Export throws a
        /// CryptographicException when the key is not exportable.
        /// </summary>
        public static string ExportCertToString(X509Certificate2 cert, string password)
        {
            Log.Write("Exporting...");
            var certBytes = cert.Export(X509ContentType.Pfx, password);
            return Convert.ToBase64String(certBytes);
        }

        [Logging.CommonAttribute.AvailableAsVariable("CertInstalled")]
        public static bool IsCertificateInstalled(string thumbprint, StoreName store, StoreLocation location)
        {
            // Returns true when the store holds the thumbprint, expired certificates included. An
            // exception from opening the store is not caught here.
            var cert = FindCertificate(thumbprint, store, location);
            return cert != null;
        }

        /// <summary>
        /// Decodes Base64 PFX data and loads it with its key in the machine key set, persisted and
        /// exportable, so the key outlives this object. Input that is not Base64 throws
        /// FormatException, and a wrong password throws from the X509Certificate2 constructor.
        /// </summary>
        public static X509Certificate2 ImportFromByteData(string encodedCertificate, string certPass)
        {
            var certificate =
                new X509Certificate2(Convert.FromBase64String(encodedCertificate), certPass,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable |
                    X509KeyStorageFlags.PersistKeySet);

            return certificate;
        }

        /// <summary>
        /// Returns the common name from the subject, or an empty string when cert is null, its
        /// subject is null or no CN part exists. The subject is split on commas and the first part
        /// beginning with CN= is kept without that prefix, so "CN=host.example.com, O=Org" gives
        /// "host.example.com".
        /// </summary>
        public static string GetCertificateSubject(X509Certificate2 cert)
        {
            string subject = string.Empty;

            if (cert != null)
            {
                if (cert.Subject != null)
                {
                    var temp = cert.Subject.Split(',');

                    foreach (var t in temp)
                    {
                        var y = t.Trim();
                        if (y.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                        {
                            subject = y.Replace("CN=", string.Empty);
                            break;
                        }
                    }
                    Log.Write($"Cert: '{cert.FriendlyName}' Subject: '{subject}'");
                }
                else
                {
                    Log.WriteDebug("Could not get certificate subject (subject null)");
                }
            }

            return subject;
        }

        /// <summary>
        /// Writes the PFX bytes to file, replacing any existing file, and returns the same bytes
        /// Base64-encoded.
        /// </summary>
        public static string ExportCertToFile(X509Certificate cert, string password, string file)
        {
            var bytes = cert.Export(X509ContentType.Pfx, password);
            
            File.WriteAllBytes(file, bytes);

            var x = Convert.ToBase64String(bytes);

            return x;
        }

        public static bool ValidateCertificateSubjectMatchesUrl(string url, X509Certificate2 cert)
        {
            Log.WriteDebug("Check if url: {0}", url);
            Log.WriteDebug("Is valid for: {0}", cert.Subject);

            string commonName = GetCertificateSubject(cert);

            Log.WriteDebug("Trimmed subject: {0}", commonName);

            // A ? in the common name becomes a single-character wildcard, and every other
            // character stays literal after Regex.Escape.
            var regName = "^" + Regex.Escape(commonName).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";

            var result = false;
            Log.WriteDebug("Checking url: {0}", url);
            // A string that is not an absolute URL makes the Uri constructor throw, and nothing
            // here catches it.
            Uri urlObj = new Uri(url);
            if ((new Regex(regName, RegexOptions.IgnoreCase)).IsMatch(urlObj.Host))
            {
                Log.WriteDebug("Url matches");
                result = true;
            }
            Log.Write($"{url} valid for {cert.Subject}, Pass: {result}");
            return result;
        }

        /// <summary>
        /// Returns true when the certificate can decrypt, is not archived and is within its
        /// validity dates; otherwise it returns false with the reason in msg. Each check throws a
        /// CryptographicException, caught at the end so the first failing check supplies msg, while
        /// other exception types propagate.
        /// </summary>
        public static bool IsValidEncryptionCert(X509Certificate2 cert, out string msg)
        {
            Log.WriteIndent("Start Check if cert is valid for encryption");
            msg = string.Empty;
            var result = true;

            try
            {
                if (cert.HasCngKey())
                {
                    var keyUsage = cert.GetCngPrivateKey().KeyUsage;
                    Log.Write("Check KeyExchange");
                    Log.Write($"KeyUsage: {keyUsage}");
                    // Tests the Decryption bit of the flags enum, so combined values such as
                    // AllUsages pass.
                    if ((keyUsage & CngKeyUsages.Decryption) == 0)
                    {
                        throw new CryptographicException("Certificate is not purposed for encryption");
                    }
                }
                else
                {
                    Log.Write("Check private key");
                    if (!cert.HasPrivateKey)
                    {
                        throw new CryptographicException("Certificate does not have a private key");
                    }
                    Log.Write("Check KeyExchange");
                    // For an RSACryptoServiceProvider, KeyExchangeAlgorithm is null when the key
                    // is held as a signature key, so such certificates fail this check.
                    if (string.IsNullOrEmpty(cert.PrivateKey.KeyExchangeAlgorithm))
                    {
                        throw new CryptographicException("Certificate is not purposed for encryption");
                    }
                }

                Log.Write("Check archived");
                var utcNow = DateTime.UtcNow;
                if (cert.Archived)
                {
                    throw new CryptographicException("Certificate is archived");
                }

                Log.Write("Check Valid");
                // Both bounds are exclusive, so a certificate is rejected at the exact NotBefore
                // or NotAfter instant.
                if (utcNow <= cert.NotBefore || utcNow >= cert.NotAfter)
                {
                    throw new CryptographicException("Certificate is  expired or invalid");
                }
            }
            catch (CryptographicException e)
            {
                Log.Write("Cert is not valid for encryption");
                msg = e.Message;
                result = false;
            }
            Log.WriteUnindent("End Check if cert is valid for encryption, valid: {0}", result);
            return result;
        }

        /// <summary>
        /// Reads every certificate of one store into a new list, using Root unless storeName is
        /// given. The store is opened read-only and nothing is filtered.
        /// </summary>
        public static List<X509Certificate2> GetAllPersonalCertificates(StoreLocation location, StoreName storeName = StoreName.Root)
        {
            Log.WriteIndent("Start Get All Personal Certificates");
            var store = new X509Store(storeName, location);
            store.Open(OpenFlags.ReadOnly);

            var certificates = new List<X509Certificate2>();

            X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 current = enumerator.Current;
                Log.Write($"Added certificate: {current}");
                certificates.Add(current);
            }

            store.Close();
            Log.WriteUnindent("End Get All Personal Certificates");
            return certificates;
        }
    }
}
