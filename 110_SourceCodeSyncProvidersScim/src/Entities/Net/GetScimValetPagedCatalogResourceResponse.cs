using System.Collections.Generic;
using Newtonsoft.Json;

namespace SourceCode.Sync.Providers.Scim.Entities.Net
{
    /// <summary>
    /// One page of catalogue entries; the continuation token carries paging state for requesting
    /// the next page.
    /// </summary>
    [JsonObject(ElementName)]
    public class GetScimValetPagedCatalogResourceResponse
    {
        /// <summary>
        /// Follows the class name through nameof, so a rename alters the serialized title.
        /// </summary>
        private const string ElementName = nameof(GetScimValetPagedCatalogResourceResponse);
        /// <summary>
        /// Gets or sets the continuation token.
        /// </summary>
        [JsonProperty("continuationToken", Order = 0)]
        public string ContinuationToken { get; set; }
        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        [JsonProperty("results", Order = 1)]
        public IList<GetScimValetCatalogResourceResponse> Results { get; set; }
    }
}
