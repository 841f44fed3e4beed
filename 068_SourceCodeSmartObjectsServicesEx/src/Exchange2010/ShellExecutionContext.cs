namespace SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010
{
    using System;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Text;

    /// <summary>
    /// A remote Exchange management shell session, created in its own application domain by
    /// ShellHelperBase: Initialize opens the runspace on the server's PowerShell endpoint, the
    /// helper's function then runs its commands through ExecuteCommand, and Dispose closes it.
    /// </summary>
    public class ShellExecutionContext : MarshalByRefObject, IDisposable
    {
        private const string ExchangeShellSchema = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        private const string ExchangeOnlineShellUri = "https://outlook.office365.com/powershell-liveid/";

        private Runspace _runspace;

        public bool IsExchangeOnline { get; set; }

        public bool UseAutoDiscovery { get; set; }

        /// <summary>
        /// The domain controller the Exchange server uses, read when the session opens.
        /// </summary>
        public string DomainController { get; private set; }

        /// <summary>
        /// Opens the session for the EWS endpoint's server (or the given server) as the caller,
        /// or, given a user name, with that user's cached credentials.
        /// </summary>
        public void Initialize(string url, string username, ShellHelperBase helper, string serverName)
        {
            string password = null;
            if (username != null)
            {
                helper.GetCredentials(ref username, out password);
            }
            Open(ShellUri(url, serverName), username, password);
        }

        /// <summary>
        /// Opens the session for the EWS endpoint's server with the given account.
        /// </summary>
        public void Initialize(string url, string account, string password)
        {
            Open(ShellUri(url, null), account, password);
        }

        public T Invoke<T, TState>(Func<ShellExecutionContext, TState, T> func, TState state)
        {
            return func(this, state);
        }

        public T Invoke<T>(Func<ShellExecutionContext, T> func)
        {
            return func(this);
        }

        /// <summary>
        /// Runs the command in the session; errors it writes are thrown together.
        /// </summary>
        public Collection<PSObject> ExecuteCommand(PSCommand command)
        {
            using (var shell = PowerShell.Create())
            {
                shell.Runspace = _runspace;
                shell.Commands = command;
                var result = shell.Invoke();
                if (shell.Streams.Error.Count > 0)
                {
                    var message = new StringBuilder();
                    foreach (var error in shell.Streams.Error)
                    {
                        message.AppendLine(error.Exception.Message);
                    }
                    throw new InvalidOperationException(message.ToString());
                }
                return result;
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

        private Uri ShellUri(string url, string serverName)
        {
            if (IsExchangeOnline)
            {
                return new Uri(ExchangeOnlineShellUri);
            }
            return new Uri("http://" + (serverName ?? new Uri(url).Host) + "/powershell");
        }

        private void Open(Uri shellUri, string username, string password)
        {
            WSManConnectionInfo connection;
            if (username == null)
            {
                connection = new WSManConnectionInfo(shellUri, ExchangeShellSchema, (PSCredential)null);
                connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
            }
            else
            {
                var securePassword = new SecureString();
                foreach (char c in password ?? string.Empty)
                {
                    securePassword.AppendChar(c);
                }
                connection = new WSManConnectionInfo(shellUri, ExchangeShellSchema, new PSCredential(username, securePassword));
                connection.AuthenticationMechanism = IsExchangeOnline ? AuthenticationMechanism.Basic : AuthenticationMechanism.Default;
            }

            _runspace = RunspaceFactory.CreateRunspace(connection);
            _runspace.Open();

            if (!IsExchangeOnline)
            {
                foreach (var settings in ExecuteCommand(new PSCommand().AddCommand("Get-ADServerSettings")))
                {
                    foreach (var property in settings.Properties)
                    {
                        if (property.Name == "DefaultConfigurationDomainController")
                        {
                            DomainController = Convert.ToString(property.Value);
                        }
                    }
                }
            }
        }
    }
}
