/*
 * Checks certificate state and, when needed, repairs it by running an external certificate tool
 * against the host server database. Tokenize must run first. It resolves the connection string and
 * throws if none is found. Validate then escalates through validate, import, repair and a final
 * validate run. It stops at the first run that exits with code zero and fails only if all four
 * runs are non-zero.
 */
using System;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class CertificateValidation : IValidator
    {
        public CertificateValidation()
        {
            MessageOnly = true;
        }

        private string _connectionString { get; set; }

        public string Condition { get; set; }

        public ValidatorType InputType { get; set; }

        public string ExtraMessage { get; set; }

        public string OutputVariable { get; set; }

        public bool MessageOnly { get; set; }

        public string Label { get; set; } = "Certificate Validation";

        public string Message { get; set; } = "The K2 certificates are not in a valid state.";

        public void Commit()
        {
            // Do nothing
        }

        public void Tokenize()
        {
            // The store value wins. The configuration file is read only when the store entry is
            // empty and that file exists.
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
            // An unreachable database counts as a pass, so no certificate tool runs at all in that
            // case.
            if (!DBQuery.TestConnection(_connectionString, false, 5))
            {
                Log.Write("No connection can be made, assume clean install.");
                return true;
            }

            string userName = Store.GetVariable("[USERSNAME]");
            // Both values are quoted so spaces or quotes inside them stay within one argument. The
            // log line masks the connection string because it can carry credentials.
            string inputArgs = $"-c:{QuoteArgument(_connectionString)} -u:{QuoteArgument(userName)}";
            Log.Write($"Input args: -c:\"***\" -u:{userName}");

            // The same wrapper is reused for every step; only Arguments changes between runs.
            ProcessWrapper processWrapper = new ProcessWrapper
            {
                ProcessFilename = "CertificateManager.exe",
                Arguments = $"validate {inputArgs}",
                DoNotBlock = false
            };

            processWrapper.Execute();

            // All things okay, no change required.
            if (processWrapper.ExitCode == 0)
            {
                Log.Write("Certificate state is valid.");
                return true;
            }

            Log.Write("The current certificate state is not valid. Importing certs from DB...");
            processWrapper.Arguments = $"importK2certs {inputArgs}";
            processWrapper.Execute();

            if (processWrapper.ExitCode == 0)
            {
                Log.Write("The certificates were imported successfully.");
                return true;
            }

            Log.Write("The certificates that were imported aren't valid. Repairing ...");
            processWrapper.Arguments = $"repair {inputArgs}";
            processWrapper.Execute();

            if (processWrapper.ExitCode == 0)
            {
                Log.Write("The certificates were repaired successfully.");
                return true;
            }

            // Even when repair exits non-zero, a last validate run decides the result. A repair
            // that left a valid state despite its error code therefore still passes.
            processWrapper.Arguments = $"validate {inputArgs}";
            processWrapper.Execute();
            if (processWrapper.ExitCode == 0)
            {
                Log.Write("The certificates were repaired successfully.");
                return true;
            }

            Log.Write($"Certificates were NOT repaired and are not valid.");
            return false;
        }

        /// <summary>
        /// Quotes a value for a Windows-style command line. Backslashes before a quote are doubled
        /// and the quote is escaped. Trailing backslashes are doubled so they don't escape the
        /// closing quote. Null becomes an empty quoted argument. Example: a\"b\ becomes "a\\\"b\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return $"\"{escaped}\"";
        }
    }
}
