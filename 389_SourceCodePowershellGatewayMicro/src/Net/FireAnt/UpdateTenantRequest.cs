/*
 * Builds the PATCH body that UpdateTenantAsync sends with a tenant's new name and primary contact.
 */
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "UpdateTenantRequest")]
    internal struct UpdateTenantRequest
    {

        /// <summary>
        /// Json.NET writes this internal property only because JsonProperty marks it.
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        internal string Name { get; private set; }

        [JsonProperty(PropertyName = "PrimaryContact")]
        internal string PrimaryContact { get; private set; }
        
        internal UpdateTenantRequest(string name, string primaryContact) : this()
        {
            Name = name;
            PrimaryContact = primaryContact;
        }
    }
}
