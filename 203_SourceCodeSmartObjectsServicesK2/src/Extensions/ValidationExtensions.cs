using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Properties;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    /// <summary>
    /// Extensions to validate Parameters.
    /// </summary>
    internal static class ValidationExtensions
    {
        /// <summary>
        /// Checks to ensure that the parameter is not null.
        /// </summary>
        /// <typeparam name="T">Generic type as the parameter must be a class.</typeparam>
        /// <param name="param">The object instance.</param>
        /// <param name="name">The name of the parameter.</param>
        internal static void ThrowIfNull<T>(this T param, string name) where T : class
        {
            // Throws ArgumentException rather than ArgumentNullException, so callers catching the
            // latter will miss it.
            if (param == null)
            {
                throw new System.ArgumentException(Resources.ErrorRequiredEmpty, name);
            }
        }

        /// <summary>
        /// Throws if null or empty.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="param">The param.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        internal static void ThrowIfNullOrEmpty<T>(this IEnumerable<T> param, string name)
        {
            // Any() enumerates the first element, so a lazy sequence is partly consumed by this
            // check.
            if (param == null || !param.Any())
            {
                throw new System.ArgumentException(Resources.ErrorRequiredEmpty, name);
            }
        }

        /// <summary>
        /// Checks the value is null, empty or contains only whitespace.
        /// </summary>
        /// <param name="value">The string value to check.</param>
        /// <param name="name">The name of the string object being checked.</param>
        internal static void ThrowIfNullOrWhiteSpace(this string value, string name)
        {
            // Null, empty and whitespace-only strings are all rejected with the same message.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new System.ArgumentException(Resources.ErrorRequiredEmpty, name);
            }
        }
    }
}
