/*
 * Deletes certificates whose subject distinguished name matches the given subject but whose
 * thumbprint differs from the one to keep. Populate loads the subject, thumbprint and flag from
 * the target, and Execute then searches and deletes. Failures are only logged, and Execute always
 * returns true.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;
    using SourceCode.Install.Security;

    public class EnsureCertificateIntegrity : SimpleAction
    {
        #region Fields
        public EnsureCertificateIntegrity.Tokens InputTokens = new();
        #endregion

        #region Properties
        /// <summary>
        /// The parameter set is built from the attributes on the Tokens class.
        /// </summary>
        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;
        #endregion

        #region Classes
        public class Tokens : TokenPayload
        {
            #region Properties
            [InputParameter("Subject"),
             Required]
            public string Subject { get; set; }

            [InputParameter("Thumbprint"),
             Required]
            public string Thumbprint { get; set; }

            [InputParameter("IsDistinguisedName"),
             Default(true)]
            public bool IsDistinguisedName { get; set; }
            #endregion
        }
        #endregion

        #region Methods
        public override bool Execute()
        {
            try
            {
                Log.WriteIndent("Start.");
                var certificates = new X509Certificate2Collection();
                // With IsDistinguisedName false, the collection stays empty and nothing is
                // deleted.
                if (InputTokens.IsDistinguisedName)
                {
                    certificates = Certificates.FindBySubjectDistinguishedName(InputTokens.Subject);
                }

                // The compare ignores case, so the kept certificate is skipped whatever the case
                // of its thumbprint. Every other match is removed from all stores by thumbprint.
                foreach (var cert in certificates.Cast<X509Certificate2>().Where(cert => !cert.Thumbprint.Equals(InputTokens.Thumbprint, StringComparison.OrdinalIgnoreCase)).Distinct())
                {
                    Log.Write($"Dangling cert found: {cert.Thumbprint}");
                    Certificates.DeleteCertificateFromAllStores(cert.Thumbprint);
                }
            }
            catch (Exception e)
            {
                // Swallowed on purpose, so a cleanup failure does not fail the install step.
                Log.Write($"Could not ensure certificate integrity. Exception: {e.Message}");
            }

            Log.WriteUnindent("Done.");
            return true;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
        #endregion
    }
}
