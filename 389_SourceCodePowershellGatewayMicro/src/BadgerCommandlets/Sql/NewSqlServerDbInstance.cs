/*
 * Creates a SQL database on a given server through the Badger gateway. ProcessRecord checks the
 * server name and database name, and CreateSqlDatabase checks connectivity and sends the create
 * request with the optional elastic pool. A green success line naming the database is written once
 * control leaves the try block normally.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Sql
{
    [OutputType(typeof(string))]
    [Cmdlet(VerbsCommon.New, "SqlServerDbInstance")]
    public class NewSqlServerDbInstance : PSCmdlet
    {
        [Parameter(HelpMessage = "Sql instance fqn. Example: k2.database.windows.net", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string ServerFqn { get; set; }

        [Parameter(HelpMessage = "Sql Database Name", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string DbName { get; set; }

        /// <summary>
        /// Optional. When omitted it stays null and is passed to the gateway as null.
        /// </summary>
        [Parameter(HelpMessage = "Sql elastic pool name", Mandatory = false)]
        public string ElasticPoolName { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            // Both names are rejected when empty or flagged by ContainsIllegalCharacter. The
            // server is checked first, so a bad server name is reported even when the database
            // name is also bad.
            if (string.IsNullOrEmpty(ServerFqn) || Utility.ContainsIllegalCharacter(ServerFqn))
            {
                throw new ArgumentException("Invalid ServerFqn");
            }

            if (string.IsNullOrEmpty(DbName) || Utility.ContainsIllegalCharacter(DbName))
            {
                throw new ArgumentException("Invalid DbName");
            }

            try
            {
                CreateSqlDatabase();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Db " + DbName + " successfully created!");

            Console.ForegroundColor = ConsoleColor.White;
        }

        private void CreateSqlDatabase()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.CreateSqlDatabase(ServerFqn, DbName, ElasticPoolName);
        }
    }
}
