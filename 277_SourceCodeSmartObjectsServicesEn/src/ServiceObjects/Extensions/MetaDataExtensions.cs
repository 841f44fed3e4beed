/*
 * Stores and reads values in a MetaData's ServiceProperties collection. Enum elements are keyed by
 * the enum's type name and hold the member name, both upper-cased. That lets
 * GetEnumServiceElement, and the property lookups built on it, match the pair
 * AddEnumServiceElement wrote.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class MetaDataExtensions
    {
        #region Internal Methods

        internal static void AddEnumServiceElement<TEnum>(this MetaData metaData, TEnum value)
            where TEnum : struct
        {
            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            // Using the Name property of the type leaves out the name of the declaring type.
            var serviceProperty = typeof(TEnum).Name.ToString().ToUpperInvariant();
            metaData.ServiceProperties.Add(serviceProperty, value.ToString().ToUpperInvariant());
        }

        /// <summary>
        /// Reads back what AddEnumServiceElement stored for this enum type, ignoring case; null
        /// when the element is missing or names no member.
        /// </summary>
        internal static TEnum? GetEnumServiceElement<TEnum>(this MetaData metaData)
            where TEnum : struct
        {
            if (metaData == null)
            {
                throw new ArgumentNullException(nameof(metaData));
            }

            var value = metaData.ServiceProperties[typeof(TEnum).Name.ToUpperInvariant()] as string;
            return Enum.TryParse(value, true, out TEnum result) ? result : (TEnum?)null;
        }

        /// <summary>
        /// Replaces the value when the key already exists and adds it otherwise, so repeated calls
        /// with one key leave a single entry.
        /// </summary>
        public static void SetValue(this MetaData metaData, string keyName, object value)
        {
            metaData.ThrowIfNull(nameof(metaData));

            if (metaData.ServiceProperties.Contains(keyName))
            {
                metaData.ServiceProperties[keyName] = value;
            }
            else
            {
                metaData.ServiceProperties.Add(keyName, value);
            }
        }

        public static T GetValue<T>(this MetaData metaData, string keyName)
        {
            metaData.ThrowIfNull(nameof(metaData));

            var value = metaData.ServiceProperties[keyName];
            // Null, empty or whitespace values give default(T), for example null for string or 0
            // for int. Anything else goes through Convert.ChangeType, which throws when the value
            // cannot become T.
            return (T)(string.IsNullOrWhiteSpace(value?.ToString()) ? default(T) : Convert.ChangeType(value, typeof(T)));
        }

        #endregion
    }
}
