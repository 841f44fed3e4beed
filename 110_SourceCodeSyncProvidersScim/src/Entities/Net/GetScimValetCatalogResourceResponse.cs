using System;
using Newtonsoft.Json;

namespace SourceCode.Sync.Providers.Scim.Entities.Net
{
    /// <summary>
    /// One catalogue entry pointing at a stored blob that holds the change record for a resource.
    /// </summary>
    [JsonObject(ElementName)]
    public class GetScimValetCatalogResourceResponse
    {
        /// <summary>
        /// Tied to the class name through nameof, so a rename changes the JSON object title.
        /// </summary>
        private const string ElementName = nameof(GetScimValetCatalogResourceResponse);
        /// <summary>
        /// Gets or sets the token of the catalog item.
        /// </summary>
        [JsonProperty("token", Order = 0)]
        public Guid Token { get; set; }
        /// <summary>
        /// Gets or sets the name of the blob.
        /// </summary>
        [JsonProperty("blobName", Order = 1)]
        public string BlobName { get; set; }
        /// <summary>
        /// Gets or sets the blob URI.
        /// </summary>
        [JsonProperty("blobUri", Order = 2)]
        public string BlobUri { get; set; }
        /// <summary>
        /// Gets or sets the id of the associated resource.
        /// </summary>
        [JsonProperty("resourceId", Order = 3)]
        public string ResourceId { get; set; }
        /// <summary>
        /// Gets or sets the type of the associated resource.
        /// </summary>
        [JsonProperty("resourceType", Order = 4)]
        public ResourceType ResourceType { get; set; }
        /// <summary>
        /// Gets or sets the method of the associated resource.
        /// </summary>
        [JsonProperty("resourceMethod", Order = 5)]
        public ResourceMethod ResourceMethod { get; set; }
    }
}
