using System.Management.Automation;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell.Encryption
{
    /// <summary>
    /// Add a certificate for k2 to use with SQL.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "K2Certificate", ConfirmImpact = ConfirmImpact.Low, SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public class AddK2Certificate : Cmdlet
    {
        /// <summary>
        /// Gets or sets the name of the certificate.
        /// </summary>
        /// <value>The name of the certificate.</value>
        [Parameter(Mandatory = false)]
        public string CertificateName { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [Parameter(ValueFromPipeline = true)]
        [Alias("c")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the force.
        /// </summary>
        /// <value>The force.</value>
        [Parameter(Mandatory = false)]
        [Alias("f")]
        public SwitchParameter Force { get; set; }

        /// <summary>
        /// Gets or sets the remake.
        /// </summary>
        /// <value>The remake.</value>
        [Parameter(Mandatory = false)]
        public SwitchParameter Remake { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Force skips the prompt. Otherwise -WhatIf and -Confirm are applied and a "no"
            // returns before any SQL runs.
            if (!Force && ! this.ShouldProcess("This will recreate the SQL encryption certificate, continue?")) return;
            ConnectionString = Helpers.EnsureParameter(ConnectionString, DefaultFolderPaths.GetHostServerConnectionString());
            // The default certificate name matches the default that Add-K2EncryptionKey uses.
            CertificateName = Helpers.EnsureParameter(CertificateName, "SCHostServerCert");
            if (Remake)
            {
                // Remake drops the certificate first, so the Ensure call below creates a new one.
                SqlEncryptionManager.DropCertificate(CertificateName, ConnectionString);
            }
            SqlEncryptionManager.EnsureCertificate(CertificateName, ConnectionString);
        }
    }
}
