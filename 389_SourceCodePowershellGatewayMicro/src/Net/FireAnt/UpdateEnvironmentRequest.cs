/*
 * Builds the PATCH body that UpdateEnvironment sends to enable or disable an environment.
 */
using Newtonsoft.Json;

namespace SourceCode.Powershell.GatewayMicro.Net.FireAnt
{
    [JsonObject(Id = "UpdateEnvironmentRequest")]
    public class UpdateEnvironmentRequest
    {
        private const string ElementName = "UpdateEnvironmentRequest";

        /// <summary>
        /// With no PropertyName the key is Enabled. AllowNull lets a null be written as JSON null
        /// without failing.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public bool? Enabled { get; private set; }

        public UpdateEnvironmentRequest(bool? enabled)
        {
            Enabled = enabled;
        }
    }
}
