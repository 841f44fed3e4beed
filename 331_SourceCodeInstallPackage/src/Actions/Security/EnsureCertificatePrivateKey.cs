/*
 * Makes sure a certificate that was stored in the variable store without a private key is replaced
 * by a local copy that has one, and can install it. Populate reads the token and password and
 * imports the stored certificate; Execute then calls EnsureCertificate with install enabled. The
 * static EnsureCertificate and InstallCerts are also called by EnsureSTSCertificateIntegrity. Each
 * method catches its own exceptions and reports them as false.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;
    using SourceCode.Install.Security;
    using SourceCode.Install.VariableStore;

    public class EnsureCertificatePrivateKey : SimpleAction
    {
        #region Properties
        /// <summary>
        /// Variable name in brackets under which the base64 certificate is stored.
        /// </summary>
        private string CertificateToken { get; set; }

        private string ConnectionString { get; set; }

        private string Password { get; set; }

        /// <summary>
        /// Set by Populate; Execute depends on Populate having run first.
        /// </summary>
        private X509Certificate2 Certificate { get; set; }

        public override TargetParameterCollection TargetParameters { get; set; } = new()
        {
            new TargetParameter("CertificateToken", true),
            new TargetParameter("ConnectionString", true)
            {
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },
            new TargetParameter("Password", true)
        };
        #endregion

        #region Methods
        /// <summary>
        /// If Populate failed, Certificate can be null; the resulting exception is caught in
        /// EnsureCertificate, which then returns false.
        /// </summary>
        public override bool Execute()
        {
            return EnsureCertificate(Certificate, CertificateToken, Password, true);
        }

        /// <summary>
        /// Returns false only when an exception is thrown; a certificate with no local private key
        /// still gives true.
        /// </summary>
        public static bool EnsureCertificate(X509Certificate2 certificate, string certToken, string password, bool install = false)
        {
            var success = true;
            try
            {
                // the cert from db is without private key
                if (certificate.PrivateKey == null)
                {
                    Log.Write("Database certificate does not have a private key");

                    // Matched by thumbprint in the local machine's personal store, where a copy
                    // with a private key can be found.
                    var localCertificate = Certificates.FindCertificate(certificate.Thumbprint, StoreName.My, StoreLocation.LocalMachine);

                    if (localCertificate != null)
                    {
                        // The local copy replaces the parameter, so the install below uses it.
                        certificate = localCertificate;
                        if (certificate.PrivateKey != null)
                        {
                            Log.Write("Re-export certificate to database");
                            // Overwrites the stored variable with an export that includes the
                            // private key.
                            ExportCertToStore(certificate, certToken, password);
                        }
                        else
                        {
                            Log.Write("Database certificate already has a private key");
                        }
                    }
                }

                // EnsureSTSCertificateIntegrity calls this with install left false and runs
                // InstallCerts itself.
                if (install)
                {
                    // After a failed lookup certificate is still the stored copy, so that copy is
                    // installed.
                    InstallCerts(certificate);
                }
            }
            catch (Exception e)
            {
                Log.WriteError($"COuld not ensure certificate integrity. {e}");
                success = false;
            }

            return success;
        }

        public static bool InstallCerts(X509Certificate2 certificate)
        {
            var success = true;

            // Try to install to all stores so that the cert can be exported with private key
            try
            {
                Log.Write("Ensure cert is installed");
                // The non-short-circuit & makes all three installs run even when an earlier one
                // returns false.
                if (!(Certificates.InstallCert(certificate, StoreName.My, StoreLocation.LocalMachine) & Certificates.InstallCert(certificate, StoreName.My, StoreLocation.CurrentUser) & Certificates.InstallCert(certificate, StoreName.Root, StoreLocation.LocalMachine)))
                {
                    // Turns any false result into the warning path, so success becomes false.
                    throw new Exception();
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning($"Could not install certificate to all stores. {e}");
                success = false;
            }

            return success;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Same export format as EnsureCertificate's: a password-protected base64 string.
        /// </summary>
        private static void ExportCertToStore(X509Certificate2 cert, string certDbToken, string password)
        {
            var base64 = Certificates.ExportCertToString(cert, password);
            Store.SetVariable(certDbToken, base64);
        }
        #endregion

        /// <inheritdoc />
        public override bool Populate(Target target)
        {
            // Returns false if anything throws, for example a missing or unreadable certificate
            // variable; Certificate then stays unset.
            var success = true;
            try
            {
                /* Link the the rest of variables */
                CertificateToken = $"[{target.GetValue(TargetParameters["CertificateToken"], true)}]";
                Password = target.GetValue(TargetParameters["Password"], true);
                ConnectionString = target.GetValue(TargetParameters["ConnectionString"], true);

                /* Populate the cert from the db */
                Certificate = Certificates.ImportFromByteData(Store.GetVariable(CertificateToken), Password);
            }
            catch (Exception e)
            {
                Log.WriteError($"Could not populate variables: {e}");
                success = false;
            }

            return success;
        }
    }
}
