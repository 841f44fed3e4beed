using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration values that represent the permissions granted to trigger an action.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum ActionPermissions
	{
		/// <summary>
		/// Flag value that represents no permission to trigger an action.
		/// </summary>
		None = 0,
	}
}
