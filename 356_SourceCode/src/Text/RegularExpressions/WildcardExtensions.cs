namespace SourceCode.Text.RegularExpressions
{
	/// <summary>
	/// The <see cref="Wildcard"/> conversions, called on the pattern.
	/// </summary>
	public static class WildcardExtensions
	{
		public static string WildcardToSqlLike(this string pattern, WildcardOptions options)
		{
			return Wildcard.WildcardToSqlLike(pattern, options);
		}
	}
}
