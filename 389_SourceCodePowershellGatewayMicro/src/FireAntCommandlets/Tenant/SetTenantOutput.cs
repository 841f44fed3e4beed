/*
 * Holds a tenant's Id, name, primary contact and its subscriptions as GetSubscriptionOutput items.
 * All properties are publicly settable, and the constructor stores the given list reference as-is,
 * so later changes to that list show through Subscriptions.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant
{
    public class SetTenantOutput
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PrimaryContact { get; set; }
        public IList<Subscription.GetSubscriptionOutput> Subscriptions { get; set; }

        public SetTenantOutput()
        {
        }

        public SetTenantOutput(Guid id, string name, string primaryContact, IList<Subscription.GetSubscriptionOutput> subscriptions)
        {
            Id = id;
            Name = name;
            PrimaryContact = primaryContact;
            Subscriptions = subscriptions;
        }
    }
}
