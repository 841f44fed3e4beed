namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums
{
    /// <summary>
    /// Whether a link between entities is added or removed.
    /// </summary>
    public enum LinkType
    {
        Create,
        Delete
    }
    public enum StreamPropertyType
    {
        // Code generated property that is a Stream
        Stream,
        // Code generated property that references a custom mime type
        MimeType,
        // Code generated property that references a custom file path
        Path,
        // Code generated property that references a media link hyperlink
        Hyperlink
    }
    /// <summary>
    /// Kinds of synthetic properties added to service objects beyond the entity's own data.
    /// </summary>
    internal enum CustomPropertyType
    {
        /// <summary>
        /// SmartObject's DestinationID, SourceID properties in LinkTypes etc.
        /// </summary>
        Endpoint,
        /// <summary>
        /// Code generated property that acts as a container for all the named resources in an entity e.g. <see cref="DataServiceStreamLink"/>
        /// </summary>
        NamedResource,
        /// <summary>
        /// Code generated property that identifies a media resource.
        /// </summary>
        MediaResource,
        /// <summary>
        /// Used for query options
        /// </summary>
        QueryOptions,
        HttpHeader
    }

    /// <summary>
    /// The OData construct that a service object represents.
    /// </summary>
    public enum ODataServiceObjectType
    {
        Entity,
        ServiceOperation,
        Complex,
        Enum
    }
}
