/*
 * Carries one tenant with a Guid id and its subscriptions. The only constructor requires all four
 * values, and the list is stored by reference, so later changes to the caller's list show through
 * Subscriptions.
 */
using System;
using System.Collections.Generic;
using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant
{
    internal class GetTenantOutput
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PrimaryContact { get; set; }
        public IList<GetSubscriptionOutput> Subscriptions { get; set; }

        public GetTenantOutput(Guid id, string name, string primaryContact, IList<GetSubscriptionOutput> subscriptions)
        {
            Id = id;
            Name = name;
            PrimaryContact = primaryContact;
            Subscriptions = subscriptions;
        }
    }
}
