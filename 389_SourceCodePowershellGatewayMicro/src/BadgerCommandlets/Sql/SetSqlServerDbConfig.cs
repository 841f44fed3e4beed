/*
 * Sets the user and password for one database on a SQL server through the Badger gateway.
 * ProcessRecord validates the four inputs, and SetSqlDatabaseConfig checks connectivity and sends
 * them. The cmdlet then writes two objects: a SetSqlServerDbConfigOutput echoing the server and
 * database names, followed by a confirmation string. Neither object includes the user or password.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Sql
{
    [OutputType(typeof(SetSqlServerDbConfigOutput))]
    [Cmdlet(VerbsCommon.Set, "SqlServerDbConfig")]
    public class SetSqlServerDbConfig : PSCmdlet
    {
        [Parameter(Position = 0, HelpMessage = "Sql instance fqn. Example: k2.database.windows.net", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string ServerFqn { get; set; }

        [Parameter(Position = 1, HelpMessage = "Sql Database Name", Mandatory = true)]
        public string DbName { get; set; }

        [Parameter(Position = 2, HelpMessage = "Sql db User", Mandatory = true)]
        public string DbUser { get; set; }

        [Parameter(Position = 3, HelpMessage = "Sql db password", Mandatory = true)]
        public string DbPassword { get; set; }

        private SetSqlServerDbConfigOutput _setSqlServerDbConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            // The server and database names must be non-empty and pass ContainsIllegalCharacter,
            // while the user and password below only need to be non-empty. The checks run in
            // order, so the first one that fails decides the message.
            if (string.IsNullOrEmpty(ServerFqn) || Utility.ContainsIllegalCharacter(ServerFqn))
            {
                throw new ArgumentException("Invalid ServerFqn");
            }

            if (string.IsNullOrEmpty(DbName) || Utility.ContainsIllegalCharacter(DbName))
            {
                throw new ArgumentException("Invalid DbName");
            }

            if (string.IsNullOrEmpty(DbUser))
            {
                throw new ArgumentException("Invalid DbUser");
            }

            if (string.IsNullOrEmpty(DbPassword))
            {
                throw new ArgumentException("Invalid DbPassword");
            }
            try
            {
                _setSqlServerDbConfigOutput = SetSqlDatabaseConfig();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;
            // Two separate objects go to the pipeline. A caller capturing the result therefore
            // gets an array holding the output object and the string, not the output object alone.
            WriteObject(_setSqlServerDbConfigOutput);

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Creds set for db " + DbName);
            Console.ForegroundColor = ConsoleColor.White;
        }

        private SetSqlServerDbConfigOutput SetSqlDatabaseConfig()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.SetSqlDatabaseConfig(ServerFqn, DbName, DbUser, DbPassword);

            // Built from the inputs, not from anything the gateway returns.
            return new SetSqlServerDbConfigOutput(ServerFqn, DbName);
        }
    }

    /// <summary>
    /// The parameterless constructor leaves both names null.
    /// </summary>
    public class SetSqlServerDbConfigOutput
    {
        public string ServerFqn { get; set; }

        public string DbName { get; set; }

        public SetSqlServerDbConfigOutput()
        { }

        public SetSqlServerDbConfigOutput(string serverFqn, string dbName)
        {
            this.ServerFqn = serverFqn;
            this.DbName = dbName;
        }
    }
}
