/*
 * Builds the PATCH body that UpdateSubscription sends. With Json.NET's default null handling, a
 * null name or description goes out as JSON null.
 */
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "UpdateSubscriptionRequest")]
    internal struct UpdateSubscriptionRequest
    {
        [JsonProperty(PropertyName = "Name", Order = 0)]
        internal string Name { get; private set; }

        [JsonProperty(PropertyName = "Description", Order = 1)]
        internal string Description { get; private set; }

        /// <summary>
        /// Calling this() zeroes the struct first, so the auto-property setters may run in the
        /// constructor.
        /// </summary>
        internal UpdateSubscriptionRequest(string name, string description) : this()
        {
            Name = name;
            Description = description;
            
        }
    }
}
