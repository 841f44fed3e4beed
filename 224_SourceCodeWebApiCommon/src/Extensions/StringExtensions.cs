using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Web.Api.Common.Logging;
using JsonException = Newtonsoft.Json.JsonException;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Utility extensions for <see cref="string"/>.
    /// </summary>
    [SuppressMessage("Design", "CA1062", Justification = "Private use only.")]
    public static class StringExtensions
    {
        /// <summary>
        /// Converts a string to nullable type <typeparamref name="T"/> where T is <see cref="IConvertible"/>.
        /// </summary>
        /// <typeparam name="T">Nullable return type.</typeparam>
        /// <param name="value">The string value to convert.</param>
        /// <param name="conversionFunc">The function to execute for conversion, e.g. Convert.***, or ***.Parse.</param>
        /// <returns>The string value converted to proper type.</returns>
        public static T? SafeConversion<T>(this string value, Func<string, T> conversionFunc)
            where T : struct
        {
            // Null or empty input returns null without calling the converter. Only format and
            // overflow errors are caught; any other exception from the converter propagates.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                var converted = conversionFunc(value);
                return (T?)converted;
            }
            catch (FormatException)
            {
                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Failed to format '{0}' while converting to '{1}'", value, typeof(T)));
                return null;
            }
            catch (OverflowException)
            {
                System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Overflow while converting '{0}' to '{1}'", value, typeof(T)));
                return null;
            }
        }

        /// <summary>
        /// Encloses a given string value with brackets ([]) if it is not excluded and is not already enclosed with brackets.
        /// In the case that the value is already enclosed on either side with brackets those brackets will be reused.
        /// </summary>
        /// <param name="value">The value to enclose.</param>
        /// <param name="valuesToIgnore">Value(s) that, when equal to the given <paramref name="value"/> ignoring case, skip brackets processing.</param>
        /// <returns>The value with brackets if all conditions are met, otherwise the given value.</returns>
        public static string EncloseWithBrackets(this string value, params string[] valuesToIgnore)
        {
            // valuesToIgnore must not be null. A whitespace-only value is returned as is.
            if (string.IsNullOrWhiteSpace(value) || valuesToIgnore.Contains(value, StringComparer.CurrentCultureIgnoreCase))
            {
                return value;
            }

            var openOrder = value[0] != '[';
            var closeOrder = value[value.Length - 1] != ']';
            if (!openOrder && !closeOrder)
            {
                return value;
            }

            // Adds only the missing side: "a" becomes "[a]", "[a" becomes "[a]", "a]" becomes
            // "[a]".
            return (openOrder ? "[" : string.Empty) + value + (closeOrder ? "]" : string.Empty);
        }

        /// <summary>
        /// Determines if the string can be deserialized into <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type to deserialize into.</typeparam>
        /// <param name="json">The JSON string to validate.</param>
        /// <param name="errors">The list of errors that occurred during validation, only set when this function returns false.</param>
        /// <returns>True if <paramref name="json"/> can be deserialized into <typeparamref name="T"/>, otherwise false.</returns>
        public static bool CanDeserialize<T>(this string json, out List<string> errors)
        {
            // Fails on unknown JSON members. Errors handled by the Error callback are recorded,
            // yet result stays true, so the caller should also check the errors list. On success
            // errors is empty, never null.
            errors = new List<string>();
            if (string.IsNullOrWhiteSpace(json))
            {
                errors.Add(string.Format(CultureInfo.InvariantCulture, "JSON string is empty:\n{0}", json));
                return false;
            }

            var result = false;
            var serializationErrors = new List<string>();
            try
            {
                JsonConvert.DeserializeObject<T>(
                    json,
                    new JsonSerializerSettings()
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        NullValueHandling = NullValueHandling.Include,
                        Error = (_, args) =>
                        {
                            serializationErrors.Add(args.ErrorContext.Error.ToString());
                        },
                    });
                result = true;
            }
            catch (JsonException e)
            {
                serializationErrors.Add(string.Format(CultureInfo.InvariantCulture, "Failed to deserialize example JSON into '{0}'\nJSON: <{1}>\n{2}", typeof(T), json, e));
            }

            if (serializationErrors.Any())
            {
                errors.AddRange(serializationErrors);
            }

            return result;
        }

        /// <summary>
        /// An extension of <see cref="string.Contains(string)"/> with an option to ignore case.
        /// </summary>
        /// <param name="str">The <see cref="string"/> instance to check.</param>
        /// <param name="value">The string to try and find.</param>
        /// <param name="ignoreCase">Whether or not to ignore case in this comparison. True to ignore case, otherwise false.</param>
        /// <returns>True if <paramref name="str"/> contains <paramref name="value"/>, otherwise false.</returns>
        public static bool Contains(this string str, string value, bool ignoreCase)
        {
            if (value == null || string.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            // For a non-null, non-blank str, an empty value always counts as contained. Comparison
            // uses the invariant culture.
            return value == string.Empty ? true : str.IndexOf(value, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture) >= 0;
        }

        /// <summary>
        /// Determines whether the specified string occurs within this instance.
        /// Parameters specify the type of search to use for the specified string.
        /// </summary>
        /// <param name="baseString">The instance of <see cref="string"/> to look in.</param>
        /// <param name="value">The string to seek.</param>
        /// <param name="comparisonType">Parameters specify the type of search to use for the specified string.</param>
        /// <returns>
        /// True if <paramref name="value"/> occurs within <paramref name="baseString"/> or <paramref name="value"/> is empty, otherwise false.
        /// </returns>
        public static bool Contains(this string baseString, string value, StringComparison comparisonType)
        {
            // Unlike the overload above, a whitespace-only baseString is still searched.
            if (string.IsNullOrEmpty(baseString) || value == null)
            {
                return false;
            }

            return value == string.Empty ? true : baseString.IndexOf(value, comparisonType) >= 0;
        }
    }
}
