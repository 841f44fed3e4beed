namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Hands out the analyzer a control type brings for its own properties.
	/// </summary>
	public interface IControlAnalyzerProvider
	{
		/// <summary>
		/// Returns null when the control type has no analyzer of its own.
		/// </summary>
		ControlAnalyzer GetControlResolver(string controlTypeName);
	}
}
