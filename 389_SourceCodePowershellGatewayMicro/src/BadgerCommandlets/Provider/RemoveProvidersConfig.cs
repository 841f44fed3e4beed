/*
 * Asks the gateway to remove the configuration of every provider in one environment, optionally
 * with their identities. Unlike Remove-ProviderConfig, it takes no name or provider type. After
 * the environment id check, RemoveIdentityProvidersConfig hands the environment id, identity flag
 * and timeout to a client built from the shared GlobalVariables endpoint and key.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Remove, "ProvidersConfig")]
    [OutputType(typeof(string))]
    public class RemoveProvidersConfig : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment Id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Remove all identities for this provider? Default is false.", ValueFromPipelineByPropertyName = false)]
        public bool RemoveIdentities { get; set; }

        /// <summary>
        /// Defaults to 300 through the initializer; the value is passed to the client unchanged.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Timeout value in seconds. Default is 300.", ValueFromPipelineByPropertyName = false)]
        public int Timeout { get; set; } = 300;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            // Runs once per piped record, since EnvironmentId binds by property name, and each run
            // builds its own client.
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            try
            {
                RemoveIdentityProvidersConfig();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            // Fixed text written after the client call returns; no server result is shown.
            WriteObject("Providers remove started.");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void RemoveIdentityProvidersConfig()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.RemoveProvidersConfig(EnvironmentId, RemoveIdentities, Timeout);
        }
    }
}
