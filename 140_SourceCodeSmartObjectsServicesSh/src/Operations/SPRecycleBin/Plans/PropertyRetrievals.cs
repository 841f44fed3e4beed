/*
 * Supplies the default set of RecycleBinItem fields to load as seven property selectors: Author,
 * DeletedBy, DeletedDate, Id, ItemType, LeafName and Title. Each call returns a new array.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    public static class PropertyRetrievals
    {
        public static Expression<Func<RecycleBinItem, object>>[] GetDefaultRecycleBinRetrievals()
        {
            return new Expression<Func<RecycleBinItem, object>>[]
            {
                rbi => rbi.Author,
                rbi => rbi.DeletedBy,
                rbi => rbi.DeletedDate,
                rbi => rbi.Id,
                rbi => rbi.ItemType,
                rbi => rbi.LeafName,
                rbi => rbi.Title
            };
        }
    }
}
