/*
 * Holds one subscription's id, name and state as read from JSON.
 * FireAntGatewayClient.ListSubscriptions turns a GET response into a sequence of these. Json.NET
 * creates instances through the public parameterless constructor and fills the private setters
 * because JsonProperty marks them.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "BasicSubscriptionResponse")]
    public sealed class BasicSubscriptionResponse
    {
        private const string ElementName = "BasicSubscriptionResponse";

        [JsonProperty(PropertyName = "Id")]
        public Guid Id { get; private set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; private set; }

        /// <summary>
        /// The state stays the raw string from the response and is not parsed into a fixed set of
        /// values.
        /// </summary>
        [JsonProperty(PropertyName = "SubscriptionState")]
        public string SubscriptionState { get; private set; }

        public BasicSubscriptionResponse() { } //to support deserialization

        internal BasicSubscriptionResponse(Guid id, string name, string subscriptionState)
        {
            Id = id;
            Name = name;
            SubscriptionState = subscriptionState;
        }
    }
}
