using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <inheritdoc />
    /// <summary>
    /// A class used to create the SharePoint Content Type service object
    /// </summary>
    public class SpContentTypeServiceObject : SpServiceObject
    {
        /// <inheritdoc />
        /// <summary>
        /// The standard constructor.
        /// </summary>
        /// <param name="spServiceObjectCreationInfo">Parameter object </param>
        public SpContentTypeServiceObject( ISpServiceObjectCreationInfo spServiceObjectCreationInfo) : base(spServiceObjectCreationInfo)
        {
        }
    
        /// <inheritdoc />
        /// <summary>
        /// Generate the service object name
        /// </summary>
        public override void GenerateServiceObjectName()
        {
            // The content type name is appended with a space to both the relative url and the
            // entity type name, so two content types on one list get different names; for example
            // "/Lists/Tasks" with "Issue" becomes "/Lists/Tasks Issue".
            ServiceObjectName = ConfigHelper.GenerateServiceObjectSystemName(SpServiceObjectCreationInfo.SiteUrlManager.InstanceSiteUrl,
                SpServiceObjectCreationInfo.ListTitle, SpServiceObjectCreationInfo.ServerRelativeUrl + " " + SpServiceObjectCreationInfo.ContentTypeName,
                SpServiceObjectCreationInfo.EntityTypeName + " " + SpServiceObjectCreationInfo.ContentTypeName);
        }

        /// <inheritdoc />
        /// <summary>
        /// Set the default method
        /// </summary>
        public override void SetDefaultMethod()
        {
           
        }
    }
}
