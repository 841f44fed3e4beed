using System.Management.Automation;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell.Encryption
{
    /// <summary>
    /// Add a database master key for CALRELIO to use with SQL.
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "K2MasterKey", ConfirmImpact = ConfirmImpact.Low, SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public class AddK2MasterKey : Cmdlet
    {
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
        /// Gets or sets the master key password.
        /// </summary>
        /// <value>The master key password.</value>
        [Parameter(Mandatory = false)]
        public string MasterKeyPassword { get; set; }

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
            // Force skips the prompt. Otherwise -WhatIf and -Confirm are applied, and a "no"
            // returns before any SQL runs.
            if (!Force && ! this.ShouldProcess("This will recreate the master key with the given password, continue?")) return;
            ConnectionString = Helpers.EnsureParameter(ConnectionString, DefaultFolderPaths.GetHostServerConnectionString());
            // An empty password is replaced with the fixed default written here.
            MasterKeyPassword = Helpers.EnsureParameter(MasterKeyPassword, "MASTER_KEY_PASSWORD_PLACEHOLDER");
            if (Remake)
            {
                // Remake drops the master key first, using the same password, so the Ensure call
                // creates it again.
                SqlEncryptionManager.DropMasterKey(ConnectionString, MasterKeyPassword);
            }
            SqlEncryptionManager.EnsureMasterKey(MasterKeyPassword, ConnectionString);
        }
    }
}
