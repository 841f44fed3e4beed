/*
 * Describes a service object for a list together with one of its content types. The values can be
 * derived from the list, content type and site URL, or supplied directly.
 */
using System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject
{
    public class ContentServiceObjectDefinition : ContentServiceObjectDefinitionBase
    {
        /// <summary>
        /// Name and display name come from the base helpers. The type from GetServiceObjectType
        /// also selects the service properties.
        /// </summary>
        public ContentServiceObjectDefinition(IK2List k2List, IK2ContentType k2ContentType, string siteUrl)
            : base(k2List, k2ContentType, siteUrl)
        {
            this.Name = ContentServiceObjectDefinitionBase.GetName(k2List, k2ContentType, siteUrl);
            this.DisplayName = ContentServiceObjectDefinitionBase.GetDisplayName(k2List, k2ContentType);
            this.Type = this.GetServiceObjectType();
            this.ServiceProperties = this.AddContentServiceObjectServiceProperties(this.GetServiceObjectType());
        }

        /// <summary>
        /// Uses the given name, display name and type as they are. Only the service properties are
        /// built, from serviceObjectType.
        /// </summary>
        public ContentServiceObjectDefinition(IK2List k2List, IK2ContentType k2ContentType, string siteUrl, string name, string displayName, string serviceObjectType)
            : base(k2List, k2ContentType, siteUrl)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Type = serviceObjectType;
            this.ServiceProperties = this.AddContentServiceObjectServiceProperties(serviceObjectType);
        }
    }
}
