/*
 * Read-only view of an XML field definition for JSON output: the internal constructor and setters
 * let only this assembly create and fill it. Unlike UserDefinedXmlField, it also carries category,
 * schema, hidden flag, metadata and XSL.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class XmlField : IXmlField
    {
        internal XmlField()
        {
        }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; internal set; }

        [JsonProperty(PropertyName = "category")]
        public string Category { get; internal set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; internal set; }

        [JsonProperty(PropertyName = "schema")]
        public string Schema { get; internal set; }

        [JsonProperty(PropertyName = "hidden")]
        public bool Hidden { get; internal set; }

        [JsonProperty(PropertyName = "metadata")]
        public string MetaData { get; internal set; }

        [JsonProperty(PropertyName = "xsl")]
        public string Xsl { get; internal set; }
    }
}
