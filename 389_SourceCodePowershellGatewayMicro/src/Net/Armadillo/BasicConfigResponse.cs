/*
 * Holds the environment configuration read from JSON: an environment id, a URI with its API
 * version, and a key.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.Armadillo
{
    [JsonObject(Id = nameof(BasicConfigResponse))]
    public sealed class BasicConfigResponse
    {
        #region Properties

        /// <summary>
        /// JSON names come from nameof, so renaming a property also renames its JSON field; Order
        /// fixes the serialized sequence as 0 to 3.
        /// </summary>
        [JsonProperty(PropertyName = nameof(EnvironmentId), Order = 0)]
        public Guid EnvironmentId { get; set; }

        [JsonProperty(PropertyName = nameof(BadgerUri), Order = 1)]
        public string BadgerUri { get; set; }

        [JsonProperty(PropertyName = nameof(BadgerApiVersion), Order = 2)]
        public string BadgerApiVersion { get; set; }

        [JsonProperty(PropertyName = nameof(ApimKey), Order = 3)]
        public String ApimKey { get; set; }

        #endregion Properties

        #region Constructors

        public BasicConfigResponse()
        { }

        /// <summary>
        /// Chains to the empty constructor and then sets all four properties.
        /// </summary>
        public BasicConfigResponse(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey) : this()
        {
            EnvironmentId = environmentId;
            BadgerUri = badgerUri;
            BadgerApiVersion = badgerApiVersion;
            ApimKey = apimKey;
        }

        #endregion Constructors
    }
}
