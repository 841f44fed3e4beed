/*
 * Deletes a SQL database on a given server through the Badger gateway. ProcessRecord validates
 * both names, DeleteSqlDatabase checks connectivity and sends the delete request, and a
 * confirmation line is written afterwards. The confirmation only reports that the delete command
 * was issued; no result from the gateway call is read.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Sql
{
    [OutputType(typeof(string))]
    [Cmdlet(VerbsCommon.Remove, "SqlServerDbInstance")]
    public class RemoveSqlServerDbInstance : PSCmdlet
    {
        /// <summary>
        /// Both parameters bind from piped objects by property name, so output from a cmdlet
        /// exposing ServerFqn and DbName can be piped straight in.
        /// </summary>
        [Parameter(HelpMessage = "Sql instance fqn. Example: k2.database.windows.net", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string ServerFqn { get; set; }

        [Parameter(HelpMessage = "Sql Database Name", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        public string DbName { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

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
                DeleteSqlDatabase();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Delete command issued.");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void DeleteSqlDatabase()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.DeleteSqlDatabase(ServerFqn, DbName);
        }
    }
}
