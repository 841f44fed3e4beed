/*
 * Defines the JSON bodies for creating and updating an environment configuration: the create
 * request carries the environment id plus the URI, API version and key, while the update request
 * carries only the last three, numbered from Order 0.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.Armadillo
{
    [JsonObject(Id = nameof(CreateConfigRequest))]
    internal struct CreateConfigRequest
    {
        #region Properties

        [JsonProperty(PropertyName = nameof(EnvironmentId), Order = 0)]
        internal Guid EnvironmentId { get; private set; }

        [JsonProperty(PropertyName = nameof(BadgerUri), Order = 1)]
        internal string BadgerUri { get; private set; }

        [JsonProperty(PropertyName = nameof(BadgerApiVersion), Order = 2)]
        internal string BadgerApiVersion { get; private set; }

        [JsonProperty(PropertyName = nameof(ApimKey), Order = 3)]
        internal string ApimKey { get; private set; }

        #endregion Properties

        #region Constructors

        internal CreateConfigRequest(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
        {
            // Assigning the whole of this from an object initializer satisfies the struct rule
            // that every field be assigned before a constructor returns, and the initializer can
            // reach the private setters because it runs inside the type.
            this = new CreateConfigRequest
            {
                EnvironmentId = environmentId,
                BadgerUri = badgerUri,
                BadgerApiVersion = badgerApiVersion,
                ApimKey = apimKey
            };
        }

        #endregion Constructors
    }

    [JsonObject(Id = nameof(UpdateConfigRequest))]
    internal struct UpdateConfigRequest
    {
        #region Properties

        [JsonProperty(PropertyName = nameof(BadgerUri), Order = 0)]
        internal string BadgerUri { get; private set; }

        [JsonProperty(PropertyName = nameof(BadgerApiVersion), Order = 1)]
        internal string BadgerApiVersion { get; private set; }

        [JsonProperty(PropertyName = nameof(ApimKey), Order = 2)]
        internal string ApimKey { get; private set; }

        #endregion Properties

        #region Constructors

        internal UpdateConfigRequest(string badgerUri, string badgerApiVersion, string apimKey)
        {
            this = new UpdateConfigRequest
            {
                BadgerUri = badgerUri,
                BadgerApiVersion = badgerApiVersion,
                ApimKey = apimKey
            };
        }

        #endregion Constructors
    }
}
