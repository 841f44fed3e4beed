/*
 * JSON view of an XML field, serialized under lowercase names. The internal constructor and
 * setters let outside code read these values but not create or change them directly.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class XmlField
  {
    internal XmlField() { }

    [JsonProperty("value")]
    public string Value { get; internal set; }

    [JsonProperty("category")]
    public string Category { get; internal set; }

    /// <summary>
    /// The xml field name
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; internal set; }

    [JsonProperty("schema")]
    public string Schema { get; internal set; }

    [JsonProperty("hidden")]
    public bool Hidden { get; internal set; }

    [JsonProperty("metadata")]
    public string MetaData { get; internal set; }

    [JsonProperty("xsl")]
    public string Xsl { get; internal set; }
  }
}
