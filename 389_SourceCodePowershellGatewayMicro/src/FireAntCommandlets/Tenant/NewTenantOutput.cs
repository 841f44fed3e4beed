/*
 * Describes a newly created tenant together with its subscriptions.
 */
using System;
using System.Collections.Generic;
using SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Subscription;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Tenant
{
    public class NewTenantOutput
    {
        public Guid TenantId { get; set; }
        public string Name { get; set; }
        public string PrimaryContact { get; set; }
        public IList<GetSubscriptionOutput> Subscriptions { get; set; }

        public NewTenantOutput()
        { }

        /// <summary>
        /// The id argument lands in TenantId, not in a property named Id; the subscriptions list is
        /// stored by reference rather than copied.
        /// </summary>
        public NewTenantOutput(Guid id, string name, string primaryContact, IList<GetSubscriptionOutput> subscriptions)
        {
            TenantId = id;
            Name = name;
            PrimaryContact = primaryContact;
            Subscriptions = subscriptions;
        }
    }
}
