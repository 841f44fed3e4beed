using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.Common.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Common.Extensions
{
    /// <summary>
    /// <see cref="MetaData"/> extensions.
    /// </summary>
    public static class MetaDataExtensions
    {
        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <typeparam name="T">Type to be returned by the value.</typeparam>
        /// <param name="metaData">The <see cref="MetaData"/>.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <returns></returns>
        public static T GetValue<T>(this MetaData metaData, string keyName)
        {
            Requires.NotNull(metaData, "metaData");
            Requires.NotNullOrWhiteSpace(keyName, "keyName");

            // A missing key throws, unlike HasValue which returns false.
            if (!metaData.ServiceProperties.Contains(keyName))
            {
                throw new BrokerException(string.Format(CultureInfo.InvariantCulture,
                    CommonException.MetaDataPropertyNotFoundException, keyName));
            }

            var value = metaData.ServiceProperties[keyName];
            // A whitespace-only value returns default(T) instead of being converted; conversion
            // uses the current culture, so "1,5" and "1.5" may parse differently per server.
            return !string.IsNullOrWhiteSpace(value.ToString()) ? (T)Convert.ChangeType(value, typeof(T)) : default(T);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="metaData">The <see cref="MetaData"/>.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="value">The value to set in the specified key.</param>
        public static void SetValue(this MetaData metaData, string keyName, object value)
        {
            Requires.NotNull(metaData, "metaData");
            Requires.NotNullOrWhiteSpace(keyName, "keyName");
            // A null value is rejected; removing a key is not possible through this method.
            Requires.NotNull(value, "value");

            if (!metaData.ServiceProperties.Contains(keyName))
            {
                metaData.ServiceProperties.Add(keyName, value);
            }
            else
            {
                metaData.ServiceProperties[keyName] = value;
            }
        }

        /// <summary>
        /// Determines whether the specified key has any value.
        /// </summary>
        /// <param name="metaData">The <see cref="MetaData"/>.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <returns>
        ///   <c>true</c> if the specified key has value; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasValue(this MetaData metaData, string keyName)
        {
            Requires.NotNull(metaData, "metaData");
            Requires.NotNullOrWhiteSpace(keyName, "keyName");

            // The key check runs first so GetValue never throws for a missing key; a whitespace
            // value counts as no value.
            return metaData.ServiceProperties.Contains(keyName) && !string.IsNullOrWhiteSpace(GetValue<string>(metaData, keyName));
        }
    }
}
