/*
 * Checks that every known connection string can open an encrypted SQL connection. Once the user
 * has agreed, it rewrites the failing ones to encrypt while trusting the server certificate.
 * Validate reads each listed variable from the store and tests it. When the static accept flag is
 * set, it first runs FixConnectionStringWithAddedParams, which writes the adjusted strings back to
 * the store. The flag is shared by all instances, so the fix happens on the first Validate call
 * after AcceptChange(true).
 */
using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Validation.UI;
using SourceCode.Install.Validation.Validators;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
    /// <summary>
    /// Validates and fixes encryption connections.
    /// </summary>
    [Serializable]
    public class ConnectionEncryptionValidation : IValidator
    {
        public ConnectionEncryptionValidation()
        {
            InputType = ValidatorType.ConnectionStringParameter;
        }

        public string Label { get; set; } = "Connection String Validation";

        public string Message { get; set; } = "Encrypted SQL connections cannot be established with the current connection strings. To fix this, either update the SQL server with a valid SSL certificate or let the installer adjust the connections to trust the existing SQL server SSL certificate.";

        public string Condition { get; set; }

        public string ExtraMessage { get; set; }

        public ValidatorType InputType { get; set; }

        public bool MessageOnly { get; set; }

        public string OutputVariable { get; set; }

        /// <summary>
        /// Only these variable names are tested or rewritten. Names absent from the store are
        /// skipped rather than treated as failures.
        /// </summary>
        internal static readonly string[] ConnectionStringVariables = {
           "[CATEGORIESCONNECTIONSTRING]",
           "[DEPENDANCIESCONNECTIONSTRING]",
           "[ENVIRONMENTLIBRARYCONNECTIONSTRING]",
           "[EVENTBUSCONNECTIONSTRING]",
           "[EVENTBUSSCHEDULERCONNECTIONSTRING]",
           "[HOSTSERVERCONNECTIONSTRING]",
           "[K2CONNECTIONSTRING]",
           "[K2LOGCONNECTIONSTRING]",
           "[K2SQLUMCONNECTIONSTRING]",
           "[SMARTBOXCONNECTIONSTRING]",
           "[SMARTBROKERCONNECTIONSTRING]",
           "[SYNCENGINEDBCONNECTIONSTRING]",
           "[WEBDESIGNERCONNECTIONSTRING]",
           "[WEBWORKFLOWCONNECTIONSTRING]",
           "[WORKSPACECONNECTIONSTRING]"
        };

        /// <summary>
        /// Every connection test in this class goes through this delegate. Replacing it on an
        /// instance changes how that instance tests connections, without touching DBQuery.
        /// </summary>
        internal Func<string, bool, int, bool> TestConnectionMethod = (connection, force, retryCount) =>
        {
            return DBQuery.TestConnection(connection, force, retryCount);
        };

        /// <summary>
        /// Static and initially false. It outlives any one instance and is shared by every
        /// ConnectionEncryptionValidation in the process.
        /// </summary>
        private static bool _acceptChange = false;

        public static void AcceptChange(bool accept)
        {
            Log.WriteImportant($"User has changed accepted connection string update to '{accept}'");
            _acceptChange = accept;
        }

        public void Commit()
        {
            // Do nothing
        }

        public void Tokenize()
        {
            // Do nothing
        }

        public bool Validate()
        {
            Log.WriteIndent("Start Validation");

            // Fixing runs before the test loop, so the loop below checks the rewritten strings.
            // Without the flag, Validate only reports and never changes the store.
            if (_acceptChange)
            {
                FixConnectionStringWithAddedParams();
            }
            
            // Cleared so a message from an earlier run doesn't linger. TestEncryptedConnection
            // sets it again only when a string fails even with the certificate trusted.
            ExtraMessage = string.Empty;
            bool encryptionFailed = false;

            foreach (string connectionStringVariableName in ConnectionStringVariables)
            {
                if (Store.VariableExists(connectionStringVariableName))
                {
                    string connectionString = Store.GetVariable(connectionStringVariableName);
                    if (!TestEncryptedConnection(connectionString))
                    {
                        Log.Write($"Encryption validation failed: {connectionStringVariableName}");
                        encryptionFailed = true;
                        // Stops at the first failure. Later variables are not tested, so
                        // ExtraMessage reflects only this one.
                        break;
                    }
                }
            }

            Log.WriteUnindent($"End Validation Passed: {!encryptionFailed}");
            
            return !encryptionFailed;
        }

        /// <summary>
        /// This is needed because of a bug in .NET Core, where it 'fixed' a typo to work properly.
        /// </summary>
        internal static string GetConnectionString(SqlConnectionStringBuilder connectionBuilder)
        {
            return connectionBuilder.ToString().Replace("Trust Server Certificate", "TrustServerCertificate");
        }

        /// <summary>
        /// Returns true if any variable was rewritten. A fresh builder is used for each rewrite, so
        /// the stored string keeps its Initial Catalog and other settings. Only Encrypt and
        /// TrustServerCertificate are forced to true.
        /// </summary>
        internal bool FixConnectionStringWithAddedParams()
        {
            Log.WriteIndent("Start FixConnectionStringWithAddedParams");
            bool anyConnectionsUpdated = false;
            foreach (string connectionStringVariableName in ConnectionStringVariables)
            {
                if (Store.VariableExists(connectionStringVariableName))
                {
                    string connectionString = Store.GetVariable(connectionStringVariableName);
                    if (!TestEncryptedConnection(connectionString))
                    {
                        // Example: a string with Data Source and Initial Catalog gains
                        // Encrypt=True and TrustServerCertificate=True. GetConnectionString makes
                        // sure the second keyword is written without spaces.
                        string newConnectionString = GetConnectionString(new SqlConnectionStringBuilder(connectionString)
                        {
                            Encrypt = true,
                            TrustServerCertificate = true
                        });
                        Store.SetVariable(
                            connectionStringVariableName,
                            newConnectionString,
                            VariableType.Standard);
                        anyConnectionsUpdated = true;
                        Log.Write($"Updated {connectionStringVariableName} encryption.");
                    }
                }
            }
            Log.WriteUnindent("Start");
            return anyConnectionsUpdated;
        }

        /// <summary>
        /// Mutates the caller's builder, so Encrypt stays true and Initial Catalog stays removed
        /// afterwards. The string overload relies on this when it retries with the same builder.
        /// Each test passes false and 1 through to the delegate.
        /// </summary>
        internal bool TestEncryptedConnection(SqlConnectionStringBuilder connectionBuilder)
        {
            // Force the connection string to have encryption enabled.
            connectionBuilder.Encrypt = true;
            // We need to remove the Initial Catalog for the connection to work.
            connectionBuilder.Remove("Initial Catalog");
            return TestConnectionMethod(GetConnectionString(connectionBuilder), false, 1);
        }

        /// <summary>
        /// Returns true only if the string works encrypted exactly as given. If it needs
        /// TrustServerCertificate, or fails even then, the result is false. Only the total failure
        /// sets ExtraMessage. A false result therefore means either that trusting the certificate
        /// helps or that the server is unreachable, and the return value alone cannot tell these
        /// apart.
        /// </summary>
        internal bool TestEncryptedConnection(string connectionString)
        {
            SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder(connectionString);
            bool trustCertificateFix = false;
            
            if (!TestEncryptedConnection(connectionBuilder))
            {
                trustCertificateFix = true;
                Log.Write("Encrypted connection failed, attempting with TrustServerCertificate=True.");
                connectionBuilder.TrustServerCertificate = true;

                if (TestEncryptedConnection(connectionBuilder))
                {
                    Log.Write("Encrypted connection is working when server certificate is trusted, adding Encrypt=True and TrustServerCertificate=True.");
                }
                else
                {
                    ExtraMessage = "No connection can be made to SQL server.";
                    Log.WriteWarning(ExtraMessage);
                }
            }

            return !trustCertificateFix;
        }
    }
}
