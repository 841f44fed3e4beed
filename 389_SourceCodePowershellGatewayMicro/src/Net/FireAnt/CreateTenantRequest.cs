/*
 * Builds the POST body that CreateTenantAsync sends. It carries a tenant name and a primary
 * contact.
 */
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "CreateTenantRequest")]
    internal struct CreateTenantRequest
    {
        [JsonProperty(PropertyName = "Name")]
        internal string Name { get; private set; }

        [JsonProperty(PropertyName = "PrimaryContact")]
        internal string PrimaryContact { get; private set; }
        
        /// <summary>
        /// Calling this() zeroes the struct first, so the auto-property setters may run in the
        /// constructor.
        /// </summary>
        internal CreateTenantRequest(string name, string primaryContact) : this()
        {
            Name = name;
            PrimaryContact = primaryContact;
        }
    }
}
