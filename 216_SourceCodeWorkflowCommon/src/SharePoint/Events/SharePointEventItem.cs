using System.Net;
using System.Xml;

namespace SourceCode.Workflow.Common.SharePoint.Events
{
    /// <summary>
    /// One SharePoint events item as the events deployment task reads it: the site, list or
    /// content type, the events chosen and the workflow's folio and metadata, from the SPEventItem
    /// fragment the designer writes.
    /// </summary>
    public class SharePointEventItem
    {
        public string EventSourceType { get; set; }

        public string SiteURL { get; set; }

        public string List { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// The events chosen, comma separated (for example "ItemAdded,ItemUpdated").
        /// </summary>
        public string SelectedEvents { get; set; }

        public string Folio { get; set; }

        public string MetaData { get; set; }

        /// <summary>
        /// The credentials the site is called with; set by the deployment task.
        /// </summary>
        public CredentialCache CredCache { get; set; }

        /// <summary>
        /// Reads an SPEventItem fragment; a missing element leaves its value empty.
        /// </summary>
        public static SharePointEventItem CreateObject(string xml)
        {
            XmlDocument oXmlDoc = XmlHelper.CreateXmlDocument(xml, false, null);
            SharePointEventItem item = new SharePointEventItem();
            item.EventSourceType = GetText(oXmlDoc, "SPEventItem/EventSourceType");
            item.SiteURL = GetText(oXmlDoc, "SPEventItem/SiteURL");
            item.List = GetText(oXmlDoc, "SPEventItem/List");
            item.ContentType = GetText(oXmlDoc, "SPEventItem/ContentType");
            item.SelectedEvents = GetText(oXmlDoc, "SPEventItem/Events");
            item.Folio = GetText(oXmlDoc, "SPEventItem/Folio");
            item.MetaData = GetText(oXmlDoc, "SPEventItem/MetaData");
            return item;
        }

        private static string GetText(XmlDocument xmlDoc, string path)
        {
            XmlNode node = xmlDoc.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText;
        }
    }
}
