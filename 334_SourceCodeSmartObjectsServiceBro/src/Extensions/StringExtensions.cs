/*
 * String helpers for parsing enum names, turning nullable database values into text and shortening
 * long strings.
 */
#region Imports

using System;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

#endregion

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
	internal static class StringExtensions
	{
		/// <summary>
		/// Matches the name case-insensitively, so "read" parses as Read; an unknown name or a
		/// non-enum T throws.
		/// </summary>
		public static T Parse<T>(this string value)
		{
			return (T)Enum.Parse(typeof(T), value, true);
		}

		public static string FormatString(this object inputObject)
		{
			if (inputObject == null || inputObject is DBNull)
				return null;
			else
				return inputObject.ToString();
		}

		public static string TruncateWithEllipse(this string value, int maxLength)
		{
			if (string.IsNullOrEmpty(value) || maxLength < 1 || value.Length <= maxLength)
				return value;

			// Keeps maxLength - 1 characters plus one ellipsis character, so the result is exactly
			// maxLength long: "abcdef" with 4 gives "abc…".
			return value.Substring(0, maxLength - 1) + '\x2026';
		}
	}
}
