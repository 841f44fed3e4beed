/*
 * Holds a subscription's Id, name, description and state. The private setters let only code inside
 * the class assign them, and the parameterless constructor leaves Id empty and the strings null.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    public class AddSubscriptionOutput
    {
        public Guid SubscriptionId { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string SubscriptionState { get; private set; }

        public AddSubscriptionOutput()
        {
        }

        public AddSubscriptionOutput(Guid id, string name, string description, string subscriptionState)
        {
            SubscriptionId = id;
            Name = name;
            Description = description;
            SubscriptionState = subscriptionState;
        }
    }
}
