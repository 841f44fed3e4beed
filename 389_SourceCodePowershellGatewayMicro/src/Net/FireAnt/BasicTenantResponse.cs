/*
 * Carries one tenant's id, name and primary contact. ListTenantsAsync deserializes a GET response
 * into a sequence of these.
 */
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject("BasicTenantResponse")]
    public sealed class BasicTenantResponse
    {
        /// <summary>
        /// Id is a string here, while DetailTenantResponse reads the same key as a Guid. Order only
        /// ranks properties when writing; when reading, names decide.
        /// </summary>
        [JsonProperty(PropertyName = "Id", Order = 0)]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "Name", Order = 1)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "PrimaryContact", Order = 2)]
        public string PrimaryContact { get; set; }

        public BasicTenantResponse() { } //to support deserialization

        internal BasicTenantResponse(string id, string name, string primaryContact)
        {
            Id = id;
            Name = name;
            PrimaryContact = primaryContact;
        }
    }
}
