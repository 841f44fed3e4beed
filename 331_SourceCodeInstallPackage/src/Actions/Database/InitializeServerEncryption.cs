/*
 * Sets up certificate-based encryption of a host server database during installation. Populate
 * must run first: it copies the target parameters into fields and decrypts the certificate
 * password. Execute then installs the certificate from file if needed and grants the user access
 * to it. Unless a store variable says encryption is already initialized, it generates a master
 * key, encrypts it with the certificate, saves it through a stored procedure and converts existing
 * data in a serializable transaction. A static entry point runs one of four encryption actions
 * against a connection string, independent of the instance fields.
 */
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Security;
using Encryption = SourceCode.Install.Security.Encryption;
using SourceCode.Install.VariableStore;
using SourceCode.Security.Cryptography;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Install.Package.Actions.Database
{
    public class InitializeServerEncryption : SimpleAction
    {
        /// <summary>
        /// ConnectionString and User are required; the three certificate values are optional, and
        /// an empty thumbprint later makes Execute skip all work.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true)
            {
                Required = true,
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },
            new TargetParameter("User", true)
            {
                Required = true,
                DefaultValue = "[USERSNAME]"
            },
            new TargetParameter("CertificateFile", true)
            {
                Required = false,
                DefaultValue = "[AZURE_FILE]"
            },
            new TargetParameter("CertificateThumbprint", true)
            {
                Required = false,
                DefaultValue = "[AZURE_THUMBPRINT]"
            },
            new TargetParameter("CertificatePassword", true)
            {
                Required = false,
                DefaultValue = "[AZURE_PASS]"
            }
        };

        /// <summary>
        /// Used only by Populate, to decrypt the certificate password.
        /// </summary>
        private const string _salt = "[SALT_PLACEHOLDER]";

        /// <summary>
        /// These fields are written only by Populate; if Execute runs without it, _thumbPrint is
        /// null and Execute returns true after skipping everything.
        /// </summary>
        private string _certFile;
        private string _connectionString;
        private string _password;
        private string _thumbPrint;
        private string _user;

        public override bool Execute()
        {
            Log.WriteIndent("Start");
            try
            {
                var thumbprint = _thumbPrint;

                // Returning here leaves [ENCRYPTION_INTIALIZED] unset, so a later run that
                // supplies a thumbprint still initializes.
                if (string.IsNullOrEmpty(thumbprint))
                {
                    Log.Write("No [AZURE_THUMBPRINT] variable set, skip encryption initialization (SCSSO Key encryption will be used) ");
                    return true;
                }

                // Must precede the encryptor creation, which looks the certificate up in the
                // LocalMachine My store by thumbprint.
                InstallCertificate(thumbprint);

                Log.Write("Create an asymmetric encryptor using the certificate ");

                var initializeEncryption = Store.GetVariable("[ENCRYPTION_INTIALIZED]");

                // A missing, empty or "false" (any casing) flag triggers initialization; any other
                // value, such as "true" or "yes", skips it.
                if (string.IsNullOrEmpty(initializeEncryption) || initializeEncryption.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                    InitialzeEncryption(thumbprint);
                else
                {
                    Log.Write("Skip encryption initialize");
                }

            }
            catch (Exception ex)
            {
                // Failure returns before the flag is written and before "End" is logged.
                Log.WriteError("Unable to initialize encryption: {0}", ex.ToString());
                return false;
            }

            // Reached after both initialization and the skip branch, so a skipped run rewrites
            // "true".
            Store.SetVariable("[ENCRYPTION_INTIALIZED]", "true");

            Log.WriteIndent("End");
            return true;
        }

        public override bool Populate(Targets.Target target)
        {
            try
            {
                _connectionString = target.GetValue(TargetParameters["ConnectionString"], true);
                _certFile = target.GetValue(TargetParameters["CertificateFile"], true);
                _thumbPrint = target.GetValue(TargetParameters["CertificateThumbprint"], true);
                // An exception from decryption is caught below and makes Populate return false.
                _password = Encryption.SaltedDecrypt(target.GetValue(TargetParameters["CertificatePassword"], true), _salt);
                _user = target.GetValue(TargetParameters["User"], true);
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not populate variables: {ex} ");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generates, protects and stores a new master key, then encrypts existing rows.
        /// </summary>
        private void InitialzeEncryption(string thumbprint)
        {
            Log.Write($"Encryption information not found, generate");

            // The nested using blocks dispose the master key and its raw bytes before
            // EncryptExistingData runs; only the encrypted form leaves this scope.
            using (IAsymmetricEncryptor encryptor = AsymmetricProtector.CreateEncryptor(thumbprint, StoreName.My, StoreLocation.LocalMachine))
            {
                Log.Write("Generate masterkey ");
                using (BufferCleaner<char> masterKey = new BufferCleaner<char>(CryptoFactory.GeneratePasswordChars(30, 50, true, true, true, @"!?+-_#@^.*")))
                {
                    using (BufferCleaner<byte> rawKey = new BufferCleaner<byte>(CryptoFactory.SerializeToRaw(masterKey.Buffer)))
                    {
                        byte[] encryptedKey = encryptor.Encrypt(rawKey.Buffer);
                        Log.Write("Inject encryption data");
                        // This connection has no transaction, so the key is saved before
                        // EncryptExistingData starts; if that later step throws, the stored key
                        // remains while the flag stays unset.
                        using (SqlConnection connection = new SqlConnection(_connectionString))
                        {
                            using (SqlCommand cmd = new SqlCommand("[HostServer].[SetEncryptionInfo]", connection) { CommandType = CommandType.StoredProcedure })
                            {
                                connection.Open();

                                cmd.Parameters.AddWithValue("@Thumbprint", thumbprint);
                                cmd.Parameters.AddWithValue("@EncryptedMaster", encryptedKey);

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

            // Reads the key back from the database through GetEncryptionInfo rather than reusing
            // the one generated above.
            EncryptExistingData();
        }

        private void EncryptExistingData()
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                // Serializable isolation covers the whole conversion; if Encrypt throws, the
                // transaction is disposed without Commit and SQL Server rolls it back.
                using (SqlTransaction sqlTxn = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    Encrypt(sqlTxn, new DatabaseEncryption());
                    sqlTxn.Commit();
                }
            }
        }

        private void InstallCertificate(string thumbprint)
        {
            var certificateFile = _certFile;

            // Without a file, the certificate is expected to be in the store already.
            if (!string.IsNullOrEmpty(certificateFile))
            {
                Log.Write("Check if certificate file has been installed");
                // Installs only when the thumbprint is not found, so repeat runs do not reimport
                // the file.
                if (Certificates.FindCertificate(thumbprint, StoreName.My, StoreLocation.LocalMachine) == null)
                {
                    Log.Write($"Cert does not exist, installing certificate: {certificateFile}");

                    // CDS certificates generated from Azure blob store has no password 
                    var newcert = new X509Certificate2(certificateFile, string.IsNullOrEmpty(_password) ? null : _password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    Certificates.InstallCert(newcert, StoreName.My, StoreLocation.LocalMachine);
                    // The same certificate is added to both the personal and the trusted root
                    // store.
                    Certificates.InstallCert(newcert, StoreName.Root, StoreLocation.LocalMachine);

                    Log.Write("Cert initialized");
                }
            }

            //Give full control over the certificate to the service user
            Certificates.AddAccessToCertificate(thumbprint, _user, FileSystemRights.FullControl);
        }

        /// <summary>
        /// Runs one action in a single serializable transaction; errors are logged, not rethrown,
        /// so callers cannot tell failure from success, and the uncommitted work rolls back.
        /// </summary>
        public static void RunEncryptionAction(string connectionString, EncryptionAction action, string thumbprint = "")
        {
            DatabaseEncryption encryption = new DatabaseEncryption();
            Log.WriteIndent("Start RunEncryptionAction");
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlTransaction sqlTxn = connection.BeginTransaction(IsolationLevel.Serializable))
                    {
                        Log.Write("Selected action: {0}", action);

                        // A value outside the four cases matches nothing, and an empty transaction
                        // is committed.
                        switch (action)
                        {
                            // With the default empty thumbprint, Initialize throws and nothing is
                            // committed.
                            case EncryptionAction.Initialze:
                                Initialize(sqlTxn, encryption, thumbprint);
                                break;
                            case EncryptionAction.Encrypt:
                                Encrypt(sqlTxn, encryption);
                                break;
                            case EncryptionAction.Decrypt:
                                Decrypt(sqlTxn, encryption);
                                break;
                            case EncryptionAction.Rotate:
                                Rotate(sqlTxn, encryption, thumbprint);
                                break;
                        }

                        sqlTxn.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not upgrade encryption: {0}", ex.ToString());
            }
            Log.WriteIndent("End RunEncryptionAction");
        }

        /// <summary>
        /// The key must be loaded before DecryptData can convert rows.
        /// </summary>
        private static void Decrypt(SqlTransaction sqlTxn, DatabaseEncryption encryption)
        {
            encryption.GetEncryptionInfo(sqlTxn);    //This will load the single key into memory
            encryption.DecryptData(sqlTxn);  //Perform the actual conversion
        }

        private static void Encrypt(SqlTransaction sqlTxn, DatabaseEncryption encryption)
        {
            encryption.GetEncryptionInfo(sqlTxn);    //This will load the single key into memory
            encryption.EncryptData(sqlTxn);  //Perform the actual conversion
        }

        private static void Initialize(SqlTransaction sqlTxn, DatabaseEncryption encryption, string thumbPrint)
        {
            Log.Write("Given thumbprint: {0}", thumbPrint);
            if (string.IsNullOrEmpty(thumbPrint))
                throw new Exception("Thumbprint cannot be null or empty");

            // Unlike InitialzeEncryption, which calls the stored procedure on its own connection,
            // this saves the key inside the caller's transaction.
            encryption.SetEncryptionInfo(sqlTxn, thumbPrint);    //Generates the master key, encrypt it with the certificate and store it.
            encryption.GetEncryptionInfo(sqlTxn);    //This will load the single key into memory
            encryption.EncryptData(sqlTxn);  //Perform the actual conversion
        }

        private static void Rotate(SqlTransaction sqlTxn, DatabaseEncryption encryption, string thumbPrint)
        {
            Log.Write("Given thumbprint: {0}", thumbPrint);
            if (string.IsNullOrEmpty(thumbPrint))
                throw new Exception("Thumbprint cannot be null or empty");

            // The order matters: data is decrypted with the old key, a new key is stored, and
            // Encrypt reloads it through GetEncryptionInfo before re-encrypting; one failure rolls
            // back all three steps.
            Decrypt(sqlTxn, encryption);
            encryption.SetEncryptionInfo(sqlTxn, thumbPrint);    //Generates the master key, encrypt it with the certificate and store it.
            Encrypt(sqlTxn, encryption);
        }

        /// <summary>
        /// Selects the branch taken by RunEncryptionAction; Initialze and Rotate need a non-empty
        /// thumbprint.
        /// </summary>
        public enum EncryptionAction
        {
            Initialze = 0,
            Encrypt = 1,
            Decrypt = 2,
            Rotate = 3
        }
    }
}
