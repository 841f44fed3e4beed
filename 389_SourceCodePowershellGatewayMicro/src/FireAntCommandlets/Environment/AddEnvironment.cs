/*
 * Implements the Add-Environment cmdlet, which creates an environment under a tenant and
 * subscription through the FireAnt gateway and writes the result to the pipeline. ProcessRecord
 * validates the bound parameters and then calls CreateEnvironment. CreateEnvironment checks
 * connectivity, builds a gateway client from the values in GlobalVariables, and turns the gateway
 * response into an AddEnvironmentOutput. That object is kept in a field until it is written.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    [Cmdlet(VerbsCommon.Add, "Environment")]
    [OutputType(typeof(AddEnvironmentOutput))]
    public class AddEnvironment : PSCmdlet
    {
        /// <summary>
        /// TenantId and SubscriptionId can bind by property name from piped objects, so any object
        /// carrying those two properties, such as another cmdlet's output, can supply them; Kuid
        /// must still be given directly.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The Id of the Tenant")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true,HelpMessage = "The subscription Id")]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Optional; when omitted it stays Guid.Empty and is passed to the gateway unchanged.
        /// </summary>
        [Parameter(Position = 2, Mandatory = false, HelpMessage = "The environment Id")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Position = 3, Mandatory = true, HelpMessage = "The environment KUID")]
        public string Kuid { get; set; }

        AddEnvironmentOutput _addEnvironmentOutput;
        bool _success;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // Empty Guids and a blank or whitespace-only Kuid are rejected with ArgumentException
            // before any gateway call is made.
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
                _addEnvironmentOutput = CreateEnvironment();
            }
            catch (Exception ex)
            {
                // If HandleError returns instead of throwing, execution continues below.
                this.HandleError(ex, true);
            }

            _success = true;

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject("Environment " + Kuid + " not created!");
                return;
            }

            base.ProcessRecord();
            WriteObject(_addEnvironmentOutput);
        }

        AddEnvironmentOutput CreateEnvironment()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.CreateEnvironment(TenantId, SubscriptionId, EnvironmentId, Kuid);

            // TenantId comes from the cmdlet's own parameter, while every other field comes from
            // the gateway response.
            return new AddEnvironmentOutput(response.SubscriptionId, response.EnvironmentId, TenantId, response.Kuid, response.Enabled);
        }
    }
}
