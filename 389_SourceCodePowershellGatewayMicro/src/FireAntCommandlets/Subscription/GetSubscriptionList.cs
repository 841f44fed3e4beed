/*
 * Implements Get-SubscriptionList, which lists the subscriptions the FireAnt gateway returns for a
 * tenant and writes each one as a GetSubscriptionListOutput. ProcessRecord validates TenantId and
 * calls ListAllSubscriptions, which fetches the records and converts them through EntityDtoMap. It
 * then writes a message string for a null or empty result, or emits each item separately in cyan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    [Cmdlet(VerbsCommon.Get, "SubscriptionList")]
    [OutputType(typeof(IEnumerable<GetSubscriptionListOutput>))]
    public class GetSubscriptionList : PSCmdlet
    {
        [Parameter(Position = 0, ValueFromPipeline = true, Mandatory = true)]
        [Alias("TenantKey")]
        public Guid TenantId { get; set; }

        IEnumerable<GetSubscriptionListOutput> _subscriptionCollection;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            try
            {
                _subscriptionCollection = ListAllSubscriptions();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            // The concrete type returned by the mapper is not fixed here, so the cast is tried
            // first and ToList is used only when it fails. Either way, one materialised list
            // serves both the Any check and the loop.
            var subscriptionResult = _subscriptionCollection as IList<GetSubscriptionListOutput> ?? _subscriptionCollection?.ToList();
            // Checking for null first keeps Any from running on a null list.
            if (_subscriptionCollection == null || subscriptionResult.Any() == false)
            {
                WriteObject("No subscriptions currently loaded");
                return;
            }
            else
            {
                foreach (var subscription in subscriptionResult)
                {
                    Console.ForegroundColor = ConsoleColor.Cyan;
                    WriteObject(subscription);
                }
            }

            Console.ForegroundColor = ConsoleColor.White;
        }

        IEnumerable<GetSubscriptionListOutput> ListAllSubscriptions()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.ListSubscriptions(TenantId);

            return EntityDtoMap.Instance.Map<IEnumerable<GetSubscriptionListOutput>>(response);
        }
    }
}
