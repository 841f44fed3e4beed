/*
 * Builds the POST body that MeerkatGatewayClient.EnsureClientIdForTenant sends for a tenant and
 * app id. JsonProperty without names keeps the property names as the JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.Meerkat
{
    [JsonObject(Id = "EnsureClientIdForTenantRequest")]
    public class EnsureClientIdForTenantRequest
    {
        public EnsureClientIdForTenantRequest(Guid tenantId, string appId)
        {
            TenantId = tenantId;
            AppId = appId;
        }

        [JsonProperty]
        public Guid TenantId { get; set; }

        [JsonProperty]
        public string AppId { get; set; }
    }
}
