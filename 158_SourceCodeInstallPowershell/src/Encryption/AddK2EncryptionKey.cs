using System.Management.Automation;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell.Encryption
{
    /// <summary>
    /// Add an encryption key for CALRELIO to use with SQL.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "K2EncryptionKey", ConfirmImpact = ConfirmImpact.Low, SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public class AddK2EncryptionKey : Cmdlet
    {
        /// <summary>
        /// Gets or sets the algorithm.
        /// </summary>
        /// <value>The algorithm.</value>
        [Parameter(Mandatory = false)]
        public string Algorithm { get; set; }

        /// <summary>
        /// Gets or sets the certificate.
        /// </summary>
        /// <value>The certificate.</value>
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
        /// Gets or sets the name of the key.
        /// </summary>
        /// <value>The name of the key.</value>
        [Parameter(Mandatory = false)]
        public string KeyName { get; set; }

        /// <summary>
        /// Gets or sets the value of the key.
        /// </summary>
        /// <value>The value of the key.</value>
        [Parameter(Mandatory = false)]
        public string KeyValue { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [Parameter(Mandatory = true)]
        [Alias("p", "KeySource")]
        public string Password { get; set; }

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
            // Force skips the prompt. Otherwise ShouldProcess applies -WhatIf and -Confirm, and a
            // "no" returns before anything is touched.
            if (!Force && ! this.ShouldProcess("This recreate the master key with the given password, continue?")) return;
            // Each parameter that is left empty takes the default written beside it.
            ConnectionString = Helpers.EnsureParameter(ConnectionString, DefaultFolderPaths.GetHostServerConnectionString());
            KeyName = Helpers.EnsureParameter(KeyName, "SCSSOKey");
            Algorithm = Helpers.EnsureParameter(Algorithm, "AES_256");
            KeyValue = Helpers.EnsureParameter(KeyValue, "CALRELIO");
            CertificateName = Helpers.EnsureParameter(CertificateName, "SCHostServerCert");

            // Remake drops the existing symmetric key first, so the Ensure call below has to
            // create it again from the given values.
            if (Remake)
            {
                SqlEncryptionManager.DropSymmetricKey(KeyName, CertificateName, ConnectionString);
            }
            // Password, Algorithm, KeyValue and the certificate name are passed through unchanged.
            SqlEncryptionManager.EnsureSymmetricKey(KeyName, Password, Algorithm, KeyValue, CertificateName, ConnectionString);
        }
    }
}
