/*
 * Turns client-access protocols on or off for one Exchange Online user by running Set-CASMailbox
 * in a remote PowerShell session. EnableMailbox and DisableMailbox follow the same path. Each
 * builds a secure password from the inherited execution credentials, opens a WSMan runspace over
 * HTTPS with Basic authentication, runs one command and then checks the error stream. The two
 * differ only in the switch value given for each protocol and the resource message used on
 * failure. Each call opens and closes its own runspace, so no session is kept between calls.
 */
using SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Mail;
using System.Security;
using System.Text;

namespace SourceCode.SmartObjects.Services.ExchangeAdminService.EXO
{
    public class ShellHelper : ShellHelperBase
    {
        /// <summary>
        /// ExecutionAccount and ExecutionPassword are not declared in this class; they come from
        /// the base, which is built from the same configuration.
        /// </summary>
        public ShellHelper(ServiceConfiguration serviceConfiguration) : base(serviceConfiguration) { }


        public void EnableMailbox(string userIdentity)
        {
            // Declared outside the try so the catch can read the session's error stream and the
            // finally can close the runspace, even when setup fails partway.
            Runspace runspace = null;
            PowerShell psSession = null;
            try
            { 
                //create a secured string to execute with
                SecureString password = new SecureString();
                // PSCredential takes a SecureString, so the plain password is copied into one a
                // character at a time.
                foreach (char passwordChar in ExecutionPassword)
                    password.AppendChar(passwordChar);
                var uriStr = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";

                // The second argument picks the Exchange shell on the remote host, and the
                // credential is the inherited execution account.
                WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri(uriStr),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                    new PSCredential(ExecutionAccount, password));
                connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connInfo.SkipCACheck = false;
                connInfo.SkipCNCheck = false;
                // The remote service may redirect the connection, and up to four redirections are
                // followed before connecting fails.
                connInfo.MaximumConnectionRedirectionCount = 4;
                connInfo.NoMachineProfile = true;
                // Connects directly and ignores any configured proxy.
                connInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.NoProxyServer;

                runspace = RunspaceFactory.CreateRunspace(connInfo);

                // Open throws on network or sign-in failure, and psSession is still null at that
                // point, so the catch falls through to the generic resource message.
                runspace.Open();

                psSession = PowerShell.Create();
                psSession.Runspace = runspace;

                PSCommand command = new PSCommand();
                MailAddress emailInfo = new MailAddress(userIdentity);
                Command cmd = new Command("Set-CASMailbox");
                cmd.Parameters.Add("Identity", emailInfo.User);
                // Every protocol switch is set to true; DisableMailbox sends the same list with
                // false.
                cmd.Parameters.Add("OWAEnabled", new SwitchParameter(true));
                cmd.Parameters.Add("PopEnabled", new SwitchParameter(true));
                cmd.Parameters.Add("IMAPEnabled", new SwitchParameter(true));
                cmd.Parameters.Add("MAPIEnabled", new SwitchParameter(true));
                cmd.Parameters.Add("ActiveSyncEnabled", new SwitchParameter(true));
                cmd.Parameters.Add("EwsEnabled", new SwitchParameter(true));

                command.AddCommand(cmd);

                psSession.Commands = command;

                // Non-terminating cmdlet errors go to Streams.Error without throwing, so the
                // stream is checked and reported through the catch below.
                psSession.Invoke();
                if (psSession.Streams.Error.Count > 0)
                    throw new InvalidOperationException();
            }
            catch (Exception err)
            {
                // Collects the session's error records into one message; this stays empty when the
                // failure came before or outside the command run.
                var sb = new StringBuilder();

                if (psSession != null)
                {
                    foreach (var errorrecord in psSession.Streams.Error)
                    {
                        if (sb.Length == 0)
                        {
                            sb.AppendLine("The following powershell errors were encountered:");
                        }
                        sb.AppendLine(errorrecord.Exception.ToString());
                    }
                }

                if (sb.Length > 0)
                {
                    // When error records exist, their exceptions make up the message and the
                    // caught exception is not attached as inner.
                    throw new Exception(sb.ToString());
                }

                // Otherwise the caught exception's message is formatted into the resource text and
                // kept as the inner exception.
                throw new Exception(string.Format(Properties.Resources.errorEnabledMailbox, err.Message), err);
            }
            finally
            {
                // Runs on success and on failure; runspace is still null if the failure came
                // before CreateRunspace.
                if (runspace != null)
                    runspace.Close();
            }
        }

        public void DisableMailbox(string userIdentity)
        {
            Runspace runspace = null;
            PowerShell psSession = null;
            try
            { 
                //create a secured string to execute with
                SecureString password = new SecureString();
                foreach (char passwordChar in ExecutionPassword)
                    password.AppendChar(passwordChar);
                // Same endpoint and connection settings as EnableMailbox, so a change in one must
                // be copied to the other.
                var uriStr = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
                WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri(uriStr),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                    new PSCredential(ExecutionAccount, password));
                connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connInfo.SkipCACheck = false;
                connInfo.SkipCNCheck = false;
                connInfo.MaximumConnectionRedirectionCount = 4;
                connInfo.NoMachineProfile = true;
                connInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.NoProxyServer;

                runspace = RunspaceFactory.CreateRunspace(connInfo);

                runspace.Open();

                psSession = PowerShell.Create();
                psSession.Runspace = runspace;

                PSCommand command = new PSCommand();
                // Identity is again the local part of the address, and a malformed address throws
                // before any command is sent.
                MailAddress emailInfo = new MailAddress(userIdentity);
                Command cmd = new Command("Set-CASMailbox");
                cmd.Parameters.Add("Identity", emailInfo.User);
                // false for every protocol cuts off client access while the mailbox itself is not
                // removed.
                cmd.Parameters.Add("OWAEnabled", new SwitchParameter(false));
                cmd.Parameters.Add("PopEnabled", new SwitchParameter(false));
                cmd.Parameters.Add("IMAPEnabled", new SwitchParameter(false));
                cmd.Parameters.Add("MAPIEnabled", new SwitchParameter(false));
                cmd.Parameters.Add("ActiveSyncEnabled", new SwitchParameter(false));
                cmd.Parameters.Add("EwsEnabled", new SwitchParameter(false));

                command.AddCommand(cmd);

                psSession.Commands = command;

                // Same as enable: errors written without throwing are reported through the catch.
                psSession.Invoke();
                if (psSession.Streams.Error.Count > 0)
                    throw new InvalidOperationException();
            }
            catch (Exception err)
            {
                var sb = new StringBuilder();

                if (psSession != null)
                {
                    foreach (var errorrecord in psSession.Streams.Error)
                    {
                        if (sb.Length == 0)
                        {
                            sb.AppendLine("The following powershell errors were encountered:");
                        }
                        sb.AppendLine(errorrecord.Exception.ToString());
                    }
                }

                if (sb.Length > 0)
                {
                    throw new Exception(sb.ToString());
                }

                // Error handling matches EnableMailbox apart from the disable resource message.
                throw new Exception(string.Format(Properties.Resources.errorDisableMailbox, err.Message), err);
            }
            finally
            {
                if (runspace != null)
                    runspace.Close();
            }
        }
    }
}
