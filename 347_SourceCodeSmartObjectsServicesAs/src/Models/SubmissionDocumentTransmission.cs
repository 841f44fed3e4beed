/*
 * Describes one way a finished document is transmitted, given by a transmission type, which is
 * written as a member name, and a design name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceCode.SmartObjects.Services.AssureSign.Data;


namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    public class SubmissionDocumentTransmission
    {
        [JsonProperty("transmissionType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TransmissionType TransmissionType {get;set;}
        [JsonProperty("designName")]
        public string DesignName {get;set;}
    }
}
