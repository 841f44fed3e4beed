/*
 * Describes a choice field as a service object. The constructor turns the given field into one
 * service property and wraps that property in a method builder. AddProperties then adds the
 * property next to IsDefault, and AddMethods adds the methods built around it. The property is
 * built only once, so the same instance is declared on the service object and returned by its
 * method.
 */
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPChoice.Builders
{
    internal class ChoiceServiceObjectBuilder : ServiceObjectBuilderBase
    {
        private IK2Field _choiceField;
        private FieldServicePropertyCreationInfo _choiceFieldServicePropertyCreationInfo;
        private Property _choiceFieldProperty;
        private ChoiceServiceObjectMethodBuilder _choiceServiceObjectMethodBuilder;

        public ChoiceServiceObjectBuilder(IK2Field choiceField, IOperationContext executionContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition) : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
        {
            _choiceField = choiceField;
            _choiceFieldServicePropertyCreationInfo = new FieldServicePropertyCreationInfo(serviceSettings);
            _choiceFieldProperty = new ChoiceFieldServicePropertyBuilder(_choiceField, _choiceFieldServicePropertyCreationInfo).Create();
            _choiceServiceObjectMethodBuilder = new ChoiceServiceObjectMethodBuilder(_choiceFieldProperty);
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            // These two properties are the same two that GetFieldMetaData declares as return
            // properties, so every output of the method is also declared on the service object.
            serviceObject.AddProperty(_choiceFieldProperty);
            serviceObject.AddProperty(PropertyDefinitions.IsDefault);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            var methods = _choiceServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
