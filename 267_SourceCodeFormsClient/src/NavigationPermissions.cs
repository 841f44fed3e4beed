using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Enumeration flag values that represent the various permissions that can be granted to navigate to a destination.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum NavigationPermissions
	{
		/// <summary>
		/// Flag value that represent no permission to navigate to a destination.
		/// </summary>
		None = 0,
	}
}
