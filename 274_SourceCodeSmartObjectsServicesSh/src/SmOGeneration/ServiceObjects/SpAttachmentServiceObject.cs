using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <inheritdoc />
    /// <summary>
    /// A class used to create the SharePoint Attachment service object
    /// </summary>
    public class SpAttachmentServiceObject : SpServiceObject
    {
        /// <inheritdoc />
        /// <summary>
        /// The standard constructor.
        /// </summary>
        /// <param name="spServiceObjectCreationInfo">Parameter object </param>
        public SpAttachmentServiceObject(ISpServiceObjectCreationInfo spServiceObjectCreationInfo) : base(spServiceObjectCreationInfo)
        {
        }

        /// <inheritdoc />
        /// <summary>
        /// Generate the service object name
        /// </summary>
        public override void GenerateServiceObjectName()
        {
            // The entity type name is passed last, so attachment names stay distinct for lists
            // that share a title on the same site.
            ServiceObjectName = ConfigHelper.GenerateAttachmentsServiceObjectSystemName(SpServiceObjectCreationInfo.SiteUrlManager.InstanceSiteUrl,
                SpServiceObjectCreationInfo.ListTitle, SpServiceObjectCreationInfo.ServerRelativeUrl, SpServiceObjectCreationInfo.EntityTypeName);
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
