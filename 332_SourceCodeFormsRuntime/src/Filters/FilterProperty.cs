namespace SourceCode.Forms.Runtime.Filters
{
	/// <remarks />
	public enum FilterProperty
	{
		/// <remarks />
		FormGuid,
		/// <remarks />
		FormIsSystem,
		/// <remarks />
		FormIsInternal,
		/// <remarks />
		FormIsAnonymous,
		/// <remarks />
		FormIsApplication,
		/// <remarks />
		FormIsOffline,
		/// <remarks />
		FormIsGenerated,
		/// <remarks />
		FormIsUserModified,
		/// <remarks />
		FormFlags,
		/// <remarks />
		FormType,
		/// <remarks />
		FormName,
		/// <remarks />
		FormDisplayName,
		/// <remarks />
		FormDescription,
		/// <remarks />
		FormCategoryPath,
		/// <remarks />
		FormVersion,
		/// <remarks />
		FormCreatedBy,
		/// <remarks />
		FormCreatedDate,
		/// <remarks />
		FormModifiedBy,
		/// <remarks />
		FormModifiedDate,
		/// <remarks />
		FormIsCheckedOut,
		/// <remarks />
		FormCheckedOutBy,
		/// <remarks />
		ViewGuid,
		/// <remarks />
		ViewIsSystem,
		/// <remarks />
		ViewIsInternal,
		/// <remarks />
		ViewIsAnonymous,
		/// <remarks />
		ViewAllowStandalone,
		/// <remarks />
		ViewIsOffline,
		/// <remarks />
		ViewIsGenerated,
		/// <remarks />
		ViewIsUserModified,
		/// <remarks />
		ViewFlags,
		/// <remarks />
		ViewType,
		/// <remarks />
		ViewName,
		/// <remarks />
		ViewDisplayName,
		/// <remarks />
		ViewDescription,
		/// <remarks />
		ViewCategoryPath,
		/// <remarks />
		ViewVersion,
		/// <remarks />
		ViewCreatedBy,
		/// <remarks />
		ViewCreatedDate,
		/// <remarks />
		ViewModifiedBy,
		/// <remarks />
		ViewModifiedDate,
		/// <remarks />
		ViewIsCheckedOut,
		/// <remarks />
		ViewCheckedOutBy,
		/// <remarks />
		ProcessName,
		/// <remarks />
		ProcessMethod,
		/// <remarks />
		ObjectGuid,
		/// <remarks />
		StyleProfileGuid,
		/// <remarks />
		StyleProfileIsSystem,
		/// <remarks />
		StyleProfileIsInternal,
		/// <remarks />
		StyleProfileFlags,
		/// <remarks />
		StyleProfileName,
		/// <remarks />
		StyleProfileDisplayName,
		/// <remarks />
		StyleProfileDescription,
		/// <remarks />
		StyleProfileCategoryPath,
		/// <remarks />
		StyleProfileVersion,
		/// <remarks />
		StyleProfileCreatedBy,
		/// <remarks />
		StyleProfileCreatedDate,
		/// <remarks />
		StyleProfileModifiedBy,
		/// <remarks />
		StyleProfileModifiedDate,
		/// <remarks />
		StyleProfileIsCheckedOut,
		/// <remarks />
		StyleProfileCheckedOutBy,
	}
}
