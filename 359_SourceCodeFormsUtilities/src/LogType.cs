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

		// Levels the forms site writes at, each with its own value.
		Information,
		Trace,
		Redact,
		Exception,
		ErrorLog,
		Basic,
		Diagnostic,
		Diagnostics,
		Usage,
		Warn,
		Critical,
		Unknown,
		Event,

		/// <summary>
		/// Debugging detail, written as verbose.
		/// </summary>
		Debug = Verbose
	}
}
