using System;
using System.ComponentModel;

namespace SourceCode.Forms.Management.Filters
{
    #region Filters

    #region FilterProperty

    /// <summary>
    /// Specifies valid conditions which can be filtered.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public enum FilterProperty
    {
        /// <summary>
        /// The <see cref="Form.Guid"/> property.
        /// </summary>
        FormGuid,

        /// <summary>
        /// The <see cref="Form.IsSystem"/> property.
        /// </summary>
        FormIsSystem,

        /// <summary>
        /// The <see cref="Form.IsInternal"/> property.
        /// </summary>
        FormIsInternal,

        /// <summary>
        /// The <see cref="Form.IsAnonymous"/> property.
        /// </summary>
        FormIsAnonymous,

        /// <summary>
        /// The <see cref="Form.IsApplication"/> property.
        /// </summary>
        FormIsApplication,

        /// <summary>
        /// The <see cref="Form.IsOffline"/> property.
        /// </summary>
        FormIsOffline,

        /// <summary>
        /// The <see cref="Form.IsGenerated"/> property.
        /// </summary>
        FormIsGenerated,

        /// <summary>
        /// The <see cref="Form.IsUserModified"/> property.
        /// </summary>
        FormIsUserModified,

        /// <summary>
        /// The <see cref="Form.Flags"/> property.
        /// </summary>
        FormFlags,

        /// <summary>
        /// The <see cref="Form.Type"/> property.
        /// </summary>
        FormType,

        /// <summary>
        /// The <see cref="Form.Name"/> property.
        /// </summary>
        FormName,

        /// <summary>
        /// The <see cref="Form.DisplayName"/> property.
        /// </summary>
        FormDisplayName,

        /// <summary>
        /// The <see cref="Form.Description"/> property.
        /// </summary>
        FormDescription,

        /// <summary>
        /// The <see cref="Form.CategoryPath"/> property.
        /// </summary>
        FormCategoryPath,

        /// <summary>
        /// The <see cref="Form.Version"/> property.
        /// </summary>
        FormVersion,

        /// <summary>
        /// The <see cref="Form.CreatedBy"/> property.
        /// </summary>
        FormCreatedBy,

        /// <summary>
        /// The <see cref="Form.CreatedDate"/> property.
        /// </summary>
        FormCreatedDate,

        /// <summary>
        /// The <see cref="Form.ModifiedBy"/> property.
        /// </summary>
        FormModifiedBy,

        /// <summary>
        /// The <see cref="Form.ModifiedDate"/> property.
        /// </summary>
        FormModifiedDate,

        /// <summary>
        /// The <see cref="Form.IsCheckedOut"/> property.
        /// </summary>
        FormIsCheckedOut,

        /// <summary>
        /// The <see cref="Form.CheckedOutBy"/> property.
        /// </summary>
        FormCheckedOutBy,

        /// <summary>
        /// The <see cref="View.Guid"/> property.
        /// </summary>
        ViewGuid,

        /// <summary>
        /// The <see cref="View.IsSystem"/> property.
        /// </summary>
        ViewIsSystem,

        /// <summary>
        /// The <see cref="View.IsInternal"/> property.
        /// </summary>
        ViewIsInternal,

        /// <summary>
        /// The <see cref="View.IsAnonymous"/> property.
        /// </summary>
        ViewIsAnonymous,

        /// <summary>
        /// The <see cref="View.AllowStandalone"/> property.
        /// </summary>
        ViewAllowStandalone,

        /// <summary>
        /// The <see cref="View.IsOffline"/> property.
        /// </summary>
        ViewIsOffline,

        /// <summary>
        /// The <see cref="View.IsGenerated"/> property.
        /// </summary>
        ViewIsGenerated,

        /// <summary>
        /// The <see cref="View.IsUserModified"/> property.
        /// </summary>
        ViewIsUserModified,

        /// <summary>
        /// The <see cref="View.Flags"/> property.
        /// </summary>
        ViewFlags,

        /// <summary>
        /// The <see cref="View.Type"/> property.
        /// </summary>
        ViewType,

        /// <summary>
        /// The <see cref="View.Name"/> property.
        /// </summary>
        ViewName,

        /// <summary>
        /// The <see cref="View.DisplayName"/> property.
        /// </summary>
        ViewDisplayName,

        /// <summary>
        /// The <see cref="View.Description"/> property.
        /// </summary>
        ViewDescription,

        /// <summary>
        /// The <see cref="View.CategoryPath"/> property.
        /// </summary>
        ViewCategoryPath,

        /// <summary>
        /// The <see cref="View.Version"/> property.
        /// </summary>
        ViewVersion,

        /// <summary>
        /// The <see cref="View.CreatedBy"/> property.
        /// </summary>
        ViewCreatedBy,

        /// <summary>
        /// The <see cref="View.CreatedDate"/> property.
        /// </summary>
        ViewCreatedDate,

        /// <summary>
        /// The <see cref="View.ModifiedBy"/> property.
        /// </summary>
        ViewModifiedBy,

        /// <summary>
        /// The <see cref="View.ModifiedDate"/> property.
        /// </summary>
        ViewModifiedDate,

        /// <summary>
        /// The <see cref="View.IsCheckedOut"/> property.
        /// </summary>
        ViewIsCheckedOut,

        /// <summary>
        /// The <see cref="View.CheckedOutBy"/> property.
        /// </summary>
        ViewCheckedOutBy,

        /// <summary>
        /// The <see cref="FormDefinition.ProcessName"/> property.
        /// </summary>
        ProcessName,

        /// <summary>
        /// The <see cref="FormDefinition.ProcessMethod"/> property.
        /// </summary>
        ProcessMethod,

        /// <summary>
        /// The <see cref="StyleProfile.Guid"/> property.
        /// </summary>
        ObjectGuid,

        /// <summary>
        /// The <see cref="StyleProfile.Guid"/> property.
        /// </summary>
        StyleProfileGuid,

        /// <summary>
        /// The <see cref="StyleProfile.IsSystem"/> property.
        /// </summary>
        StyleProfileIsSystem,

        /// <summary>
        /// The <see cref="StyleProfile.IsInternal"/> property.
        /// </summary>
        StyleProfileIsInternal,

        /// <summary>
        /// The <see cref="StyleProfile.Flags"/> property.
        /// </summary>
        StyleProfileFlags,

        /// <summary>
        /// The <see cref="StyleProfile.Name"/> property.
        /// </summary>
        StyleProfileName,

        /// <summary>
        /// The <see cref="StyleProfile.DisplayName"/> property.
        /// </summary>
        StyleProfileDisplayName,

        /// <summary>
        /// The <see cref="StyleProfile.Description"/> property.
        /// </summary>
        StyleProfileDescription,

        /// <summary>
        /// The <see cref="StyleProfile.CategoryPath"/> property.
        /// </summary>
        StyleProfileCategoryPath,

        /// <summary>
        /// The <see cref="StyleProfile.Version"/> property.
        /// </summary>
        StyleProfileVersion,

        /// <summary>
        /// The <see cref="StyleProfile.CreatedBy"/> property.
        /// </summary>
        StyleProfileCreatedBy,

        /// <summary>
        /// The <see cref="StyleProfile.CreatedDate"/> property.
        /// </summary>
        StyleProfileCreatedDate,

        /// <summary>
        /// The <see cref="StyleProfile.ModifiedBy"/> property.
        /// </summary>
        StyleProfileModifiedBy,

        /// <summary>
        /// The <see cref="StyleProfile.ModifiedDate"/> property.
        /// </summary>
        StyleProfileModifiedDate,

        /// <summary>
        /// The <see cref="StyleProfile.IsCheckedOut"/> property.
        /// </summary>
        StyleProfileIsCheckedOut,

        /// <summary>
        /// The <see cref="StyleProfile.CheckedOutBy"/> property.
        /// </summary>
        StyleProfileCheckedOutBy,
        // The names the forms runtime service (part 251) gives, each with its own value.
        Name = 60,
        FriendlyName = 61,
        FormPrintableVersion = 62,
        ViewPrintableVersion = 63,
    }

    #endregion FilterProperty

    #endregion Filters
}
