/*
 * Implements Set-Subscription, which updates a subscription's name and description through the
 * FireAnt gateway. ProcessRecord checks TenantId and calls UpdateSubscription, which sends the
 * change and maps the response through EntityDtoMap into a SetSubscriptionOutput. It then writes a
 * success string followed by that object, so callers receive two pipeline items.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    [Cmdlet(VerbsCommon.Set, "Subscription")]
    [OutputType(typeof (AddSubscriptionOutput))]
    public class SetSubscription : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, HelpMessage = "The Id of the Tenant")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, Mandatory = true, HelpMessage = "The Id of the Subscription")]
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Name and Description are optional; when omitted they are null and are passed to the
        /// gateway as null.
        /// </summary>
        [Parameter(Position = 2, Mandatory = false, HelpMessage = "The name of the subscription")]
        public string Name { get; set; }

        [Parameter(Position = 3, Mandatory = false, HelpMessage = "Description of the subscription")]
        public string Description { get; set; }

        SetSubscriptionOutput _setSubscriptionOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // Only TenantId is validated before the gateway call; SubscriptionId is sent as given.
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            try
            {
                _setSubscriptionOutput = UpdateSubscription();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.Green;
            // The status string is written before the object, so a script consuming this cmdlet's
            // output must skip the string to reach the updated subscription.
            WriteObject("Subscription instance successfully updated");
            Console.ForegroundColor = ConsoleColor.White;
            WriteObject(_setSubscriptionOutput);
        }


        SetSubscriptionOutput UpdateSubscription()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.UpdateSubscription(TenantId, SubscriptionId, Name, Description);

            return EntityDtoMap.Instance.Map<SetSubscriptionOutput>(response);
        }


    }
}
