using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Serialization;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary>
	/// Extensions for any NameValueCollections in use in the Web API solution
	/// </summary>
	public static class NameValueCollectionExtensions
	{
		/// <summary>
		/// Will safely get an Int value
		/// </summary>
		public static int GetInt(this NameValueCollection collection, string key, int defaultValue)
		{
			Requires.NotNullOrWhiteSpace(key, nameof(key));

			// Key lookup ignores case; a null or empty collection, or a missing key, returns the
			// default.
			if ((collection == null) || (!collection.HasKeys()) || (collection.AllKeys.All(c => !c.Equals(key, StringComparison.OrdinalIgnoreCase))))
			{
				DevLog.Debug($"'{key}' not found in AppSettings, using default of ({defaultValue}).");
				return defaultValue;
			}

			try
			{
				var returnValue = collection[key];
				// A value that isn't a valid int, e.g. "abc" or "1.5", also returns the default,
				// without logging.
				return int.TryParse(returnValue, out int value) ? value : defaultValue;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				DevLog.Warn(ex, $"Failed to retrieve AppSettings value, setting to default ({defaultValue}).");
				return defaultValue;
			}
			catch (NotSupportedException ex)
			{
				DevLog.Warn(ex, $"Failed to retrieve AppSettings value, setting to default ({defaultValue}).");
				return defaultValue;
			}
		}

		/// <remarks>
		/// CORS will log Origin by default, as it's just normal headers.. Therefore we re-write CORS to match.
		/// </remarks>
		public static string ToSafeString(this NameValueCollection collection)
		{
			if (collection?.AllKeys == null)
			{
				return null;
			}

			var stringBuilder = new StringBuilder();
			foreach (var key in collection.AllKeys)
			{
				// Excluded header names match without regard to case.
				if (ApiConstants.BlackListHeadersFromLogs.Any(a => a.Equals(key, StringComparison.OrdinalIgnoreCase)))
				{
					continue;
				}
				stringBuilder.AppendLine($"{key}:{string.Join(";", collection.GetValues(key) ?? new string[0])}");
			}

			return stringBuilder.ToString();
		}
	}
}
