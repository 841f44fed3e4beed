namespace SourceCode.Web.Api.Workflow.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Name/value pair for an XML field. Value is carried as a plain string, not parsed.
    /// </summary>
    public class UserDefinedXmlField
    {
        /// <summary>
        /// The Name of this field
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The Value of this field
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
