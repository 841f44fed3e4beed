namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    using System;
    using System.Security.Principal;
    using Hosting.Server.Interfaces;
    using Logging;
    using Properties;
    using Wrappers.Interfaces;

    /// <summary>
    /// Reads values from host server configuration and caches the integration base address per key.
    /// </summary>
    internal class HostServerConfiguration : IHostServerConfiguration
    {
        /// <summary>
        /// The cache.
        /// </summary>
        private readonly ICache<object, string> _cache;

        /// <summary>
        /// The security manager.
        /// </summary>
        private readonly ISecurityManager _securityManager;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostServerConfiguration" /> class.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="securityManager">The security manager.</param>
        /// <param name="logger">The logger.</param>
        public HostServerConfiguration(ICache<object, string> cache, ISecurityManager securityManager, ILogger logger)
        {
            _cache = cache;
            _securityManager = securityManager;
            _logger = logger;
        }

        /// <summary>
        /// Gets the host server configuration value without using the cache.
        /// </summary>
        /// <param name="token">The configuration token.</param>
        /// <returns>The configuration value.</returns>
        public string GetConfigurationValueNoCache(string token) => _securityManager?.GetHostServerConfigurationValue(token);

        /// <summary>
        /// Gets the cached integration base URL, reading it from the host server when not cached.
        /// </summary>
        /// <param name="key">The cache key.</param>
        /// <returns>The configuration value.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public string GetConfigurationValue(object key)
        {
            if (_cache == null || _securityManager == null)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            // The key only names the cache entry; the value read is always the integration base
            // address, trimmed. A null read is cached as null until cleared.
            return _cache.GetOrAdd(
                key,
                cacheKey => _securityManager?.GetHostServerConfigurationValue("[INTEGRATION_BASE_URL]")?.Trim());
        }

        /// <summary>
        /// Removes the cached value for the given key.
        /// </summary>
        /// <param name="key">The cache key.</param>
        /// <param name="previousValue">The value that was removed.</param>
        /// <exception cref="InvalidOperationException"></exception>
        public void ClearCacheValue(object key, out string previousValue)
        {
            if (_cache == null)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            previousValue = null;
            // A failed removal only logs a warning, and previousValue then stays null.
            if (_cache.ContainsKey(key) && !_cache.TryRemove(key, out previousValue))
            {
                _logger.LogWarningMessage(
                    Resources.LoggingMessageSource,
                    string.Format(
                        Resources.WarningCouldNotRemoveBrokerConfigurationCacheKey,
                        key,
                        previousValue));
            }
        }
    }
}
