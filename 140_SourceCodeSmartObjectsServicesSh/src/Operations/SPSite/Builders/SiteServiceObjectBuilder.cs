/*
 * Describes the site service object by passing the SiteServiceObject definition to the base
 * builder, adding a fixed set of site property definitions and filling in its methods. Method
 * construction is handed to a SiteServiceObjectMethodBuilder that this builder creates once and
 * keeps.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders
{
    class SiteServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once in the constructor and reused by every AddMethods call on this instance, so
        /// it is never null after construction.
        /// </summary>
        private SiteServiceObjectMethodBuilder _siteServiceObjectMethodBuilder;

        /// <summary>
        /// The base constructor receives the SiteServiceObject definition, which fixes which
        /// service object this builder describes; the context, settings and logger are passed on
        /// unchanged.
        /// </summary>
        internal SiteServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.SiteServiceObject)
        {
            _siteServiceObjectMethodBuilder = new SiteServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Adds 21 property definitions one AddProperty call at a time, so adding, removing or
        /// reordering a property means editing this list.
        /// </summary>
        public override void AddProperties(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.RelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.GuidId);
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.InheritPermissions);
            serviceObject.AddProperty(PropertyDefinitions.WebTemplate);
            serviceObject.AddProperty(PropertyDefinitions.Url);
            serviceObject.AddProperty(PropertyDefinitions.DisplayOnParentQuickLaunch);
            serviceObject.AddProperty(PropertyDefinitions.DisplayOnParentTopLinkBar);
            serviceObject.AddProperty(PropertyDefinitions.UseParentTopLinkBar);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreIfExist);
            serviceObject.AddProperty(PropertyDefinitions.LeafName);
            serviceObject.AddProperty(PropertyDefinitions.DeletedBy);
            serviceObject.AddProperty(PropertyDefinitions.DeletedDate);
            serviceObject.AddProperty(PropertyDefinitions.IgnoreMissingSubSite);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroups);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevel);
            serviceObject.AddProperty(PropertyDefinitions.UsersAndGroupsDisplay);
            serviceObject.AddProperty(PropertyDefinitions.PermissionLevelDisplay);
            serviceObject.AddProperty(PropertyDefinitions.ReturnActivatedSitesOnly);
        }

        public override void AddMethods(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject serviceObject)
        {
            // Each AddMethods call asks the shared method builder for a list, so the method set
            // comes entirely from SiteServiceObjectMethodBuilder.Create.
            IList<Method> methods = _siteServiceObjectMethodBuilder.Create();

            // Hands the whole list to the AddMethods extension in one call rather than adding
            // methods one by one.
            serviceObject.AddMethods(methods);
        }
    }
}
