/*
 * Holds where a list's site lives and what the list was earlier bound to, and carries that state
 * through .NET serialization. The public constructor derives site, root and base URLs from a site
 * URL through a SiteUrlManager. It then finds the primary list type in the session model to
 * recover the earlier list name and root web URL. GetObjectData and the protected constructor
 * write and read the same ten keys, so renaming a key in one needs the same change in the other.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    [Serializable]
    public class LoadStateData : ISerializable
    {
        /// <summary>
        /// Deserialization constructor: each key must match what GetObjectData writes, including
        /// "SiteURL", whose casing differs from the property name.
        /// </summary>
        protected LoadStateData(SerializationInfo info, StreamingContext context)
        {
            SiteUrl = (string)info.GetValue("SiteURL", typeof(string));
            ListName = (string)info.GetValue("ListName", typeof(string));
            ListID = (string)info.GetValue("ListID", typeof(string));
            SiteName = (string)info.GetValue("SiteName", typeof(string));

            RootSiteUrl = (string)info.GetValue("RootSiteUrl", typeof(string));
            OldRootWebUrl = (string)info.GetValue("OldRootWebUrl", typeof(string));
            OldListName = (string)info.GetValue("OldListName", typeof(string));
            PrimaryList = (ComplexType)info.GetValue("PrimaryList", typeof(ComplexType));
            BaseUrl = (string)info.GetValue("BaseUrl", typeof(string));
            OldSiteName = (string)info.GetValue("OldSiteName", typeof(string));
        }

        public LoadStateData(string siteUrl, string siteName, string listName, string listId, Session session)
        {
            // The caller's siteName is kept here because the parameter is overwritten just below
            // with the lowercased URL path.
            OldSiteName = siteName;
            // Compute the relative name to be stored
            siteName = new Uri(siteUrl.ToLowerInvariant()).AbsolutePath;
            SiteUrl = siteUrl;
            ListName = listName;
            ListID = listId;

            SiteName = siteName;
            var oSiteUrlManager = new Execute.SiteUrlManager(siteUrl.ToLowerInvariant());
            var nCurrentUri = new Uri(siteUrl);

            RootSiteUrl = oSiteUrlManager.InstanceSiteUrl.ToLowerInvariant();
            BaseUrl = nCurrentUri.Scheme + "://" + nCurrentUri.Authority;

            // For subsite URLs, SiteName becomes the manager's lowercased subsite-relative URL.
            // The SiteUrl set here is replaced by the constructor argument near the end, so only
            // the SiteName change lasts.
            if (oSiteUrlManager.IsSubSiteUrl)
            {
                SiteUrl = oSiteUrlManager.OriginalSiteUrl.ToLowerInvariant();
                SiteName = oSiteUrlManager.SubSiteRelativeUrl.ToLowerInvariant();
            }
            // Decoding turns escapes into characters, so "/sites/my%20team" is stored as
            // "/sites/my team".
            SiteName = HttpUtility.UrlDecode(SiteName);

            var primaryListComplexType = GetPrimaryList(session.Model);
            var oldListName = string.Empty;
            if (primaryListComplexType != null)
            {
                var namespaceChanges = primaryListComplexType.GetChanges();
                // When there are pending changes, the old name comes from the first namespace
                // change whose new value equals the current namespace. If changes exist but none
                // match, oldListName stays empty. Without changes, the current namespace's object
                // name is used.
                if (namespaceChanges.Count > 0)
                {
                    foreach (
                        var namespaceInstruction in
                            namespaceChanges.OfType<PropertyChangeInstruction>().Where(
                                x =>
                                    x.Property.Name.Equals("Namespace", StringComparison.OrdinalIgnoreCase) &&
                                    x.NewValue is string &&
                                    x.NewValue.ToString().Equals(primaryListComplexType.Namespace,
                                        StringComparison.OrdinalIgnoreCase)))
                    {
                        oldListName = FormalNamespace.Parse(namespaceInstruction.OldValue.ToString()).ObjectName;
                        break;
                    }
                }
                else
                {
                    oldListName = FormalNamespace.Parse(primaryListComplexType.Namespace).ObjectName;
                }
                var model = session.Model;
                // The ListSetting object in the primary list's namespace supplies the earlier root
                // web URL. If it is absent, OldRootWebUrl stays null.
                var siteSettingSmartObject =
                    model.GetModelItemsByName<ComplexType>("ListSetting",
                        primaryListComplexType.Namespace.ToString()).FirstOrDefault();
                if (siteSettingSmartObject != null)
                {
                    var siteUrlProperty = siteSettingSmartObject.GetMember<Property>("ListSiteRootwebUrl");
                    OldRootWebUrl = siteUrlProperty.GetValue();
                }
            }
            SiteUrl = siteUrl;
            OldListName = oldListName;
            PrimaryList = primaryListComplexType;
        }

        public string SiteUrl { get; private set; }
        public string ListName { get; private set; }
        public string ListID { get; private set; }
        public string SiteName { get; private set; }
        public string OldSiteName { get; private set; }
        public string RootSiteUrl { get; private set; }
        public string OldRootWebUrl { get; private set; }
        public string OldListName { get; private set; }
        public ComplexType PrimaryList { get; private set; }
        /// <summary>
        /// The model property "IsPrimaryList" holds the namespace searched for the ListSetting
        /// item. Null is returned when that property is missing or no item matches.
        /// </summary>
        private ComplexType GetPrimaryList(IModel model)
        {
            var primaryList = String.Empty;
            if (model.ModelProperties.TryGetvalue("IsPrimaryList", out primaryList))
            {
                return model.GetModelItemsByName<ComplexType>("ListSetting", primaryList).FirstOrDefault();
            }
            return null;
        }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Null properties, such as PrimaryList when no primary list was found, are written as null
        /// values under their keys.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SiteURL", SiteUrl);
            info.AddValue("ListName", ListName);
            info.AddValue("ListID", ListID);
            info.AddValue("SiteName", SiteName);

            info.AddValue("RootSiteUrl", RootSiteUrl);
            info.AddValue("OldRootWebUrl", OldRootWebUrl);
            info.AddValue("OldListName", OldListName);
            info.AddValue("PrimaryList", PrimaryList);
            info.AddValue("BaseUrl", BaseUrl);
            info.AddValue("OldSiteName", OldSiteName);
        }
    }
}
