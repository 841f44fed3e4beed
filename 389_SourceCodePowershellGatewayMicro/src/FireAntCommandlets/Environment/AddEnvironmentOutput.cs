/*
 * Holds the result of creating an environment as read-only values for the pipeline; the five
 * get-only properties are set only by the full constructor, and the parameterless constructor
 * leaves them at Guid.Empty, null and false.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    public class AddEnvironmentOutput
    {
        public Guid SubscriptionId { get; }
        public Guid EnvironmentId { get; }
        public Guid TenantId { get; }
        public string Kuid { get; }
        public bool Enabled { get; }

        public AddEnvironmentOutput()
        {
        }

        public AddEnvironmentOutput(Guid subscriptionId, Guid environmentId, Guid tenantId, string kuid, bool enabled)
        {
            SubscriptionId = subscriptionId;
            Kuid = kuid;
            TenantId = tenantId;
            EnvironmentId = environmentId;
            Enabled = enabled;
        }
    }
}
