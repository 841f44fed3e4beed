namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using Interfaces;
    using ServiceSDK.Objects;

    /// <summary>
    /// Service Configuration wrapper.
    /// </summary>
    /// <seealso cref="IServiceConfiguration" />
    internal sealed class ServiceConfigurationWrapper : IServiceConfiguration
    {
        /// <summary>
        /// The service configuration.
        /// </summary>
        private readonly ServiceConfiguration _serviceConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConfigurationWrapper"/> class.
        /// </summary>
        /// <param name="serviceConfiguration">The service configuration.</param>
        public ServiceConfigurationWrapper(ServiceConfiguration serviceConfiguration)
        {
            _serviceConfiguration = serviceConfiguration;
            // Authentication wrapper is created once; the wrapped configuration must have a non
            // null authentication object at construction.
            this.ServiceAuthentication = new ServiceAuthenticationWrapper(_serviceConfiguration.ServiceAuthentication);
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object" /> with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value of Service Configuration set using <paramref name="key" />.</returns>
        public object this[string key]
        {
            // Indexer goes straight to the platform configuration; how a missing key behaves is up
            // to that object.
            get => _serviceConfiguration[key];
            set => _serviceConfiguration[key] = value;
        }

        /// <summary>
        /// The CALRELIO Service configuration authentication.
        /// </summary>
        public IServiceAuthentication ServiceAuthentication { get; set; }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, object value) => _serviceConfiguration.Add(key, value);

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="value">The value.</param>
        public void Add(string key, bool required, object value) => _serviceConfiguration.Add(key, required, value);

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="value">The value.</param>
        /// <param name="protectedField">if set to <c>true</c> [protected field].</param>
        public void Add(string key, bool required, object value, bool protectedField) => _serviceConfiguration.Add(key, required, value, protectedField);
    }
}
