#region Imports

using SimpleInjector;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Wrapper for ConfigurationManager.
    /// </summary>
    public interface IHostServerConfiguration
    {
        #region Interfaces

        /// <summary>
        /// Clear cache value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="previousValue">The previous value.</param>
        void ClearCacheValue(object key, out string previousValue);

        /// <summary>
        /// Get configuration value without cache.
        /// </summary>
        /// <param name="token">The name of config property.</param>
        /// <returns>Configuration value for specified name.</returns>
        string GetConfigurationValueNoCache(string token);

        /// <summary>
        /// Get configuration value with cache.
        /// </summary>
        /// <param name="key">The name of config property.</param>
        /// <returns>Configuration value for specified name.</returns>
        string GetConfigurationValue(object key);

        #endregion
    }
}
