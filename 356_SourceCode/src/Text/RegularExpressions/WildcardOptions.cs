#region Usings...
using System;
#endregion

namespace SourceCode.Text.RegularExpressions
{
	/// <summary>
	/// Provides enumerated values to use to set wildcard parsing options.
	/// </summary>
	[Flags]
	public enum WildcardOptions
	{
		/// <summary>
		/// Specifies that no options are set.
		/// </summary>
		None = 0,

		/// <summary>
		/// Specifies case-insensitive matching.
		/// </summary>
		IgnoreCase = 1,

		/// <summary>
		/// Causes a multiline pattern match.
		/// </summary>
		Multiline = 2,

		/// <summary>
		/// Causes the regular expression to be compiled to an assembly.
		/// </summary>
		Compiled = 8,

		/// <summary>
		/// Causes a singleline pattern match.
		/// </summary>
		/// <remarks>
		/// In SingleLine mode, the period (.) matches any character, including a newline character.
		/// In SingleLine mode, the dollar sign ($) and the circumflex (^) match the first character and last position in a string; all newline characters are treated as normal characters.
		/// </remarks>
		Singleline = 16,

		/// <summary>
		/// Causes the search to proceed from right to left instead of left to right.
		/// </summary>
		RightToLeft = 64,

		/// <summary>
		/// Causes the wildcard to be interpreted using the rules of the invariant culture.
		/// </summary>
		CultureInvariant = 512,

        /// <summary>
        /// The additional property for enable capturing/matching more than once
        /// </summary>
        GlobalMatching = 1024,

		/// <summary>
		/// Causes a path matching pattern.
		/// </summary>
		PathStyle = 2048,

        /// <summary>
        /// Causes a result of single matches rather then combining the matches into a grouped match
        /// </summary>
        SingleMatches = 4096,

        /// <summary>
        /// Marks a pattern written in POSIX glob syntax, as the workflow server's searches take it.
        /// </summary>
        Posix = 8192,

		/// <summary>
		/// The options a <see cref="Wildcard"/> built from a pattern alone takes.
		/// </summary>
		DefaultOptions = IgnoreCase | Compiled | GlobalMatching | PathStyle,
		// The names the SharePoint runtime services (part 260) give these options, and markings
		// of theirs that the matching does not read.
		PreCompile = Compiled,
		PathMatching = PathStyle,
		ContainerExpansion = GlobalMatching,
		Culture = 16384,
		Anchored = 32768,
		Legacy = 65536,
		NameMatch = 131072,
		Everything = 262144,
		// Markings the web designer runtime service (part 136) gives, which the matching does not read.
		Cultured = 524288,
		ExplicitWildcard = 1048576,
		// The names the forms runtime service (part 251) gives, and markings of its that the matching does not read.
		Default = DefaultOptions,
		CaseInsensitive = IgnoreCase,
		InvariantCultureIgnoreCase = CultureInvariant | IgnoreCase,
		MatchType = 0x200000,
		MatchNamespace = 0x400000,
		MatchItem = 0x800000,
		AllowAnchors = 0x1000000,
		IgnoreWhitespace = 0x2000000,
		IncludeEscapeSequence = 0x4000000,
		SimpleSyntax = 0x8000000,
		Equals = 0x10000000,
		// The marking the workflow deployment service (part 195) gives, which the matching does not read.
		MatchOver = 0x20000000,
	}
}
