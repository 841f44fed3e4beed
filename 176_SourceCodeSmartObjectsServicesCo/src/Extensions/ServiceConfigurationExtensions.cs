using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.Common.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="ServiceConfiguration"/> extensions.
    /// </summary>
    public static class ServiceConfigurationExtensions
    {
        /// <summary>
        /// Gets the value of the spcified key.
        /// </summary>
        /// <typeparam name="T">The type to be returned from the value.</typeparam>
        /// <param name="configuration">The service configuration.</param>
        /// <param name="keyName">The name of the key.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidCastException">Key contains the value 'text', which cannot be cast as type 'decimal'.</exception>
        /// <exception cref="BrokerException"></exception>
        public static T GetValue<T>(this ServiceConfiguration configuration, string keyName, bool required = false)
        {
            Requires.NotNull(configuration, "configuration");
            Requires.NotNullOrWhiteSpace(keyName, "keyName");

            // A missing key and a blank value are treated the same: required throws, otherwise
            // default(T) is returned.
            if (!configuration.Contains(keyName) || string.IsNullOrWhiteSpace(configuration[keyName]?.ToString()))
            {
                if (required)
                {
                    throw new BrokerException(string.Format(CultureInfo.InvariantCulture, CommonException.ConfigurationKeyNotFoundException, keyName));
                }

                return default(T);
            }

            var value = configuration[keyName];
            // Conversion uses the invariant culture, so "1.5" converts to decimal 1.5 regardless
            // of server locale; text that cannot convert throws.
            return !string.IsNullOrEmpty(value?.ToString()) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T);
        }
    }
}
