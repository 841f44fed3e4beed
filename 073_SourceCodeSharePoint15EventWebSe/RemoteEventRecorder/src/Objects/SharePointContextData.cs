/*
 * Carries an event's SharePoint context and turns it into compact XML and back. ToString builds
 * the XML through ToXElement, which writes each member as a child element and hands the item
 * values and the fields to their own converters. LoadFromXmlString parses that text and reads the
 * same elements back by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// The SharePoint side of an event: the site, list and item it came from, the user, the item's
    /// values and the fields handed to the process it starts.
    /// </summary>
    public class SharePointContextData
    {
        public SharePointContextData(string siteUrl, Guid listId)
        {
            SiteUrl = siteUrl;
            ListId = listId;
        }

        /// <summary>
        /// Sets the site and list through the two-argument constructor first, then the event id and
        /// the item values.
        /// </summary>
        public SharePointContextData(string siteUrl, Guid listId, int remoteEventId, SharePointPropertyData sharePointPropertyData)
            : this(siteUrl, listId)
        {
            RemoteEventId = remoteEventId;
            SharePointPropertyData = sharePointPropertyData;
        }

        public string SiteUrl { get; set; }

        public Guid ListId { get; set; }

        public string ListTitle { get; set; }

        public int ListItemId { get; set; }

        public int RemoteEventId { get; set; }

        public string UserLogin { get; set; }

        public Guid EventLogLinkId { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can fill its dictionaries at once.
        /// </summary>
        public SharePointPropertyData SharePointPropertyData { get; set; } = new SharePointPropertyData();

        /// <summary>
        /// Get-only, so loading fills the existing list instead of replacing it.
        /// </summary>
        public List<ProcessField> Fields { get; } = new List<ProcessField>();

        internal XElement ToXElement()
        {
            // Null strings and a null property object are written as empty, so a later load yields
            // empty strings and empty dictionaries for them, never null.
            return new XElement("SharePointContextData",
                new XElement("SiteUrl", SiteUrl ?? string.Empty),
                new XElement("ListId", ListId),
                new XElement("ListTitle", ListTitle ?? string.Empty),
                new XElement("ListItemId", ListItemId),
                new XElement("RemoteEventId", RemoteEventId),
                new XElement("UserLogin", UserLogin ?? string.Empty),
                new XElement("EventLogLinkId", EventLogLinkId),
                (SharePointPropertyData ?? new SharePointPropertyData()).ToXElement(),
                new XElement("Fields", Fields.Select(f => f.ToXElement())));
        }

        /// <summary>
        /// Reads the context back from the XML that <see cref="ToString"/> writes.
        /// </summary>
        public static SharePointContextData LoadFromXmlString(string xml)
        {
            var element = XElement.Parse(xml);
            // The Guid and int casts throw if their element is missing, while the string casts
            // give null.
            var data = new SharePointContextData((string)element.Element("SiteUrl"), (Guid)element.Element("ListId"))
            {
                ListTitle = (string)element.Element("ListTitle"),
                ListItemId = (int)element.Element("ListItemId"),
                RemoteEventId = (int)element.Element("RemoteEventId"),
                UserLogin = (string)element.Element("UserLogin"),
                EventLogLinkId = (Guid)element.Element("EventLogLinkId"),
                SharePointPropertyData = SharePointPropertyData.FromXElement(element.Element("SharePointPropertyData"))
            };
            // A missing Fields element makes this throw; an empty one adds nothing.
            data.Fields.AddRange(element.Element("Fields").Elements("Field").Select(ProcessField.FromXElement));
            return data;
        }

        public override string ToString()
        {
            // Written without indentation or line breaks.
            return ToXElement().ToString(SaveOptions.DisableFormatting);
        }
    }
}
