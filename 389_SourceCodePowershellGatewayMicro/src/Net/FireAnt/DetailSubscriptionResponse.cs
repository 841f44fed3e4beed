/*
 * Holds the full subscription record returned by GetSubscriptionDetails, CreateSubscription and
 * UpdateSubscription. DetailTenantResponse.Subscriptions nests it as well. Its shape is
 * BasicSubscriptionResponse's plus a description.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "DetailSubscriptionResponse")]
    public sealed class DetailSubscriptionResponse
    {
        private const string ElementName = "DetailSubscriptionResponse";

        /// <summary>
        /// A key missing from the JSON leaves its property at the default: default(Guid) for Id and
        /// null for the strings.
        /// </summary>
        [JsonProperty(PropertyName = "Id")]
        public Guid Id { get; private set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; private set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; private set; }

        /// <summary>
        /// Gets the Subscription State.
        /// </summary>
        [JsonProperty(PropertyName = "SubscriptionState")]
        public string SubscriptionState { get; private set; }

        /// <summary>
        /// This constructor is public so Json.NET can create instances. The internal constructor
        /// builds one in code.
        /// </summary>
        public DetailSubscriptionResponse() { } //to support deserialization

        internal DetailSubscriptionResponse(Guid id, string name, string description, string subscriptionState)
        {
            Id = id;
            Name = name;
            Description = description;
            SubscriptionState = subscriptionState;
        }
    }
}
