/*
 * Builds the taxonomy service object. The constructor passes the operation context, settings,
 * logger and the predefined TaxonomyServiceObject definition to the base builder, and creates one
 * method builder for the instance. AddProperties attaches a fixed set of nineteen term, term set,
 * term store, group and label properties. AddMethods passes method creation to that stored method
 * builder.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Utilities;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders
{
    /// <summary>
    ///     Builder for creating SPTaxonomy ServiceObject.
    /// </summary>
    internal class TaxonomyServiceObjectBuilder : ServiceObjectBuilderBase
    {
        //<summary>
        //    Builder for SPTaxonomy methods.
        //</summary>
        private TaxonomyServiceObjectMethodBuilder _taxonomyServiceObjectMethodBuilder;

        /// <summary>
        /// The definition argument is fixed, so every instance of this builder describes the same
        /// taxonomy service object and only the context, settings and logger vary.
        /// </summary>
        public TaxonomyServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
                : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.TaxonomyServiceObject)
        {
            // Created once per builder and kept in a field, so each AddMethods call on this
            // instance uses the same method builder.
            _taxonomyServiceObjectMethodBuilder = new TaxonomyServiceObjectMethodBuilder();
        }

        /// <summary>
        ///     Update existing serviceObject with known predefined set of properties.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            // Properties are added in this written order; adding, removing or reordering a line
            // here changes the property list the service object receives.
            serviceObject.AddProperty(PropertyDefinitions.TermId);
            serviceObject.AddProperty(PropertyDefinitions.TermSetId);
            serviceObject.AddProperty(PropertyDefinitions.TermSetName);
            serviceObject.AddProperty(PropertyDefinitions.TermStoreId);
            serviceObject.AddProperty(PropertyDefinitions.TermStoreName);
            serviceObject.AddProperty(PropertyDefinitions.TermGroupId);
            serviceObject.AddProperty(PropertyDefinitions.TermGroupName);
            serviceObject.AddProperty(PropertyDefinitions.Description);
            serviceObject.AddProperty(PropertyDefinitions.Name);
            serviceObject.AddProperty(PropertyDefinitions.SubmissionPolicy);
            serviceObject.AddProperty(PropertyDefinitions.Tagging);
            serviceObject.AddProperty(PropertyDefinitions.Label);
            serviceObject.AddProperty(PropertyDefinitions.DefaultTerm);
            serviceObject.AddProperty(PropertyDefinitions.HasChildTerms);
            serviceObject.AddProperty(PropertyDefinitions.LocaleId);
            serviceObject.AddProperty(PropertyDefinitions.ParentTermId);
            serviceObject.AddProperty(PropertyDefinitions.ParentTermLabel);
            serviceObject.AddProperty(PropertyDefinitions.Path);
            serviceObject.AddProperty(PropertyDefinitions.Contact);
        }

        /// <summary>
        ///     Update existing serviceObject with known predefined set of methods.
        /// </summary>
        public override void AddMethods(ServiceObject serviceObject)
        {
            // Create is called on every AddMethods call, and all of the returned methods are added
            // to the given object in one step.
            var methods = _taxonomyServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
