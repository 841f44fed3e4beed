/*
 * PowerShell cmdlet that drops SQL encryption objects (a symmetric key, a certificate and the
 * database master key) through the given connection string. After confirmation, it passes each
 * parameter through Helpers.EnsureParameter with a default value. It then drops only the objects
 * chosen by the Only switches, or hands all three names to DropDatabaseKeys.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell.Encryption
{
    [Cmdlet(VerbsCommon.Remove, "K2EncryptionKey", ConfirmImpact = ConfirmImpact.High, SupportsShouldProcess = true)]
    [OutputType(typeof (String))]
    public class RemoveK2EncryptionKey : Cmdlet
    {
        [Parameter(Mandatory = false)]
        public String CertificateName { get; set; }


        [Parameter(ValueFromPipeline = true)]
        [Alias("c")]
        public String ConnectionString { get; set; }

        [Parameter(Mandatory = false)]
        [Alias("f")]
        public SwitchParameter Force { get; set; }

        [Parameter(Mandatory = false)]
        public String KeyName { get; set; }

        [Parameter(Mandatory = false)]
        public String MasterKeyPassword { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter OnlyCertificate { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter OnlyMaster { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter OnlySymmetric { get; set; }

        #region Overrides of Cmdlet

        protected override void ProcessRecord()
        {
            // With ConfirmImpact High, ShouldProcess prompts under the default preference and
            // returns false under WhatIf, so nothing is dropped; Force skips the check entirely.
            if (!Force && !ShouldProcess("This will drop all encryption keys, are you sure?"))
                return;

            ConnectionString = Helpers.EnsureParameter(ConnectionString, DefaultFolderPaths.GetHostServerConnectionString());
            CertificateName = Helpers.EnsureParameter(CertificateName, "SCHostServerCert");
            KeyName = Helpers.EnsureParameter(KeyName, "SCSSOKey");
            MasterKeyPassword = Helpers.EnsureParameter(MasterKeyPassword, "<master-key-password>");

            // The Only switches combine, so OnlySymmetric plus OnlyMaster drops two objects. The
            // symmetric key goes first because its drop call is given the certificate name.
            if (OnlyCertificate || OnlySymmetric || OnlyMaster)
            {
                if (OnlySymmetric)
                    SqlEncryptionManager.DropSymmetricKey(KeyName, CertificateName, ConnectionString);

                if (OnlyCertificate)
                    SqlEncryptionManager.DropCertificate(CertificateName, ConnectionString);

                if (OnlyMaster)
                    SqlEncryptionManager.DropMasterKey(MasterKeyPassword, ConnectionString);
            }
            else
                SqlEncryptionManager.DropDatabaseKeys(CertificateName, KeyName, MasterKeyPassword, ConnectionString);
        }


        #endregion
    }
}
