/*
 * Holds one row of a subscription list. Unlike the other subscription outputs, its properties have
 * public setters, so they can be filled after the parameterless constructor.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    public class GetSubscriptionListOutput
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SubscriptionState { get; set; }

        public GetSubscriptionListOutput()
        {
        }

        public GetSubscriptionListOutput(Guid id, string name, string subscriptionState)
        {
            Id = id;
            Name = name;
            SubscriptionState = subscriptionState;
        }
    }
}
