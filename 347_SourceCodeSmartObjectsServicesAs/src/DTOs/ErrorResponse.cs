using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.DTOs
{
    /// <summary>
    /// The body of a failed call: an error code, a one-line summary and any detail lines.
    /// </summary>
    public class ErrorResponse
    {
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("summary")]
        public string Summary { get; set; }
        [JsonProperty("details")]
        public string[] Details { get; set; }
    }
}
