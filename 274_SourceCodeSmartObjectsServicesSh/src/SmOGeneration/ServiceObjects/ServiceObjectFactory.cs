using System.Data;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution.Execute;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects
{
    /// <summary>
    /// A Static class used to create service objects
    /// </summary>
    public static class ServiceObjectFactory
    {
        /// <summary>
        /// Create a service object
        /// </summary>
        /// <param name="row"> The list item from the enumeration (GET_LIST_DISCOVERY_INFO) </param>
        /// <param name="spServiceInstanceCreationInfo"> Service instance creation info </param>
        /// <param name="spServiceInstance"> The service instance that holds the service object </param>
        /// <param name="siteUrlManager"> The Site url of the SmartObject Service Instance </param>
        /// <returns>a new Service Object</returns>
        public static ISpServiceObject Create(DataRow row, ISpServiceInstanceCreationInfo spServiceInstanceCreationInfo,
            ISpServiceInstance spServiceInstance, SiteUrlManager siteUrlManager)
        {
            // The relationship type is read once and used both for the creation info and for
            // choosing the concrete class below, so both always agree on the kind of object.
            var relationshipType = row[PropertyDefinitions.ListRelationshipType.DisplayName].ToString();

            // Every column is turned into a string with ToString, so a DBNull value becomes an
            // empty string rather than null; a missing column throws before any object is built.
            var spServiceObjectCreationInfo = new SpServiceObjectCreationInfo(spServiceInstanceCreationInfo, spServiceInstance,
                relationshipType, row[PropertyDefinitions.ListId.DisplayName].ToString(),
                row[PropertyDefinitions.Title.DisplayName].ToString(), row[PropertyDefinitions.ListEntityTypeName.DisplayName].ToString(),
                siteUrlManager, row[PropertyDefinitions.ListServerRelativeUrl.DisplayName].ToString(),
                row[PropertyDefinitions.ListParentWebUrl.DisplayName].ToString(), row[PropertyDefinitions.ListContentTypeName.DisplayName].ToString(),
                row[PropertyDefinitions.ListIsDefaultContentType.DisplayName].ToString(), row[PropertyDefinitions.ListAttachmentsEnabled.DisplayName].ToString());

            ISpServiceObject retValue;

            // Matching is exact and case-sensitive; a value such as "list" falls through to the
            // default branch.
            switch (relationshipType)
            {
                case "LIST":
                    retValue = new SpListServiceObject(spServiceObjectCreationInfo);
                    break;
                case "ATTACHMENT":
                    retValue = new SpAttachmentServiceObject(spServiceObjectCreationInfo);
                    break;
                case "CHOICE":
                // Choice, lookup and taxonomy rows share one class, which picks its naming rule
                // from the relationship type it keeps.
                case "LOOKUP":
                case "TAXONOMY":
                    retValue = new SpFieldServiceObject(spServiceObjectCreationInfo,
                        row[PropertyDefinitions.FieldInternalName.DisplayName].ToString());
                    break;
                case "CONTENTTYPE":
                case "DOCUMENTSET":
                    retValue = new SpContentTypeServiceObject(spServiceObjectCreationInfo);
                    break;
                default:
                    // An unrecognised relationship type stops creation of this object instead of
                    // returning a partly built one.
                    throw new System.NotImplementedException();
            }

            // Names are generated here, after construction, so each subclass's override runs on a
            // fully initialised object.
            retValue.GenerateServiceObjectName();
            retValue.GenerateSmartObjectName();
            return retValue;
        }
    }
}
