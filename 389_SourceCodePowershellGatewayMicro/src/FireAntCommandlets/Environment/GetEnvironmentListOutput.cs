/*
 * Carries one entry of an environment list as read-only values. Get-only properties can be
 * assigned only in a constructor, and the parameterless one leaves the Guids empty, Kuid null and
 * Enabled false.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    public class GetEnvironmentListOutput
    {
        public Guid SubscriptionId { get; }
        public Guid EnvironmentId { get; }
        public Guid TenantId { get; }
        public string Kuid { get; }
        public bool Enabled { get; }

        public GetEnvironmentListOutput()
        {
        }

        public GetEnvironmentListOutput(Guid subscriptionId, Guid environmentId, Guid tenantId, string kuid, bool enabled)
        {
            SubscriptionId = subscriptionId;
            Kuid = kuid;
            TenantId = tenantId;
            EnvironmentId = environmentId;
            Enabled = enabled;
        }
    }
}
