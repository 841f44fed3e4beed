/*
 * Makes sure a certificate exists and records its thumbprint, and optionally the exported
 * certificate, in the variable store. Execute first looks for a known thumbprint, taken from the
 * parameter or from the thumbprint variable. If a certificate with that thumbprint is not on the
 * machine, it restores one from the stored certificate variable or creates a self-signed one.
 * CreateCert builds a certificate and can write it to a file; ExportCertToStore saves the
 * password-protected export under the certificate token. Any exception makes Execute return false.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;
    using SourceCode.Install.Security;
    using SourceCode.Install.VariableStore;

    public class EnsureCertificate : ActionBase
    {
        #region Properties
        /// <summary>
        /// The description default takes {0} as the subject and {1} as the certificate name when
        /// CreateCert formats it.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new()
        {
            new TargetParameter("CertificateName", true),
            new TargetParameter("CertificateSubject", true),
            new TargetParameter("Password", true),
            new TargetParameter("ThumbprintValue", true)
            {
                Required = false
            },
            new TargetParameter("ThumbprintToken", true),
            new TargetParameter("CertificateDescription", true)
            {
                DefaultValue = "CALRELIO Self Signed Certificate {0} : {1}",
                Required = false
            },
            new TargetParameter("CertificateToken", true)
            {
                Required = false
            },
            new TargetParameter("Destination", true)
            {
                Required = false
            }
        };
        #endregion

        #region Methods
        public override bool Execute(Target target)
        {
            var success = false;
            try
            {
                /* Required parameters */
                string certificateName = target.GetValue(TargetParameters["CertificateName"], true);
                string certificateSubject = target.GetValue(TargetParameters["CertificateSubject"], true);
                string password = target.GetValue(TargetParameters["Password"], true);
                // Brackets are trimmed and then added back, so "THUMB" and "[THUMB]" both become
                // the variable name "[THUMB]".
                string thumbPrintToken = $"[{target.GetValue(TargetParameters["ThumbprintToken"], true).Trim('[', ']')}]";

                /* Optional parameters */
                string certificateDescription = target.GetValue(TargetParameters["CertificateDescription"], true);
                string certificateToken = target.GetValue(TargetParameters["CertificateToken"], true);
                string thumbPrintValue = target.GetValue(TargetParameters["ThumbprintValue"], true);
                string filePath = target.GetValue(TargetParameters["Destination"], true);
                // The certificate token is wrapped in brackets without trimming first, so a value
                // of "CERT" becomes "[CERT]".
                if (!string.IsNullOrEmpty(certificateToken))
                {
                    certificateToken = "[" + certificateToken + "]";
                }

                Log.Write($"certificateName: {certificateName}");
                Log.Write($"certificateSubject: {certificateSubject}");
                Log.Write($"certificateDescription: {certificateDescription}");
                Log.Write($"thumbPrintToken: {thumbPrintToken}");

                /* If the ThumbprintValue is null, try to get it from the ThumbprintToken variable. */
                if (string.IsNullOrEmpty(thumbPrintValue) && Store.VariableExists(thumbPrintToken))
                {
                    // A thumbprint given as a parameter takes priority over the one stored in the
                    // variable.
                    thumbPrintValue = Store.GetVariable(thumbPrintToken);
                }

                Log.Write($"thumbPrintValue: {thumbPrintValue}");

                // A non-empty thumbprint means a certificate is expected; otherwise a new one is
                // always created.
                if (!string.IsNullOrEmpty(thumbPrintValue))
                {
                    Log.Write("Certificate thumbprint already populated.  Ensure the certificate is on the machine. ");

                    // check if the certificate can be found
                    if (Certificates.FindCertificate(thumbPrintValue) == null)
                    {
                        /* The DB thumbprint does not exist so this may be a downlevell upgrade, import the certificate from the DB */
                        if (!string.IsNullOrEmpty(certificateToken) && Store.VariableExists(certificateToken))
                        {
                            // Restores the certificate from the stored base64 variable using the
                            // given password.
                            X509Certificate2 cert = Certificates.ImportFromByteData(Store.GetVariable(certificateToken), password);
                            // Restoring from the store writes the file when a Destination is given;
                            // it returns early, skipping the thumbprint and
                            // certificate saves below.
                            if (cert != null)
                            {
                                Log.Write("The specified cert cannot be found on the machine, but it does exist in the DB.");

                                if (!string.IsNullOrEmpty(filePath))
                                {
                                    /* Make sure the cert path exists and export it to the local file system */
                                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                                    Certificates.ExportCertToFile(cert, password, filePath);
                                }

                                Log.Write("End EnsureCertificate.");
                                return true;
                            }
                        }

                        /* The cert with the passed thumbprint does not exist create as it may be the first time we are installing */
                        if (!string.IsNullOrEmpty(password))
                        {
                            Log.Write("The specified cert cannot be found on the machine or in the DB, create a new certificate");
                            // A newly created certificate replaces the old thumbprint, and that
                            // new value is the one saved below.
                            thumbPrintValue = CreateCert(certificateName, certificateSubject, password, certificateDescription, filePath);
                        }
                        else
                        {
                            // With no password, nothing is created, and the thumbprint that could
                            // not be found is still written back to the store.
                            Log.Write("Password is empty, use existing cert.");
                        }
                    }

                    Log.Write("Certificate created/found, commit to database.");
                    // Runs both when the certificate was found and when one was created here.
                    Store.SetVariable(thumbPrintToken, thumbPrintValue);
                }
                else
                {
                    /* The certificate thumbprint does not exist so create a new certificate */
                    Log.Write("No thumbprint given, create new certificate");
                    thumbPrintValue = CreateCert(certificateName, certificateSubject, password, certificateDescription, filePath);
                    Store.SetVariable(thumbPrintToken, thumbPrintValue);
                }

                /* Save the certificate in the DB */
                if (!string.IsNullOrEmpty(certificateToken))
                {
                    // Looks in the local machine's personal store first, then uses the helper's
                    // default lookup.
                    var cert = Certificates.FindCertificate(thumbPrintValue, StoreName.My, StoreLocation.LocalMachine) ?? Certificates.FindCertificate(thumbPrintValue);
                    ExportCertToStore(cert, certificateToken, password);
                }

                /* If we made it this far, we can report success */
                success = true;
            }
            catch (Exception e)
            {
                // Exceptions from here, including those rethrown by CreateCert, end the action
                // with success left false.
                Log.WriteError($"Could not create certificate: {e}");
            }

            Log.Write($"End EnsureCertificate, success: {success}");
            return success;
        }

        /// <summary>
        /// Returns the new certificate's thumbprint; the caller stores it under the thumbprint
        /// token.
        /// </summary>
        private string CreateCert(string certName, string subject, string password, string certificateDescription, string path)
        {
            try
            {
                // An absolute URI subject is reduced to its host name; a subject that does not
                // parse as an absolute URI is used unchanged.
                if (Uri.TryCreate(subject, UriKind.Absolute, out var certificateUri))
                {
                    subject = certificateUri.Host;
                }

                Log.Write($"Using cert subject: {subject}");
                // Valid for ten years from the local time now. The description gets {0} as the
                // subject and {1} as the certificate name; a {2} in it would make string.Format
                // throw.
                var generatedCertificate = Certificates.CreateSelfSignedCertificate(subject, password, DateTime.Now.AddYears(10), true, string.Format(certificateDescription, subject, certName));

                if (!string.IsNullOrEmpty(path))
                {
                    /* Make sure the folder exists */
                    Directory.CreateDirectory(Path.GetDirectoryName(path));

                    /* Save this certificate to the file system. */
                    Certificates.ExportCertToFile(generatedCertificate, password, path);
                }

                return generatedCertificate.Thumbprint;
            }
            catch (Exception e)
            {
                Log.WriteError($"Failed to create self signed certificate: {e}");
                // Rethrown so that Execute's handler logs it and returns false.
                throw;
            }
        }

        /// <summary>
        /// Saves the password-protected base64 export under the certificate token.
        /// </summary>
        private void ExportCertToStore(X509Certificate2 cert, string certToken, string password)
        {
            var base64 = Certificates.ExportCertToString(cert, password);
            Store.SetVariable(certToken, base64);
        }
        #endregion
    }
}
