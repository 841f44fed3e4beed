/*
 * Builds the before/after property data that travels with a SharePoint item event into the queued
 * process context. It also holds a helper that can store each URL's last path segment under the
 * LinkFilename key.
 */
using System;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;

namespace SourceCode.SharePoint15.Event.WebService
{
    public class ConditionalStartRuleManager
    {
        const string LinkFilename = "LinkFilename";

        public SharePointPropertyData CollectSharePointPropertyData(RemoteEventProperties properties)
        {
            var sharePointPropertyData = new SharePointPropertyData()
            {
                AfterProperties = properties.ItemEventProperties.AfterProperties,
                BeforeProperties = properties.ItemEventProperties.BeforeProperties,
            };

            return sharePointPropertyData;
        }

        /// <summary>
        /// Puts the after URL's last segment into AfterProperties and the before URL's last segment
        /// into BeforeProperties; a null or blank URL is stored unchanged.
        /// </summary>
        private void ModifyBeforeAfterPropertiesForDocumentLibraries(SharePointPropertyData sharePointPropertyData, RemoteEventProperties properties)
        {
            sharePointPropertyData.AfterProperties.Add(LinkFilename, this.GetLinkFilename(properties.ItemEventProperties.AfterUrl));
            sharePointPropertyData.BeforeProperties.Add(LinkFilename, this.GetLinkFilename(properties.ItemEventProperties.BeforeUrl));
        }

        private string GetLinkFilename(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            // Resolving against a fixed absolute base lets relative and absolute URLs both yield
            // Segments. For example, "/sites/a/Docs/report.docx" gives "report.docx", while
            // "/sites/a/" gives "a/" with its trailing slash.
            var uri = new Uri(new Uri("https://temp"), url);
            var segments = uri.Segments;
            var lastSegement = segments[segments.Length - 1];
            return lastSegement;
        } 
    }
}
