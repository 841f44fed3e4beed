/*
 * Checks that the host server database's encryption is usable and that stored install variables
 * can be decrypted, repairing connection-string variables along the way. Tokenize resolves the
 * connection string from the store, or else the configuration file, and must run before Validate.
 * Validate passes when the database is unreachable and fails when SqlEncryptionManager reports
 * encryption invalid. Otherwise it fetches the undecryptable variables, overwrites the listed
 * connection-string ones, and fails only if other names remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class EncryptionValidation : IValidator
    {
        public EncryptionValidation()
        {
            InputType = ValidatorType.Message;
            MessageOnly = true;
            Message = "Unable to validate encryption.  Reconfigure K2 from the Start Menu, if the problem persists see https://support.example/database-encryption-commands for more information.";
        }
        private string _connectionString { get; set; }

        public string Condition { get; set; }

        public ValidatorType InputType { get; set; }

        public string ExtraMessage { get; set; }

        public string OutputVariable { get; set; }

        public string Message { get; set; }

        public bool MessageOnly { get; set; } = true;

        public string Label { get; set; } = "Encryption Validation";

        public void Commit()
        {
            // Do nothing
        }

        public void Tokenize()
        {
            // The same resolution as CertificateValidation: the store first, then the
            // configuration file, otherwise it throws.
            _connectionString = Store.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            if (string.IsNullOrEmpty(_connectionString) && DefaultFolderPaths.ConfigurationConfigExists())
            {
                _connectionString = DefaultFolderPaths.GetHostServerConnectionString();
            }

            if (string.IsNullOrEmpty(_connectionString))
            {
                throw new ArgumentException($"Required parameter not set: {nameof(_connectionString)}");
            }
        }

        public bool Validate()
        {
            Log.Write("Start.");
            // No connection means nothing further is checked; the log treats this as a clean
            // install.
            if (!DBQuery.TestConnection(_connectionString, false, 5))
            {
                Log.Write("No connection can be made, assume clean install.");
                return true;
            }

            if (SqlEncryptionManager.IsEncryptionValid(_connectionString))
            {
                Log.Write("Master key is open");
                return AllVariablesCanDecrypt();
            }

            Log.Write("Encryption Validation failed");
            return false;
        }

        private bool AllVariablesCanDecrypt()
        {
            // The returned names are compared exactly against the list below.
            List<string> undecryptableVariables = SqlEncryptionManager.GetUndecryptableVariables(_connectionString);
            undecryptableVariables = AttemptToFixUndecryptableVariables(undecryptableVariables);

            if (undecryptableVariables.Count > 0)
            {
                LogUndecryptableVariables(undecryptableVariables);
                return false;
            }

            Log.Write("Encryption Validation passed");
            return true;
        }

        /// <summary>
        /// Returns the names that remain broken. Every undecryptable connection-string variable
        /// gets the host server connection string as its new value. Example: if
        /// [K2LOGCONNECTIONSTRING] and one non-connection variable fail, the first is overwritten
        /// and the returned list holds only the other.
        /// </summary>
        private List<string> AttemptToFixUndecryptableVariables(List<string> undecryptableVariables)
        {
            // Same names as ConnectionEncryptionValidation.ConnectionStringVariables. Contains is
            // an exact, case-sensitive match that includes the brackets.
            string[] connectionStringVariables = { "[CATEGORIESCONNECTIONSTRING]",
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
                                                   "[WORKSPACECONNECTIONSTRING]"};

            List<string> unfixableVariables = new List<string>();

            // Iterates a copy; the caller's list itself is left unchanged.
            foreach (string undecryptableVariable in undecryptableVariables.ToList())
            {
                if (connectionStringVariables.Contains(undecryptableVariable))
                {
                    Store.SetVariable(undecryptableVariable, _connectionString, VariableType.Standard);
                }
                else
                {
                    unfixableVariables.Add(undecryptableVariable);
                }
            }

            return unfixableVariables;
        }

        /// <summary>
        /// Writes the names only to the log. They do not reach Message or ExtraMessage, so the UI
        /// shows only the generic message.
        /// </summary>
        private void LogUndecryptableVariables(List<string> undecryptableVariables)
        {
            Log.Write("The following install variables could not be decrypted, reconfigure the current install to fix them: ");
            foreach (string undecryptableVariable in undecryptableVariables)
            {
                Log.Write($"{undecryptableVariable}");
            }
        }
    }
}
