/*
 * Holds the environment record returned by GetEnvironmentDetails, CreateEnvironment and
 * UpdateEnvironment. ListEnvironments returns a sequence of them. Json.NET builds each one through
 * the parameterless constructor and fills the private setters.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "DetailEnvironmentResponse")]
    public class DetailEnvironmentResponse
    {
        private const string ElementName = "DetailEnvironmentResponse";

        /// <summary>
        /// Required.Default lets this key be missing; the Guid then keeps its default.
        /// </summary>
        [JsonProperty(Required = Required.Default, PropertyName = "SubscriptionId", Order = 0)]
        public Guid SubscriptionId { get; private set; }

        [JsonProperty(Required = Required.Default, PropertyName = "EnvironmentId", Order = 1)]
        public Guid EnvironmentId { get; private set; }

        /// <summary>
        /// Order skips 2, and it only ranks properties when writing. Required.Always makes
        /// deserialization throw if the response lacks Kuid or sends it as null.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "Kuid", Order = 3)]
        public string Kuid { get; private set; }

        /// <summary>
        /// A response without Enabled leaves this false.
        /// </summary>
        [JsonProperty(Required = Required.Default, PropertyName = "Enabled", Order = 4)]
        public bool Enabled { get; private set; }

        public DetailEnvironmentResponse() { } //to support deserialization

        public DetailEnvironmentResponse(Guid subscriptionId, Guid environmentId, string kuid, bool enabled)
        {
            SubscriptionId = subscriptionId;
            Kuid = kuid;
            EnvironmentId = environmentId;
            Enabled = enabled;
        }
    }
}
