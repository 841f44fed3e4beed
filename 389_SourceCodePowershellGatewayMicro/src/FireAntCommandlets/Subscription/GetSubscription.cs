/*
 * Implements Get-Subscription, which fetches one subscription from the FireAnt gateway and writes
 * it as a GetSubscriptionOutput. ProcessRecord checks TenantId and calls GetSubscriptionInstance
 * to contact the gateway. GetSubscriptionInstance hands the response to EntityDtoMap for
 * conversion into the output type.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    [Cmdlet(VerbsCommon.Get, "Subscription")]
    [OutputType(typeof(GetSubscriptionOutput))]
    public class GetSubscription : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [Alias("TenantKey")]
        public Guid TenantId { get; set; }

        /// <summary>
        /// A Guid piped in directly binds here, while TenantId can come from a piped object's
        /// property; both parameters also accept their Key aliases.
        /// </summary>
        [Parameter(Position = 1, Mandatory = true, ValueFromPipeline = true)]
        [Alias("SubscriptionKey")]
        public Guid SubscriptionId { get; set; }

        GetSubscriptionOutput _getSubscriptionOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            // Only TenantId is checked here; SubscriptionId goes to the gateway as given.
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            try
            {
                _getSubscriptionOutput = GetSubscriptionInstance();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            WriteObject(_getSubscriptionOutput);
        }

        GetSubscriptionOutput GetSubscriptionInstance()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.GetSubscriptionDetails(TenantId, SubscriptionId);

            return EntityDtoMap.Instance.Map<GetSubscriptionOutput>(response);
        }

    }
}
