/*
 * Opens a remote PowerShell session to the Exchange Online management endpoint with basic
 * authentication, then runs Exchange cmdlets through it to grant and check impersonation rights
 * and to read organization settings. The constructor connects at once, and ShellRunspace tries
 * again lazily while the runspace is still null. Every script goes through RunScript, which first
 * stores the remote session in a runspace variable and then appends a "-session" argument naming
 * it, so each command string must be an Invoke-Command call that ends where that argument can
 * follow. Failures are traced and come back as empty result collections, false or null.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;

namespace SourceCode.Install.Common.Classes
{
    public class ExchangeOnline
    {
        /// <summary>
        /// Null until a connection succeeds.
        /// </summary>
        private Runspace _shellRunspace;

        /// <summary>
        /// Each instance keeps its own session and credentials.
        /// </summary>
        private PSObject _session;
        /// <summary>
        /// Used for the session credential, for the IsDehydrated query's trace label and in the
        /// permission error message.
        /// </summary>
        private string _username;
        private string _password;

        /// <summary>
        /// Each read while the runspace is null makes a new connection attempt, and RunScript reads
        /// it twice. A failed attempt leaves both the runspace and _session null.
        /// </summary>
        public Runspace ShellRunspace
        {
            get
            {
                if (_shellRunspace == null)
                {
                    try
                    {
                        _shellRunspace = CreateConnection(_username, _password, out _session);
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Could not create connection: {0}",ex.ToString());
                    }
                }
                return _shellRunspace;
            }
        }

        public ExchangeOnline(string username, string password)
        {
            _username = username;
            _password = password;

            try
            { 
                // Connection failures are traced, never thrown, so the object is always
                // constructed. It may be left without a runspace.
                _shellRunspace = CreateConnection(_username, _password, out _session);
            }
            catch(Exception ex)
            {
                SC_Trace.Write("Could not create connection: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns false when the script returns no output, because RunScript swallows its own
        /// exceptions. An exception while building the command also returns false.
        /// </summary>
        public bool AddImpersonationPermissions(string user)
        {
            try
            {
                SC_Trace.Write("Add impersonation permission for user {0}", user);
                SC_Trace.Write("Name of impersonator: {0}", user);

                // Example: for a user whose local part is "admin", the role assignment name is the
                // fixed prefix followed by "admin". Both values go through QuoteLiteral, so quotes
                // in the user name cannot end the literal.
                var command = "Invoke-Command -ScriptBlock {" +
                              "new-ManagementRoleAssignment -Name:" +
                              QuoteLiteral("K2ImpersonationRoleAssignment-" + user.Split(new char[] { '@' })[0]) +
                              " -Role: ApplicationImpersonation -User: " +
                              QuoteLiteral(user) + "}";

                // The command runs with this connection's credentials. The user argument only
                // labels the trace.
                if (RunScript(command, user).Count == 0)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the user's Guid with Get-User, lists every ApplicationImpersonation assignment,
        /// resolves each assignee the same way and returns true on the first Guid match. It returns
        /// false with an empty errorMsg when the user is not found or no assignee matches. errorMsg
        /// is set only when the listing is empty or an exception reaches the outer catch. Failed
        /// lookups for single assignees are traced and skipped.
        /// </summary>
        public bool HasImpersonationPermissions(string user, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                var userInfo = GetUserInfo(user, user);

                if (userInfo != null)
                {
                    var results = RunScript("Invoke-Command -ScriptBlock {" +
                                           "Get-ManagementRoleAssignment -Role: ApplicationImpersonation}", user);

                    if (results.Count == 0)
                    {
                        errorMsg = string.Format("Could not query for ManagementRoleAssignment from the exchange server with user '{0}'.  Ensure the user is part Organization Management group.", _username);
                        return false;
                    }

                    foreach (PSObject result in results)
                    {
                        var assignee = (result.Properties["RoleAssigneeName"].Value).ToString();
                        try
                        {
                            var impersonatingUser = GetUserInfo(assignee, user);
                            if (impersonatingUser != null)
                            {
                                if ((impersonatingUser.Properties["Guid"].Value).Equals(userInfo.Properties["Guid"].Value))
                                {
                                    return true;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            SC_Trace.Write("Could not query for assignee: {0}, Exception: {1}", assignee, ex.ToString());
                        }
                    }
                }

            }
            catch (Exception e)
            {
                errorMsg = "Could not perform the query, Exception: " + e.Message;
                SC_Trace.Write("Exception while running check for exchange impersonation: {0}", e.ToString());
                return false;
            }

            return false;
        }

        /// <summary>
        /// userName is used only for tracing. Returns an empty collection when setup or invocation
        /// throws.
        /// </summary>
        public Collection<PSObject> RunScript(string cmd, string userName)
        {
            SC_Trace.WriteIndent("Running Powershell script. Command: " + cmd + " userName: " + userName);

            var results = new Collection<PSObject>();

            try
            {
                // The returned command still holds Set-Variable, so the pipeline invoked below
                // sets the variable again before the script runs. Set-Variable writes no output,
                // so the script receives no piped input.
                var resultsCmd = SetInstanceVariable(_session, ShellRunspace);

                var powerShell = PowerShell.Create();
                // The appended argument names the variable that SetInstanceVariable filled with
                // the remote session.
                resultsCmd.AddScript(cmd + " -session $K2Session");
                powerShell.Commands = resultsCmd;

                powerShell.Runspace = ShellRunspace;

                results = powerShell.Invoke();
                SC_Trace.Write("PowerShell results returned: " + results.Count);
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Error running script: {0}", ex.ToString());
            }
            SC_Trace.WriteUnindent("Done Running Powershell script. Command: " + cmd + " userName: " + userName);

            return results;
        }

        /// <summary>
        /// Builds New-PSSession with basic authentication and redirection allowed. The password is
        /// copied character by character into a SecureString because PSCredential takes one. Any
        /// error record, or any exception, results in a null runspace and a null session.
        /// </summary>
        private Runspace CreateConnection(string userName, string password, out PSObject session)
        {
            SC_Trace.WriteIndent("Start create powershell connection for Exchange Online");
            try
            { 
                var runSpace = RunspaceFactory.CreateRunspace();

                var powerShell = PowerShell.Create();

                var newPSSession = new PSCommand();
                newPSSession.AddCommand("New-PSSession");
                newPSSession.AddParameter("ConfigurationName", "Microsoft.Exchange");
                newPSSession.AddParameter("ConnectionUri", "https://ps.outlook.com/powershell/");

                var securePassword = new SecureString();
                foreach (var ch in password)
                {
                    securePassword.AppendChar(ch);
                }

                var cred = new PSCredential(userName, securePassword);

                newPSSession.AddParameter("Authentication", "Basic");
                newPSSession.AddParameter("Credential", cred);
                newPSSession.AddParameter("AllowRedirection");

                powerShell.Commands = newPSSession;

                SC_Trace.Write("Create credential object");

                runSpace.Open();

                powerShell.Runspace = runSpace;

                SC_Trace.Write("Created runpace object");

                var results = powerShell.Invoke<object>();

                var strError = String.Empty;
                // Error messages are joined with no separator and then thrown as one exception.
                foreach (ErrorRecord err in powerShell.Streams.Error)
                {
                   strError += err.Exception.Message;
                }

                if (!String.IsNullOrEmpty(strError))
                {
                    SC_Trace.WriteUnindent("Finished running Powershell script. Error: " + strError);
                    throw new Exception(strError);
                }

                // The first output object is the session. Empty output makes the index throw, and
                // the catch then returns null for both the runspace and the session.
                session = results[0] as PSObject;

                SC_Trace.Write("Created session: {0}", session.Properties["ID"].Value);
                SC_Trace.WriteUnindent("End create powershell connection for Exchange Online");

                return runSpace;
            }
            catch(Exception ex)
            {
                SC_Trace.Write("Could not create runspace: {0}", ex.ToString());
            }
            session = null;
            return null;
        }

        /// <summary>
        /// Returns the first Get-User result or null. username only labels the trace.
        /// </summary>
        private PSObject GetUserInfo(string queryUser, string username)
        {
            var results = RunScript("Invoke-Command -ScriptBlock {" +
                                   "Get-User " + QuoteLiteral(queryUser) + "}", username);

            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles the ASCII apostrophe and the four
        /// typographic single-quote characters that PowerShell also accepts as quotes. Null becomes
        /// ''. Example: it's becomes 'it''s'.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            var escaped = (value ?? string.Empty)
                .Replace("'", "''")
                .Replace("\u2018", "\u2018\u2018")
                .Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A")
                .Replace("\u201B", "\u201B\u201B");
            return "'" + escaped + "'";
        }

        /// <summary>
        /// Runs Set-Variable on the given runspace at once so later scripts can refer to the
        /// session by name, then returns the same command object for RunScript to extend.
        /// </summary>
        private PSCommand SetInstanceVariable(PSObject session, Runspace shellRunSpace)
        {
            var powerShell = PowerShell.Create();

            var setInstanceCmd = new PSCommand();
            setInstanceCmd.AddCommand("Set-Variable");
            setInstanceCmd.AddParameter("Name", "K2Session");
            setInstanceCmd.AddParameter("Value", session);

            powerShell.Commands = setInstanceCmd;

            powerShell.Runspace = shellRunSpace;
            powerShell.Invoke();

            return setInstanceCmd;
        }

        /// <summary>
        /// Removes the remote session by the ID stored in its properties, on the given runspace.
        /// </summary>
        private void KillSession(Runspace shellRunSpace, PSObject session)
        {
            SC_Trace.Write("Kill session: {0}", session.Properties["ID"].Value);

            var powerShell = PowerShell.Create();

            var removePSSession = new PSCommand();
            removePSSession.AddCommand("Remove-PSSession");
            removePSSession.AddParameter("ID", session.Properties["ID"].Value);

            powerShell.Commands = removePSSession;

            powerShell.Runspace = shellRunSpace;

            powerShell.Invoke();
        }

        public bool IsDehydrated
        {
            get
            {
                var status = false;
                SC_Trace.Write("Start getting IsDehydrated property from exchange server.");

                // Routed through RunScript, so a missing connection yields no results and the
                // property reads false.
                var results = RunScript("Invoke-Command -ScriptBlock {" +
                                        "Get-OrganizationConfig | Select-Object -Property IsDehydrated}", _username);

                if (results.Count > 0)
                {
                    try
                    {
                        // Convert.ToBoolean accepts a bool or a "True"/"False" string and gives
                        // false for null. Other values throw and are traced, leaving the result
                        // false.
                        status = Convert.ToBoolean(results[0].Properties["IsDehydrated"].Value);
                    }
                    catch (Exception e)
                    {
                        SC_Trace.Write("Could not retrieve IsDehydrated property from exchange server. Exception: {0}", e.Message);
                    }
                }
                    
                SC_Trace.Write("Done getting IsDehydrated property. Result: {0}", status.ToString());

                return status;
            }
        }


    }
}
