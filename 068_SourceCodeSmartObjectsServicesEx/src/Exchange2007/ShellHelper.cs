/*
 * Runs management shell commands against the organization's servers and returns chosen properties
 * of each result object. Each public query builds a PSCommand and passes it to Execute along with
 * the property names to keep. Execute opens one runspace with the admin snap-in on first use and
 * reuses it for later calls. Dispose closes that runspace, and a query made after that opens a
 * fresh one.
 */
namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2007
{
    using System;
    using System.Collections.Generic;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Reads the Exchange 2007 organization through the management shell's snap-in, which
    /// Exchange 2007 installs on the server itself (it has no remote shell).
    /// </summary>
    public class ShellHelper : ShellHelperBase, IDisposable
    {
        private const string ExchangeSnapIn = "Microsoft.Exchange.Management.PowerShell.Admin";

        /// <summary>
        /// Shared by every query until Dispose; null means it has not been opened yet or has
        /// already been closed.
        /// </summary>
        private Runspace _runspace;

        public ShellHelper(ServiceConfiguration serviceConfiguration) : base(serviceConfiguration) { }

        public List<Dictionary<string, object>> GetExchangeServer()
        {
            return Execute(new PSCommand().AddCommand("Get-ExchangeServer"), "Guid", "Name", "ServerRole");
        }

        public List<Dictionary<string, object>> GetStorageGroup(string serverName)
        {
            return Execute(new PSCommand().AddCommand("Get-StorageGroup").AddParameter("Server", serverName), "Guid", "Name", "Identity");
        }

        public List<Dictionary<string, object>> GetMailboxDatabase(string serverName, string storageGroupName)
        {
            return Execute(new PSCommand().AddCommand("Get-MailboxDatabase").AddParameter("Server", serverName).AddParameter("StorageGroup", storageGroupName), "Guid", "Name", "Identity");
        }

        private List<Dictionary<string, object>> Execute(PSCommand command, params string[] returnProperties)
        {
            // Opened lazily, so constructing the helper starts no shell; the snap-in is added to
            // the configuration before the runspace is built from it.
            if (_runspace == null)
            {
                var configuration = RunspaceConfiguration.Create();
                PSSnapInException warning;
                configuration.AddPSSnapIn(ExchangeSnapIn, out warning);
                _runspace = RunspaceFactory.CreateRunspace(configuration);
                _runspace.Open();
            }
            // Each call gets its own PowerShell object, which is disposed here, while the shared
            // runspace stays open for the next call.
            using (var shell = PowerShell.Create())
            {
                shell.Runspace = _runspace;
                shell.Commands = command;
                // The names go into a set, so a name passed twice counts once.
                return ExtractPropertiesAndValues(shell.Invoke(), new HashSet<string>(returnProperties));
            }
        }

        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace = null;
            }
        }
    }
}
