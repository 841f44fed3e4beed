using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.AssureSign.Models
{
    /// <summary>
    /// A template read whole: its content and placeholders. As a submit request it names the
    /// templates to use with their placeholder values.
    /// </summary>
    public class TemplateParsed : Template
    {
        [JsonProperty("content")]
        public Submission Content { get; set; }
        [JsonProperty("placeholders")]
        public Placeholder[] Placeholders { get; set; }
        [JsonProperty("templates")]
        public TemplatePlaceholderValues[] Templates { get; set; }
    }
}
