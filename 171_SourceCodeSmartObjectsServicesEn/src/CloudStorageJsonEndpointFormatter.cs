namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Common;
    using ServiceSDK.Objects;

    /// <summary>
    /// JSON endpoint formatter.
    /// </summary>
    /// <seealso cref="SourceCode.SmartObjects.Services.Endpoints.Common.JsonSerializerEndpointFormatter" />
    /// <summary>
    /// Custom endpoint formatter that adds non default arguments to the constructor.
    /// </summary>
    /// <seealso cref="SourceCode.SmartObjects.Services.Endpoints.Common.JsonSerializerEndpointFormatter" />
    public class CloudStorageJsonEndpointFormatter : JsonSerializerEndpointFormatter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStorageJsonEndpointFormatter" /> class.
        /// </summary>
        /// <param name="messagesToLog">The messages to log.</param>
        [ExcludeFromCodeCoverage]
        public CloudStorageJsonEndpointFormatter(List<LogMessage> messagesToLog)
            : base(
                false,
                typeof(CloudStorageJsonEndpointFormatter).Assembly,
                messagesToLog,
                Constants.CloudStorageConstants.BrokerName)
        {
        }
    }
}
