using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.DTOs
{
    /// <summary>
    /// Signs the API user in for the context user, for a session of the given length.
    /// </summary>
    public class AuthenticateApiUserRequest
    {
        [JsonProperty("apiUsername")]
        public string ApiUsername { get; set; }
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("contextUsername")]
        public string ContextUsername { get; set; }
        [JsonProperty("sessionLengthInMinutes")]
        public int SessionLengthInMinutes { get; set; }
    }
}
