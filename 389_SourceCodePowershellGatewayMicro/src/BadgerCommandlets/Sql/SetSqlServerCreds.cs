/*
 * Stores admin credentials for a SQL server through the Badger gateway. ProcessRecord checks that
 * the server name is valid and that the login and password are non-empty. SetSqlServerCredentials
 * sends all three to the gateway, and the cmdlet then writes an output object naming the server.
 * That output is built from the input ServerFqn, not from a gateway response, and never contains
 * the login or password.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Sql
{
    [OutputType(typeof(SetSqlServerCredsOutput))]
    [Cmdlet(VerbsCommon.Set, "SqlServerCreds")]
    public class SetSqlServerCreds : PSCmdlet
    {
        /// <summary>
        /// Positions 0 to 2 let server, login and password be passed positionally in that order.
        /// Only the server binds from the pipeline.
        /// </summary>
        [Parameter(Position = 0, HelpMessage = "Sql instance fqn. Example: k2.database.windows.net", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string ServerFqn { get; set; }

        [Parameter(Position = 1, HelpMessage = "Sql Server Admin Login", Mandatory = true)]
        public string AdminLogin { get; set; }

        [Parameter(Position = 2, HelpMessage = "Sql instance admin password", Mandatory = true)]
        public string AdminPassword { get; set; }

        private SetSqlServerCredsOutput _setSqlServerCredsOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (string.IsNullOrEmpty(ServerFqn) || Utility.ContainsIllegalCharacter(ServerFqn))
            {
                throw new ArgumentException("Invalid ServerFqn");
            }

            // The login and password are only checked for emptiness; ContainsIllegalCharacter is
            // applied to the server name alone.
            if (string.IsNullOrEmpty(AdminLogin))
            {
                throw new ArgumentException("Invalid AdminLogin");
            }

            if (string.IsNullOrEmpty(AdminPassword))
            {
                throw new ArgumentException("Invalid AdminPassword");
            }

            try
            {
                _setSqlServerCredsOutput = SetSqlServerCredentials();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            WriteObject(_setSqlServerCredsOutput);
        }

        private SetSqlServerCredsOutput SetSqlServerCredentials()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.SetSqlServerCreds(ServerFqn, AdminLogin, AdminPassword);

            return new SetSqlServerCredsOutput(ServerFqn);
        }
    }

    /// <summary>
    /// The parameterless constructor leaves ServerFqn null.
    /// </summary>
    public class SetSqlServerCredsOutput
    {
        public string ServerFqn { get; set; }

        public SetSqlServerCredsOutput()
        { }

        public SetSqlServerCredsOutput(string serverFqn)
        {
            this.ServerFqn = serverFqn;
        }
    }
}
