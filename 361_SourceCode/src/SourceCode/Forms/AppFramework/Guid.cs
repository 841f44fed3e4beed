using System;

namespace SourceCode.Forms.AppFramework
{
	#region public enum AnonymousAccessTokenType
	/// <summary>
	/// The <see cref="AnonymousAccessTokenType"/> represents the possible types of access for anonymous users.
	/// </summary>
	public enum AnonymousAccessTokenType
	{
		/// <summary>
		/// Unspecified access
		/// </summary>
        Unspecified = 0,
		/// <summary>
		/// Anonymous access to a form.
		/// </summary>
        Form = 1,
		/// <summary>
		/// Anonymous access to a view.
		/// </summary>
        View = 2,
	}
	#endregion

	#region internal enum AntiXsrfCheckResult
	/// <summary>
	/// PASSED is zero, so a default value of this enum reads as a passed check.
	/// </summary>
	internal enum AntiXsrfCheckResult
	{
		PASSED = 0,
		COOKIE_NOT_SUPPLIED = 1,
		TOKEN_NOT_SUPPLIED = 2,
		COOKIE_TOKEN_MISMATCH = 3,
	}
	#endregion

	#region public enum Types
	/// <summary>
	/// The <see cref="Types"/> enum specifies the different types of items. 
	/// </summary>
	[Flags()]
	public enum Types : byte
	{
		/// <summary>
		/// Specifies that there is no type selected. 
		/// </summary>
        None = 0,
		/// <summary>
		/// The values are powers of two so item types can be combined, such as View | Form = 12.
		/// The byte base type limits them to eight distinct flags.
		/// </summary>
		Category = 1,
		SmartObject = 2,
	    View = 4,
		Form = 8,
		    Workflow = 16,
		SystemObject = 32,
		StyleProfile = 64
	}
	#endregion

	#region public enum DebuggingTypes
	public enum DebuggingTypes
	{
        /// <summary>
        /// The values start at 1, so a default zero value is not a named member.
        /// </summary>
        Debug = 1,
		Message = 2,
		Info = 3,
        Warning = 4,
        Error = 5,
	}
	#endregion

	#region internal enum BundlingStatus
	internal enum BundlingStatus
	{
		/// <summary>
		/// NotInitialized is zero and is the default state of an unset field.
		/// </summary>
		NotInitialized,
		BeingCreated,
		BeingReset,
		Created,
	}
	#endregion

}
