using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// An item of a list as the web services hand it back, with the list it stands in.
    /// </summary>
    [Serializable]
    public class K2SPListItem
    {
        public int ID { get; set; }
        public Guid UniqueID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public K2SPList ParentList { get; set; }

        /// <summary>
        /// The records repository a routing entry sends its content to.
        /// </summary>
        public string CopySource { get; set; }

        public static K2SPListItem CreateObject(SPListItem item)
        {
            K2SPListItem result = new K2SPListItem();
            result.ID = item.ID;
            result.UniqueID = item.UniqueId;
            result.Title = item.Title;
            result.Name = item.Name;
            result.Url = item.Url;
            result.ParentList = K2SPList.CreateObject(item.ParentList, false, false, false);
            return result;
        }
    }
}
