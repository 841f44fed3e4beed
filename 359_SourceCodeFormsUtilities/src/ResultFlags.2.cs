namespace SourceCode.Forms.Utilities
{
	using System;

	/// <summary>
	/// Flags for Result
	/// </summary>
	[Flags]
	public enum ResultFlags
	{
		/// <summary>
		/// No value
		/// </summary>
		None = 0,

		/// <summary>
		/// Client values should be changed to data.
		/// </summary>
		Client = 1 << 0
	}
}
