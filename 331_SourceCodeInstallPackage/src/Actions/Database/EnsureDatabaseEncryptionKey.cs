/*
 * Ensures the database has a symmetric key protected by a certificate and a database master key.
 * They are created when the named key is missing or AlwaysCreate is set. All steps go through
 * SqlEncryptionManager with the target's connection string, in the order master key, certificate,
 * symmetric key, and the target is then recorded through ActionHelper. Any exception is logged and
 * turns the result into false.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using Logging;
    using SQL;
    using VariableStore;

    public class EnsureDatabaseEncryptionKey : ActionBase
    {
        /// <summary>
        /// Passed to EnsureMasterKey and DropDatabaseKeys, and registered with the redaction store
        /// before either call.
        /// </summary>
        private const string MasterKeyPassword = "<MASTER_KEY_PASSWORD>";

        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
            {
                new TargetParameter("ConnectionString", true)
                {
                    Required = true,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                },
                new TargetParameter("KeyName", true) { Required = false, DefaultValue = "SCSSOKey" },
                new TargetParameter("KeySource", true) { Required = true, DefaultValue = Guid.NewGuid().ToString() },
                new TargetParameter("KeyValue", true) { Required = false, DefaultValue = "CALRELIO" },
                new TargetParameter("CertName", true) { Required = false, DefaultValue = "SCHostServerCert" },
                new TargetParameter("Algorithm", true) { Required = false, DefaultValue = "AES_256" },
                new TargetParameter("AlwaysCreate", true) { Required = false, DefaultValue = false }
            };

        public override bool Execute(Targets.Target target)
        {
            Log.WriteIndent("Start EnsureDatabaseEncryptionKey");

            try
            {
                var connection = target.GetValue(TargetParameters["ConnectionString"]);
                var keySource = target.GetValue(TargetParameters["KeySource"]);
                var keyValue = target.GetValue(TargetParameters["KeyValue"]);
                var keyName = target.GetValue(TargetParameters["KeyName"]);
                var certName = target.GetValue(TargetParameters["CertName"]);
                var algoritm = target.GetValue(TargetParameters["Algorithm"]);
                // bool.Parse throws on values other than true or false, and the catch below
                // reports that as a failed action.
                var alwaysCreate = bool.Parse(target.GetValue(TargetParameters["AlwaysCreate"]));

                if (alwaysCreate || !SqlEncryptionManager.SymmetricKeyExists(keyName, connection))
                {
                    Log.Write("No key found or flagged to always create, create new.");

                    // Registered under the replacement text *Redacted* before any call that takes
                    // the password.
                    RedactionStore.AddRedaction(MasterKeyPassword, "*Redacted*");

                    // With AlwaysCreate, RecreateEncryption is called with the key source and the
                    // old certificate and key are dropped. The Ensure calls below then build them
                    // again.
                    if(alwaysCreate)
                    {
                        SqlEncryptionManager.RecreateEncryption(keySource, connection);
                        SqlEncryptionManager.DropDatabaseKeys(certName, keyName, MasterKeyPassword, connection);
                    }

                    SqlEncryptionManager.EnsureMasterKey(MasterKeyPassword, connection);
                    SqlEncryptionManager.EnsureCertificate(certName, connection);
                    SqlEncryptionManager.EnsureSymmetricKey(keyName, keySource, algoritm, keyValue, certName, connection);
                    // Runs only when this pass created keys; an existing key with AlwaysCreate
                    // false skips the whole block and still returns true.
                    ActionHelper.UpdateDbForTarget(connection, target.ID, "");
                }

                Log.WriteIndent("End RecreateEncryptionKey, Result: True");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not recreate key: {ex}");
            }

            Log.WriteIndent("End RecreateEncryptionKey, Result: False");
            return false;
        }
    }
}
