/*
 * Describes one taxonomy field as a service object. AddProperties adds a property built from the
 * field itself, followed by a fixed set of internal term store, term set and term properties.
 * AddMethods attaches the methods produced by TaxonomyFieldServiceObjectMethodBuilder. The
 * constructor builds the property creation info and the method builder once, and reuses them for
 * every call on this instance.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.ServiceProperties;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;


namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders
{
    internal class TaxonomyFieldServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Field whose definition produces the first, field-specific property; it is kept unchanged
        /// for the builder's lifetime.
        /// </summary>
        private readonly IK2Field _taxonomyField;
        private readonly FieldServicePropertyCreationInfo _taxonomyFieldServicePropertyCreationInfo;
        private readonly TaxonomyFieldServiceObjectMethodBuilder _taxonomyFieldServiceObjectMethodBuilder;

        public TaxonomyFieldServiceObjectBuilder(IK2Field taxonomyField, IOperationContext executionContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition) : base(executionContext, serviceSettings, logger, serviceObjectDefinition)
        {
            _taxonomyField = taxonomyField;
            // Creation info depends only on serviceSettings, so one instance serves every
            // AddProperties call.
            _taxonomyFieldServicePropertyCreationInfo = new FieldServicePropertyCreationInfo(serviceSettings);
            _taxonomyFieldServiceObjectMethodBuilder = new TaxonomyFieldServiceObjectMethodBuilder();
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            // The field-specific property is created fresh on each call and added ahead of the
            // shared definitions.
            Property taxonomyFieldServiceProperty = new TaxonomyFieldServicePropertyBuilder(_taxonomyField, _taxonomyFieldServicePropertyCreationInfo).Create();
            serviceObject.AddProperty(taxonomyFieldServiceProperty);
            // These eleven fixed definitions are the same for every taxonomy field. They match,
            // one for one, the eleven return properties of the list method built in
            // TaxonomyFieldServiceObjectMethodBuilder, so every input and return property of that
            // method is present on the service object.
            serviceObject.AddProperty(PropertyDefinitions.K2InternalTermStoreId);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalTermStoreName);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalTermSetName);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalTermId);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalTermSetId);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalLabel);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalDefaultTerm);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalHasChildTerms);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalParentTermId);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalParentTermLabel);
            serviceObject.AddProperty(PropertyDefinitions.K2InternalPath);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            // Each call to Create returns a new list, so the service object receives its own
            // Method instances.
            var taxonomyFieldOperationMethods = _taxonomyFieldServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(taxonomyFieldOperationMethods);
        }
    }
}
