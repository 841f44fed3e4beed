/*
 * Runs the on-premises Enable-Mailbox and Disable-Mailbox cmdlets through the inherited Invoke,
 * which passes each delegate a ShellExecutionContext and one state value. Each delegate builds a
 * single PSCommand, adds the context's domain controller and runs it with ExecuteCommand. Any
 * failure is wrapped in a resource message that keeps the original exception as inner. PSParams
 * exists because enabling needs two identities and Invoke carries only one state object.
 */
#region Imports
using System;
using System.Management.Automation.Runspaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ExchangeAdminService.ServiceObjects;
using SourceCode.SmartObjects.Services.ExchangeAdminService.Properties;
using SourceCode.SmartObjects.Services.ExchangeMetadataService.Exchange2010;
#endregion

namespace SourceCode.SmartObjects.Services.ExchangeAdminService.Exchange2010
{
    /// <summary>
    /// Parameters passed to the shell invocations.
    /// </summary>
    [Serializable]
    public class PSParams
    {
        public string UserIdentity;
        public string DatabaseIdentity;
    }

    public class ShellHelper : ExchangeMetadataService.Exchange2010.ShellHelperBase
    {
        
        public ShellHelper(ServiceConfiguration serviceConfiguration) : base(serviceConfiguration) { }


        public void EnableMailbox(string userIdentity, string databaseIdentity)
        {
            // The delegate returns object only to fit Invoke's signature; it either returns null
            // or throws.
            Func<ShellExecutionContext, PSParams, object> invokeGetCredentials = (x, s) =>
            {
                try
                {
                    // Create the PSCommand.
                    var command = new System.Management.Automation.PSCommand();

                    // Specify the cmdlet name
                    command.AddCommand("Enable-Mailbox");

                    // pass received paramters into the shell
                    command.AddParameter("DomainController", x.DomainController);
                    // Both identities are passed as given, with no check for null or empty values.
                    command.AddParameter("Identity", s.UserIdentity);
                    command.AddParameter("Database", s.DatabaseIdentity);

                    // EXECUTE the Command
                    x.ExecuteCommand(command);

                    return null;
                }
                catch (Exception err)
                {
                    throw new Exception(string.Format(Resources.errorEnabledMailbox, err.Message), err);
                }
            };

            Invoke(invokeGetCredentials, new PSParams() { UserIdentity = userIdentity, DatabaseIdentity = databaseIdentity });
        }

        /// <summary>
        /// The doubled braces leave a literal {0} for a later format to fill with the domain
        /// controller, while {0} and {1} here take the stringified identities. For user u1 and
        /// database db1 this gives Enable-Mailbox -DomainController {0} -Identity: then
        /// Stringify(u1), then -Database and Stringify(db1).
        /// </summary>
        protected internal static string GenerateEnableMailboxCommand(string userIdentity, string databaseIdentity)
        {
            return string.Format("Enable-Mailbox -DomainController {{0}} -Identity: {0} -Database {1}", Stringify(userIdentity), Stringify(databaseIdentity));
        }

        public void DisableMailbox(string userIdentity)
        {
            // The user identity alone is the state, so string is the state type here, not
            // PSParams.
            Invoke<object, string>((x, s) =>
            {
                try
                {
                    // Create the PSCommand.
                    var command = new System.Management.Automation.PSCommand();

                    // Specify the cmdlet name
                    command.AddCommand("Disable-Mailbox");

                    // pass received paramters into the shell
                    command.AddParameter("DomainController", x.DomainController);
                    command.AddParameter("Identity", s);
                    // Confirm set to false skips the cmdlet's confirmation prompt, which the shell
                    // run here could not answer.
                    command.AddParameter("Confirm", false);

                    // EXECUTE the Command
                    x.ExecuteCommand(command);

                    return null;
                }
                catch (Exception err)
                {
                    throw new Exception(string.Format(Resources.errorDisableMailbox, err.Message), err);
                }
            }, userIdentity);
        }
    }
}
