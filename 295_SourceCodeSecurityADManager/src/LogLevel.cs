using System;

namespace SourceCode.Security.ADManager
{
	/// <summary>
	/// The kinds of messages the error file writes; a user manager's LogLevel setting combines
	/// them by name ("Error, Debug"). None writes nothing, All everything.
	/// </summary>
	[Flags]
	public enum LogLevel
	{
		None = 0,
		Error = 1,
		Warning = 2,
		Info = 4,
		Debug = 8,
		All = 16
	}
}
