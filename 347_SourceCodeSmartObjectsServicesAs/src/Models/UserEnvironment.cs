using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// An environment the user has access to, with the base address of its API.
    /// </summary>
    public class UserEnvironment
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }
    }
}
