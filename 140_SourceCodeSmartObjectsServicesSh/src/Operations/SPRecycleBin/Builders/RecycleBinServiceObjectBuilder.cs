/*
 * Describes the recycle bin service object for the describe step. The base class receives the
 * RecycleBinServiceObject definition. AddProperties attaches six property definitions, and
 * AddMethods attaches whatever method list the method builder creates. Each instance makes its own
 * method builder in the constructor, so AddMethods always has one to call.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders
{
    internal class RecycleBinServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created once per builder and never replaced, so AddMethods can rely on it being set.
        /// </summary>
        private RecycleBinServiceObjectMethodBuilder _recycleBinServiceObjectMethodBuilder;

        internal RecycleBinServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings, ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.RecycleBinServiceObject)
        {
            _recycleBinServiceObjectMethodBuilder = new RecycleBinServiceObjectMethodBuilder();
        }

        /// <summary>
        /// Adds the properties in a fixed order. GuidId is the property that the plan classes later
        /// parse as the item id.
        /// </summary>
        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.GuidId);
            serviceObject.AddProperty(PropertyDefinitions.LeafName);
            serviceObject.AddProperty(PropertyDefinitions.Title);
            serviceObject.AddProperty(PropertyDefinitions.DeletedBy);
            serviceObject.AddProperty(PropertyDefinitions.DeletedDate);
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            var methods = _recycleBinServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
