/*
 * Holds the details of one subscription. The private setters mean only code inside the class, such
 * as the four-argument constructor, can assign the values; the parameterless constructor leaves Id
 * empty and the strings null.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    public class GetSubscriptionOutput
    {
        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string SubscriptionState { get; private set; }

        public GetSubscriptionOutput()
        {
        }

        public GetSubscriptionOutput(Guid id, string name, string description, string subscriptionState)
        {
            Id = id;
            Name = name;
            Description = description;
            SubscriptionState = subscriptionState;
        }
    }
}
