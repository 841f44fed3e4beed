namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    using System;
    using System.Linq.Expressions;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Class containing methods and variables specific for list property retrievals.
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets the minimal list retrievals.
        /// </summary>
        /// <returns>Array of expressions that represent a minimal retrieval for a List</returns>
        public static Expression<Func<List, object>>[] GetMinimalListRetrievals()
        {
            // Each expression names one property for the client object model to load, and each
            // call returns a new array. RootFolder.ServerRelativeUrl also brings in the related
            // RootFolder object.
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.Fields,
                l => l.BaseType,
                l => l.RootFolder.ServerRelativeUrl
            };
        }

        /// <summary>
        /// Gets the minimal list retrievals for the lookup fields.
        /// </summary>
        /// <returns>Array of expressions that represent a minimal retrieval for a List</returns>
        public static Expression<Func<List, object>>[] GetLookupListRetrievals()
        {
            // Adds EntityTypeName, ParentWebUrl and EnableAttachments, and drops Fields, for lists
            // used as lookup targets.
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.BaseType,
                l => l.EntityTypeName,
                l => l.RootFolder.ServerRelativeUrl,
                l => l.ParentWebUrl,
                l => l.EnableAttachments
            };
        }

        /// <summary>
        /// Gets the minimal list retrievals for promoting and demoting
        /// </summary>
        /// <returns>Array of expressions that represent a minimal retrieval for a List</returns>
        public static Expression<Func<List, object>>[] GetPAndDListRetrievals()
        {
            // Loads BaseTemplate, content type settings and RootFolder.ContentTypeOrder along with
            // the folder name and URL.
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.BaseTemplate,
                l => l.EntityTypeName,
                l => l.ContentTypesEnabled,
                l => l.RootFolder.Name,
                l => l.RootFolder.ServerRelativeUrl,
                l => l.RootFolder.ContentTypeOrder
            };
        }
    }
}
