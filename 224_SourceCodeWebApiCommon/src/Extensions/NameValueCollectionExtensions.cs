using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Extensions for the <see cref="NameValueCollection"/>.
    /// </summary>
    [SuppressMessage("Design", "CA1062", Justification = "Private use only.")]
    public static class NameValueCollectionExtensions
    {
        /// <summary>
        /// Gets the value from <paramref name="collection"/> if <paramref name="key"/> is found, otherwise returns <paramref name="defaultValue"/>.
        /// </summary>
        /// <param name="collection">The instance of <see cref="NameValueCollection"/> to look in for key <paramref name="key"/>.</param>
        /// <param name="key">The key in <paramref name="collection"/> to find the value for.</param>
        /// <param name="defaultValue">The value to return when <paramref name="key"/> is not found.</param>
        /// <returns>The found value or <paramref name="defaultValue"/>.</returns>
        public static int GetInt(this NameValueCollection collection, string key, int defaultValue)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The key lookup ignores case. A key that is present but has a value that is not an
            // integer also yields the default; "12a" gives defaultValue.
            if (collection == null || !collection.HasKeys() || collection.AllKeys.All(c => !c.Equals(key, StringComparison.OrdinalIgnoreCase)))
            {
                DevLog.Debug($"'{key}' not found in AppSettings, using default of ({defaultValue}).");
                return defaultValue;
            }

            try
            {
                return int.TryParse(collection[key], out var intValue) ? intValue : defaultValue;
            }
            catch (ArgumentOutOfRangeException e)
            {
                DevLog.Warn(e, $"Failed to retrieve AppSettings value, setting to default ({defaultValue}).");
                return defaultValue;
            }
            catch (NotSupportedException e)
            {
                DevLog.Warn(e, $"Failed to retrieve AppSettings value, setting to default ({defaultValue}).");
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns a safe string representation of <paramref name="collection"/>.
        /// </summary>
        /// <param name="collection">Instance to stringify.</param>
        /// <returns>The stringified request with blacklisted headers removed.</returns>
        public static string ToSafeString(this NameValueCollection collection)
        {
            if (collection?.AllKeys == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var key in collection.AllKeys)
            {
                if (!ApiConstants.BlackListHeadersFromLogs.Any(a => a.Equals(key, StringComparison.OrdinalIgnoreCase)))
                {
                    // GetValues returns null for a key with no values, which is written as
                    // an empty string.
                    sb.AppendLine($"{key}:{string.Join(";", collection.GetValues(key) ?? new string[0])}");
                }
            }

            return sb.ToString();
        }
    }
}
