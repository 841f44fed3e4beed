/*
 * Implements Remove-Environment, which asks the FireAnt gateway to delete the environment
 * identified by tenant, subscription and Kuid, then writes a confirmation string. ProcessRecord
 * validates the Guids and hands off to DeleteEnvironment. DeleteEnvironment checks connectivity,
 * builds a client from GlobalVariables and issues the delete.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    [Cmdlet(VerbsCommon.Remove, "Environment")]
    [OutputType(typeof(string))]
    public class RemoveEnvironment : PSCmdlet
    {
        /// <summary>
        /// TenantId and SubscriptionId can bind from piped object properties, so an environment
        /// object from the other cmdlets can be piped in; Kuid must be passed explicitly.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true,HelpMessage = "The Id of the Tenant")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The subscription Id")]
        public Guid SubscriptionId { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "The Kuid")]
        public string Kuid { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            if (SubscriptionId == Guid.Empty)
            {
                throw new ArgumentException("Invalid SubscriptionId");
            }

            if (SubscriptionId == Guid.Empty)
            {
                throw new ArgumentException("Invalid Kuid");
            }

            try
            {
                DeleteEnvironment();
            }
            catch (Exception ex)
            {
                // If HandleError returns, processing continues to the confirmation below.
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            // The message is written in green, and the color is reset to white afterwards so later
            // console output is unaffected.
            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Environment " + Kuid + " deleted successfully");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void DeleteEnvironment()
        {
            Utility.ValidateFireAntConnectivity();
            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.DeleteEnvironment(TenantId, SubscriptionId, Kuid);

            System.Threading.Tasks.Task.FromResult(response);
        }
    }
}
