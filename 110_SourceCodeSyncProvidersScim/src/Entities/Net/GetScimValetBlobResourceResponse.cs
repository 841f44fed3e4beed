/*
 * Holds a blob lookup's JSON reply: Newtonsoft.Json maps its one field, blobContent, to a string
 * and names the object after this class.
 */
using Newtonsoft.Json;

namespace SourceCode.Sync.Providers.Scim.Entities.Net
{
    [JsonObject(ElementName)]
    public class GetScimValetBlobResourceResponse
    {
        private const string ElementName = nameof(GetScimValetBlobResourceResponse);
        /// <summary>
        /// Gets or sets the blob content.
        /// </summary>
        [JsonProperty("blobContent", Order = 0, Required = Required.Default)]
        public string BlobContent { get; set; }
    }
}
