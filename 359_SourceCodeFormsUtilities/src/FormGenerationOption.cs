namespace SourceCode.Forms.Utilities
{
	using System;

	/// <summary>
	/// Enumerates the form generation options.
	/// </summary>
	[Flags]
	public enum FormGenerationOption
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0,

		/// <summary>
		/// Do not generate any view tabs.
		/// </summary>
		NoTabs = 1 << 0
	}
}
