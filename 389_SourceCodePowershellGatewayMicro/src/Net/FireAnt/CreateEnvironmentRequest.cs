/*
 * Builds the POST body that CreateEnvironment sends. The client picks the two-argument constructor
 * only when the caller gives an environment id.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "CreateEnvironmentRequest")]
    public class CreateEnvironmentRequest
    {
        private const string ElementName = "CreateEnvironmentRequest";

        /// <summary>
        /// With the one-argument constructor this stays default(Guid). Required.Default does not
        /// drop it, so it is still written.
        /// </summary>
        [JsonProperty(Required = Required.Default, PropertyName = "EnvironmentId", Order = 0)]
        public Guid EnvironmentId { get; private set; }

        /// <summary>
        /// Required.Always makes Json.NET throw on serialization if Kuid is null.
        /// </summary>
        [JsonProperty(Required = Required.Always, PropertyName = "Kuid", Order = 1)]
        public string Kuid { get; private set; }

        public CreateEnvironmentRequest(string kuid)
        {
            Kuid = kuid;
        }

        public CreateEnvironmentRequest(Guid environmentId, string kuid)
        {
            Kuid = kuid;
            EnvironmentId = environmentId;
        }
    }
}
