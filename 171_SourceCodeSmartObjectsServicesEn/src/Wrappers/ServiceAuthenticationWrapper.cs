namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// Service Authentication Wrapper.
    /// </summary>
    /// <seealso cref="IServiceAuthentication" />
    internal sealed class ServiceAuthenticationWrapper : IServiceAuthentication
    {
        /// <summary>
        /// The service authentication.
        /// </summary>
        private readonly ServiceAuthentication _serviceAuthentication;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAuthenticationWrapper"/> class.
        /// </summary>
        /// <param name="serviceAuthentication">The service authentication.</param>
        public ServiceAuthenticationWrapper(ServiceAuthentication serviceAuthentication) => _serviceAuthentication = serviceAuthentication;

        /// <summary>
        /// Gets the Resource URI.
        /// </summary>
        public string OAuthResourceId => _serviceAuthentication.OAuthResourceId;

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string OAuthToken
        {
            // Reads and writes go to the wrapped authentication object, so a token set here is
            // visible to the platform.
            get => _serviceAuthentication.OAuthToken;
            set => _serviceAuthentication.OAuthToken = value;
        }
    }
}
