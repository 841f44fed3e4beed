/*
 * Supplies the property paths that list item plans load, as arrays of retrieval expressions in the
 * form ClientContext.Load accepts. Each call builds a new array, so a caller's changes stay local.
 */
using System;
using System.Linq.Expressions;

using Microsoft.SharePoint.Client;


namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Covers the item's id, content type, permissions and file, plus parent list values
        /// reached through ParentList and its RootFolder. Nested paths such as ContentType.Id sit
        /// alongside their parents.
        /// </summary>
        public static Expression<Func<ListItem, object>>[] GetMinimalListItemRetrievals()
        {
            return new Expression<Func<ListItem, object>>[]
            {
                item => item.Id, 
                item => item.ContentType, 
                item => item.EffectiveBasePermissions, 
                item => item.File, 
                item => item.ParentList.BaseType, 
                item => item.ParentList.RootFolder.Name, 
                item => item.ContentType.Id, 
                item => item.ParentList.RootFolder.ServerRelativeUrl, 
                item => item.ParentList.Id, 
                item => item.File.ListItemAllFields
            };
        }
    
        /// <summary>
        /// The list retrievals that list item plans load their list with.
        /// </summary>
        public static Expression<Func<List, object>>[] GetMinimalListRetrievals()
        {
            // This reuses the list plans' own set, so list and list item plans load the same list
            // properties.
            return SPList.Plans.PropertyRetrievals.GetMinimalListRetrievals();
        }

        /// <summary>
        /// The item values a copy reads from its source item: its fields, content type and kind.
        /// </summary>
        public static Expression<Func<ListItem, object>>[] GetListItemRetrievalsForCopy()
        {
            return new Expression<Func<ListItem, object>>[]
            {
                item => item.Id,
                item => item.FieldValuesAsText,
                item => item.ContentType.Id,
                item => item.FileSystemObjectType
            };
        }
    }
}
