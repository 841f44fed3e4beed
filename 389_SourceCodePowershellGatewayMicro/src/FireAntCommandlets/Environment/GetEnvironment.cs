/*
 * Implements Get-Environment, which fetches one environment, identified by tenant, subscription
 * and Kuid, from the FireAnt gateway and writes it to the pipeline as a GetEnvironmentOutput.
 * ProcessRecord validates the parameters and then calls GetEnvironmentDetails.
 * GetEnvironmentDetails checks connectivity, creates a client from GlobalVariables and maps the
 * response. The mapped object is held in a field until it is written.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    [Cmdlet(VerbsCommon.Get, "Environment")]
    [OutputType(typeof(GetEnvironmentOutput))]
    public class GetEnvironment : PSCmdlet
    {
        /// <summary>
        /// TenantId and SubscriptionId bind by property name, so piping an AddEnvironmentOutput or
        /// any object with those properties fills them; Kuid is mandatory and has no pipeline
        /// binding.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The Id of the Tenant")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The subscription Id")]
        public Guid SubscriptionId { get; set; }

        [Parameter(Position = 2, Mandatory = true , HelpMessage = "The Kuid")]
        public string Kuid { get; set; }

        GetEnvironmentOutput _getEnvironmentOutput;
        bool _success;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // Each check throws ArgumentException before the gateway is contacted, so Guid.Empty
            // or a blank Kuid never reaches the client.
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            if (SubscriptionId == Guid.Empty)
            {
                throw new ArgumentException("Invalid SubscriptionId");
            }

            if (string.IsNullOrWhiteSpace(Kuid))
            {
                throw new ArgumentException("Invalid Kuid");
            }

            try
            {
                _getEnvironmentOutput = GetEnvironmentDetails();
            }
            catch (Exception ex)
            {
                // If HandleError returns, execution continues and the field is written as it
                // stands.
                this.HandleError(ex, true);
            }

            _success = true;

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject("Environment " + Kuid + " not found!");
                return;
            }

            base.ProcessRecord();
            WriteObject(_getEnvironmentOutput);
        }

        GetEnvironmentOutput GetEnvironmentDetails()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.GetEnvironmentDetails(TenantId, SubscriptionId, Kuid);

            // As in Add-Environment, TenantId is copied from the parameter, not from the response.
            return new GetEnvironmentOutput(response.SubscriptionId, response.EnvironmentId, TenantId, response.Kuid, response.Enabled);
        }
    }
}
