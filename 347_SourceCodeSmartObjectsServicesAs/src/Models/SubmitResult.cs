using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// The envelope a submission created, with the token that opens it.
    /// </summary>
    public class SubmitResult
    {
        [JsonProperty("envelopeID")]
        public string EnvelopeID { get; set; }
        [JsonProperty("authToken")]
        public string AuthToken { get; set; }
    }
}
