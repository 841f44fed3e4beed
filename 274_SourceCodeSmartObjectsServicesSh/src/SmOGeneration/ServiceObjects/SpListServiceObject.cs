using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <inheritdoc />
    /// <summary>
    /// A class used to create the SharePoint List service object
    /// </summary>
    public class SpListServiceObject : SpServiceObject
    {
        /// <inheritdoc />
        /// <summary>
        /// The standard constructor.
        /// </summary>
        /// <param name="spServiceObjectCreationInfo">Parameter object </param>
        public SpListServiceObject(ISpServiceObjectCreationInfo spServiceObjectCreationInfo) : base(spServiceObjectCreationInfo)
        {
        }

        /// <inheritdoc />
        /// <summary>
        /// Generate the service object name
        /// </summary>
        public override void GenerateServiceObjectName()
        {
            // The name depends on the instance site url, list title, relative url and entity type
            // name, so changing any of these gives a different system name.
            ServiceObjectName = ConfigHelper.GenerateServiceObjectSystemName(SpServiceObjectCreationInfo.SiteUrlManager.InstanceSiteUrl,
                SpServiceObjectCreationInfo.ListTitle, SpServiceObjectCreationInfo.ServerRelativeUrl, SpServiceObjectCreationInfo.EntityTypeName);
        }
    }
}
