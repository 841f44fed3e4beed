/*
 * Implements Remove-FireAntSubscription, which deletes one subscription through the FireAnt
 * gateway and writes a confirmation string naming its Id. ProcessRecord rejects empty Guids and
 * then calls DeleteSubscription. DeleteSubscription checks connectivity, creates a client from
 * GlobalVariables and sends the delete.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    [Cmdlet(VerbsCommon.Remove, "FireAntSubscription")]
    [OutputType(typeof (string))]
    public class RemoveSubscription : PSCmdlet
    {
        /// <summary>
        /// These parameters have no Position, so they must be passed by name, as -TenantId or
        /// -TenantKey and -SubscriptionId or -SubscriptionKey.
        /// </summary>
        [Parameter(HelpMessage = "Tenant Id. Example: Northbay", Mandatory = true)]
        [Alias("TenantKey")]
        public Guid TenantId { get; set; }

        [Parameter(HelpMessage = "Subscription Id. Example: Northbay", Mandatory = true)]
        [Alias("SubscriptionKey")]
        public Guid SubscriptionId { get; set; }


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

            try
            {
                DeleteSubscription();
            }
            catch (Exception ex)
            {
                // If HandleError returns, execution goes on to the confirmation message.
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            // The confirmation is written in green, then the color goes back to white so later
            // output keeps the default color.
            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject($"Subscription {SubscriptionId} deleted successfully");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void DeleteSubscription()
        {
            Utility.ValidateFireAntConnectivity();
            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.DeleteSubscription(TenantId, SubscriptionId);

            System.Threading.Tasks.Task.FromResult(response);
        }
    }
}
