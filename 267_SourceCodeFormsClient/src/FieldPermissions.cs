using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Flags that indicate the permissions to a field.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum FieldPermissions
	{
		/// <summary>
		/// Flag value that represents no access to the view or edit a field value.
		/// </summary>
		None = 0,
	}
}
