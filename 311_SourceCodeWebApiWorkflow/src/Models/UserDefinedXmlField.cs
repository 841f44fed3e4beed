/*
 * One name/value pair of an XML field in a request; both parts are strings.
 */
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class UserDefinedXmlField
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
