/*
 * Makes sure the certificate stored for the STS can be used from this machine, and rebuilds it
 * when it cannot. Execute imports the stored certificate. If it has no private key, Execute tries
 * the re-export in EnsureCertificatePrivateKey; if the stored copy still lacks a key, it creates a
 * new certificate through a private EnsureCertificate action and writes the new thumbprint to the
 * two ClaimIssuer rows. In both cases it then tries to install the certificate to the local
 * stores.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;
    using SourceCode.Install.Security;
    using SourceCode.Install.SQL;
    using SourceCode.Install.VariableStore;

    /// <summary>
    /// Ensures that a private key for the specified 
    /// cert from the DB is on the machine
    /// </summary>
    public class EnsureSTSCertificateIntegrity : ActionBase
    {
        #region Properties
        /// <summary>
        /// The child EnsureCertificate receives this same collection, so parameters the two actions
        /// share are read under the same names.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new()
        {
            new TargetParameter("CertificateToken", true),
            new TargetParameter("ConnectionString", true)
            {
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },
            new TargetParameter("SiteName", true),
            new TargetParameter("SiteURL", true),
            new TargetParameter("Password", true),
            new TargetParameter("ThumbprintToken", true)
        };

        /// <summary>
        /// The EnsureCertificate action is used to do the processing
        /// </summary>
        private EnsureCertificate _ensureCertificate;
        /// <summary>
        /// Needs at least one target, because it reads values from Targets.First(); the values are
        /// read on every access but used only the first time.
        /// </summary>
        private EnsureCertificate EnsureCertificate
        {
            get
            {
                var parameters = new List<KeyValuePair<string, string>>();
                foreach (var parameter in TargetParameters)
                {
                    parameters.Add(new KeyValuePair<string, string>(parameter.Name, Targets.First().GetValue(parameter, true)));
                }
                // Created once and cached, so later calls reuse the target built from the first
                // set of values.
                if (_ensureCertificate == null)
                {
                    _ensureCertificate = new EnsureCertificate
                    {
                        /* Set the targets directly with the correct parameters. */
                        Targets = new List<Target>
                    {
                        new Target("Create Certificate", parameters.ToArray())
                    }
                    };

                    /* Set the Action on the target to the Ensure certificate action */
                    _ensureCertificate.Targets.First().Action = _ensureCertificate;
                    // Swaps in this action's parameter collection after the target has been built.
                    _ensureCertificate.TargetParameters = TargetParameters;
                }

                return _ensureCertificate;
            }
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public override bool Execute(Target target)
        {
            // Token names are wrapped in brackets to match the variable names that
            // EnsureCertificate writes.
            var certificateToken = $"[{target.GetValue(TargetParameters["CertificateToken"], true)}]";
            var certificateThumbPrintToken = $"[{target.GetValue(TargetParameters["ThumbprintToken"], true)}]";
            var password = target.GetValue(TargetParameters["Password"], true);
            var connectionString = target.GetValue(TargetParameters["ConnectionString"], true);

            var success = true;
            try
            {
                /* Populate the cert from the db */
                X509Certificate2 certificate = Certificates.ImportFromByteData(Store.GetVariable(certificateToken), password);

                // A stored certificate that already has a private key skips straight to the
                // install.
                if (certificate.PrivateKey == null)
                {
                    // Called without install, so InstallCerts runs only once, below. Only an
                    // exception inside gives false; a stored certificate still without a private
                    // key afterwards also leads to the rebuild.
                    if (EnsureCertificatePrivateKey.EnsureCertificate(certificate, certificateToken, password) == false
                        || Certificates.ImportFromByteData(Store.GetVariable(certificateToken), password).PrivateKey == null)
                    {
                        Log.Write("Unable to re-export the certificate from the local machine, recreate certificate");
                        // The stored certificate is blanked before the rebuild, which then stores
                        // the new export under the same token.
                        Store.SetVariable(certificateToken, string.Empty);
                        // Runs the child action through its own target, which creates the
                        // certificate and saves the thumbprint and export.
                        EnsureCertificate.Targets.First().Execute();
                        var stsSiteUrl = target.GetValue(TargetParameters["SiteURL"], true);
                        // Parameterised update; rows are matched by Uri, and a missing thumbprint
                        // variable writes an empty string.
                        const string updateThumbprintSql = "UPDATE [Identity].[ClaimIssuer] SET [Thumbprint] = @Thumbprint WHERE [Uri] = @Uri";
                        // Site URL S gives the Uri S + "/Identity/sts/Windows/wsfed"; the next
                        // call does the same for Forms.
                        DBQuery.RunQuery(updateThumbprintSql, connectionString, 5, true, CommandType.Text,
                            new SqlParameter("@Thumbprint", Store.GetVariable(certificateThumbPrintToken) ?? string.Empty),
                            new SqlParameter("@Uri", stsSiteUrl + "/Identity/sts/Windows/wsfed"));
                        DBQuery.RunQuery(updateThumbprintSql, connectionString, 5, true, CommandType.Text,
                            new SqlParameter("@Thumbprint", Store.GetVariable(certificateThumbPrintToken) ?? string.Empty),
                            new SqlParameter("@Uri", stsSiteUrl + "/Identity/sts/Forms/wsfed"));
                    }
                }

                // Installs the certificate imported at the start of Execute, even after a rebuild.
                if (!EnsureCertificatePrivateKey.InstallCerts(certificate))
                {
                    Log.Write("Could not install certificate to all stores.");
                    success = false;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing stored certificate, is logged and reported as
                // false.
                Log.Write($"Could not import cert from db: {e}");
                success = false;
            }

            Log.Write($"Done. Successful: {success}");
            return success;
        }

        /// <summary>
        /// Writes the password-protected base64 export under the given variable name.
        /// </summary>
        private void ExportCertToStore(X509Certificate2 cert, string certDbToken, string password)
        {
            var base64 = Certificates.ExportCertToString(cert, password);
            Store.SetVariable(certDbToken, base64);
        }
        #endregion
    }
}
