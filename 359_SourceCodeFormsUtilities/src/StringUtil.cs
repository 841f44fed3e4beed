using System;
using System.Text.RegularExpressions;

namespace SourceCode.Forms.Utilities
{
	using System.Collections.Generic;

	/// <summary>
	/// This class contains methods that can be used to work with strings that are not present in
	/// the .NET framework.
	/// </summary>
	internal static class StringUtil
	{
	    /// <summary>
        /// Key value pairs for Regular expressions that have been seen before and converted
        /// </summary>
        private static readonly Dictionary<string, Regex> _regExCache;
		
		#region Constructor: Static. Initializes static values

        static StringUtil()
        {
            // Starts with room for two entries; the dictionary still grows as new patterns are
            // cached.
            _regExCache = new Dictionary<string, Regex>(2);
        }
		#endregion


		#region Methods: Internal

		/// <summary>
		/// Puts a space after a lower-case letter followed by a capital, and after a capital that
		/// starts a new word, for example "HTMLPageTitle" becomes "HTML Page Title".
		/// </summary>
		internal static string ToStartCase(string input)
		{
			return GetRegEx("([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))")
				.Replace(input, m => new System.Text.StringBuilder(m.Value).Append(' ').ToString());
		}

		/// <summary>
		/// Removes a trailing "Id" or "ID" glued to the word or a trailing " id" after a space, for
		/// example "CustomerID" becomes "Customer" and "Order Id" becomes "Order".
		/// </summary>
		internal static string TrimID(string input)
		{
			return GetRegEx("(I|\\s[iI])[dD]$").Replace(input, String.Empty);
		}

		internal static string ToPascalCase(string input)
		{
			// First splits camel-case boundaries, for example "firstName" becomes "first Name".
			input = GetRegEx("([a-z])([A-Z])").Replace(input, "$1 $2");
			return GetRegEx("(\\B([A-Z]+)([A-Z])([a-z]))").Replace(input, "$1");
		}

		#endregion

		/// <summary>
        /// Gets a <see cref="Regex"/> instance of the provided pattern.
        /// </summary>
        /// <param name="pattern">The regular expression pattern.</param>
        /// <returns>The <see cref="Regex"/> instance.</returns>
		private static Regex GetRegEx(string pattern)
        {
            Regex regex;
            // The cache is shared by all callers, so reads and inserts are locked; each pattern is
            // compiled once and reused.
            lock (_regExCache)
            {
                if (_regExCache.ContainsKey(pattern))
                {
                    regex = _regExCache[pattern];
                }
                else
                {
                    _regExCache.Add(pattern, regex = new Regex(pattern));
                }
            }
            return regex;
        }
}
}
