namespace SourceCode.Forms.Utilities
{
	#region Using Directives


	#endregion

	/// <summary>
	/// Interface to allow clean injection
	/// </summary>
	public interface IHtmlSanitizer
	{
		/// <summary>
		/// Cleans HTML content of XSS scripting and dangerous tags and attributes
		/// </summary>
		/// <param name="text">HTML</param>
		/// <returns>Cleaned HTML string</returns>
		string Sanitize(string text);
	}
}
