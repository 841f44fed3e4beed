using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <inheritdoc />
    /// <summary>
    /// A class used to create the SharePoint Field (Lookup/Choice) service objects
    /// </summary>
    public class SpFieldServiceObject : SpServiceObject
    {
        /// <summary>
        /// The field internal name
        /// </summary>
        public string FieldInternalName { get; set; }
        
        /// <inheritdoc />
        /// <summary>
        /// The standard constructor.
        /// </summary>
        /// <param name="spServiceObjectCreationInfo">Parameter object </param>
        /// <param name="fieldInternalName">The field internal name</param>
        public SpFieldServiceObject(ISpServiceObjectCreationInfo spServiceObjectCreationInfo, string fieldInternalName) 
            : base(spServiceObjectCreationInfo)
        {
            // Stored for the choice and taxonomy naming rule; the lookup rule ignores it.
            FieldInternalName = fieldInternalName;
        }

        /// <inheritdoc />
        /// <summary>
        /// Generate the service object name
        /// </summary>
        public override void GenerateServiceObjectName()
        {
            // Lookup objects are named exactly like the list itself, while choice and taxonomy
            // objects add the field internal name so that each field on a list gets its own name.
            ServiceObjectName = SpServiceObjectCreationInfo.RelationshipType.Equals("LOOKUP")
                ? ConfigHelper.GenerateServiceObjectSystemName(SpServiceObjectCreationInfo.SiteUrlManager.InstanceSiteUrl,
                    SpServiceObjectCreationInfo.ListTitle, SpServiceObjectCreationInfo.ServerRelativeUrl, 
                    SpServiceObjectCreationInfo.EntityTypeName)
                : ConfigHelper.GenerateFieldObjectSystemName(SpServiceObjectCreationInfo.SiteUrlManager.InstanceSiteUrl,
                    SpServiceObjectCreationInfo.ListTitle, SpServiceObjectCreationInfo.ServerRelativeUrl,
                    SpServiceObjectCreationInfo.EntityTypeName, FieldInternalName);
        }
    }
}
