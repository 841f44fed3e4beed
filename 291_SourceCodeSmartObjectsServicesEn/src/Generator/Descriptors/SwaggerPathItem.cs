using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors
{
    /// <summary>
    /// One slot per HTTP method; a method absent from the path item leaves its operation null.
    /// </summary>
    public class SwaggerPathItem
    {
        [JsonProperty("patch")]
        public SwaggerOperation Patch { get; set; }

        [JsonProperty("delete")]
        public SwaggerOperation Delete { get; set; }

        [JsonProperty("get")]
        public SwaggerOperation Get { get; set; }

        [JsonProperty("head")]
        public SwaggerOperation Head { get; set; }

        [JsonProperty("options")]
        public SwaggerOperation Options { get; set; }

        [JsonProperty("post")]
        public SwaggerOperation Post { get; set; }

        [JsonProperty("put")]
        public SwaggerOperation Put { get; set; }
    }
}
