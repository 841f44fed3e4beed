namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Turns source text into a smaller equivalent.
	/// </summary>
	public interface IMinifier
	{
		/// <summary>
		/// Minifies JavaScript code.
		/// </summary>
		string MinifyJavaScript(string code, string esBuildMinifyLoader = "js");

		/// <summary>
		/// Minifies CSS code.
		/// </summary>
		string MinifyCss(string code);
	}
}
