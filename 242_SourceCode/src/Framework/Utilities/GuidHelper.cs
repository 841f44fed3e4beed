using System;
using System.Text.RegularExpressions;

namespace SourceCode.Framework.Utilities
{
	/// <summary>
	/// Reads Guids from text without throwing.
	/// </summary>
	public static class GuidHelper
	{
		/// <summary>
		/// The 8-4-4-4-12 hex form, bare or in braces.
		/// </summary>
		private static readonly Regex _guidRegex = new Regex("^[{]?[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}[}]?$");

		public static bool IsEmptyGuid(string candidate)
		{
			Guid guid;
			return TryParse(candidate, out guid) && guid == Guid.Empty;
		}

		/// <summary>
		/// Converts the text to a Guid when it holds one; otherwise gives false and Guid.Empty.
		/// </summary>
		public static bool TryParse(string candidate, out Guid result)
		{
			result = Guid.Empty;
			if (string.IsNullOrEmpty(candidate) || !_guidRegex.IsMatch(candidate)
				|| (candidate[0] == '{') != (candidate[candidate.Length - 1] == '}'))
				return false;

			result = new Guid(candidate);
			return true;
		}
	}
}
