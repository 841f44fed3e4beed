using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Flag values that represent permissions to view and/or modify a control.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum ControlPermissions
	{
		/// <summary>
		/// Flag value that represents no permission to view or modify this control.
		/// </summary>
		None = 0,
	}
}
