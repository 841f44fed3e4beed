using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// One template of a submission with the values for its placeholders.
    /// </summary>
    public class TemplatePlaceholderValues
    {
        [JsonProperty("templateID")]
        public string TemplateID { get; set; }
        [JsonProperty("values")]
        public PlaceholderValuePair[] Values { get; set; }
    }
}
