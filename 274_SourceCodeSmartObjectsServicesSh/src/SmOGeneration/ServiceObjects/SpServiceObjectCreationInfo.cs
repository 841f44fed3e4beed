using System;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution.Execute;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <inheritdoc />
    /// <summary>
    /// Service Object Creation Info
    /// This object holds all the information required to create a service object
    /// </summary>
    public class SpServiceObjectCreationInfo : ISpServiceObjectCreationInfo
    {
        /// <inheritdoc />
        /// <summary>
        /// The service instance creation info
        /// </summary>
        public ISpServiceInstanceCreationInfo SpServiceInstanceCreationInfo { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The service instance 
        /// </summary>
        public ISpServiceInstance SpServiceInstance { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The relationship Type
        /// </summary>
        public string RelationshipType { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The SharePoint List Id
        /// </summary>
        public string ListId { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The SharePoint List Title
        /// </summary>
        public string ListTitle { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The SharePoint List Entity Type Name
        /// </summary>
        public string EntityTypeName { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The site url of the SmartObject Service Instance
        /// </summary>
        public SiteUrlManager SiteUrlManager { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The SharePoint site Url
        /// </summary>
        public string SiteUrl { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The SharePoint List ServerRelativeUrl
        /// </summary>
        public string ServerRelativeUrl { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The service object Parent Web Url
        /// </summary>
        public string ParentWebUrl { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// The Content Type name displayed in Share Point
        /// </summary>
        public string ContentTypeName { get; }

        /// <inheritdoc />
        /// <summary>
        /// Is this list content type a default content type
        /// </summary>
        public string IsDefaultContentType { get; }
        
        /// <inheritdoc />
        /// <summary>
        /// AttachmentsEnabled
        /// </summary>
        public string AttachmentsEnabled { get; }

        /// <inheritdoc />
        /// <summary>
        /// The standard constructor. Will create the site url automatically
        /// </summary>
        /// <param name="spServiceInstanceCreationInfo">the service instance creation info </param>
        /// <param name="spServiceInstance">the service instance</param>
        /// <param name="relationshipType">The service object relationship type</param>
        /// <param name="listId">the SharePoint List Id </param>
        /// <param name="listTitle">the SharePoint List Title </param>
        /// <param name="entityTypeName">the SharePoint List Entity Type Name</param>
        /// <param name="siteUrlManager">the SmartObject Service Instance site url</param>
        /// <param name="serverRelativeUrl">the SharePoint List Server Relative Url</param>
        /// <param name="parentWebUrl">the SharePoint Parent Web url</param>
        /// <param name="contentTypeName">the SharePoint content type name</param>
        /// <param name="isDefaultContentType"> Is this list content type a default content type</param>
        /// <param name="attachmentsEnabled"> AttachmentsEnabled </param>
        public SpServiceObjectCreationInfo(ISpServiceInstanceCreationInfo spServiceInstanceCreationInfo, ISpServiceInstance spServiceInstance, string relationshipType, 
            string listId, string listTitle, string entityTypeName, SiteUrlManager siteUrlManager, string serverRelativeUrl,
            string parentWebUrl, string contentTypeName, string isDefaultContentType, string attachmentsEnabled)
        {
            // Plain assignments, except SiteUrl, which is derived and must come after
            // SiteUrlManager and ParentWebUrl are set.
            SpServiceInstanceCreationInfo = spServiceInstanceCreationInfo;
            SpServiceInstance = spServiceInstance;
            RelationshipType = relationshipType;
            ListId = listId;
            ListTitle = listTitle;
            EntityTypeName = entityTypeName;
            SiteUrlManager = siteUrlManager;
            ParentWebUrl = parentWebUrl;
            // GetSiteURL reads SiteUrlManager and ParentWebUrl, so both must be assigned before
            // this line; the trailing slash is trimmed so callers can append a path with a single
            // separator.
            SiteUrl = SiteUrl = GetSiteURL(SiteUrlManager, ParentWebUrl).TrimEnd('/');
            ServerRelativeUrl = serverRelativeUrl;
            ContentTypeName = contentTypeName;
            IsDefaultContentType = isDefaultContentType;
            AttachmentsEnabled = attachmentsEnabled;
        }

        /// <summary>
        /// Resolves the full address of the parent site from the instance site url and the parent
        /// web url, falling back to the instance site url alone when the two cannot be combined.
        /// </summary>
        private string GetSiteURL(SiteUrlManager siteUrlManager, string parentWebUrl)
        {
            // Both checks throw ArgumentNullException, so an empty parent web url fails
            // construction just as a null one does.
            if (siteUrlManager == null)
            {
                throw new ArgumentNullException( nameof(siteUrlManager) );
            }
            if (string.IsNullOrEmpty( parentWebUrl))
            {
                throw new ArgumentNullException(nameof(parentWebUrl));
            }
            var instanceSiteUrl = siteUrlManager.InstanceSiteUrl.TrimEnd('/');

            var combinedURL = ConfigHelper.CombineUrlWithRelativeUrl(instanceSiteUrl, parentWebUrl.Trim('/'), true, true);
            // If combining returns null or empty, the trimmed instance site url is kept as the
            // result.
            if (!string.IsNullOrEmpty(combinedURL))
            {
                instanceSiteUrl = combinedURL;
            }

            return instanceSiteUrl;
        }
    }
}
