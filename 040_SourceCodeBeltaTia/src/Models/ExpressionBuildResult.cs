/*
 * Reports whether building a notebook succeeded; OutputFile is left out of JSON when null.
 */
using Newtonsoft.Json;

namespace SourceCode.BeltaTia.Models
{
    public class ExpressionBuildResult
    {
        public string Notebook { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string OutputFile { get; set; }

        public bool Success { get; set; }
    }
}
