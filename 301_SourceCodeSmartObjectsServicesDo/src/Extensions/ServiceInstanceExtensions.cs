/*
 * Reads a value from a ServiceInstance's ServiceConfiguration by key and converts it to T with
 * Convert.ChangeType. A null value or one whose string form is empty goes to ThrowHelper's
 * missing-key error when throwIfNullOrEmpty is true, or returns default(T) when it is false.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Extensions
{
    using System;

    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

    /// <summary>
    /// Extension methods for <see cref="ServiceInstance"/>.
    /// </summary>
    internal static class ServiceInstanceExtensions
    {
        /// <summary>
        ///     Returns a typed config value.
        /// </summary>
        /// <returns>Value of type T</returns>
        public static T GetConfigValue<T>(this ServiceInstance service, string key, bool throwIfNullOrEmpty = true)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    // The key itself is used as the exception's parameter name.
                    throw new ArgumentNullException(key);
                }

                if (service.ServiceConfiguration[key] == null
                    || string.IsNullOrEmpty(service.ServiceConfiguration[key].ToString()))
                {
                    if (throwIfNullOrEmpty)
                    {
                        ThrowHelper.ThrowMissingServiceConfigurationKey(key);
                    }
                    else
                    {
                        return default;
                    }
                }

                // The stored value is converted as is, so a stored "30" with T as int yields 30.
                return (T)Convert.ChangeType(
                    service.ServiceConfiguration[key],
                    typeof(T));
            }
            catch (FormatException)
            {
                // Only FormatException is rewrapped here. Other conversion failures, such as
                // InvalidCastException or OverflowException, propagate unchanged.
                throw new ArgumentException($"Unable to convert {key} to type {typeof(T).Name}");
            }
        }
    }
}
