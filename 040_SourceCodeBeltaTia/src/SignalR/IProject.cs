/*
 * Describes a project as serialized to JSON: an object id, the project's content as JSON text, a
 * numeric id, metadata, and a designer version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using SourceCode.BeltaTia.Svg;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IProject
    {
		[JsonProperty("objectId")]
		string ObjectId { get; set; }

		[JsonProperty("json")]
		string Json { get; set; }

		[JsonProperty("projectId")]
		int ProjectId { get; set; }

        [JsonProperty("projectMetaData")]
        IProjectMetaData ProjectMetaData { get; set; }

        /// <summary>
        /// Only a getter is declared here, so the interface offers no way to set the designer
        /// version.
        /// </summary>
        [JsonProperty("designerVersion")]
        int DesignerVersion { get; }
    }
}
