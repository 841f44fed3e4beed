/*
 * Asks the gateway to remove one provider instance's configuration, optionally together with its
 * identities. ProcessRecord validates the environment id and name. RemoveIdentityProviderConfig
 * then passes them, with the provider type, identity flag and timeout, to a client built from the
 * shared GlobalVariables endpoint and key. A fixed confirmation string is written afterwards.
 */
using System;
using System.Web;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Remove, "ProviderConfig")]
    [OutputType(typeof(string))]
    public class RemoveProviderConfig : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment Id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "Instance name of the Provider")]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The provider type. Example Aad or Spo")]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }

        /// <summary>
        /// A bool parameter, not a switch, so it needs an explicit value such as -RemoveIdentities
        /// $true; when omitted it stays false.
        /// </summary>
        [Parameter(Mandatory = false, HelpMessage = "Remove all identities for this provider? Default is false.", ValueFromPipelineByPropertyName = false)]
        public bool RemoveIdentities { get; set; }

        [Parameter(Mandatory = false, HelpMessage = "Timeout value in seconds. Default is 300.", ValueFromPipelineByPropertyName = false)]
        public int Timeout { get; set; } = 300;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");
            }

            try
            {
                RemoveIdentityProviderConfig();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            // Fixed text: the client call returns nothing that is shown, so the message reports
            // only that RemoveProviderConfig returned without throwing.
            WriteObject("Provider remove started.");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void RemoveIdentityProviderConfig()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.RemoveProviderConfig(EnvironmentId, Name, RemoveIdentities, Timeout, ProviderType);
        }
    }
}
