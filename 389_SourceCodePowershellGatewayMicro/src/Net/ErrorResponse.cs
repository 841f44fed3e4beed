/*
 * Models an error body that Newtonsoft.Json serializes under fixed property names. ToString
 * returns that JSON text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net
{
    [JsonObject(Id = "ErrorResponse")]
    public class ErrorResponse
    {
        private const string ElementName = "ErrorResponse";

        [JsonProperty(PropertyName = "CorrelationId")]
        public Guid CorrelationId { get; set; }

        /// <summary>
        /// Required.Default lets this property be absent or null in the JSON, unlike a field that
        /// must be present.
        /// </summary>
        [JsonProperty(PropertyName = "SubscriptionId", Required = Required.Default)]
        public Guid? SubscriptionId { get; set; }

        [JsonProperty(PropertyName = "EnvironmentId", Required = Required.Default)]
        public Guid? EnvironmentId { get; set; }

        [JsonProperty(PropertyName = "Message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "AdditionalInfo", Required = Required.Default)]
        public IList<string> AdditionalInfo { get; set; }

        public ErrorResponse(Guid correlationId, Guid? subscriptionId, Guid? environmentId, string message, 
            IList<string> additionalInfo)
        {
            CorrelationId = correlationId;
            Message = message;
            AdditionalInfo = additionalInfo;
            // A Guid.Empty argument is stored as null, the same as a null argument, so an empty id
            // reads as "no id". For example, passing Guid.Empty for both ids leaves SubscriptionId
            // and EnvironmentId null.
            SubscriptionId = subscriptionId == Guid.Empty ? null : subscriptionId;
            EnvironmentId = environmentId == Guid.Empty ? null : environmentId;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
