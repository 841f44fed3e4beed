/*
 * Runs the mailbox enabling and disabling cmdlets through PowerShell, in a local runspace that
 * loads the management snap-in. Execute opens the runspace on first use and keeps it for every
 * later command until Dispose closes it. Each command runs in its own short-lived PowerShell
 * object bound to that runspace. Failures, whether thrown or reported in the error stream, reach
 * the caller as an Exception whose message comes from the resources, with the original kept as the
 * inner exception.
 */
namespace SourceCode.SmartObjects.Services.ExchangeAdminService.Exchange2007
{
    using System;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using SourceCode.SmartObjects.Services.ExchangeAdminService.Properties;
    using SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Enables and disables mailboxes on Exchange 2007 through the management shell's snap-in,
    /// which Exchange 2007 installs on the server itself (it has no remote shell).
    /// </summary>
    public class ShellHelper : ShellHelperBase, IDisposable
    {
        private const string ExchangeSnapIn = "Microsoft.Exchange.Management.PowerShell.Admin";

        private Runspace _runspace;

        public ShellHelper(ServiceConfiguration serviceConfiguration) : base(serviceConfiguration) { }

        public void EnableMailbox(string userIdentity, string databaseIdentity)
        {
            try
            {
                Execute(new PSCommand().AddCommand("Enable-Mailbox").AddParameter("Identity", userIdentity).AddParameter("Database", databaseIdentity));
            }
            catch (Exception err)
            {
                throw new Exception(string.Format(Resources.errorEnabledMailbox, err.Message), err);
            }
        }

        public void DisableMailbox(string userIdentity)
        {
            try
            {
                // Setting Confirm to false suppresses the confirmation prompt the cmdlet would
                // otherwise raise, which a runspace with no user cannot answer.
                Execute(new PSCommand().AddCommand("Disable-Mailbox").AddParameter("Identity", userIdentity).AddParameter("Confirm", false));
            }
            catch (Exception err)
            {
                throw new Exception(string.Format(Resources.errorDisableMailbox, err.Message), err);
            }
        }

        private void Execute(PSCommand command)
        {
            if (_runspace == null)
            {
                var configuration = RunspaceConfiguration.Create();
                PSSnapInException warning;
                configuration.AddPSSnapIn(ExchangeSnapIn, out warning);
                _runspace = RunspaceFactory.CreateRunspace(configuration);
                _runspace.Open();
            }
            using (var shell = PowerShell.Create())
            {
                shell.Runspace = _runspace;
                shell.Commands = command;
                shell.Invoke();
                // Non-terminating cmdlet errors go to Streams.Error without throwing.
                if (shell.Streams.Error.Count > 0)
                {
                    // Only the first error's message is passed on; any further errors are dropped.
                    throw new InvalidOperationException(shell.Streams.Error[0].Exception.Message);
                }
            }
        }

        public void Dispose()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                // Nulling the field lets a later call open a fresh runspace and makes a second
                // Dispose do nothing.
                _runspace = null;
            }
        }
    }
}
