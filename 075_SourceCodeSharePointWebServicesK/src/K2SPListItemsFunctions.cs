using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.WebServices.K2SPObjects;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    /// <summary>
    /// Reads the items of a list.
    /// </summary>
    public static class K2SPListItemsFunctions
    {
        /// <summary>
        /// The item with the id in the named list, or null when the list holds none. Only the item
        /// itself is read, whichever child objects are asked for.
        /// </summary>
        public static K2SPListItem GetListItemFromListNameListItemId(SPObject spObject, string listNameOrTitle, int listItemId, ChildObjectTypes childObjectTypes)
        {
            SPList list = Shared.GetList(spObject, listNameOrTitle);
            foreach (SPListItem item in list.Items)
            {
                if (item.ID == listItemId)
                    return K2SPListItem.CreateObject(item);
            }
            return null;
        }

        /// <summary>
        /// The first item with the name (a document's file name, else the title) in the named list,
        /// or null when the list holds none.
        /// </summary>
        public static K2SPListItem GetListItemFromListNameListItemName(SPObject spObject, string listNameOrTitle, string listItemName, ChildObjectTypes childObjectTypes)
        {
            SPList list = Shared.GetList(spObject, listNameOrTitle);
            foreach (SPListItem item in list.Items)
            {
                if (string.Equals(item.Name, listItemName, StringComparison.OrdinalIgnoreCase))
                    return K2SPListItem.CreateObject(item);
            }
            return null;
        }

        /// <summary>
        /// The items of the list that match the CAML query (its Where clause; a ViewFields part
        /// beside it is left to the view).
        /// </summary>
        public static List<K2SPListItem> GetListItems(SPObject spObject, SPList list, string camlQuery)
        {
            string where = camlQuery;
            int viewFields = where.IndexOf("<ViewFields>", StringComparison.Ordinal);
            if (viewFields >= 0)
                where = where.Substring(0, viewFields);
            SPQuery query = new SPQuery();
            query.Query = where;
            List<K2SPListItem> result = new List<K2SPListItem>();
            foreach (SPListItem item in list.GetItems(query))
                result.Add(K2SPListItem.CreateObject(item));
            return result;
        }

        /// <summary>
        /// Adds an item to the list with the fields' values, by their internal names, and gives its
        /// id.
        /// </summary>
        public static int CreateListItem(SPObject spObject, Guid listId, K2SPField[] fields)
        {
            SPListItem item = spObject.SPWeb.Lists[listId].AddItem();
            foreach (K2SPField field in fields)
                item[field.InternalName] = field.Value;
            item.Update();
            return item.ID;
        }
    }
}
