namespace SourceCode.Forms.Client
{
	using System;
	using System.Text.RegularExpressions;

	/// <summary>
	/// The GuidHelper class allows you to parse Guid strings.
	/// </summary>
	public sealed class GuidHelper
	{
		/// <summary>
		/// Determines whether the specified string is a GUID.
		/// </summary>
		/// <param name="candidate">The candidate string.</param>
		/// <returns>
		/// 	<c>true</c> if the specified candidate string is a guid; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsGuid(string candidate)
		{
			// Strings shorter than 16 characters are rejected before the regex runs. Only the
			// 36-character hyphenated form, bare or wrapped in braces, is accepted.
			if (String.IsNullOrEmpty(candidate) || candidate.Length < 16) return false;
			return _guidRegex.IsMatch(candidate);
		}

		/// <summary>
		/// Determines whether the specified string is the empty GUID.
		/// </summary>
		/// <param name="candidate">The candidate string.</param>
		/// <returns>
		/// 	<c>true</c> if the specified candidate string is the empty GUID; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsEmptyGuid(string candidate)
		{
			// Null or empty input is not treated as the empty GUID; it returns false.
			if (String.IsNullOrEmpty(candidate)) return false;
			return _emptyGuidRegex.IsMatch(candidate);
		}

		/// <summary>
		/// Tries the parse.
		/// </summary>
		/// <param name="candidate">The candidate.</param>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		public static bool TryParse(string candidate, out Guid result)
		{
			// The regex check comes first so the Guid constructor only sees hyphenated text. Any
			// exception it still throws is swallowed and reported as false.
			bool parse = IsGuid(candidate);
			// On failure the out value is always Guid.Empty.
			result = Guid.Empty;
			if (parse)
			{
				try { result = new Guid(candidate); }
				catch { parse = false; }
			}
			return parse;
		}

		/// <summary>
		/// Contains the specified item.
		/// </summary>
		/// <param name="array">The array.</param>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static bool Contains(Guid[] array, Guid item)
		{
			return Array.IndexOf(array, item) >= 0;
		}

		/// <summary>
		/// Both patterns are anchored at each end, and the braces must come as a pair.
		/// </summary>
		private static Regex _guidRegex = new Regex(@"^[{][A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}[}]$|^[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}$", RegexOptions.Compiled);
		private static Regex _emptyGuidRegex = new Regex(@"^[{][0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}[}]$|^[0]{8}-[0]{4}-[0]{4}-[0]{4}-[0]{12}$", RegexOptions.Compiled);
	}
}
