using System.Threading;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Informs JsonSerializers or JsonConverts regarding specifics relevant to deserialization of Swagger (aka. OpenAPI v2) documents.
    /// </summary>
    internal static class JsonDeserializationContext
    {
        #region Fields

        /// <summary>
        /// AsyncLocal gives each logical call flow its own configuration, so concurrent
        /// deserializations do not see each other's value.
        /// </summary>
        internal static readonly AsyncLocal<ServiceConfiguration> ServiceConfig = new AsyncLocal<ServiceConfiguration>();

        #endregion
    }
}
