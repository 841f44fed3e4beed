/*
 * Declares named integer constants for form, view, process, object and style profile fields,
 * numbered implicitly from 0 in declaration order.
 */
namespace SourceCode.Forms.Management.Filters
{
	public enum GroupProperty
	{
		/// <summary>
		/// FormGuid is 0 and each later member is one more, so inserting, removing or reordering a
		/// member changes the number of every member after it.
		/// </summary>
		FormGuid,
		FormIsSystem,
		FormIsInternal,
		FormIsAnonymous,
		FormIsApplication,
		FormIsOffline,
		FormIsGenerated,
		FormIsUserModified,
		FormFlags,
		FormType,
		FormName,
		FormDisplayName,
		FormDescription,
		FormCategoryPath,
		FormVersion,
		FormCreatedBy,
		FormCreatedDate,
		FormModifiedBy,
		FormModifiedDate,
		FormIsCheckedOut,
		FormCheckedOutBy,
		ViewGuid,
		ViewIsSystem,
		ViewIsInternal,
		ViewIsAnonymous,
		ViewAllowStandalone,
		ViewIsOffline,
		ViewIsGenerated,
		ViewIsUserModified,
		ViewFlags,
		ViewType,
		ViewName,
		ViewDisplayName,
		ViewDescription,
		ViewCategoryPath,
		ViewVersion,
		ViewCreatedBy,
		ViewCreatedDate,
		ViewModifiedBy,
		ViewModifiedDate,
		ViewIsCheckedOut,
		ViewCheckedOutBy,
		/// <summary>
		/// The process and object members sit between the view and style profile groups.
		/// </summary>
		ProcessName,
		ProcessMethod,
		ObjectGuid,
		StyleProfileGuid,
		StyleProfileIsSystem,
		StyleProfileIsInternal,
		StyleProfileFlags,
		StyleProfileVersion,
		StyleProfileName,
		StyleProfileDescription,
		StyleProfileCreatedBy,
		StyleProfileCreatedDate,
		StyleProfileModifiedBy,
		StyleProfileModifiedDate,
		StyleProfileIsCheckedOut,
		StyleProfileCheckedOutBy,
	}
}
