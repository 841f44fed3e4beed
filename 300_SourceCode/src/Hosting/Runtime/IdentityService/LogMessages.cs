namespace SourceCode.Hosting.Runtime.IdentityService
{
	/// <summary>
	/// Numeric codes written to the log. Changing a value breaks filters keyed on that code.
	/// </summary>
	public enum LogMessages : int
	{
		/// <summary>
		/// [category.debug] Provider is busy resolving membership. Requeuing {0} identity(ies).
		/// </summary>
		dProviderBusyResolvingMembership = 64001,
		/// <summary>
		/// Provider is busy resolving containers. Requeuing {0} identity(ies).
		/// </summary>
		dProviderBusyResolvingContainers = 64002,
		/// <summary>
		/// Resolving membership completed, processed {0} identities
		/// </summary>
		dCacheResolvingMembershipCompleted = 64003,
		/// <summary>
		/// Role provider: resolving containers completed, processed {0} identities
		/// </summary>
		dCacheRoleProviderResolvingContainersCompleted = 64004,
		/// <summary>
		/// Failed to resolve identity {0}.
		/// </summary>
		eResolvingException = 64005,
		/// <summary>
		/// Identity service initialized.
		/// </summary>
		iIdentityInitialized = 64006,
		/// <summary>
		/// Codes without a summary have no message text documented here.
		/// </summary>
		eIdentityServiceError = 64007,
		/// <summary>
		/// Returned {0} users and {1} groups using query {2}.
		/// </summary>
		dProviderQueryCompleted = 64008,
		/// <summary>
		/// Group provider: resolving containers completed, processed {0} identities
		/// </summary>
		dCacheGroupProviderResolvingContainersCompleted = 64009,
		/// <summary>
		/// This shares 64009 with dCacheGroupProviderResolvingContainersCompleted. Enum parsing and
		/// ToString cannot tell the two apart.
		/// </summary>
		eProviderFindFailed = 64009,
		/// <summary>
		/// Identity {0} not found in the directory store.
		/// </summary>
		eIdentityNotFound = 64010,
		/// <summary>
		/// Member names are used exactly as spelled, so renaming one breaks callers.
		/// </summary>
		eUserContainerResolvingExpception = 64011,
		eGroupGroupProviderContainersResolvingException = 64012,
		eGroupGroupProviderMembersResolvingException = 64013,
		/// <summary>
		/// Identity service threads initialized.
		/// </summary>
		iIdentityServiceThreadsInitialized = 64014
	}
}
