#pragma warning disable CA1717
namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    /// <summary>
    /// Member order sets the underlying values; add new kinds at the end so existing values keep
    /// their meaning.
    /// </summary>
    internal enum RestEndpointMethodType
    {
        /// <summary>
        /// Defines a generic request format or response format property.
        /// </summary>
        Method,

        /// <summary>
        /// Defines a special request format request format or response format property.
        /// </summary>
        Serialization,

        /// <summary>
        /// Defines a Serialize/Deserialize function response type property.
        /// </summary>
        ReadItem,
    }
}
