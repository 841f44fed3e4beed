/*
 * Describes a context serialized to JSON: host, solution and project identifiers, a creation
 * value, a hash, and an optional designer version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IContext
    {
        [JsonProperty("host")]
        string Host { get; set; }
        [JsonProperty("solutionId")]
        string SolutionId { get; set; }
        [JsonProperty("projectId")]
        int ProjectId { get; set; }
        [JsonProperty("created")]
        long Created { get; set; }
        [JsonProperty("hash")]
        string Hash { get; set; }
        /// <summary>
        /// This is nullable, so a missing or null designerVersion can be told apart from zero.
        /// </summary>
        [JsonProperty("designerVersion")]
        int? DesignerVersion { get; set; }
    }
}
