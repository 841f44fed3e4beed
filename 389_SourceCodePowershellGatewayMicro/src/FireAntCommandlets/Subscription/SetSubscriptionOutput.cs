/*
 * Holds a subscription as returned after an update. The properties have private setters, so
 * outside code can only read them, and the parameterless constructor leaves Id as Guid.Empty and
 * the strings null.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription
{
    public class SetSubscriptionOutput
    {
        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string SubscriptionState { get; private set; }

        public SetSubscriptionOutput()
        {
        }

        public SetSubscriptionOutput(Guid id, string name, string description, string subscriptionState)
        {
            Id = id;
            Name = name;
            Description = description;
            SubscriptionState = subscriptionState;
        }
    }
}
