/*
 * Builds the POST body that CreateSubscription sends to create a subscription under the tenant
 * named in the URI.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    /// <summary>
    /// Json.NET writes these internal properties only because JsonProperty marks them.
    /// </summary>
    [JsonObject(Id = "CreateSubscriptionRequest")]
    internal struct CreateSubscriptionRequest
    {
        [JsonProperty(PropertyName = "Name", Order = 0)]
        internal string Name { get; private set; }

        [JsonProperty(PropertyName = "Description", Order = 1)]
        internal string Description { get; private set; }

        /// <summary>
        /// When CreateSubscription's default argument is used, this is written as default(Guid).
        /// </summary>
        [JsonProperty(PropertyName = "SubscriptionId", Order = 2)]
        internal Guid SubscriptionId { get; private set; }

        /// <summary>
        /// Calling this() zeroes the struct first, so the auto-property setters may run in the
        /// constructor.
        /// </summary>
        internal CreateSubscriptionRequest(string name, string description, Guid subscriptionId) : this()
        {
            Name = name;
            Description = description;
            SubscriptionId = subscriptionId;
            
        }
    }
}
