using System;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Flags that indicate the permissions to a form.
	/// </summary>
	[Flags]
	[Obsolete("Security based on Permissions is obsolete", false)]
	public enum FormPermissions
	{
		/// <summary>
		/// Flag value that represents no access to the form (including execution).
		/// Any attempts to retrieve information about this form will return a null value.
		/// </summary>
		None = 0,

		/// <summary>
		/// Flag value that represents permission to execute the form.
		/// </summary>
		Create = 1,

		/// <summary>
		/// Flag value that represents permission to execute a form in view-only mode.
		/// </summary>
		View = 2,

		/// <summary>
		/// Flag value that represents permission to retrieve a representation of this form for modification.
		/// </summary>
		Design = 4,

		/// <summary>
		/// Flag value that represents permission to delete this form.
		/// </summary>
		Delete = 8,

		/// <summary>
		/// Flag value that represents permission to manage multiple versions of this form (including setting a new current version number).
		/// </summary>
		Manage = 4096,

		/// <summary>
		/// Flag value that represents permission to modify a form instance (for generated forms only, not user-created forms).
		/// </summary>
		Customize = 512,
	}
}
