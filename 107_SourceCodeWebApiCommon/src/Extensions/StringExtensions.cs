using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary>
	/// Extensions for string in the Web API solution
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Converts a string into a value. Returns null if the conversion fails.
		/// </summary>
		public static T? SafeConversion<T>(this string value, Func<string, T> conversionFunc) where T : struct
		{
			// An empty or null input returns null before the conversion function is called.
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}

			try
			{
				// Only FormatException and OverflowException are turned into null; any other
				// exception reaches the caller.
				return conversionFunc(value);
			}
			catch (FormatException)
			{
				Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Failed to format '{0}' while converting to '{1}'", value, typeof(T)));
				return null;
			}
			catch (OverflowException)
			{
				Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Overflow while converting '{0}' to '{1}'", value, typeof(T)));
				return null;
			}
		}

		/// <summary>
		/// Encapsulates the value in [].
		/// Note that this method won't add extra []s if there 
		/// is an existing [ at the begining or an existing ] at the end.
		/// If the io string is already properly encapsulated, no additional modifications occur.
		/// </summary>
		/// <param name="value">The string to encapsulate in brackets.</param>
		/// <param name="valuesToIgnore">Values that should not have brackets added around them. Such as keywords, pseudonyms, or wildcard path elements '%'.</param>
		public static string EncloseWithBrackets(this string value, params string[] valuesToIgnore)
		{
			// Blank values and ignored keywords, matched without regard to case, come back
			// unchanged.
			if (string.IsNullOrWhiteSpace(value) || Array.Exists(valuesToIgnore, element => StringComparer.CurrentCultureIgnoreCase.Equals(element, value)))
			{
				return value;
			}
			// Each side is checked separately: "[a" becomes "[a]", "a]" becomes "[a]", and "[a]"
			// is returned unchanged.
			var addOpen = (value[0] != '[');
			var addClose = (value[value.Length - 1] != ']');
			if (!addOpen && !addClose)
			{
				return value;
			}
			return (addOpen ? "[" : string.Empty) + value + (addClose ? "]" : string.Empty);
		}

		/// <summary>
		/// Can a JSON string deserialize into type T
		///   Dangerous when the only problem is data elements like missing required elements in JSON
		/// </summary>
		public static bool CanDeserialize<T>(this string json, out List<string> errors)
		{
			errors = new List<string>();

			if (string.IsNullOrWhiteSpace(json))
			{
				errors.Add(string.Format(CultureInfo.InvariantCulture, "JSON string is empty:\n{0}", json));
				return false;
			}

			// Result stays false when deserialization throws; errors from the error handler are
			// collected either way.
			var result = false;

			List<string> serializationErrors = new List<string>();
			try
			{
				JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
				{
					MissingMemberHandling = MissingMemberHandling.Error,
					NullValueHandling = NullValueHandling.Include,
					Error = (sender, args) => serializationErrors.Add(args.ErrorContext.Error.ToString())
				});
				result = true;
			}
			catch (JsonException ex)
			{
				serializationErrors.Add(string.Format(CultureInfo.InvariantCulture, "Failed to deserialize example JSON into '{0}'\nJSON: <{1}>\n{2}", typeof(T), json, ex));
			}
			if (serializationErrors.Any())
			{
				errors.AddRange(serializationErrors);
			}

			return result;
		}

		/// <summary>
		/// Whether a string contains the given value
		/// </summary>
		public static bool Contains(this string str, string value, bool ignoreCase)
		{
			// A blank or whitespace-only source string never matches, not even the empty string.
			if (value == null || string.IsNullOrWhiteSpace(str))
			{
				return false;
			}
			// For any non-blank source, the empty string always matches.
			if (value == string.Empty)
			{
				return true;
			}

			return str.IndexOf(value, ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture) >= 0;
		}

		/// <summary>
		/// Whether a string contains the given value
		/// </summary>
		public static bool Contains(this string baseString, string value, StringComparison comparisonType)
		{
			// Can't use IsNullOrWhiteSpace, because we need to be able to compare spaces
			if (string.IsNullOrEmpty(baseString) || value == null)
			{
				return false;
			}
			// Unlike the overload above, a whitespace-only source string can still match.
			if (value == string.Empty)
			{
				return true;
			}
			return baseString.IndexOf(value, comparisonType) >= 0;
		}
	}
}
