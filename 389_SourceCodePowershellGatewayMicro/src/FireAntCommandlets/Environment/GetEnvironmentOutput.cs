/*
 * Holds one fetched environment as immutable values for the pipeline. All five properties are
 * fixed by the full constructor, while the parameterless constructor yields empty Guids, a null
 * Kuid and Enabled false.
 */
using System;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    public class GetEnvironmentOutput
    {
        public Guid SubscriptionId { get; }
        public Guid EnvironmentId { get; }
        public Guid TenantId { get; }
        public string Kuid { get; }
        public bool Enabled { get; }

        public GetEnvironmentOutput()
        {
        }

        public GetEnvironmentOutput(Guid subscriptionId, Guid environmentId, Guid tenantId, string kuid, bool enabled)
        {
            SubscriptionId = subscriptionId;
            Kuid = kuid;
            TenantId = tenantId;
            EnvironmentId = environmentId;
            Enabled = enabled;
        }
    }
}
