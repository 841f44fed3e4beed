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
    
        /// <summary>
        /// Gets the list retrievals for copying a list item: the minimal set with the fields a
        /// copy writes to and the list's web.
        /// </summary>
        public static Expression<Func<List, object>>[] GetListRetrievalsForCopyListItem()
        {
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.Fields,
                l => l.BaseType,
                l => l.ParentWebUrl,
                l => l.RootFolder.ServerRelativeUrl
            };
        }
    

        /// <summary>
        /// Gets the list values the list methods return.
        /// </summary>
        public static Expression<Func<List, object>>[] GetDefaultListRetrievals()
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
                l => l.EnableAttachments,
                l => l.EnableFolderCreation,
                l => l.EnableVersioning,
                l => l.ContentTypesEnabled,
                l => l.HasUniqueRoleAssignments,
                l => l.ParentWebUrl,
                l => l.RootFolder.ServerRelativeUrl
            };
        }

        /// <summary>
        /// Gets the list values read before its fields are listed.
        /// </summary>
        public static Expression<Func<List, object>>[] GetListFieldRetrievals()
        {
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.BaseType,
                l => l.Fields,
                l => l.RootFolder.ServerRelativeUrl
            };
        }
    

        /// <summary>
        /// Gets the list values its content types are read with.
        /// </summary>
        public static Expression<Func<List, object>>[] GetContentTypeListRetrievals()
        {
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.BaseType,
                l => l.ContentTypes,
                l => l.RootFolder.ContentTypeOrder
            };
        }
    }
}
