namespace SourceCode.Forms.Utilities
{
	using System.Diagnostics;

	// This is placed in a common DLL, so it can be referenced by older builds

	/// <summary>
	/// Indicates the kind of logging to perform for end users.
	/// </summary>
	public enum LogType
	{
		/// <summary>
		/// The event is an error.
		/// </summary>
		[DebuggerDisplay("E")]
		Error = 1,

		/// <summary>
		/// The event is a warning.
		/// </summary>
		[DebuggerDisplay("W")]
		Warning,

		/// <summary>
		/// The event is informational.
		/// </summary>
		[DebuggerDisplay("I")]
		Info,

		/// <summary>
		/// The event is verbose.
		/// </summary>
		[DebuggerDisplay("V")]
		Verbose,

		ClientSide,

		/// <summary>
		/// Debugging detail, written as verbose.
		/// </summary>
		Debug = Verbose
	}
}
