namespace SourceCode.Install.Package.Actions.Authorization.K2UserManagement
{
	/// <summary>
	/// Operation to perform on an application action mapping.
	/// </summary>
	public enum ApplicationActionMappingAction
	{
		/// <summary>
		/// Creates the mapping.
		/// </summary>
		Create = 0,
		/// <summary>
		/// Removes and creates the mapping again.
		/// </summary>
		Recreate = 1,
		/// <summary>
		/// Removes the mapping.
		/// </summary>
		Delete = 2,
	}

	/// <summary>
	/// Operation to perform on a Custom UM user.
	/// </summary>
	public enum CustomUmUserAction
	{
		/// <summary>
		/// Creates the user.
		/// </summary>
		Create = 0,
		/// <summary>
		/// Removes and creates the user again.
		/// </summary>
		Recreate = 1,
		/// <summary>
		/// Removes the user.
		/// </summary>
		Delete = 2,
	}

	/// <summary>
	/// Operation to perform on a server user.
	/// </summary>
	public enum ServerUserAction
	{
		/// <summary>
		/// Creates the server user.
		/// </summary>
		Create = 0,
		/// <summary>
		/// Removes and creates the server user again.
		/// </summary>
		Recreate = 1,
		/// <summary>
		/// Removes the server user.
		/// </summary>
		Delete = 2,
	}

	/// <summary>
	/// State of a user.
	/// </summary>
	public enum UserState
	{
		/// <summary>
		/// The user is disabled.
		/// </summary>
		Disable = 0,
		/// <summary>
		/// The user is enabled.
		/// </summary>
		Enable = 1,
	}
}
