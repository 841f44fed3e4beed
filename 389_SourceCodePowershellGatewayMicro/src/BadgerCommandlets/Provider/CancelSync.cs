/*
 * Stops a running sync for one provider instance in an environment through the Badger gateway.
 * ProcessRecord validates the environment id and name, then calls ExecuteCancelSync, which checks
 * connectivity and sends the cancel request with the bound provider type and the Force flag. A 404
 * from the gateway becomes a not-found message and ends the record early, while any other
 * exception goes to HandleError. Once control leaves the try block normally, a confirmation string
 * is written.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [OutputType(typeof(string))]
    [Cmdlet(VerbsLifecycle.Start, "CancelSync")]
    public sealed class CancelSync : PSCmdlet
    {
        [Parameter(HelpMessage = "Environment ID. Example: 8B8A6774-5FEC-4A64-9596-64A6CE526FA4", Mandatory = true)]
        public Guid EnvironmentId { get; set; }

        [Parameter(HelpMessage = "Instance key of the Provider", Mandatory = true)]
        [Alias("InstanceId", "ProviderInstance")]
        public string Name { get; set; }

        [Parameter(HelpMessage = "The provider type. Example Aad or Spo", Mandatory = true)]
        [Alias("ProviderKind")]
        [ValidateSet("Spo", "Aad")]
        public ProviderType ProviderType { get; set; }

        [Parameter(HelpMessage = "Force cancelation", Mandatory = false)]
        public bool Force { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // Mandatory binding does not stop an all-zero Guid, so Guid.Empty is rejected here
            // before any network call.
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("Invalid Name");
            }

            try
            {
                // Force is false when omitted and is forwarded unchanged.
                ExecuteCancelSync(Force);
            }
            catch (HttpException ex)
            {
                // Only a 404 is handled as an expected outcome. The return skips
                // base.ProcessRecord and the confirmation below, so only the not-found line is
                // written.
                if (ex.GetHttpCode() == 404)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    WriteObject("Provider: " + Name + " not found");
                    Console.ForegroundColor = ConsoleColor.White;
                    return;
                }
                this.HandleError(ex, true);
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject("Cancelling sync for provider: " + Name);
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void ExecuteCancelSync(bool force)
        {
            Utility.ValidateBadgerConnectivity();

            var gatewayClient = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            gatewayClient.ExecuteCancelSync(EnvironmentId, Name, ProviderType, force);
        }
    }
}
