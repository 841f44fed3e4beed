/*
 * Describes the service object for a SharePoint lookup field. It exposes the Id property, a
 * property built from the lookup field, and a method set that returns both. The constructor builds
 * the field property first and passes that same Property instance to the method builder. As a
 * result, the property added in AddProperties and the one returned by the lookup method are the
 * same object.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders
{
    internal class LookupServiceObjectBuilder : ServiceObjectBuilderBase
    {
        private Property _lookupFieldProperty;
        private LookupServiceObjectMethodBuilder _lookupServiceObjectMethodBuilder;

        public LookupServiceObjectBuilder(IK2Field lookupField, IOperationContext executionContext,
            Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition)
            : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
        {
            // The field property is built only once, here, from the describe context, the lookup
            // field and creation info taken from the service settings.
            FieldServicePropertyCreationInfo fieldServicePropertyCreationInfo =
                new FieldServicePropertyCreationInfo(serviceSettings);
            _lookupFieldProperty =
                new LookupFieldServicePropertyBuilder(DescribeOperationContext, lookupField,
                        fieldServicePropertyCreationInfo)
                    .Create();
            _lookupServiceObjectMethodBuilder = new LookupServiceObjectMethodBuilder(_lookupFieldProperty);
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.Id);
            serviceObject.AddProperty(_lookupFieldProperty);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // Create returns a list that holds only the GetLookupItems method.
            var methods = _lookupServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
