/*
 * Describes the list template service object. The base class receives the service object
 * definition, and this class supplies its properties and methods. Properties are added one by one
 * from PropertyDefinitions. Methods come from a ListTemplateServiceObjectMethodBuilder held for
 * the life of this builder, so the property set and the method set are declared in separate
 * classes and must be kept in step by hand.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.MethodPropertyCollections;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders
{
    internal class ListTemplateServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once in the constructor and reused by every AddMethods call on this instance.
        /// </summary>
        ListTemplateServiceObjectMethodBuilder _listTemplateServiceObjectMethodBuilder;

        internal ListTemplateServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
    : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.ListTempateServiceObject)
        {
            _listTemplateServiceObjectMethodBuilder = new ListTemplateServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Adds fifteen properties. The methods built by ListTemplateServiceObjectMethodBuilder use
        /// fourteen of them as inputs or returns, all but File, so a property added here is not
        /// returned by any method until it is also added there.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.AllowsFolderCreation);
            serviceObject.AddProperty(PropertyDefinitions.BaseType);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.FeatureId);
            serviceObject.AddProperty(PropertyDefinitions.Hidden);
            serviceObject.AddProperty(PropertyDefinitions.ImageUrl);
            serviceObject.AddProperty(PropertyDefinitions.InternalName);
            serviceObject.AddProperty(PropertyDefinitions.IsCustomTemplate);
            serviceObject.AddProperty(PropertyDefinitions.ListTemplateTypeKind);
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.OnQuickLaunch);
            serviceObject.AddProperty(PropertyDefinitions.Unique);
            serviceObject.AddProperty(PropertyDefinitions.File);
            serviceObject.AddProperty(PropertyDefinitions.Creatable);
            serviceObject.AddProperty(PropertyDefinitions.IsLibraryTemplate);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // Each call builds a fresh list holding GetListTemplates and then GetListTemplate, and
            // adds both to the service object in that order.
            IList<Method> methodList = _listTemplateServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methodList);
        }
    }
}
