/*
 * Clears the stored watermark of one provider instance through the Badger gateway. ProcessRecord
 * validates the environment id and name, and ClearProviderWatermark checks connectivity and sends
 * the request. A success line is written once control leaves the try block normally, and failures
 * from either step are handed to HandleError.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(string))]
    [Cmdlet(VerbsCommon.Clear, "ProviderWatermark")]
    public class ClearWatermark : PSCmdlet
    {
        [Parameter(HelpMessage = "Environment Id guid.", Mandatory = true)]
        public Guid EnvironmentId { get; set; }

        [Parameter(HelpMessage = "Instance key of the Provider", Mandatory = true)]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(HelpMessage = "The provider type. Example Aad or Spo", Mandatory = true)]
        [Alias("ProviderKind")]
        [ValidateSet("Spo", "Aad")]
        public ProviderType ProviderType { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            // The name is rejected when it is empty or when Utility.ContainsIllegalCharacter flags
            // it, before it is sent to the gateway.
            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");
            }

            try
            {
                ClearProviderWatermark();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            // Green is used only for the success line and is reset to white right after, so later
            // console output is not left green.
            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Provider " + Name + " watermark cleared successfully");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void ClearProviderWatermark()
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.ClearProviderWatermark(EnvironmentId, Name, ProviderType);
        }
    }
}
