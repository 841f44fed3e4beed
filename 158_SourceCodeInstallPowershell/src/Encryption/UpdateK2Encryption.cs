using System.Management.Automation;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell.Encryption
{
    /// <summary>
    /// Updates the CALRELIO encryption key.
    /// </summary>
    [Cmdlet(VerbsData.Update, "K2Encryption", ConfirmImpact = ConfirmImpact.Low, SupportsShouldProcess = true)]
    [OutputType(typeof(string))]
    public class UpdateK2Encryption : Cmdlet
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
        /// Gets or sets the new password.
        /// </summary>
        /// <value>The new password.</value>
        [Parameter(Mandatory = true)]
        [Alias("p")]
        public string NewPassword { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Force skips the prompt. Otherwise -WhatIf and -Confirm are applied, and a "no"
            // leaves the encryption as it was.
            if (!Force && ! this.ShouldProcess("This recreates the encryption key with the new password, continue?")) return;
            // An empty connection string falls back to the one found on this machine.
            ConnectionString = Helpers.EnsureParameter(ConnectionString, DefaultFolderPaths.GetHostServerConnectionString());
            // NewPassword is mandatory, so it always has a value when it gets here.
            SqlEncryptionManager.RecreateEncryption(NewPassword, ConnectionString);
        }
    }
}
