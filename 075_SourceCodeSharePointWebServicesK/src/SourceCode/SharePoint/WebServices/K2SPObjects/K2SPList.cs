using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A list of a web as the web services hand it back; with collections, its items.
    /// </summary>
    [Serializable]
    public class K2SPList
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
        public K2SPListTemplateType BaseTemplate { get; set; }
        public string RootFolderUrl { get; set; }
        public int ItemCount { get; set; }
        public K2SPListItem[] Items { get; set; }

        public static K2SPList CreateObject(SPList list)
        {
            return CreateObject(list, false, false, false);
        }

        /// <summary>
        /// The item count is read only with includeLongOperations and the items only with
        /// includeCollections, as both walk the list.
        /// </summary>
        public static K2SPList CreateObject(SPList list, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            K2SPList result = new K2SPList();
            result.ID = list.ID;
            result.Title = list.Title;
            result.Description = list.Description;
            result.Hidden = list.Hidden;
            result.BaseTemplate = (K2SPListTemplateType)(int)list.BaseTemplate;
            result.RootFolderUrl = list.RootFolder.Url;
            if (includeLongOperations)
                result.ItemCount = list.ItemCount;
            if (includeCollections)
            {
                List<K2SPListItem> items = new List<K2SPListItem>();
                foreach (SPListItem item in list.Items)
                    items.Add(K2SPListItem.CreateObject(item));
                result.Items = items.ToArray();
            }
            return result;
        }
    }
}
