namespace SourceCode.Forms.Client
{
	using System;

	/// <summary>
	/// Enumeration constants that represent specific attributes of a form.
	/// </summary>
	[Flags]
	public enum FormFlags
	{
		/// <summary>
		/// Enumeration value that represents no form attributes.
		/// </summary>
		None = 0,

		/// <summary>
		/// Represents a system-created form.
		/// </summary>
		IsSystem = 1,

		/// <summary>
		/// Represents a form that is not directly execuable.
		/// </summary>
		IsInternal = 2,

		/// <summary>
		/// Represents a form that can be accessed without authentication.
		/// </summary>
		IsAnonymous = 4,

		/// <summary>
		/// Represents a form that is an application.
		/// </summary>
		IsApplication = 8,

		/// <summary>
		/// Represents a form that is marked as stored offline.
		/// </summary>
		IsOffline = 16,

		/// <summary>
		/// Represents a form that has been verified as generated.
		/// </summary>
		IsGenerated = 64,

		/// <summary>
		/// Represents a form that has been verified as modified by the user.
		/// </summary>
		IsUserModified = 128,
	}
}
