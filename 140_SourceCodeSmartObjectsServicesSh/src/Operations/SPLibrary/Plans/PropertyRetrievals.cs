namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans
{
    using System;
    using System.Linq.Expressions;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Class containing the property retrievals of the library plans.
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets the library values the library methods return: the list values with the
        /// document template and versioning settings of a library.
        /// </summary>
        public static Expression<Func<List, object>>[] GetDefaultLibraryRetrievals()
        {
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.Description,
                l => l.BaseType,
                l => l.BaseTemplate,
                l => l.Created,
                l => l.Hidden,
                l => l.ItemCount,
                l => l.EnableFolderCreation,
                l => l.EnableVersioning,
                l => l.EnableMinorVersions,
                l => l.ForceCheckout,
                l => l.ContentTypesEnabled,
                l => l.HasUniqueRoleAssignments,
                l => l.DocumentTemplateUrl,
                l => l.ParentWebUrl,
                l => l.RootFolder.ServerRelativeUrl
            };
        }
    }
}
