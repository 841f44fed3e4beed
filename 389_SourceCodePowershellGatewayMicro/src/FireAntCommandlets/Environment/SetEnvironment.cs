/*
 * Updates an environment through the FireAnt gateway for the given tenant, subscription and Kuid,
 * and can also change its enabled flag. ProcessRecord validates the Kuid and both Guids.
 * UpdateEnvironment checks FireAnt connectivity, sends the update and builds a
 * SetEnvironmentOutput from the response, which is then written to the pipeline.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    [Cmdlet(VerbsCommon.Set, "Environment")]
    [OutputType(typeof(SetEnvironmentOutput))]
    public class SetEnvironment : PSCmdlet
    {
        [Parameter(Position = 0, ValueFromPipelineByPropertyName = true, Mandatory = true, HelpMessage = "The Id of the Tenant")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, ValueFromPipelineByPropertyName = true, Mandatory = true, HelpMessage = "The subscription Id")]
        public Guid SubscriptionId { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "The environment KUID")]
        public string Kuid { get; set; }

        /// <summary>
        /// Nullable: when omitted it stays null and is passed to UpdateEnvironment as null, which
        /// is distinct from an explicit false.
        /// </summary>
        [Parameter(Position = 3, Mandatory = false, HelpMessage = "The enabled status")]
        public bool? Enabled { get; set; }

        private SetEnvironmentOutput _setEnvironmentOutput;
        private bool _success;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // The Kuid is checked before the two Guids, so when several inputs are bad the Kuid
            // error is the one raised. Whitespace-only values are rejected as well.
            if (string.IsNullOrWhiteSpace(Kuid))
            {
                throw new ArgumentException("Invalid Kuid");
            }
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }
            if (SubscriptionId == Guid.Empty)
            {
                throw new ArgumentException("Invalid SubscriptionId");
            }
            try
            {
                _setEnvironmentOutput = UpdateEnvironment();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            _success = true;

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject("Environment " + Kuid + " not updated!");
            }
            else
            {
                base.ProcessRecord();
                WriteObject(_setEnvironmentOutput);
            }
        }

        private SetEnvironmentOutput UpdateEnvironment()
        {
            Utility.ValidateFireAntConnectivity();

            var gatewayClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);
            var response = gatewayClient.UpdateEnvironment(TenantId, SubscriptionId, Kuid, Enabled);
            // TenantId comes from the input, while the other four values come from the response.
            // Three Guids sit side by side in the constructor, so the argument order must stay
            // subscription, environment, tenant, or values would be mislabelled without a compile
            // error.
            var setEnvironmentOutput = new SetEnvironmentOutput(response.SubscriptionId, response.EnvironmentId, TenantId, response.Kuid, response.Enabled);
            return setEnvironmentOutput;
        }
    }

    /// <summary>
    /// The properties are get-only and are set only by the five-argument constructor. The
    /// parameterless constructor leaves Guid.Empty, null and false.
    /// </summary>
    public class SetEnvironmentOutput
    {
        public Guid SubscriptionId { get; }
        public Guid EnvironmentId { get; }
        public Guid TenantId { get; }
        public string Kuid { get; }
        public bool Enabled { get; }
        public SetEnvironmentOutput()
        { }
        public SetEnvironmentOutput(Guid subscriptionId, Guid environmentId, Guid tenantId, string kuid, bool enabled)
        {
            this.SubscriptionId = subscriptionId;
            this.Kuid = kuid;
            this.TenantId = tenantId;
            this.EnvironmentId = environmentId;
            this.Enabled = enabled;
        }
    }
}
