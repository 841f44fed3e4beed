using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.DTOs
{
    /// <summary>
    /// The envelope every request body is sent in: the call's own data under "request".
    /// </summary>
    public class ApiRequest
    {
        [JsonProperty("request")]
        public object Request { get; set; }
    }
}
