/*
 * Supplies lambda arrays that say which ListItem and File fields to load for a document. Each call
 * returns a new array, so a caller can change its copy without affecting other callers.
 */
using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public static class PropertyRetrievals
    {
        #region Public Methods and Operators

        /// <summary>
        /// Covers the item's content type and id, permissions, the server-relative URLs of the file
        /// and folder, and the parent list's id, base type and root folder.
        /// </summary>
        public static Expression<Func<ListItem, object>>[] GetMinimalListItemRetrievalsForDocument()
        {
            return new Expression<Func<ListItem, object>>[]
                {
                    item => item.Id,
                    item => item.ContentType,
                    item => item.EffectiveBasePermissions,
                    item => item.File,
                    item => item.File.ServerRelativeUrl,
                    item => item.Folder,
                    item => item.Folder.ServerRelativeUrl,
                    item => item.ParentList.BaseType,
                    item => item.ParentList.RootFolder.Name,
                    item => item.ContentType.Id,
                    item => item.ParentList.RootFolder.ServerRelativeUrl,
                    item => item.ParentList.Id
                };
        }

        /// <summary>
        /// Loads only the list item fields that belong to the file.
        /// </summary>
        public static Expression<Func<File, object>>[] GetMinimalFileRetrievals()
        {
            return new Expression<Func<File, object>>[]
                {
                @file => @file.ListItemAllFields
                };
        }

        #endregion
    }
}
