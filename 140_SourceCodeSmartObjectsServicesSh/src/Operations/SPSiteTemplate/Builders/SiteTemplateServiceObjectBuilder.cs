/*
 * Describes the site template service object: the base class is given the
 * SiteTemplateServiceObject definition, AddProperties puts the ten site template properties on it,
 * and AddMethods adds the methods produced by a SiteTemplateServiceObjectMethodBuilder created
 * once in the constructor.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders
{
    /// <inheritdoc />
    internal class SiteTemplateServiceObjectBuilder :
        ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created in the constructor and reused by each AddMethods call; it holds no state, so
        /// every call yields a fresh list of methods.
        /// </summary>
        private SiteTemplateServiceObjectMethodBuilder _siteTemplateServiceObjectMethodBuilder;

        internal SiteTemplateServiceObjectBuilder(
            IOperationContext executionContext,
            Configuration serviceSettings,
            ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.SiteTemplateServiceObject)
        {
            _siteTemplateServiceObjectMethodBuilder = new SiteTemplateServiceObjectMethodBuilder();
        }

        /// <summary>
        /// The same ten properties, in the same order, are the return properties of both methods
        /// built by SiteTemplateServiceObjectMethodBuilder, so a property added here is not
        /// returned by either method unless it is added there too.
        /// </summary>
        public override void AddProperties(
            ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.DisplayCategory);
            serviceObject.AddProperty(PropertyDefinitions.Id);
            serviceObject.AddProperty(PropertyDefinitions.ImageUrl);
            serviceObject.AddProperty(PropertyDefinitions.IsHidden);
            serviceObject.AddProperty(PropertyDefinitions.IsRootWebOnly);
            serviceObject.AddProperty(PropertyDefinitions.IsSubWebOnly);
            serviceObject.AddProperty(PropertyDefinitions.Creatable);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            var siteTemplateMethods = _siteTemplateServiceObjectMethodBuilder.Create();

            serviceObject.AddMethods(siteTemplateMethods);
        }
    }
}
