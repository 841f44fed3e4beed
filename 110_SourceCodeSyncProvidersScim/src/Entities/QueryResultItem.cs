using SourceCode.Sync.Providers.Scim.Entities.Net;

namespace SourceCode.Sync.Providers.Scim.Entities
{
    /// <summary>
    /// Query result item.
    /// </summary>
    internal class QueryResultItem
    {
        /// <summary>
        /// Gets or sets the resource identifier.
        /// </summary>
        public string ResourceId { get; set; }
        /// <summary>
        /// Gets or sets the method of the resource.
        /// </summary>
        public ResourceMethod ResourceMethod { get; set; }
        /// <summary>
        /// Gets or sets the type of the resource.
        /// </summary>
        public ResourceType ResourceType { get; set; }
        /// <summary>
        /// Gets or sets name of the resource.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the content of the resource.
        /// </summary>
        public string ResourceContent { get; set; }
    }
}
