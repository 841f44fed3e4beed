/*
 * Project payload with camel-case JSON names. The constructor gives every new instance an empty
 * ProjectMetaData, so the metadata is only null if reassigned, and fixes DesignerVersion, whose
 * setter is private.
 */
using Newtonsoft.Json;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    public class Project : IProject
    {
        public Project(int designerVersion)
        {
            ProjectMetaData = new ProjectMetaData();
            DesignerVersion = designerVersion;
        }

        [JsonProperty("objectId")]
        public string ObjectId { get; set; }

        [JsonProperty("json")]
        public string Json { get; set; }

        [JsonProperty("projectId")]
        public int ProjectId { get; set; }

        [JsonProperty("projectMetaData")]
        public IProjectMetaData ProjectMetaData { get; set; }

        [JsonProperty("designerVersion")]
        public int DesignerVersion { get; private set; }
    }
}
